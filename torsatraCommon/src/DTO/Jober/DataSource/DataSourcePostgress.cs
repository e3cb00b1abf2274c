/*
 * Carries the Postgres server, port, catalog and login, tagged "Postgres", so CreateDACConnection
 * maps it to the CATALOG, HOST, PORT, User and Password settings.
 */
using System;

using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.DataSource
{
    [Serializable]
    public class DataSourcePostgress : BaseDataSource
    {
        /// <summary>
        /// The 5432 default applies to new instances and to JSON input that omits PORT, because
        /// CreateEmpty does not set the port.
        /// </summary>
        private int _port = 5432;

        public DataSourcePostgress()
        {
            this.DataBaseType = "Postgres";          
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

        public static DataSourcePostgress CreateEmpty()
        {
            return new DataSourcePostgress
            {
                ServerName = "",
                CatalogName = "",
                UserName = "",
                UserPassword = ""
            };
        }
    }
}
