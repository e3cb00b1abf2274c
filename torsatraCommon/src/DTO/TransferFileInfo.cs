/*
 * Describes one upgrade file that moves in blocks: size, start and end block, name, type id,
 * status, error and warning text, plus the Base64 block content and version. Seven properties are
 * JsonIgnore (BlockSize, CatalogGenerateIDs, FullPhysicalPath, Content, Block, Substr,
 * LastFileIds). They exist only in the process that fills them and come back null or zero after
 * deserialization.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace torsatra.Common.DTO
{
    /// <summary>
    /// BlockContent is the JSON form of a block, while Block holds raw bytes that are never sent;
    /// nothing in this class converts between them. BlockSize is also never sent here, unlike in
    /// TransferingFileInfo, RequestFileInfo, FeedbackData and UnmatchFileInfo, where it is a JSON
    /// field.
    /// </summary>
    [Serializable]
    public class TransferFileInfo
    {
        /// <summary>
        /// 文件的大小。单位为KB
        /// </summary>
        [JsonProperty(PropertyName = "FileSize")]
        public long FileSize { get; set; }
        /// <summary>
        /// 文件数据块的起始块位置
        /// </summary>
        [JsonProperty(PropertyName = "StartBlock")]
        public long StartBlock { get; set; }
        /// <summary>
        /// 文件数据块的结束块位置
        /// </summary>
        [JsonProperty(PropertyName = "EndBlock")]
        public long EndBlock { get; set; }
        /// <summary>
        /// 升级文件的文件名称
        /// </summary>
        [JsonProperty(PropertyName = "FileName")]
        public string FileName { get; set; }

        /// <summary>
        /// 文件数据传送时文件数据块的大小。单位为KB。固定值500KB
        /// </summary>
        [JsonIgnore]
        public long BlockSize { get; set; }
        
        /// <summary>
        /// 產生Catalog數據時使用的檔案的逗號分隔的檔編號。
        /// </summary>
        [JsonIgnore]
        public string CatalogGenerateIDs { get; set; }
        /// <summary>
        /// 升級檔儲存在主機端的完整實體路徑，不帶任何壓縮後檔名的副檔名
        /// </summary>
        [JsonIgnore]
        public string FullPhysicalPath { get; set; }

        /// <summary>
        /// 升级文件的类型（取值如下：1：.sql文件 2：.dll文件 ）
        /// </summary>
        [JsonProperty(PropertyName = "UpgradeID")]
        public int UpgradeID { get; set; }
        /// <summary>
        /// (主机端中transfer用。主機端網路解密檔案時的發生的錯誤訊息
        /// </summary>
        [JsonProperty(PropertyName = "ErrorInfo")]
        public string ErrorInfo { get; set; }
        /// <summary>
        /// 執行主機端位於uploads的ncagent.exe時的任何警告訊息。
        /// </summary>
        [JsonProperty(PropertyName = "WarningInfo")]
        public string WarningInfo { get; set; }
        /// <summary>
        /// Free text; nothing in this class limits its values.
        /// </summary>
        [JsonProperty(PropertyName = "Status")]
        public string Status { get; set; }

        /// <summary>
        /// 故意不被傳送不實作
        /// </summary>
        [JsonIgnore]
        public string Content { get; set; }
        /// <summary>
        /// Base64編碼後的升級檔區塊資料
        /// </summary>
        [JsonProperty(PropertyName = "BlockContent")]
        public string BlockContent { get; set; }
        /// <summary>
        /// 故意不被傳送不實作 Base64解碼前的升級檔區塊資料
        /// </summary>
        [JsonIgnore]
        public byte[] Block { get; set; }
        /// <summary>
        /// 主機目前的Jobscore的版本
        /// </summary>
        [JsonProperty(PropertyName = "Version")]
        public string Version { get; set; }
        /// <summary>
        /// 客戶端回傳檔案下載的結果資訊
        /// </summary>
        [JsonProperty(PropertyName = "Files")]
        public List<File_Info> Files { get; set; }
        /// <summary>
        /// 故意不被傳送不實作逗點分隔的升級檔檔名
        /// </summary>
        [JsonIgnore]
        public string Substr { get; set; }
        /// <summary>
        /// 故意不被傳送不實作逗點分隔的升級檔編號
        /// </summary>
        [JsonIgnore]
        public string LastFileIds { get; set; }

    }
}
