/*
 * A log record tied to a flow node, the node that triggered it, a job and a schedule, carrying
 * free text and a creation time under upper-case JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.Flow
{
    [Serializable]
    public  class FlowLog
    {
        [JsonProperty(PropertyName = "ID")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "NODE_ID")]
        public int NodeId { get; set; }

        [JsonProperty(PropertyName = "TRIGGER_NODE_ID")]
        public int TriggerNodeId { get; set; }

        [JsonProperty(PropertyName = "JOB_ID")]
        public int JobId { get; set; }

        [JsonProperty(PropertyName = "SCH_ID")]
        public int SchId { get; set; }

        [JsonProperty(PropertyName = "LOG_INFO")]
        public String LogInfo { get; set; }

        [JsonProperty(PropertyName = "CREATE_TIME")]
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// Gives zero ids, empty text and DateTime.MinValue. The time is set explicitly even though
        /// it equals DateTime's default.
        /// </summary>
        public static FlowLog CreateEmpty()
        {
            return new FlowLog
            {
                Id = 0,
                NodeId = 0,
                TriggerNodeId = 0,
                JobId = 0,
                SchId = 0,
                LogInfo = "",
                CreateTime = DateTime.MinValue
            };
        }
    }
}
