/*
 * Carries the DB2 server, port, catalog and login, tagged "DB2", so CreateDACConnection maps it to
 * the CATALOG, HOST, PORT, User and Password settings.
 */
using System;

using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.DataSource
{
    [Serializable]
    public class DataSourceDB2 : BaseDataSource
    {
        /// <summary>
        /// The 50000 default applies to new instances and to JSON input that omits PORT, because
        /// CreateEmpty does not set the port.
        /// </summary>
        private int _port = 50000;

        public DataSourceDB2()
        {
            this.DataBaseType = "DB2";          
        }

        [JsonProperty(PropertyName = "SERVER_NAME")]
        public string ServerName { get; set; }

        [JsonProperty(PropertyName = "PORT")]
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        [JsonProperty(PropertyName = "CATALOG_NAME")]
        public string CatalogName { get; set; }

        [JsonProperty(PropertyName = "USER_NAME")]
        public string UserName { get; set; }

        [Encrypt(RSAType = 1)][JsonProperty(PropertyName = "USER_PASSWORD")]
        public string UserPassword { get; set; }

        public static DataSourceDB2 CreateEmpty()
        {
            return new DataSourceDB2
            {
                ServerName = "",
                CatalogName = "",
                UserName = "",
                UserPassword = ""
            };
        }
    }
}
