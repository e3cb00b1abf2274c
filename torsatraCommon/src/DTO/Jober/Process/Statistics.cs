/*
 * Carries statistics for Newtonsoft JSON, and several JSON keys differ from the property names.
 * PublishTime is written as ExtractTime, DistManufacturer as UniqueHostNode, DistSoftware as
 * DuplicateHostNode and DistHardware as Lines. Code that reads the JSON must use those keys, and
 * the three ratio values travel as strings.
 */
using System;
using torsatra.Common.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace torsatra.Common.DTO.Jober.Process
{
    [Serializable]
    public class Statistics
    {
        [JsonProperty(PropertyName = "ExtractTime")]
        public int PublishTime { get; set; }
        [JsonProperty(PropertyName = "SoftwareCoverage")]
        public int SoftwareCoverage { get; set; }
        [JsonProperty(PropertyName = "Tier1Coverage")]
        public int Tier1Coverage { get; set; }
        [JsonProperty(PropertyName = "Tier2Coverage")]
        public int Tier2Coverage { get; set; }

        [JsonProperty(PropertyName = "UniqueHostNode")]
        public int DistManufacturer { get; set; }
        [JsonProperty(PropertyName = "DuplicateHostNode")]
        public int DistSoftware { get; set; }
        /// <summary>
        /// This attribute applies to DistHardware below, across the blank line.
        /// </summary>
        [JsonProperty(PropertyName = "Lines")]

        public int DistHardware { get; set; }

        [JsonProperty(PropertyName = "MfgRatio")]
        public string MfgRatio { get; set; }
        [JsonProperty(PropertyName = "HwRatio")]
        public string HwRatio { get; set; }
        [JsonProperty(PropertyName = "SwRatio")]
        public string SwRatio { get; set; }
    }
}
