/*
 * A node in a job's flow tree: ParentId links it to another node, and JobId and SchId tie it to
 * its job and schedule. It also carries the step, execution type, retry and continue settings,
 * status, payload text and four timestamps, all under upper-case JSON keys.
 */
using System;
using Newtonsoft.Json;
namespace torsatra.Common.DTO.Jober.Flow
{
    [Serializable]
    public class FlowNode
    {
        [JsonProperty(PropertyName = "ID")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "JOB_ID")]
        public int JobId { get; set; }

        [JsonProperty(PropertyName = "PARENT_ID")]
        public int ParentId { get; set; }

        [JsonProperty(PropertyName = "SCH_ID")]
        public int SchId { get; set; }

        [JsonProperty(PropertyName = "NODE_NAME")]
        public String NodeName { get; set; }

        [JsonProperty(PropertyName = "NODE_STEP")]
        public String NodeStep { get; set; }

        [JsonProperty(PropertyName = "EXEC_TYPE")]
        public String ExecType { get; set; }

        /// <summary>
        /// IsRetry and IsContinue are strings, not booleans, and CreateEmpty leaves both null.
        /// </summary>
        [JsonProperty(PropertyName = "IS_RETRY")]
        public String IsRetry { get; set; }
        
        [JsonProperty(PropertyName = "IS_CONTINUE")]
        public String IsContinue { get; set; }

        [JsonProperty(PropertyName = "RETRY_URL")]
        public String RetryUrl { get; set; }
        
        [JsonProperty(PropertyName = "NODE_TYPE")]
        public String NodeType { get; set; }

        [JsonProperty(PropertyName = "STATUS")]
        public String Status { get; set; }

        [JsonProperty(PropertyName = "NODE_DATA")]
        public String NodeData { get; set; }

        [JsonProperty(PropertyName = "LAST_INFO")]
        public String LastInfo { get; set; }

        /// <summary>
        /// The four times are non-nullable DateTime values. CreateEmpty does not set them, so they
        /// hold DateTime.MinValue until assigned.
        /// </summary>
        [JsonProperty(PropertyName = "START_TIME")]
        public DateTime StartTime { get; set; }

        [JsonProperty(PropertyName = "FINISH_TIME")]
        public DateTime FinishTime { get; set; }

        [JsonProperty(PropertyName = "UPDATE_TIME")]
        public DateTime UpdateTime { get; set; }

        [JsonProperty(PropertyName = "CREATE_TIME")]
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// Starts at step "Ready" with exec type "BASE". Every other string starts empty except
        /// IsRetry, IsContinue and RetryUrl, which stay null, and SchId stays 0.
        /// </summary>
        public static FlowNode CreateEmpty()
        {
            return new FlowNode
            {
                Id = 0,
                ParentId = 0,
                JobId = 0,
                NodeName = "",
                NodeStep = "Ready",
                ExecType = "BASE",                
                NodeType = "",
                Status = "",
                NodeData = "",
                LastInfo = ""
            };
        }

    }
}
