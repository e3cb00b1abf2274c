/*
 * Stores a job schedule record whose detailed timing is kept as a JSON string in NSchedule rather
 * than as an object. CreateEmpty embeds a serialized default NormalizeSchedule there, so readers
 * must deserialize NSchedule to reach the timing fields.
 */
using System;
using torsatra.Common.Util;
using Newtonsoft.Json;


namespace torsatra.Common.DTO.Jober.Schedule
{
    [Serializable]
    public class JobSchedule 
    {
        [JsonProperty(PropertyName = "SCH_ID")]
        public int SchId { get; set; }
        [JsonProperty(PropertyName = "IS_ENABLE")]
        public int IsEnable { get; set; }
        [JsonProperty(PropertyName = "SCH_TYPE")]
        public string SchType { get; set; }
        [JsonProperty(PropertyName = "SCH_JSON_DATA")]
        public string NSchedule { get; set; }
        [JsonProperty(PropertyName = "LAST_RUN_TIME")]
        public DateTime LastRunTime { get; set; }


        [JsonProperty(PropertyName = "UPDATE_TIME")]
        public DateTime UpdateTime { get; set; }
        [JsonProperty(PropertyName = "CREATE_TIME")]
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// LastRunTime and UpdateTime start at DateTime.MinValue. CreateTime takes the local clock
        /// at the time of the call, not UTC, and IsEnable starts at 0.
        /// </summary>
        public static JobSchedule CreateEmpty()
        {
            return new JobSchedule()
            {
                SchId = 0,
                IsEnable = 0,
                SchType = "SIMPLE",
                LastRunTime = DateTime.MinValue,
                UpdateTime = DateTime.MinValue,
                CreateTime = DateTime.Now,
                NSchedule = CommonUtil.JsonSerializer(NormalizeSchedule.CreateEmpty()),
            };
        }
    }
}
