/*
 * Holds one task row of a job, tied to a job and an inventory through JOB_ID and INVENTORY_ID,
 * with the processor-specific payload kept as a raw JSON string in JsonData. Properties map to
 * upper-case JSON keys through Newtonsoft attributes. CreateEmpty returns a filled-in starting
 * instance with zero IDs, empty strings, the NONE delete flag and the current local time, and its
 * status starts at RUNNING rather than READY.
 */
using torsatra.Common.Model;
using torsatra.Common.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace torsatra.Common.DTO.Jober.Normalize
{
    /// <summary>
    /// JOB作業的清單
    /// </summary>
    [Serializable]
    public class JobTask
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
        /// Task ID
        /// </summary>
        [JsonProperty(PropertyName = "TASK_ID")]
        public int TaskId { get; set; }
        /// <summary>
        /// Task Name
        /// </summary>
        [JsonProperty(PropertyName = "TASK_NAME")]
        public string TaskName { get; set; }
        /// <summary>
        /// Disc Name
        /// </summary>
        [JsonProperty(PropertyName = "DISC_NAME")]
        public string DiscName { get; set; }
        /// <summary>
        /// READY未動作,RUNNING執行中,COMPLETE成功,ERROR執行時發生錯誤,ABORT強制終止
        /// </summary>
        [JsonProperty(PropertyName = "STATUS")]
        public string Status { get; set; }
        /// <summary>
        /// 是否被刪除，NONE或DELET
        /// </summary>
        [JsonProperty(PropertyName = "DEL_FLAG")]
        public string DelFlag { get; set; }
        /// <summary>
        /// 由於每個處理器作用的資料都不同，所有將JsonData變成一個動態參數
        /// </summary>
        [JsonProperty(PropertyName = "JSON_DATA")]
        public string JsonData { get; set; }
        /// <summary>
        /// Serialized under CREATE_TIME; it keeps DateTime.MinValue unless it is set in code or
        /// supplied in JSON.
        /// </summary>
        [JsonProperty(PropertyName = "CREATE_TIME")]
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Returns a fresh task with every string property non-null. Its starting status is
        /// RUNNING, unlike JobInventory.CreateEmpty, which starts at READY, so a caller expecting a
        /// not-yet-started task must set Status itself.
        /// </summary>
        public static JobTask CreateEmpty()
        {
            return new JobTask()
            {
                Id = 0,
                JobId = 0,
                TaskId = 0,
                InventoryId = 0,
                TaskName="",
                DiscName="",
                JsonData="",
                Status= "RUNNING",
                DelFlag = "NONE",
                CreateTime = DateTime.Now
            };
        }
    }

}
