/*
 * Holds the settings shared by the job types that derive from it, serialized to upper-case JSON
 * keys, with any extra type-specific payload kept as raw JSON in ProcessData. Both GetMetaData
 * overloads pack the deduping flag, the deduping key and a comma-joined priority list into a new
 * DataItem under ACTIVATE_DEDUPING, DEDUPING_KEY and PRIORITY_LIST. One overload takes the IDs
 * from CombineList, the other from a caller-supplied list of task IDs.
 */
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.Model;
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace torsatra.Common.DTO.Jober.Process {
    /// <summary>
    /// JOB Information
    /// </summary>
    [Serializable]
    public class BaseJobProcess {

        [JsonProperty(PropertyName = "JOB_ID")]
        public int JobId { get; set; }
        [JsonProperty(PropertyName = "JOB_NAME")]
        public string JobName { get; set; }
        /// <summary>
        /// 作業類型
        /// </summary>
        [JsonProperty(PropertyName = "JOB_TYPE")]
        public string JobType { get; set; }
        /// <summary>
        /// 結合到哪一個Job
        /// </summary>
        [JsonProperty(PropertyName = "COMBINE_TO")]
        public int CombineTo { get; set; }
        /// <summary>
        /// 是否啟用Deduping
        /// </summary>
        [JsonProperty(PropertyName = "ACTIVATE_DEDUPING")]
        public short ActivateDeduping { get; set; }
        /// <summary>
        /// 使用OBJECT、ATTRIBUTE或者VALUE 做為Deduping的條件
        /// </summary>
        [JsonProperty(PropertyName = "COMBINE_DEDUPING_KEY")]
        public string CombineDedupingKey { get; set; }
        /// <summary>
        /// 結合優先順序
        /// </summary>
        [JsonProperty(PropertyName = "COMBINE_LIST")]
        public List<JobCombine> CombineList { get; set; }
        [JsonProperty(PropertyName = "SCH_ID")]
        public int SchId { get; set; }
        [JsonProperty(PropertyName = "LAST_INFO")]
        public string LastInfo { get; set; }
        [JsonProperty(PropertyName = "STATUS")]
        public string Status { get; set; }
        [JsonProperty(PropertyName = "UPDATE_TIME")]
        public DateTime UpdateTime { get; set; }
        [JsonProperty(PropertyName = "CREATE_TIME")]
        public DateTime CreateTime { get; set; }

       
        /// <summary>
        /// 處理器類型的JSON資料
        /// </summary>
        [JsonProperty(PropertyName = "PROCESS_DATA")]
        public string ProcessData { get; set; }        

        /// <summary>
        /// Subclass constructors run after this one and set their own JobType.
        /// </summary>
        public BaseJobProcess() {
           
        }

        /// <summary>
        /// Joins the CombineJobId of each CombineList entry in list order. For entries with IDs 5,
        /// 9 and 12, PRIORITY_LIST becomes "5,9,12"; a null or empty CombineList gives an empty
        /// string, and the key is still written.
        /// </summary>
        public DataItem GetMetaData() {
            DataItem data = new DataItem();
            data.SetData("ACTIVATE_DEDUPING", ActivateDeduping);
            data.SetData("DEDUPING_KEY", CombineDedupingKey);
            //Priority List:優先結合資料,逗號分隔,依照列表給予資訊保留(負責檢發單)
            StringBuilder priorityList = new StringBuilder();
            if (CombineList != null) {
                for (int i = 0; i < CombineList.Count; i++) {
                    JobCombine jobCombine = CombineList[i];
                    // A comma goes before every entry except the first, so the result has no
                    // leading or trailing separator.
                    if (i > 0) {
                        priorityList.Append(",");
                    }
                    priorityList.Append(jobCombine.CombineJobId);
                }
            }
            data.SetData("PRIORITY_LIST", priorityList.ToString());
            return data;
        }

        /// <summary>
        /// Writes the same three keys as the other overload, but the priority list comes from the
        /// given task IDs in their given order, so [3, 7] gives "3,7" and null gives an empty
        /// string. CombineList is not read here.
        /// </summary>
        public DataItem GetMetaData(List<int> combineTaskIdList) {
            DataItem data = new DataItem();
            data.SetData("ACTIVATE_DEDUPING", ActivateDeduping);
            data.SetData("DEDUPING_KEY", CombineDedupingKey);
            //Priority List:優先結合資料,逗號分隔,依照列表給予資訊保留(負責檢發單)
            StringBuilder priorityList = new StringBuilder();
            if (combineTaskIdList != null) {
                for (int i = 0; i < combineTaskIdList.Count; i++) {
                    int combineTaskId = combineTaskIdList[i];
                    if (i > 0) {
                        priorityList.Append(",");
                    }
                    priorityList.Append(combineTaskId);
                }
            }
            data.SetData("PRIORITY_LIST", priorityList.ToString());
            return data;
        }
    }
}
