using torsatra.Common.Util;
using Newtonsoft.Json;
using System;

namespace torsatra.Common.DTO.Jober.Normalize
{
    /// <summary>
    /// 處理器啟動時需要的參數設定
    /// </summary>
    [Serializable]
    public class PrcSettings
    {
        /// <summary>
        /// 處理器編號
        /// </summary>
        [JsonProperty(PropertyName = "PROCESS_ID")]
        public int ProcessId { get; set; }
        /// <summary>
        /// 套件編號
        /// </summary>
        [JsonProperty(PropertyName = "INVENTORY_ID")]
        public int InventoryId { get; set; }       
        /// <summary>
        /// 參數類型
        /// </summary>
        [JsonProperty(PropertyName = "PRC_TYPE")]
        public string Type { get; set; }
        /// <summary>
        /// 參數名稱
        /// </summary>
        [JsonProperty(PropertyName = "PRC_NAME")]
        public string Name { get; set; }
        /// <summary>
        /// 參數對應Key
        /// </summary>
        [JsonProperty(PropertyName = "PRC_KEY")]
        public string Key { get; set; }
        /// <summary>
        /// 參數值
        /// </summary>
        [JsonProperty(PropertyName = "PRC_VALUE")]
        public string Value { get; set; }
    }
}
