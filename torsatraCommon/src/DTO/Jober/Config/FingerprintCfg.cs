/*
 * Holds the settings for connecting to a server and site. CreateEmpty gives a starting value whose
 * strings are all empty rather than null and whose flag is false.
 */
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class FingerprintCfg
    {
        /// <summary>
        /// SCCM server name
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// None of these properties carry JsonProperty, so their JSON names match the property
        /// names exactly as written.
        /// </summary>
        public string WindowsUserName { get; set; }
        [Encrypt(RSAType = KeyTypeADV.RSA1024)]
        public string WindowsUserPassword { get; set; }
        public string SiteCode { get; set; }
        public string SiteName { get; set; }
        public bool IsMOFUpdated { get; set; }
        public string ConfigurationFilePath { set; get; }

        /// <summary>
        /// An Empty Configuration Value
        /// </summary>
        /// <returns></returns>
        public static FingerprintCfg CreateEmpty()
        {
            return new FingerprintCfg()
            {
                ServerName = "",
                WindowsUserName = "",
                WindowsUserPassword = "",
                SiteCode = "",
                SiteName = "",
                IsMOFUpdated = false,
                ConfigurationFilePath = ""
            };
        }
    }
}
