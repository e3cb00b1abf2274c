/*
 * Carries SQL Server connection details tagged "MsSqlServer", with two credential pairs: a SQL
 * login and a Windows account. In CreateDACConnection, WindowAuth picks which pair is used, and
 * only the value 1 selects the Windows account with impersonation and integrated security.
 */
using System;

using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.DataSource
{
    [Serializable]
    public class DataSourceMSSQL : BaseDataSource
    {
        /// <summary>
        /// Stays 1433 when neither CreateEmpty nor the JSON input sets the port.
        /// </summary>
        private int _port = 1433;

        public DataSourceMSSQL()
        {
            this.DataBaseType = "MsSqlServer";          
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

        /// <summary>
        /// A short flag, not a bool. CreateEmpty starts it at 0, which selects the SQL login path.
        /// </summary>
        [JsonProperty(PropertyName = "WINDOWS_AUTHENTICATION")]
        public short WindowAuth { get; set; }

        [JsonProperty(PropertyName = "USER_NAME")]
        public string UserName { get; set; }
        
        [Encrypt(RSAType = 1)][JsonProperty(PropertyName = "USER_PASSWORD")]
        public string UserPassword { get; set; }

        [JsonProperty(PropertyName = "WINDOWS_USER_NAME")]
        public string WindowsUserName { get; set; }

        [Encrypt(RSAType = 1)][JsonProperty(PropertyName = "WINDOWS_USER_PASSWORD")]
        public string WindowsUserPassword { get; set; }

        public static DataSourceMSSQL CreateEmpty()
        {
            return new DataSourceMSSQL
            {
               ServerName = "",
               CatalogName = "",
               WindowAuth = 0,
               UserName = "",
               UserPassword = "",
               WindowsUserName = "",
               WindowsUserPassword = ""
            };
        }
    }
}
