/*
 * Describes one discovery source as a short name, display texts and an on/off flag, bound to
 * upper-case JSON keys; SOLDERADiscCfg keeps a list of these under DISC_SOURCE.
 */
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class ITDiscoverySource
    {
        [JsonProperty(PropertyName = "SHORT_NAME")]
        public string ShortName{get;set;}

        [JsonProperty(PropertyName = "DISPLAY_SHORT_NAME")]
        public string DisplayShortName { get; set; }

        [JsonProperty(PropertyName = "DISPLAY_NAME")]
        public string DisplayName { get; set; }

        [JsonProperty(PropertyName = "ENABLE")]
        public bool Enable { get; set; }

        /// <summary>
        /// An Empty Configuration Value
        /// </summary>
        /// <returns></returns>
        public static ITDiscoverySource CreateEmpty()
        {
            // Empty strings rather than nulls let callers read the texts without null checks, and
            // the source starts disabled.
            return new ITDiscoverySource()
            {
                ShortName = "",
                DisplayShortName = "",
                DisplayName = "",
                Enable = false
            };
        }

    }
}
