/*
 * Records one tracked user operation, and caps the length of OprData as it is assigned.
 */
using System;
using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.Security
{
    [Serializable]
    public class UserTrack
    {
        private string _oprData;
        [JsonProperty(PropertyName = "ID")]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "LOGIN_NAME")]
        public string LoginName { get; set; }
        [JsonProperty(PropertyName = "OPR_TYPE")]
        public string OprType { get; set; }
        [JsonProperty(PropertyName = "LOG_INFO")]
        public string LogInfo { get; set; }

        [JsonProperty(PropertyName = "OPR_DATA")]
        public string OprData { get
            {
                return _oprData;
            }
            set
            {
                // Values of 2000 characters or more are cut to their first 1999. So a
                // 2000-character string keeps 1999 characters, a 1999-character string is stored
                // whole, and null passes through.
                _oprData = value != null && value.Length>=2000 ? value.Substring(0, 1999) : value;
            }
        }
        [JsonProperty(PropertyName = "CREATE_TIME")]
        public DateTime CreateTime { get; set; }

    }
}
