/*
 * Describes one configuration file entry by ID, name, display name, discovery source and type
 * strings, bound to upper-case JSON keys; SOLDERADiscCfg keeps a list of these under
 * TORSATRA_CONFIG.
 */
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class NormalizeConfig
    {
        [JsonProperty(PropertyName = "FILE_ID")]
        public int FileId{get;set;}

        [JsonProperty(PropertyName="FILE_NAME")]
        public string FileName{get;set;}

        [JsonProperty(PropertyName = "DISPLAY_NAME")]
        public string DisplayName { get; set; }

        /// <summary>
        /// This holds a single discovery source name as a string, while SOLDERADiscCfg uses
        /// DISC_SOURCE for a list.
        /// </summary>
        [JsonProperty(PropertyName = "DISC_SOURCE")]
        public string DiscSource { get; set; }

        [JsonProperty(PropertyName = "DATABASE_TYPE")]
        public string DatabaseType { get; set; }

        [JsonProperty(PropertyName = "CONFIG_TYPE")]
        public string ConfigType { get; set; }

        /// <summary>
        /// CreateEmpty does not assign this property, so in an empty instance LoadConfig is null
        /// while every other string is empty.
        /// </summary>
        [JsonProperty(PropertyName = "LOAD_CONFIG")]
        public string LoadConfig { get; set; }

        [JsonProperty(PropertyName = "SOURCE_TYPE")]
        public string SourceType { get; set; }

        /// <summary>
        /// An Empty Configuration Value
        /// </summary>
        /// <returns></returns>
        public static NormalizeConfig CreateEmpty()
        {
            // Strings come back empty rather than null, so a string.IsNullOrEmpty test covers both
            // the values from this factory and the null LoadConfig.
            return new NormalizeConfig()
            {
                FileId = 0,
                FileName = "",
                DisplayName = "",
                DiscSource = "",
                DatabaseType = "",
                ConfigType = "",
                SourceType = ""
            };
        }

    }
}
