/*
 * JSON payload naming one upgrade file by UpgradeID, a block position and block size, together
 * with the license and company id.
 */
using System;

using Newtonsoft.Json;

namespace torsatra.Common.DTO
{
    /// <summary>
    /// Unlike TransferFileInfo, BlockSize here is a JSON field, so a deserialized instance keeps
    /// its value.
    /// </summary>
    [Serializable]
    public class TransferingFileInfo
    {
        /// <summary>
        /// 升级文件的类型（取值如下：1：.sql文件 2：.dll文件 3：执行文件）
        /// </summary>
        [JsonProperty(PropertyName = "UpgradeID")]
        public int UpgradeID { get; set; }
        /// <summary>
        /// 文件数据块的起始块位置
        /// </summary>
        [JsonProperty(PropertyName = "StartBlock")]
        public long StartBlock { get; set; }
        /// <summary>
        /// 文件数据块的块大小。单位为KB
        /// </summary>
        [JsonProperty(PropertyName = "BlockSize")]
        public long BlockSize { get; set; }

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

    }
}
