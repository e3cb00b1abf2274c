/*
 * Holds the connection settings for a BI server, with URL, port, user and password bound to
 * upper-case JSON keys that all begin with BI_CONFIG_.
 */
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class NormalizeBICfg
    {
        [JsonProperty(PropertyName = "BI_CONFIG_CHECKED_AUTO_POPU_BI")]
        public short CheckedAutoPopuBI { get; set; }


        [JsonProperty(PropertyName = "BI_CONFIG_NORMALIZE_BI_SERVER_URL")]
        public string BIServerUrl { get; set; }

        [JsonProperty(PropertyName = "BI_CONFIG_NORMALIZE_BI_SERVER_PORT")]
        public int BIServerPort { get; set; }

        [JsonProperty(PropertyName = "BI_CONFIG_BI_USER")]
        public string BIUser { get; set; }

        [JsonProperty(PropertyName = "BI_CONFIG_BI_PASSWORD")]
        [Encrypt(RSAType = KeyTypeADV.RSA1024)]
        public string BIPassword { get; set; }

        /// <summary>
        /// Starts at 0, so a new instance reports HasAnalyze as 0 even before CreateEmpty sets it.
        /// </summary>
        private short _hasAnalyze = 0;

        [JsonProperty(PropertyName = "BI_CONFIG_HAS_ANALYZE")]
        public short HasAnalyze{
            get{
                return _hasAnalyze;
            }
            set{
                _hasAnalyze = value;
            }
        }

        /// <summary>
        /// An Empty Configuration Value
        /// </summary>
        /// <returns></returns>
        public static NormalizeBICfg CreateEmpty()
        {
            // BIServerPort is not assigned here, so it keeps the int default of 0; the strings are
            // set to empty rather than null.
            return new NormalizeBICfg()
            {
                CheckedAutoPopuBI = 0,
                BIServerUrl = "",
                BIUser = "",
                BIPassword = "",
                HasAnalyze = 0
            };
        }

    }
}
