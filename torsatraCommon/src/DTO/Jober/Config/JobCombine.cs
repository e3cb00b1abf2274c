/*
 * Holds four integers bound to upper-case JSON keys, namely a row ID, a job ID, a combined job ID
 * and a combine index, with no logic.
 */
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class JobCombine
    {
        [JsonProperty(PropertyName = "ID")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "JOB_ID")]
        public int JobId { get; set; }

        [JsonProperty(PropertyName = "COMBINE_JOB_ID")]
        public int CombineJobId { get; set; }

        [JsonProperty(PropertyName = "COMBINE_INDEX")]
        public int CombineIndex { get; set; }
    }
}
