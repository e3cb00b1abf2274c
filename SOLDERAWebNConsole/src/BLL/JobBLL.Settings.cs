using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;
using torsatra.Common.DTO;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.Model;
using torsatra.Common.Util;

namespace SOLDERA.Web.BLL.BLL
{
    /// <summary>
    /// Settings (report server, user console, proxy, console on and off), files on the server,
    /// connection tests, and the identity members that go with them.
    /// </summary>
    public static partial class JobBLL
    {
        /// <summary>How long a connection test waits, in milliseconds.</summary>
        private const int TEST_TIMEOUT = 10000;

        /// <summary>Console setting that holds the user console's address (UpdateUserConsoleUrlSetting).</summary>
        public const string USER_CONSOLE_URL = "USER_CONSOLE_URL";

        /// <summary>Console setting of the PowerPivot workbook option (UpdatePowerPivotConfig).</summary>
        public const string POWER_PIVOT = "POWER_PIVOT";

        /// <summary>The file whose presence switches the console off (DeactivateConsoleHttpModule).</summary>
        private const string DEACTIVATED_FLAG = "App_Data/ConsoleDeactivated.flag";

        #region Settings

        /// <summary>
        /// The report server settings, with the password in clear (blank settings when none are saved).
        /// </summary>
        public static SSRSCfg GetSSRSConfig()
        {
            return ReadSettings(SSRSCfg.CreateEmpty());
        }

        /// <summary>
        /// Saves the report server settings (the password encrypted); "" when saved, else what is wrong.
        /// </summary>
        public static string SaveSSRSConfig(SSRSCfg cfg)
        {
            if (cfg == null)
            {
                return "No report server settings were given.";
            }
            if (cfg.CheckedActiveSSRS == 1 && string.IsNullOrWhiteSpace(cfg.ReportServerHost))
            {
                return "The report server host is required.";
            }
            SaveSettings(cfg);
            return "";
        }

        public static bool IsActiveSSRS()
        {
            return GetSSRSConfig().CheckedActiveSSRS == 1;
        }

        /// <summary>
        /// Tries the report server's web service with the settings' Windows account: "" when it
        /// answers, else the error text.
        /// </summary>
        public static string TestSSRS(SSRSCfg cfg)
        {
            if (cfg == null || string.IsNullOrWhiteSpace(cfg.ReportServerHost))
            {
                return "The report server host is required.";
            }
            try
            {
                ReadSSRS(cfg, "");
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The report folders under the settings' folder prefix, as the report server lists them
        /// (its URL access: rs:Command=ListChildren).
        /// </summary>
        public static List<string> GetSSRSLocation(SSRSCfg cfg)
        {
            if (cfg == null || string.IsNullOrWhiteSpace(cfg.ReportServerHost))
            {
                throw new ArgumentException("The report server host is required.");
            }
            string prefix = "/" + (cfg.FolderPrefix ?? "").Trim().Trim('/');
            string listing = ReadSSRS(cfg, "?" + Uri.EscapeDataString(prefix) + "&rs:Command=ListChildren");
            List<string> folders = new List<string>();
            foreach (Match m in Regex.Matches(listing, @"\?(%2f[^&""]*)&(amp;)?rs:Command=ListChildren", RegexOptions.IgnoreCase))
            {
                string folder = Uri.UnescapeDataString(m.Groups[1].Value);
                if (folder != prefix && !folders.Contains(folder))
                {
                    folders.Add(folder);
                }
            }
            return folders;
        }

        /// <summary>
        /// The report portal's address of the reports' folder; "" while the report server is off.
        /// </summary>
        public static string GetNormalizeSSRSURL()
        {
            SSRSCfg cfg = GetSSRSConfig();
            if (cfg.CheckedActiveSSRS != 1 || string.IsNullOrWhiteSpace(cfg.ReportServerHost))
            {
                return "";
            }
            string location = (cfg.ReportLocation ?? "").Trim().Trim('/');
            return string.Format("http://{0}/Reports{1}/browse/{2}", cfg.ReportServerHost.Trim(), InstanceSuffix(cfg), location);
        }

        /// <summary>
        /// The user console (analyze) settings, with the password in clear.
        /// </summary>
        public static NormalizeBICfg GetNormalizeBIConfig()
        {
            return ReadSettings(NormalizeBICfg.CreateEmpty());
        }

        /// <summary>
        /// Saves the user console settings (the password encrypted); "" when saved, else what is wrong.
        /// </summary>
        public static string SaveNormalizeBIConfig(NormalizeBICfg cfg)
        {
            if (cfg == null)
            {
                return "No user console settings were given.";
            }
            if (cfg.CheckedAutoPopuBI == 1 && string.IsNullOrWhiteSpace(cfg.BIServerUrl))
            {
                return "The user console server is required.";
            }
            if (cfg.BIServerPort < 0 || cfg.BIServerPort > 65535)
            {
                return string.Format("The port {0} is not valid.", cfg.BIServerPort);
            }
            SaveSettings(cfg);
            return "";
        }

        public static bool IsActiveNormalizeBI()
        {
            return GetNormalizeBIConfig().CheckedAutoPopuBI == 1;
        }

        /// <summary>
        /// The Normalize service opens a connection to the user console server: "" when it opens,
        /// else the error text.
        /// </summary>
        public static string TestNBIConnection(NormalizeBICfg cfg)
        {
            if (cfg == null || string.IsNullOrWhiteSpace(cfg.BIServerUrl))
            {
                return "The user console server is required.";
            }
            return ServiceLocator.Instance.ConfigurationService.TestConnection(cfg.BIServerUrl.Trim(), cfg.BIServerPort > 0 ? cfg.BIServerPort : 80, TEST_TIMEOUT);
        }

        /// <summary>
        /// The user console's page of a process's results; "" while the user console is off.
        /// </summary>
        public static string GetNormalizeBIURLByJobId(int jobId)
        {
            string root = UserConsoleRoot();
            return root == "" ? "" : root + "?processId=" + jobId;
        }

        /// <summary>
        /// The user console's page of an inventory's results; "" while the user console is off.
        /// </summary>
        public static string GetNormalizeBIURLByInvId(int invId)
        {
            string root = UserConsoleRoot();
            return root == "" ? "" : root + "?inventoryId=" + invId;
        }

        /// <summary>
        /// The address the user console gave (AdminConsoleService), else its server and port.
        /// </summary>
        private static string UserConsoleRoot()
        {
            NormalizeBICfg cfg = GetNormalizeBIConfig();
            if (cfg.CheckedAutoPopuBI != 1)
            {
                return "";
            }
            string url = GetConsoleNormConfig().GetStrValueByKey(USER_CONSOLE_URL);
            if (!string.IsNullOrEmpty(url))
            {
                return url.EndsWith("/") ? url : url + "/";
            }
            if (string.IsNullOrWhiteSpace(cfg.BIServerUrl))
            {
                return "";
            }
            return string.Format("http://{0}:{1}/", cfg.BIServerUrl.Trim(), cfg.BIServerPort > 0 ? cfg.BIServerPort : 80);
        }

        /// <summary>
        /// The proxy settings, with the password in clear.
        /// </summary>
        public static ProxyCfg GetProxyConfig()
        {
            return ReadSettings(new ProxyCfg { ScriptFilePath = "", ServerAddress = "", Username = "", Password = "", Domain = "" });
        }

        /// <summary>
        /// Saves the proxy settings (the password encrypted); "" when saved, else what is wrong.
        /// </summary>
        public static string SaveProxyConfig(ProxyCfg cfg)
        {
            if (cfg == null)
            {
                return "No proxy settings were given.";
            }
            if (cfg.IsScriptProxy == 1 && string.IsNullOrWhiteSpace(cfg.ScriptFilePath))
            {
                return "The proxy script address is required.";
            }
            if (cfg.IsProxyServer == 1 && string.IsNullOrWhiteSpace(cfg.ServerAddress))
            {
                return "The proxy server address is required.";
            }
            if (cfg.IsProxyServer == 1 && (cfg.Port <= 0 || cfg.Port > 65535))
            {
                return string.Format("The port {0} is not valid.", cfg.Port);
            }
            SaveSettings(cfg);
            return "";
        }

        /// <summary>
        /// Reads the proxy script (PAC file): "" when it holds FindProxyForURL, else what is wrong.
        /// </summary>
        public static string TestConnectScriptProxy(ProxyCfg cfg)
        {
            if (cfg == null || string.IsNullOrWhiteSpace(cfg.ScriptFilePath))
            {
                return "The proxy script address is required.";
            }
            try
            {
                string script;
                using (WebClient client = new WebClient())
                {
                    script = client.DownloadString(cfg.ScriptFilePath.Trim());
                }
                return script.Contains("FindProxyForURL") ? "" : string.Format("[{0}] is not a proxy script: it holds no FindProxyForURL.", cfg.ScriptFilePath);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Asks the catalog web site's test address through the proxy server: "" when it answers,
        /// else the error text.
        /// </summary>
        public static string TestConnectServerProxy(ProxyCfg cfg)
        {
            if (cfg == null || string.IsNullOrWhiteSpace(cfg.ServerAddress))
            {
                return "The proxy server address is required.";
            }
            try
            {
                // The framework sends requests for local addresses past any proxy, so the proxy
                // server itself is reached first.
                using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient())
                {
                    if (!client.ConnectAsync(cfg.ServerAddress.Trim(), cfg.Port).Wait(TEST_TIMEOUT))
                    {
                        return string.Format("Connecting to the proxy server {0}:{1} timed out.", cfg.ServerAddress, cfg.Port);
                    }
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CatalogUrl(GetConsoleNormConfig(), "TECHNOPEDIA_TEST"));
                request.Timeout = TEST_TIMEOUT;
                request.Proxy = CreateProxy(cfg);
                using (request.GetResponse())
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                return ex.GetBaseException().Message;
            }
        }

        /// <summary>
        /// The proxy of the settings, or null when no proxy server is set.
        /// </summary>
        private static IWebProxy CreateProxy(ProxyCfg cfg)
        {
            if (cfg == null || cfg.IsProxyServer != 1 || string.IsNullOrWhiteSpace(cfg.ServerAddress))
            {
                return null;
            }
            WebProxy proxy = new WebProxy(cfg.ServerAddress.Trim(), cfg.Port);
            if (cfg.IsCredential == 1)
            {
                proxy.Credentials = new NetworkCredential(cfg.Username, PlainText(cfg.Password), cfg.Domain ?? "");
            }
            return proxy;
        }

        /// <summary>
        /// Sets the PowerPivot workbook option (1 on, 0 off) of the console.
        /// </summary>
        public static void UpdatePowerPivotConfig(int powerPivot)
        {
            SetConsoleSetting(POWER_PIVOT, powerPivot == 1 ? 1 : 0);
        }

        /// <summary>
        /// Keeps the address the user console gives (an http or https URL, or "" to forget it).
        /// </summary>
        public static void UpdateUserConsoleUrlSetting(string userConsoleUrl)
        {
            string url = (userConsoleUrl ?? "").Trim();
            Uri uri;
            if (url != "" && !(Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)))
            {
                throw new ArgumentException(string.Format("[{0}] is not an http or https address.", url));
            }
            SetConsoleSetting(USER_CONSOLE_URL, url);
        }

        /// <summary>
        /// Switches the console back on: pages answer again.
        /// </summary>
        public static void ActivateNormalizeConsole()
        {
            string flag = DeactivatedFlagPath();
            if (File.Exists(flag))
            {
                File.Delete(flag);
            }
        }

        /// <summary>
        /// Switches the console off: DeactivateConsoleHttpModule sends every page to
        /// Deactivate/DeactivateConsole.aspx (services and downloads still answer).
        /// </summary>
        public static void DeactivateNormalizeConsole()
        {
            File.WriteAllText(DeactivatedFlagPath(), DateTime.Now.ToString("u"));
        }

        public static bool IsNormalizeConsoleDeactivated()
        {
            return File.Exists(DeactivatedFlagPath());
        }

        private static string DeactivatedFlagPath()
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, DEACTIVATED_FLAG);
        }

        /// <summary>
        /// A settings object from the console's settings: the keys of its JSON names that are
        /// saved, over the given blank one; [Encrypt] passwords come back in clear.
        /// </summary>
        private static T ReadSettings<T>(T blank)
        {
            JObject json = JObject.FromObject(blank);
            DataItem config = GetConsoleNormConfig();
            foreach (JProperty property in json.Properties().ToList())
            {
                object value = config.GetObjValueByKey(property.Name);
                if (value != null && Convert.ToString(value) != "")
                {
                    property.Value = JToken.FromObject(value);
                }
            }
            T cfg = json.ToObject<T>();
            foreach (PropertyInfo property in EncryptedProperties(typeof(T)))
            {
                property.SetValue(cfg, PlainText((string)property.GetValue(cfg, null)), null);
            }
            return cfg;
        }

        /// <summary>
        /// Stores each value of the settings object under its JSON name in the console's settings,
        /// [Encrypt] passwords encrypted (whether they came in clear or encrypted).
        /// </summary>
        private static void SaveSettings<T>(T cfg)
        {
            T copy = CommonUtil.JsonDeserialize<T>(CommonUtil.JsonSerializer(cfg));
            foreach (PropertyInfo property in EncryptedProperties(typeof(T)))
            {
                property.SetValue(copy, PlainText((string)property.GetValue(copy, null)), null);
            }
            EncryptUtil.EncryptObject(copy);
            DataItem values = new DataItem();
            foreach (JProperty property in JObject.FromObject(copy).Properties())
            {
                JValue value = property.Value as JValue;
                values.SetData(property.Name, value == null || value.Value == null ? "" : value.Value);
            }
            ServiceLocator.Instance.ConfigurationService.UpdateConsoleNormConfig(values);
        }

        private static void SetConsoleSetting(string key, object value)
        {
            DataItem values = new DataItem();
            values.SetData(key, value);
            ServiceLocator.Instance.ConfigurationService.UpdateConsoleNormConfig(values);
        }

        private static IEnumerable<PropertyInfo> EncryptedProperties(Type type)
        {
            return type.GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite
                && Attribute.IsDefined(p, typeof(EncryptAttribute)));
        }

        /// <summary>
        /// A password in clear, whether it is given in clear or encrypted by EncryptUtil (RSA or
        /// AES, as EncryptObject and EncryptPassword make it).
        /// </summary>
        private static string PlainText(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            string aes = EncryptUtil.SafeDecode(value);
            if (aes != value)
            {
                return aes;
            }
            // EncryptionProcessor's RSA cipher is base64 blocks each ended by a comma.
            return value.EndsWith(",") ? EncryptUtil.SafeRSADecode(value) : value;
        }

        /// <summary>
        /// The report server's web service address ("ReportServer", or "ReportServer_INSTANCE" for
        /// a named instance) plus query, read with the settings' Windows account.
        /// </summary>
        private static string ReadSSRS(SSRSCfg cfg, string query)
        {
            string url = string.Format("http://{0}/ReportServer{1}{2}", cfg.ReportServerHost.Trim(), InstanceSuffix(cfg), query);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = TEST_TIMEOUT;
            if (string.IsNullOrWhiteSpace(cfg.WindowUserName))
            {
                request.UseDefaultCredentials = true;
            }
            else
            {
                string domain, user;
                bool isLocal;
                StringUtil.ParseLogonUser(cfg.WindowUserName.Trim(), out domain, out user, out isLocal);
                request.Credentials = new NetworkCredential(user, PlainText(cfg.WindowPassword), isLocal ? "" : domain);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private static string InstanceSuffix(SSRSCfg cfg)
        {
            string instance = (cfg.DBInstance ?? "").Trim();
            return instance == "" || instance.Equals("MSSQLSERVER", StringComparison.OrdinalIgnoreCase) ? "" : "_" + instance;
        }

        #endregion

        #region Files on the server

        public static bool IfExistsFolderAtServer(string folderPath)
        {
            return !string.IsNullOrWhiteSpace(folderPath) && Directory.Exists(folderPath.Trim());
        }

        public static bool IfExistsFileAtServer(string filePath)
        {
            return !string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath.Trim());
        }

        /// <summary>
        /// True when the path is a full path on the server whose folder exists (a file can be
        /// written there).
        /// </summary>
        public static bool CheckServerPath(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || filePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            string path = filePath.Trim();
            if (!Path.IsPathRooted(path))
            {
                return false;
            }
            return Directory.Exists(path) || Directory.Exists(Path.GetDirectoryName(path) ?? "");
        }

        /// <summary>
        /// The free bytes of the disk that holds the path (0 when the path does not exist).
        /// </summary>
        public static long GetDiskSpace(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !(Directory.Exists(path) || File.Exists(path)))
            {
                return 0;
            }
            string full = Path.GetFullPath(path.Trim());
            DriveInfo drive = DriveInfo.GetDrives()
                .Where(d => full.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault();
            return drive == null ? 0 : drive.AvailableFreeSpace;
        }

        /// <summary>
        /// Whether the file can be reached as the given account (a shared path): "" when it can,
        /// else why not.
        /// </summary>
        public static string TrySharedPath(string filePath, string userName, string userPwd)
        {
            return TryShared(filePath, userName, userPwd, false);
        }

        /// <summary>
        /// Whether the folder can be reached as the given account (a shared folder): "" when it
        /// can, else why not.
        /// </summary>
        public static string TrySharedFolder(string folderPath, string userName, string userPwd)
        {
            return TryShared(folderPath, userName, userPwd, true);
        }

        private static string TryShared(string path, string userName, string userPwd, bool isFolder)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return "The path is empty.";
            }
            try
            {
                using (Impersonation impersonation = new Impersonation())
                {
                    if (!string.IsNullOrWhiteSpace(userName))
                    {
                        impersonation.Impersonate(userName.Trim(), PlainText(userPwd));
                    }
                    bool found = isFolder ? Directory.Exists(path.Trim()) : File.Exists(path.Trim());
                    return found ? "" : string.Format("The {0} [{1}] can't be found.", isFolder ? "folder" : "file", path);
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The discovery password key pairs (kp.json): index, time stamp and public key of each,
        /// as JSON; the private keys stay on the server.
        /// </summary>
        public static string GetKPFiles()
        {
            DPKeyProvider provider = DPKeyProvider.Instance;
            provider.Init();
            return CommonUtil.JsonSerializer(provider.Keys.Select(k => new { k.Idx, k.TimeStamp, k.PublicKey }).ToList());
        }

        #endregion

        #region Connection tests

        /// <summary>
        /// The Normalize service opens a connection to the data source's database server (the
        /// source is the JSON of a BaseDataSource subclass, told by DATABASE_TYPE): "" when it
        /// opens, else the error text.
        /// </summary>
        public static string TestDBConnection(string jsonBaseDataSource)
        {
            BaseDataSource source = CommonUtil.JsonDeserialize<BaseDataSource>(jsonBaseDataSource);
            if (source == null || string.IsNullOrEmpty(source.DataBaseType))
            {
                return "The data source has no DATABASE_TYPE.";
            }
            Dictionary<string, Type> types = new Dictionary<string, Type>
            {
                { "MsSqlServer", typeof(DataSourceMSSQL) }, { "Oracle", typeof(DataSourceOracle) },
                { "DB2", typeof(DataSourceDB2) }, { "Sybase", typeof(DataSourceSyBase) },
                { "Postgres", typeof(DataSourcePostgress) }, { "MySQL", typeof(DataSourceMySQL) }
            };
            Type type;
            if (!types.TryGetValue(source.DataBaseType, out type))
            {
                return string.Format("Data sources of type {0} have no database server to connect to.", source.DataBaseType);
            }
            source = (BaseDataSource)Newtonsoft.Json.JsonConvert.DeserializeObject(jsonBaseDataSource, type);
            if (source is DataSourceMSSQL)
            {
                return TestNCMConnection((DataSourceMSSQL)source);
            }
            Connection connection = source.CreateDACConnection();
            string host, port;
            connection.Settings.TryGetValue("HOST", out host);
            connection.Settings.TryGetValue("PORT", out port);
            return ServiceLocator.Instance.ConfigurationService.TestConnection(host, CommonUtil.GetObjTranNull<int>(port), TEST_TIMEOUT);
        }

        /// <summary>
        /// The Normalize service opens a connection to the SQL Server (SERVER_NAME "host",
        /// "host\instance" or "host,port"; else PORT): "" when it opens, else the error text.
        /// </summary>
        public static string TestNCMConnection(DataSourceMSSQL mssql)
        {
            if (mssql == null || string.IsNullOrWhiteSpace(mssql.ServerName))
            {
                return "The server name is empty.";
            }
            string host = mssql.ServerName.Trim();
            int port = mssql.Port;
            int comma = host.IndexOf(',');
            if (comma >= 0)
            {
                port = CommonUtil.GetObjTranNull<int>(host.Substring(comma + 1).Trim());
                host = host.Substring(0, comma);
            }
            int slash = host.IndexOf('\\');
            if (slash >= 0)
            {
                host = host.Substring(0, slash);
            }
            return ServiceLocator.Instance.ConfigurationService.TestConnection(host, port, TEST_TIMEOUT);
        }

        /// <summary>
        /// The Normalize service asks the API's address with the account (the password in clear or
        /// encrypted): "" when it answers, else the error text. isScopeApp (a ServiceNow scoped
        /// application) does not change the address asked.
        /// </summary>
        public static string TestAPIConnection(string url, string userName, string userPwd, int isScopeApp)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return "The API address is empty.";
            }
            return ServiceLocator.Instance.ConfigurationService.TestHttp(url.Trim(), userName, PlainText(userPwd), TEST_TIMEOUT);
        }

        /// <summary>
        /// True when the Normalize service answers.
        /// </summary>
        public static bool TestServiceConnect()
        {
            try
            {
                GetNormalizeVersion();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Identity and licence

        /// <summary>
        /// True when the registered key is a valid trial key.
        /// </summary>
        public static bool IsTrialLicense()
        {
            return LicenseBLL.IsTrialKey();
        }

        /// <summary>
        /// The password encrypted as the console keeps passwords (EncryptUtil's AES).
        /// </summary>
        public static string EncryptPassword(string password)
        {
            return EncryptUtil.SafeEncode(password);
        }

        /// <summary>
        /// Asks the Normalize service to shrink its SQL Server database's log file: "" when the
        /// request is recorded, else why not (the database is not SQL Server).
        /// </summary>
        public static string ShrinkSqlSvrLogFile()
        {
            NDBDatabasetype type = ServiceLocator.Instance.ConfigurationService.GetNormConfig().Instance.Normalize.DatabaseType;
            if (type != NDBDatabasetype.SQLEXPRESS && type != NDBDatabasetype.EXISTING_MSSQL)
            {
                return string.Format("The Normalize database is {0}: only a SQL Server log file can be shrunk.", type);
            }
            ServiceLocator.Instance.ConfigurationService.AddShrinkLogRequest(new SOLDERA.Web.Tool.UserSession().UserName);
            return "";
        }

        #endregion
    }
}
