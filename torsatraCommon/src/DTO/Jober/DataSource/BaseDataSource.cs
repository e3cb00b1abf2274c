/*
 * Builds a Connection from a stored data source description, choosing the connection type and its
 * settings from the DataBaseType string. Each derived class sets that string in its constructor
 * and holds the fields one engine needs. CreateDACConnection switches on the string and casts this
 * to the matching subclass, so the string and the runtime type have to agree. Key names differ by
 * engine: "User ID" for SQL Server, "User Id" for Oracle, and "User" for DB2, Sybase, Postgres and
 * MySQL. Tags with no case here, such as API, XSF, ZIP, CASPERAPI and ILMTAPI, end in
 * NotImplementedException.
 */
using System;
using Newtonsoft.Json;
using torsatra.Common.Model;
namespace torsatra.Common.DTO.Jober.DataSource
{
    [Serializable]
    public class BaseDataSource
    {
        /// <summary>
        /// The discriminator read from DATABASE_TYPE. The switch in CreateDACConnection matches it
        /// ordinally and case-sensitively against the exact strings that the subclass constructors
        /// assign.
        /// </summary>
        [JsonProperty(PropertyName = "DATABASE_TYPE")]
        public string DataBaseType { get; set; }

        public BaseDataSource()
        {
        }

        /// <summary>
        /// Returns a new Connection on each call, and nothing is cached on the data source. A null
        /// or unmatched DataBaseType falls to the default branch and throws.
        /// </summary>
        public Connection CreateDACConnection()
        {
            Connection connection = new Connection();
            switch (this.DataBaseType)
            {
                case "MsSqlServer":
                    {
                        // Direct cast: if DataBaseType says MsSqlServer but the object is a
                        // different class, this throws InvalidCastException instead of returning a
                        // partly filled connection.
                        var ds = (DataSourceMSSQL)this;

                        connection.Type = ConnectionType.MsSqlServer;
                        connection.Settings.Add("Data Source", ds.ServerName);
                        connection.Settings.Add("Initial Catalog", ds.CatalogName);
                        // Only the value 1 turns on Windows authentication; 0 or any other number
                        // takes the SQL login path. With 1, the Windows account is placed on the
                        // connection for impersonation.
                        if (ds.WindowAuth == 1)
                        {
                            connection.Impersonate = true;
                            connection.ConnectAsUser = ds.WindowsUserName;
                            connection.ConnectAsPassword = ds.WindowsUserPassword;
                        }
                        // The same test picks the credential settings. With WindowAuth 1, only
                        // Integrated Security=true is added and UserName/UserPassword are left
                        // out; otherwise User ID and Password are added and the Windows fields are
                        // ignored.
                        if (ds.WindowAuth == 1)
                        {
                            connection.Settings.Add("Integrated Security", "true");
                        }
                        else
                        {
                            connection.Settings.Add("User ID", ds.UserName);
                            connection.Settings.Add("Password", ds.UserPassword);
                        }
                    }
                    break;
                case "Oracle":
                    {
                        var ds = (DataSourceOracle)this;
                        connection.Type = ConnectionType.Oracle;
                        // UseServiceName 1 sends SERVICE_NAME and any other value sends SID, so
                        // exactly one of the two identifiers is added. CreateEmpty defaults this
                        // flag to 1.
                        if (ds.UseServiceName == 1)
                        {
                            connection.Settings.Add("SERVICE_NAME",
                                                    ds.ServiceName);
                        }
                        else
                        {
                            connection.Settings.Add("SID", ds.SID);
                        }

                        connection.Settings.Add("HOST", ds.ServerName);
                        // Port is an int on the subclass and is stored here as text; for example,
                        // the default 1521 becomes "1521".
                        connection.Settings.Add("PORT", ds.Port.ToString());
                        connection.Settings.Add("User Id", ds.UserName);
                        connection.Settings.Add("Password", ds.UserPassword);
                    }
                    break;
                case "DB2":
                    {
                        // DB2, Sybase, Postgres and MySQL share one key set: CATALOG, HOST, PORT,
                        // User and Password.
                        var ds = (DataSourceDB2)this;
                        connection.Type = ConnectionType.DB2;
                        connection.Settings.Add("CATALOG", ds.CatalogName);
                        connection.Settings.Add("HOST", ds.ServerName);
                        connection.Settings.Add("PORT", ds.Port.ToString());
                        connection.Settings.Add("User", ds.UserName);
                        connection.Settings.Add("Password", ds.UserPassword);
                    }
                    break;
                case "Sybase":
                    {
                        var ds = (DataSourceSyBase)this;
                        connection.Type = ConnectionType.Sybase;
                        connection.Settings.Add("CATALOG", ds.CatalogName);
                        connection.Settings.Add("HOST", ds.ServerName);
                        connection.Settings.Add("PORT", ds.Port.ToString());
                        connection.Settings.Add("User", ds.UserName);
                        connection.Settings.Add("Password", ds.UserPassword);
                    }
                    break;
                case "Postgres":
                    {
                        var ds = (DataSourcePostgress)this;
                        connection.Type = ConnectionType.Postgres;
                        connection.Settings.Add("CATALOG", ds.CatalogName);
                        connection.Settings.Add("HOST", ds.ServerName);
                        connection.Settings.Add("PORT", ds.Port.ToString());
                        connection.Settings.Add("User", ds.UserName);
                        connection.Settings.Add("Password", ds.UserPassword);
                    }
                    break;
                case "MySQL":
                    {
                        var ds = (DataSourceMySQL)this;
                        connection.Type = ConnectionType.MySQL;
                        connection.Settings.Add("CATALOG", ds.CatalogName);
                        connection.Settings.Add("HOST", ds.ServerName);
                        connection.Settings.Add("PORT", ds.Port.ToString());
                        connection.Settings.Add("User", ds.UserName);
                        connection.Settings.Add("Password", ds.UserPassword);
                    }
                    break;
                case "Athena":
                    {
                        // Athena has no host or port. It sends database, region, output location
                        // and auth type, then adds credentials only for the matching auth type.
                        var ds = (DataSourceAthena)this;                        
                        connection.Type = ConnectionType.Athena;
                        
                        connection.Settings.Add("Database", ds.Database);
                        connection.Settings.Add("Region", ds.Region);
                        connection.Settings.Add("OutputS3bucketName", ds.OutputS3bucketName);
                        connection.Settings.Add("ApiInAuthType", ds.ApiInAuthType);
                        // The stored string is compared with the enum member name returned by
                        // ToString, e.g. "API_KEY". A value with different casing, or an empty
                        // string, matches neither branch, so only the four settings above are
                        // added.
                        if (ds.ApiInAuthType == APIAuthTypeOptions.API_KEY.ToString())
                        {
                            connection.Settings.Add("ApiInId", ds.ApiInId);
                            connection.Settings.Add("ApiInKey", ds.ApiInKey);
                        }
                        // AD_INTEGRATION adds the five AD_ settings instead of the key pair; one
                        // string cannot satisfy both tests.
                        if (ds.ApiInAuthType == APIAuthTypeOptions.AD_INTEGRATION.ToString())
                        {
                            connection.Settings.Add("AD_Url", ds.AD_Url);
                            connection.Settings.Add("AD_Username", ds.AD_Username);
                            connection.Settings.Add("AD_Password", ds.AD_Password);
                            connection.Settings.Add("AD_RoleARN", ds.AD_RoleARN);
                            connection.Settings.Add("AD_PrincipalARN", ds.AD_PrincipalARN);
                        }
                    }
                    break;
                default:
                    // Reached for every tag without a case, and for a null DataBaseType.
                    throw new NotImplementedException();
            }

            return connection ;
        }
    }
}
