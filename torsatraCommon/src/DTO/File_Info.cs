/*
 * Describes one upgrade file as carried in JSON: its name, type, execution order, MD5, command
 * line, transfer flags, and the group, license and version requirements it must match. RealPath is
 * marked JsonIgnore, so it stays in the process that sets it and is never sent.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace torsatra.Common.DTO
{
    /// <summary>
    /// The list properties are null unless they are assigned or present in the JSON; only the
    /// value-type fields have defaults of their own.
    /// </summary>
    [Serializable]
    public class File_Info
    {
        #region "成員變數宣告"

        /// <summary>
        /// 更新档的文件名
        /// </summary>
        [JsonProperty(PropertyName = "FileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Local path of the file, excluded from JSON, so a deserialized instance has it null until
        /// code assigns it.
        /// </summary>
        [JsonIgnore]
        public string RealPath { get; set; }
        /// <summary>
        /// 文件类型
        /// </summary>
        [JsonProperty(PropertyName = "FileType")]
        public UpgradeFileType FileType { get; set; }
        /// <summary>
        /// 执行顺序
        /// </summary>
        [JsonProperty(PropertyName = "ExecIndex")]
        public int ExecIndex { get; set; }
        /// <summary>
        /// MD5杂凑码。格式：8-4-4-4-12
        /// </summary>
        [JsonProperty(PropertyName = "Md5Code")]
        public string Md5Code { get; set; }
        /// <summary>
        /// Executable执行命令，表格中的CMD_LINE栏位
        /// </summary>
        [JsonProperty(PropertyName = "CmdLine")]
        public string CmdLine { get; set; }
        /// <summary>
        /// 档案简易说明。执行方式的说明
        /// </summary>
        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }
        /// <summary>
        /// 檔案類型。區分Special Patch、Job Score檔。
        ///374 javascore patch
        ///376 Special patch
        /// </summary>
        [JsonProperty(PropertyName = "IsSpecialPatch")]
        public int IsSpecialPatch { get; set; }
        /// <summary>
        /// 手动Patch远端档案传送控制旗标。0为Balancing。1为复写。2保留。3代表Skip。复写为如果不一样就会下载回来，不管只否安裝成功
        /// </summary>
        [JsonProperty(PropertyName = "Flag")]
        public int Flag { get; set; }

        /// <summary>
        /// 档案传送控制旗标。0是Paching。1是Rewrite。2是Backup update，3是Skip Update。4是KeepSpecify。
        /// </summary>
        [JsonProperty(PropertyName = "RealtimeFlag")]
        public int RealtimeFlag { get; set; }

        /// <summary>
        /// 這個檔案在主機環境中必須符合的使用者群組
        /// </summary>
        [JsonProperty(PropertyName = "RequiredGroupTypes")]
        public List<GrouptType> RequiredGroupTypes { get; set; }
        /// <summary>
        /// 同步patch傳檔階段：這個檔案的用戶端所登記的即時檔案傳送使用者群組(CHN)
        /// </summary>
        [JsonProperty(PropertyName = "GroupType")]
        public GrouptType GroupType { get; set; }
        /// <summary>
        /// Like the other lists here, it is null when the JSON omits it, so readers must check it
        /// before iterating.
        /// </summary>
        [JsonProperty(PropertyName = "RequiredLicenseTypes")]
        public List<RequiredLicenseType> RequiredLicenseTypes { get; set; }
        /// <summary>
        /// 客户端下载包必须匹配的JobScore版本
        /// </summary>
        //客户自己的这个参数，非主机的参数
        [JsonProperty(PropertyName = "RequiredVersions")]
        public List<string> RequiredVersions { get; set; }
        

        #endregion
    }
}
