/*
 * Carries Oracle connection details tagged "Oracle". The server is addressed either by service
 * name or by SID, as chosen by UseServiceName in CreateDACConnection.
 */
using System;

using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.DataSource
{
    [Serializable]
    public class DataSourceOracle : BaseDataSource
    {
        /// <summary>
        /// The 1521 default applies whenever neither CreateEmpty nor JSON input sets PORT.
        /// </summary>
        private int _port = 1521;

        public DataSourceOracle()
        {
            this.DataBaseType = "Oracle";      
        }

        [JsonProperty(PropertyName = "SERVER_NAME")]
        public string ServerName { get; set; }

        /// <summary>
        /// 1 sends ServiceName and any other value sends SID.
        /// </summary>
        [JsonProperty(PropertyName = "USE_SERVICE_NAME")]
        public short UseServiceName { get; set; }

        [JsonProperty(PropertyName = "SERVICE_NAME")]
        public string ServiceName { get; set; }

        [JsonProperty(PropertyName = "SID")]
        public string SID { get; set; }

        [JsonProperty(PropertyName = "PORT")]
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        [JsonProperty(PropertyName = "USER_NAME")]
        public string UserName { get; set; }

        [Encrypt(RSAType = 1)][JsonProperty(PropertyName = "USER_PASSWORD")]
        public string UserPassword { get; set; }

        /// <summary>
        /// Starts in service-name mode (UseServiceName 1); SID is not assigned and stays null.
        /// </summary>
        public static DataSourceOracle CreateEmpty()
        {
            return new DataSourceOracle
            {
                ServerName = "",
                ServiceName = "",
                UseServiceName=1,
                UserName = "",
                UserPassword = ""
            };
        }
    }
}
