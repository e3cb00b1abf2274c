/*
 * Request payload carrying the sender's version, license, company id, block size, the upgrade
 * files it lists, required groups and the names of the files in its local directory.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace torsatra.Common.DTO
{
    [Serializable]
    public class RequestFileInfo
    {

        /// <summary>
        /// 客户端Bridge Job Score版本
        /// </summary>
        [JsonProperty(PropertyName = "Version")]
        public string Version { get; set; }

        /// <summary>
        /// The getter cleans the stored text, so both readers and JSON output see the cleaned form:
        /// " 1.2\r\n3 " becomes "1.23" after Trim and removing each CRLF pair, and null stays null.
        /// The setter stores the raw value.
        /// </summary>
        [JsonProperty(PropertyName = "UVersion")]
        public string UVersion
        {
            get { return uVersion == null ? null : uVersion.Trim().Replace("\r\n", ""); }
            set { this.uVersion = value; }
        }
        /// <summary>
        /// Raw backing value; unlike UVersion it keeps surrounding whitespace and line breaks.
        /// </summary>
        private string uVersion;

        /// <summary>
        /// 客户端登记的License
        /// </summary>
        [JsonProperty(PropertyName = "License")]
        public string License { get; set; }

        /// <summary>
        /// 客户端登记的公司ID
        /// </summary>
        [JsonProperty(PropertyName = "CompanyID")]
        public string CompanyID { get; set; }

        /// <summary>
        /// Starts as an empty list, so Files is non-null on a new instance; the setter accepts null
        /// and replaces the list.
        /// </summary>
        private List<File_Info> files = new List<File_Info>();
        /// <summary>
        /// 更新文件的名称、类型（取值如下：1：sql文件 2：dll文件 3：执行文件 4：脱机工具   文件夹   解压的压缩文件）、执行的顺序编号。
        /// </summary>
        [JsonProperty(PropertyName = "Files")]
        public List<File_Info> Files
        {
            get { return this.files; }
            set { this.files = value; }
        }
        /// <summary>
        /// 客户端已是是最新版本号
        /// </summary>
        [JsonProperty(PropertyName = "LastFileID")]
        public string LastFileID { get; set; }

        /// <summary>
        /// 文件数据传送时文件数据块的大小
        /// </summary>
        [JsonProperty(PropertyName = "BlockSize")]
        public long BlockSize { get; set; }
        /// <summary>
        /// 客户端下载包必须匹配的所有组别
        /// </summary>
        [JsonProperty(PropertyName = "RequiredGroupTypes")]
        public List<GrouptType> RequiredGroupTypes { get; set; }

        /// <summary>
        /// 本地目录中所有的文件列表
        /// </summary>
        [JsonProperty(PropertyName = "ExistingFiles")]
        public List<string> ExistingFiles { get; set; }
    }
}
