using torsatra.Common.I18N;
using torsatra.Common.Util;
using System;
using System.Management;
using System.Net;

namespace torsatra.Common.Helper
{
    public class WMIRegistryHelper
    {
        private static readonly int WMITimeoutSeconds = 10;

        /// <summary>
        /// Returns true for "64" and also when no processor row is returned. When there are several
        /// processors, the last row decides. Any exception gives false.
        /// </summary>
        private static bool Is64BitOperatingSystem(ConnectionOptions connOptions, string Host, bool isWinAuth)
        {
            try
            {
                string AddressWidth = string.Empty;
                ObjectQuery query = new ObjectQuery("select AddressWidth from Win32_Processor");
                string path = string.Format(@"\\{0}\root\cimv2", Host);
                ManagementPath connectionPath = new ManagementPath(path);
                ManagementScope connectionScope = null;
                // Uses the same rule as Connect: a local host or Windows authentication gives a
                // scope without the supplied options.
                if (Dns.GetHostName().ToUpper() == Host.ToUpper()
                    || NetworkUtil.IsLocalHost(Host)
                    || isWinAuth)
                {
                    connectionScope = new ManagementScope(connectionPath);
                }
                else
                {
                    connectionScope = new ManagementScope(connectionPath, connOptions);
                }
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    connectionScope, query);
                ManagementObjectCollection queryCollection = searcher.Get();
                foreach (ManagementObject m in queryCollection)
                {
                    AddressWidth = m["AddressWidth"].ToString();
                }
                return AddressWidth == "64" || string.IsNullOrEmpty(AddressWidth); //for 64bit, get is "64" for 32bit, get is "32"
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static ManagementScope Connect(string WMIUser, string Password, string Host, bool isWinAuth)
        {
            if (WMIUser == "")
            {
                WMIUser = null;
                Password = null;
            }

            // The local check uses the string comparisons in IsLocalhost below. The scope choice
            // further down uses NetworkUtil.IsLocalHost.
            if (IsLocalhost(Host))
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
            if (Dns.GetHostName().ToUpper() == Host.ToUpper()
                    || NetworkUtil.IsLocalHost(Host)
                    || isWinAuth)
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
                if(e.Message == "User credentials cannot be used for local connections ")
                {
                    connectionScope.Options.Username = null;
                    connectionScope.Options.Password = null;
                    connectionScope.Connect();
                }else{
                    throw e;
                }
            }

            return connectionScope;
        }

        /// <summary>
        /// Tries sValue first and falls back to uValue. A value that neither holds (missing, or a
        /// failed read) throws.
        /// </summary>
        public static string GetValue(ManagementScope connectionScope,
                                      BaseKey baseKey,
                                      string key,
                                      string valueName,
                                      ValueType valueType)
        {
            string getMethodName = ConvertGetValueType(valueType);
            string result = string.Empty;

            bool bit = false;

            //// Get current operation system bit. ie x64 or x86
            bit = Is64BitOperatingSystem(connectionScope.Options, connectionScope.Path.Server, false);

            try
            {
                // Errors from setting the 64-bit context are ignored, and the read goes ahead in
                // the default view.
                if (bit)
                {
                    connectionScope.Options.Context.Add("__ProviderArchitecture", 64);
                    connectionScope.Options.Context.Add("__RequiredArchitecture", true);
                }
            }
            catch (Exception)
            {
            }

            ManagementClass manageClass =
                    new ManagementClass(connectionScope, new ManagementPath(@"DEFAULT:StdRegProv"), new ObjectGetOptions());

            ManagementBaseObject inParam = manageClass.GetMethodParameters(getMethodName);
            inParam["hDefKey"] = baseKey;
            inParam["sSubKeyName"] = key;
            inParam["sValueName"] = valueName;

            ManagementBaseObject exitValue = manageClass.InvokeMethod(getMethodName, inParam, null);
            if (exitValue == null)
            {
                Console.Write("aaa");
            }
            try
            {
                result = ValueToString(exitValue["sValue"]);
            }
            catch
            {
                try
                {

                    // exitValue has already been fetched at this point. These context changes
                    // affect only later calls through this scope, not this result.
                    if (connectionScope.Options.Context["__ProviderArchitecture"] != null)
                    {
                        if (connectionScope.Options.Context["__ProviderArchitecture"].ToString().Trim() == "64")
                        {

                            connectionScope.Options.Context.Add("__ProviderArchitecture", 32);


                        }
                        else
                        {
                            connectionScope.Options.Context.Add("__ProviderArchitecture", bit ? 64 : 32);
                        }
                    }
                    else
                    {
                        connectionScope.Options.Context.Add("__ProviderArchitecture", bit ? 64 : 32);
                    }

                    connectionScope.Options.Context.Add("__RequiredArchitecture", true);
                    result = ValueToString(exitValue["uValue"]);

                }
                catch (ManagementException)
                {
                    // A value that can't be read is an error, not a value.
                    throw;
                }
            }


            return result;
        }

        private static string ValueToString(object value)
        {
            Array array = value as Array;
            if (array == null)
                return value.ToString();
            string[] items = new string[array.Length];
            for (int i = 0; i < array.Length; i++)
                items[i] = Convert.ToString(array.GetValue(i));
            return string.Join(",", items);
        }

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
        /// All comparisons are exact and case-sensitive, so "LOCALHOST" does not match. If the DNS
        /// lookup fails, the machine name is used and no addresses are checked.
        /// </summary>
        private static bool IsLocalhost(string host)
        {
            string localhostName = null;
            IPAddress[] localhostAddress = null;
            try
            {
                localhostName = Dns.GetHostName();
                localhostAddress = Dns.GetHostAddresses(localhostName);
            }
            catch (Exception)
            {
                localhostName = Environment.MachineName;
            }
            if (host == "localhost" || host == "127.0.0.1")
                return true;
            if (localhostName == host)
                return true;
            if (localhostAddress != null)
            {
                foreach (var ip in localhostAddress)
                {
                    if (ip.ToString() == host)
                        return true;
                }
            }
            return false;
        }
    }
}
