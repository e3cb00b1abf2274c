/*
 * JSON payload carrying one Base64 block of a file plus the license, company, MD5 and version that
 * identify the sender; its block fields are the same as in UnmatchFileInfo, with FileType added.
 */
using System;
using Newtonsoft.Json;

namespace torsatra.Common.DTO
{
    [Serializable]
    public class FeedbackData
    {
        /// <summary>
        /// Its single member names a file kind, but FileType below is a plain string, so nothing in
        /// this class ties the two together.
        /// </summary>
        public enum FeedbackFileType
        {
            NORMALIZE_STATISTICS
        }

        /// <summary>
        /// Base64编码后的升级档区块数据
        /// </summary>
        [JsonProperty(PropertyName = "BlockContent")]
        public string BlockContent { get; set; }
        /// <summary>
        /// Each JsonProperty name equals its property name, so renaming a C# property here leaves
        /// the JSON key unchanged.
        /// </summary>
        [JsonProperty(PropertyName = "StartBlock")]
        public long StartBlock { get; set; }
        [JsonProperty(PropertyName = "BlockSize")]
        public long BlockSize { get; set; }
        [JsonProperty(PropertyName = "FileSize")]
        public long FileSize { get; set; }

        /// <summary>
        /// 主机登记的License
        /// </summary>
        [JsonProperty(PropertyName = "License")]
        public string License { get; set; }

        /// <summary>
        /// 主机登记的公司ID
        /// </summary>
        [JsonProperty(PropertyName = "CompanyID")]
        public string CompanyID { get; set; }
        [JsonProperty(PropertyName = "Md5Code")]
        public string Md5Code { get; set; }
        /// <summary>
        /// 客戶端目前的Jobscore的版本
        /// </summary>
        [JsonProperty(PropertyName = "Version")]
        public string Version { get; set; }
        [JsonProperty(PropertyName = "FileName")]
        public string FileName { get; set; }
        [JsonProperty(PropertyName = "FileType")]
        public string FileType { get; set; }
    }
}
