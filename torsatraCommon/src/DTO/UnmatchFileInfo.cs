/*
 * JSON payload carrying a Base64 block of a file with its position, sizes, MD5, name and version,
 * plus the license and company id; it has the same fields as FeedbackData except FileType.
 */
using System;

using Newtonsoft.Json;

namespace torsatra.Common.DTO
{
    [Serializable]
    public class UnmatchFileInfo
    {
        /// <summary>
        /// Base64编码后的升级档区块数据
        /// </summary>
        [JsonProperty(PropertyName = "BlockContent")]
        public string BlockContent { get; set; }
        /// <summary>
        /// StartBlock and BlockSize are longs, so positions beyond the int range still fit.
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
        /// <summary>
        /// Plain string; nothing here computes it or checks it against BlockContent.
        /// </summary>
        [JsonProperty(PropertyName = "Md5Code")]
        public string Md5Code { get; set; }
        /// <summary>
        /// 客戶端目前的Jobscore的版本
        /// </summary>
        [JsonProperty(PropertyName = "Version")]
        public string Version { get; set; }

        /// <summary>
        ///升级文件的文件名称
        /// </summary>
        [JsonProperty(PropertyName = "FileName")]
        public string FileName { get; set; }
    }
}
