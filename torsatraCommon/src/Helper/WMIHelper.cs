/*
 * Reads and changes Windows Management Instrumentation (WMI) data on a local or remote host:
 * processor address width, file shares, registry values, class existence and instances. Most
 * public methods come in two forms, one taking an SCCMServer and one taking host, user, password
 * and a Windows-authentication flag, and the first only forwards the server's fields to the
 * second. The share, class and instance methods each open a WMIConnector in a using block, so its
 * connection lasts for that one call. Registry reads go through Connect, which builds a
 * ManagementScope on the StdRegProv class, then read the 32-bit registry view and fall back to the
 * 64-bit view.
 */
using torsatra.Common.I18N;
using torsatra.Common.Model;
using torsatra.Common.Util;
using torsatra.Common.WMI;
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using System.Xml.Xsl;

namespace torsatra.Common.Helper
{
    public static class WMIHelper
    {
        /// <summary>
        /// Returns true when any Win32_Processor instance reports an AddressWidth of 64. Every
        /// instance is visited and logged, so a later "32" cannot reset a true found earlier; an
        /// empty instance list gives false.
        /// </summary>
        public static bool Is64BitOperatingSystem(string serverName, string userName, string password, bool isWindowsAuth)
        {
            using (WMIConnector wmiConnector = new WMIConnector(serverName, userName, password, isWindowsAuth, "\\root\\cimv2"))
            {
                bool result = false;

                IList<Object> wmiInstanceList = wmiConnector.GetWMIInstanceList("Win32_Processor", "AddressWidth");
                foreach (var item in wmiInstanceList)
                {
                    SOLDERALogger.DEFAULT.Info(string.Format(Resource.CPUAddressWidthInfo, wmiInstanceList.IndexOf(item), item, serverName));
                    // Each value is formatted with "{0}" so the comparison works whatever boxed
                    // numeric type WMI returns, and a null value formats as an empty string, which
                    // is not "64".
                    if (string.Format("{0}", item) == "64") //for 64bit, get is "64" for 32bit, get is "32"
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        public static void RemoveSharedFolder(string server, string username, string password, bool isWindowsAuth, string name)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The single condition Name = name narrows removal to shares with exactly that share
            // name in root\cimv2.
            param["Name"] = name;

            RemoveWMIInstance(server, username, password, isWindowsAuth, "\\root\\cimv2", "Win32_Share", param);
        }

        public static void RemoveSharedFolder(SCCMServer sccmServer, string name)
        {
            WMIHelper.RemoveSharedFolder(sccmServer.IPAddress, sccmServer.UserName, sccmServer.UserPassword, sccmServer.WindowsAuthentication, name);
        }

        public static string CreateSharedFolder(SCCMServer sccmServer, string name, string path, string description)
        {
            return WMIHelper.CreateSharedFolder(sccmServer.IPAddress, sccmServer.UserName, sccmServer.UserPassword, sccmServer.WindowsAuthentication, name, path, description);
        }

        public static string CreateSharedFolder(string server, string username, string password, bool isWindowsAuth, string name, string path, string description)
        {
            using (WMIConnector wmiConnector = new WMIConnector(server, username, password, isWindowsAuth, "\\root\\cimv2"))
            {
                ManagementClass wmiClass = wmiConnector.GetClass("Win32_Share");

                ManagementBaseObject mboIn = wmiClass.GetMethodParameters("Create");
                // In Win32_Share.Create, Type 0 asks for a disk drive share.
                mboIn["Type"] = 0;
                mboIn["Path"] = path;
                mboIn["Description"] = description;
                mboIn["Name"] = name;

                ManagementBaseObject result = wmiClass.InvokeMethod("Create", mboIn, null);

                // Create reports success as ReturnValue 0; a null result or any other code counts
                // as a failure here.
                bool ret = ((result != null) && ((UInt32)result.Properties["ReturnValue"].Value == 0));

                // The current share names are read after the call so a failed Create is still
                // accepted when a share with this name is already present, for example one left by
                // an earlier run.
                IList<Object> wmiInstanceList = wmiConnector.GetWMIInstanceList("Win32_Share", "Name");

                // Contains compares each listed object with the string by Equals, so the match is
                // exact and case-sensitive.
                if (!ret && !wmiInstanceList.Contains(name))
                {
                    throw new Exception(String.Format("Failed to create shared folder [{0}]", path));
                }
            }

            return String.Format("\\\\{0}\\{1}", server, name);
        }


        public static bool ObjectExists(SCCMServer server, string path, string className)
        {
            return WMIHelper.ObjectExists(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, path, className);
        }

        public static bool ObjectExists(string serverName, string userName, string password, bool isWindowsAuth, string path, string className)
        {
            using (WMIConnector wmiConnector = new WMIConnector(serverName, userName, password, isWindowsAuth, path))
            {
                bool isObjectExists = wmiConnector.IsClass(className); ;
                SOLDERALogger.DEFAULT.Info(string.Format(Resource.WMIClassExistingInfo, path, className, isObjectExists, serverName));

                return isObjectExists;
            }
        }

        /// <summary>
        /// Connection timeout, in seconds, applied by Connect only when it passes explicit
        /// ConnectionOptions.
        /// </summary>
        private static readonly int WMITimeoutSeconds = 10;

        /// <summary>
        /// Values are the predefined registry hive handles that StdRegProv expects in its hDefKey
        /// parameter.
        /// </summary>
        public enum BaseKey : uint
        {
            HKEY_CLASSES_ROOT = 0x80000000,
            HKEY_CURRENT_USER = 0x80000001,
            HKEY_LOCAL_MACHINE = 0x80000002,
            HKEY_USERS = 0x80000003,
            HKEY_CURRENT_CONFIG = 0x80000005,
        }

        /// <summary>
        /// Order matters: BINARY is 0, and GetPropertyValue tests valueType == 0 to send BINARY
        /// reads to the uValue output.
        /// </summary>
        public enum ValueType
        {
            BINARY,
            DWORD,
            EXPANDED_STRING,
            MULTI_STRING,
            STRING
        }

        public static string GetValue(SCCMServer server, BaseKey baseKey, string key, string valueName, ValueType valueType)
        {
            return GetValue(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, baseKey, key, valueName, valueType);
        }

        /// <summary>
        /// Opens a scope on root\DEFAULT:StdRegProv of Host. Local hosts connect as "." without
        /// credentials; Windows authentication or a host name equal to this machine's DNS name use
        /// default options and the current identity; any other host uses the given credentials with
        /// the 10-second timeout.
        /// </summary>
        public static ManagementScope Connect(string WMIUser, string Password, string Host, bool isWinAuth)
        {
            // An empty user name means the caller's own identity, so both credentials become null.
            if (WMIUser == "")
            {
                WMIUser = null;
                Password = null;
            }

            // Credentials are dropped for the local machine because the local connection runs
            // under the current user.
            if (NetworkUtil.IsLocalHost(Host))
            {
                Host = ".";
                WMIUser = null;
                Password = null;
            }

            ConnectionOptions connOptions = new ConnectionOptions();
            connOptions.Impersonation = ImpersonationLevel.Impersonate;
            connOptions.Authentication = AuthenticationLevel.Default;
            connOptions.EnablePrivileges = true;
            connOptions.Timeout = new TimeSpan(0, 0, WMITimeoutSeconds);
            connOptions.Username = WMIUser;
            connOptions.Password = Password;

            string path = string.Format(@"\\{0}\root\DEFAULT:StdRegProv", Host);
            ManagementPath connectionPath = new ManagementPath(path);
            ManagementScope connectionScope = null;
            // The DNS name comparison is case-insensitive through ToUpper, so "myhost" matches
            // "MYHOST".
            if (System.Net.Dns.GetHostName().ToUpper() == Host.ToUpper() || NetworkUtil.IsLocalHost(Host) || isWinAuth)
            {
                connectionScope = new ManagementScope(connectionPath);
            }
            else
            {
                connectionScope = new ManagementScope(connectionPath, connOptions);
            }

            try
            {
                connectionScope.Connect();
            }
            catch (Exception e)
            {
                // One retry without credentials is made only for this exact message text; any
                // other failure is rethrown to the caller.
                if (e.Message == "User credentials cannot be used for local connections ")
                {
                    connectionScope.Options.Username = null;
                    connectionScope.Options.Password = null;
                    connectionScope.Connect();
                }
                else
                {
                    throw e;
                }
            }

            return connectionScope;
        }

        /// <summary>
        /// Reads a registry value on the local machine with the current user's identity.
        /// </summary>
        public static string GetValue(BaseKey baseKey, string key, string valueName, ValueType valueType)
        {
            ManagementScope connectionScope = Connect(null, null, "localhost", true);
            return GetValue(connectionScope, baseKey, key, valueName, valueType);
        }

        /// <summary>
        /// Tries the 32-bit registry view first and only asks the 64-bit view when that result is
        /// null, empty or whitespace. A value that exists but is blank therefore also leads to a
        /// second read.
        /// </summary>
        public static string GetValue(ManagementScope connectionScope, BaseKey baseKey, string key, string valueName, ValueType valueType)
        {

            string result = Get32Value(connectionScope, baseKey, key, valueName, valueType);
            if (string.IsNullOrWhiteSpace(result))
            {
                SOLDERALogger.SETUP.Debug("read 32bit fail." + key + valueName);

                return Get64Value(connectionScope, baseKey, key, valueName, valueType);
            }
            return result;
        }

        /// <summary>
        /// Calls the StdRegProv getter chosen by valueType, forcing the 32-bit provider through
        /// context values on the scope's options.
        /// </summary>
        private static string Get32Value(ManagementScope connectionScope, BaseKey baseKey, string key, string valueName, ValueType valueType)
        {
            string getMethodName = ConvertGetValueType(valueType);

            string result = string.Empty;

            ManagementClass manageClass = new ManagementClass(connectionScope, new ManagementPath(@"DEFAULT:StdRegProv"), new ObjectGetOptions());

            ManagementBaseObject inParam = manageClass.GetMethodParameters(getMethodName);
            inParam["hDefKey"] = baseKey;
            inParam["sSubKeyName"] = key;
            inParam["sValueName"] = valueName;

            // These context entries are what InvokeMethod below receives, so they choose which
            // registry view the provider reads.
            connectionScope.Options.Context.Add("__ProviderArchitecture", 32);
            connectionScope.Options.Context.Add("__RequiredArchitecture", true);

            // InfiniteTimeout means this call itself sets no time limit.
            ManagementBaseObject exitValue = manageClass.InvokeMethod(getMethodName, inParam, new InvokeMethodOptions(connectionScope.Options.Context, ManagementOptions.InfiniteTimeout));
            result = GetPropertyValue(exitValue, valueType);

            if (string.IsNullOrWhiteSpace(result))
            {
                SOLDERALogger.SETUP.Debug("32 bit error:" + baseKey + "|" + key + "|" + valueName + "|" + valueType);
            }

            return result;
        }

        /// <summary>
        /// Same read as Get32Value, but the context asks the provider for the 64-bit registry view.
        /// </summary>
        private static string Get64Value(ManagementScope connectionScope, BaseKey baseKey, string key, string valueName, ValueType valueType)
        {
            string getMethodName = ConvertGetValueType(valueType);

            ManagementClass manageClass = new ManagementClass(connectionScope, new ManagementPath(@"DEFAULT:StdRegProv"), new ObjectGetOptions());

            ManagementBaseObject inParam = manageClass.GetMethodParameters(getMethodName);
            inParam["hDefKey"] = baseKey;
            inParam["sSubKeyName"] = key;
            inParam["sValueName"] = valueName;

            connectionScope.Options.Context.Add("__ProviderArchitecture", 64);
            connectionScope.Options.Context.Add("__RequiredArchitecture", true);

            ManagementBaseObject exitValue = manageClass.InvokeMethod(getMethodName, inParam, new InvokeMethodOptions(connectionScope.Options.Context, ManagementOptions.InfiniteTimeout));
            string result = GetPropertyValue(exitValue, valueType);
            if (string.IsNullOrWhiteSpace(result))
            {
                SOLDERALogger.SETUP.Debug("64 bit error:" + baseKey + "|" + key + "|" + valueName + "|" + valueType);
            }

            return result;
        }

        /// <summary>
        /// Turns a StdRegProv output object into a string. It gives an empty string on a non-zero
        /// ReturnValue, a null output value, no properties or any exception, which is logged and
        /// not rethrown.
        /// </summary>
        private static string GetPropertyValue(ManagementBaseObject exitValue, ValueType valueType)
        {
            string result = string.Empty;
            if (exitValue == null)
            {
                SOLDERALogger.DEFAULT.Info("Read regedit error: ");
            }
            try
            {
                // An output object with no properties gives an empty string before ReturnValue is
                // read.
                if (exitValue.Properties == null || exitValue.Properties.Count < 1)
                {
                    SOLDERALogger.DEFAULT.Info("Read Properties error: ");
                    return "";
                }
                if (Convert.ToUInt32(exitValue["ReturnValue"]) == 0)
                {
                    // Since BINARY equals 0, both BINARY and DWORD reads take the uValue output,
                    // and the string types take sValue.
                    if (valueType == WMIHelper.ValueType.DWORD || valueType == 0)
                    {
                        object objUvalue = exitValue.Properties["uValue"].Value;
                        if (objUvalue != null)
                        {
                            // Binary data becomes hyphen-separated hex pairs, for example bytes 1,
                            // 10, 255 give "01-0A-FF"; a DWORD becomes its decimal text.
                            result = objUvalue is byte[] ? BitConverter.ToString((byte[])objUvalue) : objUvalue.ToString();
                        }
                        else
                        {
                            SOLDERALogger.SETUP.Debug(string.Format("The value of {0} is null", "uValue"));
                        }
                    }
                    else
                    {
                        object objSvalue = exitValue.Properties["sValue"].Value;
                        if (objSvalue != null)
                        {
                            // A multi-string value is joined with semicolons, for example {"a",
                            // "b"} gives "a;b".
                            result = objSvalue is string[] ? string.Join(";", (string[])objSvalue) : objSvalue.ToString();
                        }
                        else
                        {
                            SOLDERALogger.SETUP.Debug(string.Format("The value of {0} is null", "uValue"));
                        }
                    }
                }
                else
                {
                    SOLDERALogger.SETUP.Debug("ReturnValue is:" + exitValue["ReturnValue"]);
                }
            }
            catch (Exception e)
            {
                SOLDERALogger.SETUP.Debug(string.Format(Resource.WMIHelperReadRegestryError), e);
            }

            return result;
        }

        /// <summary>
        /// Connects with the given credentials, then reads the 32-bit view and falls back to the
        /// 64-bit view through the shared GetValue.
        /// </summary>
        public static string GetValue(string serverName, string userName, string password, bool isWindowsAuth, BaseKey baseKey, string key, string valueName, ValueType valueType)
        {
            ManagementScope connectionScope = Connect(userName, password, serverName, isWindowsAuth);
            return GetValue(connectionScope, baseKey, key, valueName, valueType);
        }

        public static void RemoveWMIInstance(SCCMServer server, string wmiPath, string wmiClass, Dictionary<string, string> wmiCondition)
        {
            RemoveWMIInstance(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, wmiPath, wmiClass, wmiCondition);
        }

        /// <summary>
        /// Collects the paths of every instance of wmiClass that meets wmiCondition, then deletes
        /// them one by one on the same connection; when nothing matches, nothing is removed.
        /// </summary>
        public static void RemoveWMIInstance(string host, string username, string password, bool isWindowsAuth, string wmiPath, string wmiClass, Dictionary<string, string> wmiCondition)
        {
            SOLDERALogger.DEFAULT.Info(string.Format(Resource.WMIHelperRemoveWMIInstanceInfo, wmiPath, wmiClass, host));

            IList<string> wmiPathList = new List<string>();

            using (WMIConnector wmiConnector = new WMIConnector(host, username, password, isWindowsAuth, wmiPath))
            {
                wmiPathList = wmiConnector.GetWMIInstancePathList(wmiClass, wmiCondition);
                foreach (var path in wmiPathList)
                {
                    SOLDERALogger.DEFAULT.Info(string.Format(Resource.WMIHelperRemoveWMIInstancePath, path, host));

                    wmiConnector.RemoveInstance(path);

                    SOLDERALogger.DEFAULT.Info(string.Format(Resource.WMIHelperWMIInstanceRemoved, host));
                }
            }
        }

        public static IList<object> GetWMIInstanceList(SCCMServer server, string wmiPath, string wmiClass, string wmiAttribute, Dictionary<string, string> wmiCondition)
        {
            return GetWMIInstanceList(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, wmiPath, wmiClass, wmiAttribute, wmiCondition);
        }

        /// <summary>
        /// Returns the wmiAttribute values of the instances of wmiClass that meet wmiCondition. The
        /// list built before the using block is replaced by the connector's result.
        /// </summary>
        public static IList<object> GetWMIInstanceList(string host, string username, string password, bool isWindowsAuth, string wmiPath, string wmiClass, string wmiAttribute, Dictionary<string, string> wmiCondition)
        {
            IList<object> wmiInstanceList = new List<object>();

            using (WMIConnector wmiConnector = new WMIConnector(host, username, password, isWindowsAuth, wmiPath))
            {
                wmiInstanceList = wmiConnector.GetWMIInstanceAttributeList(wmiClass, wmiAttribute, wmiCondition);
            }

            return wmiInstanceList;
        }

        public static bool HasInstance(SCCMServer server, string wmiPath, string wmiClass, string wmiAttribute, Dictionary<string, string> wmiCondition)
        {
            return HasInstance(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, wmiPath, wmiClass, wmiAttribute, wmiCondition);
        }

        /// <summary>
        /// True when the filtered query returns at least one attribute value.
        /// </summary>
        public static bool HasInstance(string host, string username, string password, bool isWindowsAuth, string wmiPath, string wmiClass, string wmiAttribute, Dictionary<string, string> wmiCondition)
        {
            IList<object> wmiInstanceList = GetWMIInstanceList(host, username, password, isWindowsAuth, wmiPath, wmiClass, wmiAttribute, wmiCondition);

            if (wmiInstanceList.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Maps a value type to the name of the matching StdRegProv getter method; a value outside
        /// the enum gives an empty string.
        /// </summary>
        public static string ConvertGetValueType(ValueType entry)
        {
            string result = string.Empty;

            switch (entry)
            {
                case ValueType.BINARY:
                    result = "GetBinaryValue";
                    break;
                case ValueType.DWORD:
                    result = "GetDWORDValue";
                    break;
                case ValueType.EXPANDED_STRING:
                    result = "GetExpandedStringValue";
                    break;
                case ValueType.MULTI_STRING:
                    result = "GetMultiStringValue";
                    break;
                case ValueType.STRING:
                    result = "GetStringValue";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Maps a value type to the name of the StdRegProv output parameter that holds the data:
        /// uValue for binary and DWORD, sValue for the string types.
        /// </summary>
        public static string ConvertGetValueOutput(ValueType entry)
        {
            string result = string.Empty;

            switch (entry)
            {
                case ValueType.BINARY:
                    result = "uValue";
                    break;
                case ValueType.DWORD:
                    result = "uValue";
                    break;
                case ValueType.EXPANDED_STRING:
                    result = "sValue";
                    break;
                case ValueType.MULTI_STRING:
                    result = "sValue";
                    break;
                case ValueType.STRING:
                    result = "sValue";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Deletes one WMI class by name in the namespace at path.
        /// </summary>
        public static void RemoveWMIClass(string host, string username, string password, bool isWindowsAuth, string path, string wmiClass)
        {
            using (WMIConnector connector = new WMIConnector(host, username, password, isWindowsAuth, path))
            {
                SOLDERALogger.DEFAULT.Info(string.Format(Resource.WMIHelperRemoveWMIClassInfo, path, wmiClass, host));

                connector.RemoveClass(wmiClass);

                SOLDERALogger.DEFAULT.Info(string.Format(Resource.WMIHelperWMIClassRemoved, host));
            }
        }

        public static void RemoveWMIClass(SCCMServer server, string path, string className)
        {
            WMIHelper.RemoveWMIClass(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, path, className);
        }

        /// <summary>
        /// Deletes every class in path whose name matches the regular expression wmiClassEx. The
        /// names are listed through GetWMIClass on its own connection, then removed on a second
        /// connection.
        /// </summary>
        public static void RemoveWMIClassEx(string host, string username, string password, bool isWindowsAuth, string path, string wmiClassEx)
        {
            SOLDERALogger.DEFAULT.Info(string.Format(Resource.WMIHelperRemoveWMIClassExUnder, wmiClassEx, path, host));

            IList<string> wmiClasses = GetWMIClass(host, username, password, isWindowsAuth, path, wmiClassEx);

            using (WMIConnector connector = new WMIConnector(host, username, password, isWindowsAuth, path))
            {
                foreach (var wmiClass in wmiClasses)
                {
                    SOLDERALogger.DEFAULT.Info(string.Format(Resource.WMIHelperWMIClassExRemoved, wmiClass, host));

                    connector.RemoveClass(wmiClass);
                }
            }
        }

        public static void RemoveWMIClassEx(SCCMServer server, string path, string classNameEx)
        {
            WMIHelper.RemoveWMIClassEx(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, path, classNameEx);
        }

        public static IList<string> GetWMIClass(SCCMServer server, string path, string wmiClassEx)
        {
            return GetWMIClass(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication, path, wmiClassEx);
        }

        /// <summary>
        /// Returns the class names in path that match wmiClassEx as a case-insensitive regular
        /// expression. The pattern is not anchored, so "sms_" matches any class containing "SMS_"
        /// anywhere in its name.
        /// </summary>
        public static IList<string> GetWMIClass(string host, string username, string password, bool isWindowsAuth, string path, string wmiClassEx)
        {
            using (WMIConnector connector = new WMIConnector(host, username, password, isWindowsAuth, path))
            {
                Regex reg = new Regex(wmiClassEx, RegexOptions.IgnoreCase);
                List<string> wmiClassList = connector.GetWMIClassList();
                List<string> wmiClassFilterList = new List<string>();
                foreach (var wmiClass in wmiClassList)
                {
                    if (reg.IsMatch(wmiClass))
                    {
                        wmiClassFilterList.Add(wmiClass);
                    }
                }

                SOLDERALogger.DEFAULT.Info(string.Format(
                                                Resource.WMIHelperWMIClassesMatched,
                                                wmiClassEx,
                                                path, string.Join(", ", wmiClassFilterList),
                                                host));

                return wmiClassFilterList;
            }
        }
    }
}
