/*
 * Holds report-server settings that are read from and written to JSON under upper-case SSRS_ keys,
 * and CreateEmpty supplies a blank starting instance.
 */
using System;
using Newtonsoft.Json;
namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class SSRSCfg
    {
        /// <summary>
        /// A short flag, not a bool; CreateEmpty starts it at 0.
        /// </summary>
        [JsonProperty(PropertyName = "SSRS_CHECKED_ACTIVE_SSRS")]
        public short CheckedActiveSSRS { get; set; }
        [JsonProperty(PropertyName = "SSRS_REPORT_SERVER_HOST")]
        public string ReportServerHost { get; set; }
        [JsonProperty(PropertyName = "SSRS_DB_INSTANCE")]
        public string DBInstance { get; set; }
        [JsonProperty(PropertyName = "SSRS_FOLDER_PREFIX")]
        public string FolderPrefix { get; set; }
        [JsonProperty(PropertyName = "SSRS_REPORT_LOCATION")]
        public string ReportLocation { get; set; }
        [JsonProperty(PropertyName = "SSRS_WINDOW_USERNAME")]
        public string WindowUserName { get; set; }
        /// <summary>
        /// Only this property carries the Encrypt attribute, and here it has no RSAType argument,
        /// unlike the data source classes.
        /// </summary>
        [Encrypt][JsonProperty(PropertyName = "SSRS_WINDOW_PASSWORD")]
        public string WindowPassword { get; set; }

        /// <summary>
        /// Every string starts empty except DBInstance, which defaults to MSSQLSERVER.
        /// </summary>
        public static SSRSCfg CreateEmpty()
        {
            return new SSRSCfg
            {
                CheckedActiveSSRS = (short)0,
                ReportServerHost = "",
                DBInstance = "MSSQLSERVER",
                FolderPrefix = "",
                ReportLocation = "",
                WindowUserName = "",
                WindowPassword = ""
            };
        }
    }
}
