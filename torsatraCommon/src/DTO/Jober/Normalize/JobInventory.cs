/*
 * Holds one inventory row of a job, with each property mapped to an upper-case JSON key such as
 * JOB_ID or JSON_DATA through Newtonsoft attributes. CreateEmpty gives a starting instance with
 * zeroed IDs, empty strings, READY status and the NONE delete flag, so callers fill in only what
 * they know before saving or sending it.
 */
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;

namespace torsatra.Common.DTO.Jober.Normalize
{
    /// <summary>
    /// JOB作業的清單
    /// </summary>
    [Serializable]
    public class JobInventory
    {

        /// <summary>
        /// ID
        /// </summary>
        [JsonProperty(PropertyName = "ID")]
        public int Id { get; set; }
        /// <summary>
        /// JOB Intsance ID
        /// </summary>
        [JsonProperty(PropertyName = "JOB_ID")]
        public int JobId { get; set; }
        /// <summary>
        /// 套件ID
        /// </summary>
        [JsonProperty(PropertyName = "INVENTORY_ID")]
        public int InventoryId { get; set; }
        /// <summary>
        /// 套件名稱
        /// </summary>
        [JsonProperty(PropertyName = "INVENTORY_NAME")]
        public string InventoryName { get; set; }
        /// <summary>
        /// JSON內容
        /// </summary>
        [JsonProperty(PropertyName = "JSON_DATA")]
        public string JsonData { get; set; }
        /// <summary>
        /// READY: 等待執行
        /// RUNNING: 執行中
        /// ERROR: 執行中出現錯誤
        /// COMPLETE: 執行完畢
        /// ABORT: 執行中被中止
        /// </summary>
        [JsonProperty(PropertyName = "STATUS")]
        public string Status { get; set; }
        /// <summary>
        /// 是否被刪除，NONE或DELET
        /// </summary>
        [JsonProperty(PropertyName = "DEL_FLAG")]
        public string DelFlag { get; set; }
        /// <summary>
        /// Serialized under CREATE_TIME; if it is never set or supplied in JSON it stays
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "CREATE_TIME")]
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// Builds a new record whose string properties are all non-null and whose CreateTime is the
        /// current local time, so code reading InventoryName or JsonData on it need not check for
        /// null.
        /// </summary>
        public static JobInventory CreateEmpty()
        {
            return new JobInventory()
            {
                Id = 0,
                JobId = 0,
                InventoryId = 0,
                InventoryName = "", 
                JsonData = "",
                Status = "READY",
                DelFlag = "NONE",  
                CreateTime = DateTime.Now    
            };
        }
    }
}
