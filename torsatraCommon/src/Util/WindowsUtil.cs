/*
 * Windows account helpers for setup code: they check credentials with the Win32 LogonUser call,
 * tell local accounts and hosts from remote ones, resolve account SIDs and their hex forms, decide
 * whether an account has administrator rights, and map a dotted domain prefix in an account name
 * to its NetBIOS name. Logon names are split either by StringUtil.ParseLogonUser or by hand at the
 * first backslash or '@'. Checks that need another account's view run inside an Impersonation
 * block or a NEW_CREDENTIALS logon, so that UserPrincipal.Current and WindowsIdentity.GetCurrent
 * see that account while the block is open. The admin check goes from token roles to a walk of the
 * local Administrators group, comparing SIDs got through impersonation or, failing that, through
 * the WinNT directory provider. The class holds only constants, so no state is shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using torsatra.Common.Component;
using torsatra.Common.I18N;
using SOLDERALog;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.ComponentModel;

namespace torsatra.Common.Util
{
    public class WindowsUtil
    {
        /// <summary>
        /// Win32 logon type codes passed as dwLogonType to LogonUser; the type decides which logon
        /// right the account needs, which is why the methods below retry with a different type when
        /// one is refused.
        /// </summary>
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_LOGON_BATCH = 4;
        private const int LOGON32_LOGON_SERVICE = 5;
        private const int LOGON32_LOGON_UNLOCK = 7;
        private const int LOGON32_LOGON_NETWORK_CLEARTEXT = 8;
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;

        /// <summary>
        /// Provider code passed as dwLogonProvider; every LogonUser call in this class uses it.
        /// </summary>
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// SetLastError = true is what lets callers read the failure reason with
        /// Marshal.GetLastWin32Error right after a false return; on success the logon token is
        /// written into phToken.
        /// </summary>
        [DllImport("ADVAPI32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool LogonUser(
            string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken);

        /// <summary>
        /// Looks the name up in the local machine's account store only, so a domain account that is
        /// not mirrored locally returns false.
        /// </summary>
        public static bool IsLocalUser(string accountName)
        {
            // PrincipalContext (System.DirectoryServices.AccountManagement)
            PrincipalContext principalContext = new PrincipalContext(ContextType.Machine);
            return Principal.FindByIdentity(principalContext, accountName) != null;
        }

        /// <summary>
        /// Compares the host string against loopback spellings, the DNS host name and every address
        /// that name resolves to, in that order, and returns on the first match.
        /// </summary>
        public static bool IsLocalhost(string host)
        {
            string localMachineHostName = null;
            IPAddress[] localMachineHostAddresses = null;
            try
            {
                // If DNS lookup throws, the catch falls back to Environment.MachineName and leaves
                // the address list null, so only the name checks can match.
                localMachineHostName = Dns.GetHostName();
                localMachineHostAddresses = Dns.GetHostAddresses(localMachineHostName);

            }
            catch (Exception)
            {
                localMachineHostName = Environment.MachineName;
            }
            if ("localhost".Equals(host, StringComparison.CurrentCultureIgnoreCase) || host == "127.0.0.1" || host == ".")
            {
                return true;
            }
            else if (string.Equals(localMachineHostName, host, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else if (localMachineHostAddresses != null)
            {
                // Addresses are compared by their ToString form, so "::1" or an IPv4 address
                // matches only when written exactly as the resolver formats it.
                foreach (IPAddress ip in localMachineHostAddresses)
                {
                    if (ip.ToString() == host)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Get SID of computer domain.
        /// </summary>
        /// <returns></returns>
        public static SecurityIdentifier GetComputerDomainSid()
        {
            // Reads objectSid from the directory object of the domain this computer belongs to and
            // turns the raw bytes into a SecurityIdentifier.
            Domain computerDomain = Domain.GetComputerDomain();
            byte[] sidBytes;
            using (var entry = computerDomain.GetDirectoryEntry())
            {
                sidBytes = (byte[])entry.Properties["objectSid"].Value;
            }
            SecurityIdentifier sid = new SecurityIdentifier(sidBytes, 0);
            return sid;
        }

        /// <summary>
        /// Is same SID as computer domain SID.
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool IsEqualComputerDomain(string userName, string password)
        {
            // Checks whether the given account belongs to the same domain as this computer by
            // comparing domain parts of SIDs while running as that account.
            bool isEqual;
            // The domain SID is read before impersonating, so the directory query runs as the
            // calling identity rather than the tested account.
            SecurityIdentifier computerDomainSid = GetComputerDomainSid();
            using (var impersonation = new Impersonation())
            {
                try
                {
                    impersonation.Impersonate(userName, password);
                }
                catch (Exception ex)
                {
                    // Wrapping keeps the logon failure as the inner exception, so callers can tell
                    // a failed impersonation apart from a failed comparison.
                    throw new Exception("Impersonation failed", ex);
                }
                try
                {
                    // IsEqualDomainSid compares only the domain portion, so a user SID ending in
                    // an extra relative ID still matches its domain's SID.
                    isEqual = UserPrincipal.Current.Sid.IsEqualDomainSid(computerDomainSid);
                }
                catch (Exception)
                {
                    // Fallback compares strings: a domain SID of S-1-5-21-A-B-C matches a user SID
                    // of S-1-5-21-A-B-C-1105 because the user string starts with it. GetSid
                    // impersonates again and may fall back to the WinNT lookup.
                    string currentSidStr = GetSid(userName, password);
                    isEqual = currentSidStr.StartsWith(computerDomainSid.ToString());
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Returns whether the password is accepted for the account, trying several LogonUser
        /// forms; exceptions are logged and rethrown.
        /// </summary>
        public static Boolean TestNTAccount(string logon, string password)
        {
            string loginDomain, shortName;
            bool isLocal;
            IntPtr tokenHandle = IntPtr.Zero;
            try
            {
                // Splits the logon into domain and short name and flags whether it names a local
                // account.
                StringUtil.ParseLogonUser(logon, out loginDomain, out shortName, out isLocal);
                bool returnValue = false;

                if (!isLocal)
                {
                    SOLDERALogger.SETUP.DebugFormat(Resource.WindowsUtil_TestNTAccount_The_user__0__is_domain_user_, shortName + "@" + loginDomain);
                    // Domain accounts are tried first as short name plus domain with an
                    // interactive logon.
                    returnValue = LogonUser(shortName, loginDomain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref tokenHandle);
                    if (!returnValue)
                    {
                        // If that fails, the same account is tried as a user@domain principal name
                        // with a null domain, which LogonUser accepts for that form.
                        returnValue = LogonUser(shortName + "@" + loginDomain, null, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref tokenHandle);
                    }
                }
                else
                {
                    SOLDERALogger.SETUP.DebugFormat(Resource.WindowsUtil_TestNTAccount_The_user__0__is_local_user_, shortName + "@" + loginDomain);
                    // Local accounts use a network logon against "." (the local machine), which
                    // needs only the network logon right rather than the interactive one.
                    returnValue = LogonUser(shortName, ".", password, LOGON32_LOGON_NETWORK, LOGON32_PROVIDER_DEFAULT, ref tokenHandle);
                }
                if (!returnValue)
                {
                    // Read at once after the failed call, before anything else can overwrite the
                    // thread's last error.
                    int errorCode = Marshal.GetLastWin32Error();
                    if (errorCode != 1326)//user/PWD not match
                    {
                        //LogonUser using LOGON_NETWORK did NOT fail, try LOGON_NEWCREDENTIALS to workaround Win7-Admin host NOT allow local user to access netwrok of Domain
                        SOLDERALogger.SETUP.DebugFormat("Trying to login again using LOGON32_LOGON_NEW_CREDENTIALS.");
                        // Any failure other than 1326 gets one more try with NEW_CREDENTIALS,
                        // whose logon type does not check the password locally the same way, so
                        // this call's result becomes the answer.
                        returnValue = LogonUser(shortName, loginDomain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref tokenHandle);
                    }
                }

                return returnValue;
            }
            catch (Exception ee)
            {
                SOLDERALogger.SETUP.Error("Test domain account failed.", ee);
                throw;
            }
        }



        /// <summary>
        /// Resolves the account's SID string by impersonating it and reading UserPrincipal.Current;
        /// any failure there is only logged, and the WinNT lookup in GetSid(string) is used
        /// instead.
        /// </summary>
        private static string GetSid(string username, string password)
        {
            string foundSid = string.Empty;
            try
            {
                using (var impersonation = new Impersonation())
                {
                    try
                    {
                        impersonation.Impersonate(username, password);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Impersonation failed", ex);
                    }

                    UserPrincipal currentPincipal = UserPrincipal.Current;
                    foundSid = currentPincipal.Sid.ToString();
                }
            }
            catch (Exception e)
            {
                // Swallowed on purpose so the fallback below always gets a chance; foundSid stays
                // empty in that case.
                SOLDERALogger.SETUP.Debug("", e);
            }

            if (string.IsNullOrWhiteSpace(foundSid))//if impersonate failed, then get sid use NT API
            {
                // This fallback can itself return an empty string when the directory lookup fails.
                foundSid = GetSid(username);
            }
            return foundSid;
        }

        public static string GetHexSid(string username,string password)
        {
            // Result is "0x" followed by the SID's binary form in hex, e.g. a SID whose bytes
            // start 01 05 gives "0x0105...".
            return string.Format("0x{0}", StringToHex(GetSid(username, password)));
        }

        /// <summary>
        /// Convert SID String to HEX
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static string StringToHex(string str)
        {
            // Parses the textual SID and writes its binary form into a buffer sized by
            // BinaryLength; an empty string from GetSid is not a valid SID, so the constructor
            // throws.
            SecurityIdentifier securityIndentifier = new SecurityIdentifier(str);
            byte[] byteArray = new byte[securityIndentifier.BinaryLength];
            securityIndentifier.GetBinaryForm(byteArray, 0);
            string hex = BuildOctString(byteArray);
            return hex;
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, most significant nibble first; { 0x01, 0x0A
        /// } gives "010A".
        /// </summary>
        private static string BuildOctString(byte[] bytes)
        {
            StringBuilder octString = new StringBuilder();
            for (int iter = 0; iter < bytes.Length; iter++)
            {
                octString.Append(bytes[iter].ToString("X2"));
            }
            return octString.ToString();
        }

        /// <summary>
        /// Builds a textual "S-revision-authority-subauthorities" SID from raw SID bytes: byte 0 is
        /// the revision, bytes 1–6 the authority, byte 7 the sub-authority count, and each
        /// sub-authority is four bytes from offset 8.
        /// </summary>
        private static string ConvertByteToStringSid(Byte[] sidBytes)
        {
            StringBuilder strSid = new StringBuilder();
            strSid.Append("S-");
            try
            {
                // Add SID revision.
                strSid.Append(sidBytes[0].ToString());
                // Next six bytes are SID authority value.
                if (sidBytes[6] != 0 || sidBytes[5] != 0)
                {
                    // When byte 5 or 6 is non-zero the authority is written through this hex
                    // format string instead of as a decimal number.
                    string strAuth = String.Format
                        ("0x{0:2x}{1:2x}{2:2x}{3:2x}{4:2x}{5:2x}",
                        (Int16)sidBytes[1],
                        (Int16)sidBytes[2],
                        (Int16)sidBytes[3],
                        (Int16)sidBytes[4],
                        (Int16)sidBytes[5],
                        (Int16)sidBytes[6]);
                    strSid.Append("-");
                    strSid.Append(strAuth);
                }
                else
                {
                    // Otherwise the authority is assembled from bytes 1–4 with byte 1 as the
                    // lowest eight bits, then written in decimal.
                    Int64 iVal = (Int32)(sidBytes[1]) +
                    (Int32)(sidBytes[2] << 8) +
                    (Int32)(sidBytes[3] << 16) +
                    (Int32)(sidBytes[4] << 24);
                    strSid.Append("-");
                    strSid.Append(iVal.ToString());
                }

                // Get sub authority count...
                int iSubCount = Convert.ToInt32(sidBytes[7]);
                // The i-th sub-authority starts at 8 + 4*i, so the third (i = 2) is read from
                // bytes 16–19.
                int iSubAuthOffset = 0;
                // Iterate all sub authorities...
                for (int i = 0; i < iSubCount; i++)
                {
                    iSubAuthOffset = 8 + i * 4;
                    // BitConverter uses the machine's byte order, which is little-endian on
                    // Windows and matches how SID sub-authorities are stored.
                    UInt32 iSubAuth = BitConverter.ToUInt32(sidBytes, iSubAuthOffset);
                    strSid.Append("-");
                    strSid.Append(iSubAuth.ToString());
                }
            }
            catch (Exception ex)
            {
                SOLDERALogger.SETUP.Warn(ex.Message);
                // Any read past the end of a short byte array lands here, and the caller gets an
                // empty string rather than a partial SID.
                return "";
            }
            // Return SID formatted as a String.
            return strSid.ToString();
        }

        /// <summary>
        /// This method will validate the given user in the given domain is having Administrator role.
        /// </summary>
        /// <param name="username">The username with currently logged in user</param>
        /// <param name="password">This is used to impersonate user using windows identity if both are not the same</param>
        /// <returns></returns>
        public static bool IsAdmin(string username, string password)
        {
            // First asks the token of the current or impersonated account whether it holds the
            // administrator role, then falls back to walking the local Administrators group by
            // SID.
            SOLDERALogger.SETUP.DebugFormat("Check if the user is admin: [{0}]", username);

            bool isAdminFlag = false;
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                SOLDERALogger.SETUP.DebugFormat("Current username is:" + identity.Name);
                if (identity.Name.Trim().ToLower().Equals(username.Trim().ToLower()))
                {
                    SOLDERALogger.SETUP.DebugFormat("Current user is same user below");
                    isAdminFlag = IsAdminCurrentUser();
                    SOLDERALogger.SETUP.DebugFormat("Check if current user is admin:" + isAdminFlag.ToString());
                }
                else
                {
                    try
                    {
                        using (var impersonation = new Impersonation())
                        {
                            // An impersonation failure is wrapped and rethrown below, so the
                            // group-walk fallback is not reached in that case.
                            impersonation.Impersonate(username, password);
                            SOLDERALogger.SETUP.DebugFormat("Impersonate successful for the username [{0}]", username);
                            isAdminFlag = IsAdminCurrentUser();
                            SOLDERALogger.SETUP.DebugFormat("Check if current user is admin:" + isAdminFlag.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        SOLDERALogger.SETUP.DebugFormat("Exception found for the user. [{0}]", username);
                        SOLDERALogger.SETUP.Error(e);
                        throw new Exception("Impersonation failed", e);
                    }
                }
                SOLDERALogger.SETUP.DebugFormat("User [{0}] is admin: [{1}]", username, isAdminFlag.ToString());
                // Check if it is in Admin group
                if (isAdminFlag == false)
                {
                    // The group walk runs after the Impersonation block has been disposed, and
                    // impersonates again through GetSid.
                    isAdminFlag = IsAdminGroup(username, password);
                    SOLDERALogger.SETUP.DebugFormat("Check if it is in Admin group: [{0}]", isAdminFlag.ToString());
                }
            }
            catch (Exception ex)
            {
                 SOLDERALogger.SETUP.DebugFormat("Exception found for the user. [{0}]", username);
                SOLDERALogger.SETUP.Error(Resource.WindowsUtil_IsAdmin_Verify_Local_admin_error_, ex);
                // Every failure is logged here and passed on to the caller.
                throw ex;
            }
            return isAdminFlag;
        }

        /// <summary>
        /// Checks the current thread or process token: first the built-in administrator role, then
        /// the group by the name "Administrators".
        /// </summary>
        private static bool IsAdminCurrentUser()
        {
            bool isAdminFlag = false;
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            SOLDERALogger.SETUP.DebugFormat("Check if current user is admin");
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            isAdminFlag = principal.IsInRole(WindowsBuiltInRole.Administrator);
            SOLDERALogger.SETUP.DebugFormat("is current user account [{0}] in role [{1}]: [{2}]", identity.Name, WindowsBuiltInRole.Administrator.ToString(), isAdminFlag);
            try
            {
                if (isAdminFlag == false)
                {
                    // Failure of this name-based check is logged at debug level and leaves the
                    // result false.
                    isAdminFlag = principal.IsInRole("Administrators");
                }
            }
            catch (Exception ex)
            {
                SOLDERALogger.SETUP.Debug("isAdmin = principal.IsInRole(\"Administrators\")", ex);
            }
         
            
            return isAdminFlag;
        }

        /// <summary>
        /// Takes the text before a backslash as the domain (empty when there is none) and tries the
        /// group walk up to twice.
        /// </summary>
        private static bool IsAdminGroup(string username, string password)
        {
            bool isAdminFlag = false;
            
            if (isAdminFlag == false)
            {
                string domain = "";
                if (username.Contains("\\"))
                {
                    string[] strArray = username.Split(System.Convert.ToChar("\\"));
                    domain = strArray[0];
                }

                int tryCount = 0;
                while (tryCount < 2 && isAdminFlag == false)
                {
                    // GetSid is called on each attempt, so a second attempt can get a SID the
                    // first one did not.
                    isAdminFlag = IsAdminRole(domain, GetSid(username,password));
                    tryCount++;
                    // The pause follows every attempt, including a successful one, before the loop
                    // condition is checked.
                    System.Threading.Thread.Sleep(100);
                }
            }
            return isAdminFlag;
        }

        /// <summary>
        /// Rewrites a Windows account name such as "dom.local\svc" to "DOM\svc" by looking up the
        /// NetBIOS name of its domain; names without both a backslash and a dot are returned
        /// unchanged.
        /// </summary>
        public static string GetDBUserWithBIOSName(string dbaUser, string dbaPwd, string dbUser, string dbPwd)
        {
            string domainBIOSName = "";

            if (dbUser.IndexOf("\\") != -1  && dbUser.IndexOf(".") != -1)
            {
                domainBIOSName = GetShortNetBISONameByUsers(dbaUser,dbaPwd,dbUser,dbPwd);
                string[] strArray = dbUser.Split('\\');
                if (!string.IsNullOrEmpty(domainBIOSName))
                {
                    // Only the part right after the first backslash is kept as the user name.
                    dbUser = domainBIOSName + "\\" + strArray[1];
                }
                 
            }
            SOLDERALogger.SETUP.Debug("Windows account name: " + dbUser);
            return dbUser;
        }

        /// <summary>
        /// Finds the NetBIOS name of the database account's domain, first with the database
        /// account's own credentials, then with the admin account's if both names carry the same
        /// domain prefix.
        /// </summary>
        private static string GetShortNetBISONameByUsers(string dbaUser, string dbaPwd, string dbUser, string dbPwd)
        {
            string dbaDomainName = GetDomainName(dbaUser);
            string dbDomainName = GetDomainName(dbUser);
            if (string.IsNullOrEmpty(dbDomainName))
            {
                return "";
            }

            // With no admin account, its domain is set to the database domain so the comparison
            // below succeeds; the second lookup then runs with the empty admin name.
            if (string.IsNullOrEmpty(dbaUser))
            {
                dbaDomainName = dbDomainName;
            }
            string domainBIOSName = GetNetBIOSName(dbUser, dbPwd);
            if (!string.IsNullOrEmpty(domainBIOSName))
            {
                return domainBIOSName;
            }
            // Ordinal, case-sensitive comparison: "DOM.LOCAL" and "dom.local" are treated as
            // different domains here.
            if (string.Equals(dbaDomainName, dbDomainName))
            {
                domainBIOSName = GetNetBIOSName(dbaUser, dbaPwd);
            }
            return domainBIOSName;
        }

        public static string GetDomainName(string userName)
        {
            try
            {
                if (userName.IndexOf("\\") != -1)
                {
                    string[] strArray = userName.Split(System.Convert.ToChar("\\"));
                    string domainName = strArray[0];
                    return domainName;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Gets the NetBIOS name from the User Name.
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static string GetNetBIOSName(string userName,string password)
        {
            try
            {
                if (userName.IndexOf("\\") != -1)
                {
                    string[] strArray = userName.Split(System.Convert.ToChar("\\"));
                    string domainName = strArray[0];
                    return GetNetBIOSName(domainName, userName,password);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Gets the NetBIOS name from the domain name and user name with password.
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public static string GetNetBIOSName(string domainName, string userName, String pwd)
        {
            // Reads defaultNamingContext from the domain's rootDSE, then searches the Partitions
            // container of the configuration partition for the entry whose nCName equals it and
            // returns that entry's NetBIOSName.
            string strNetBIOSName = null;
            DirectoryEntry objConfigSource = null;
            if (string.IsNullOrEmpty(userName))
            {
                // With no user name the rootDSE bind uses the calling identity's credentials.
                objConfigSource = new DirectoryEntry(string.Format("LDAP://{0}/rootDSE", domainName));
            }
            else
            {
                objConfigSource = new DirectoryEntry(string.Format("LDAP://{0}/rootDSE", domainName), userName, pwd);
            }
            // Bind or property errors in this overload are not caught here and go to the caller.
            string strDefaultNamingContext = (string) objConfigSource.Properties["defaultNamingContext"][0];
            if (!string.IsNullOrEmpty(strDefaultNamingContext))
            {
                DirectoryEntry objPartitionSource = new DirectoryEntry(
                    string.Format("LDAP://{0}/CN=Partitions,CN=Configuration,", domainName) + strDefaultNamingContext,
                    userName, pwd);
                foreach (DirectoryEntry objChild in objPartitionSource.Children)
                {
                    if ((string) objChild.Properties["nCName"][0] == strDefaultNamingContext)
                    {
                        strNetBIOSName = (string) objChild.Properties["NetBIOSName"][0];
                        break;
                    }
                }
                // Null is returned when no partition entry matches, since the variable starts as
                // null.
                return strNetBIOSName;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Get sid use NT API: GetNamedSecurityInfo
        /// </summary>
        /// <param name="strLogin"></param>
        /// <returns></returns>
        public static string GetSid(string strLogin)
        {
            string Sid = "";
            int i = strLogin.IndexOf('\\');
            // A backslash takes priority; '@' is only searched for when there is no backslash.
            if (i == -1)
            { 
                 i = strLogin.IndexOf('@');
            }
            string MachineName, UserName;
            if (i != -1 && strLogin[i] == '@')
            {
                MachineName = strLogin.Substring(i + 1);
                UserName = strLogin.Substring(0, i);
            }
            else if (i != -1)
            {
                MachineName = strLogin.Substring(0, i);
                UserName = strLogin.Substring(i + 1);

            }
            else
            {
                MachineName = Environment.MachineName;
                UserName = strLogin;
            }

            #region GetHexSid
            DirectoryEntry dsEntry = null;
            try
            {
                long val = 0x05;
                byte[] arr = BitConverter.GetBytes(val);
                dsEntry = new DirectoryEntry("WinNT://" + MachineName + "/" + UserName);
                System.DirectoryServices.PropertyCollection pcoll = dsEntry.Properties;
                object obVal = pcoll["objectSid"].Value;
                // A missing objectSid leaves the result empty, and any bind error is logged and
                // also gives an empty string.
                if (obVal != null)
                    Sid = ConvertByteToStringSid((Byte[])obVal);
            }
            catch (Exception ex)
            {
                Sid = "";
                SOLDERALogger.SETUP.Error(ex.Message);
            }
            return Sid;
            #endregion
        }


        /// <summary>
        /// Walks a group's members through the ADSI "Members" call and returns true when a member's
        /// SID string equals uSid, recursing into nested groups found in the pCurrentDomain domain.
        /// </summary>
        private static bool IsMemberOf(string uSid, GroupPrincipal gp, string pCurrentDomain)
        {
            try
            {
                DirectoryEntry dir = (DirectoryEntry)gp.GetUnderlyingObject();
                object members = dir.Invoke("Members", new object[] { });
                foreach (object member in (System.Collections.IEnumerable)members)
                {
                    DirectoryEntry dirmember = new DirectoryEntry(member);
                    try
                    {
                        if (dirmember.SchemaClassName.ToLower() == "group")
                        {
                            PrincipalContext groupcontext = new PrincipalContext(ContextType.Domain, pCurrentDomain);
                            // Nested groups are looked up again by their Name property in the
                            // domain context, so a group from another domain may not be found
                            // there.
                            GroupPrincipal sGroup = GroupPrincipal.FindByIdentity(groupcontext, IdentityType.Name, dirmember.Properties["Name"].Value.ToString());
                            SOLDERALogger.SETUP.DebugFormat(string.Format("IsMemberOf group:{0}. group:{1}", pCurrentDomain, sGroup == null ? "" : sGroup.DisplayName));
                            // A failure while expanding a nested group is rethrown by the
                            // recursive call and caught by the inner catch below.
                            if (IsMemberOf(uSid, sGroup, pCurrentDomain))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // Non-group members are matched by converting their objectSid bytes
                            // and comparing the textual SID with uSid.
                            SecurityIdentifier sid = new SecurityIdentifier((byte[])dirmember.Properties["objectSid"].Value, 0);
                            SOLDERALogger.SETUP.DebugFormat(string.Format("IsMemberOf user:{0}. user:{1},sid:{2}", dirmember.SchemaClassName.ToLower(), dirmember.Name, sid));
                            if (sid.ToString() == uSid)
                            {
                                return true;
                            }

                        }
                    }
                    catch
                    {
                        // Any failure in the member check falls back to comparing this member's
                        // own objectSid, which also covers a group that could not be expanded.
                        SecurityIdentifier sid = new SecurityIdentifier((byte[])dirmember.Properties["objectSid"].Value, 0);
                        SOLDERALogger.SETUP.DebugFormat(string.Format("1user:{0}. user:{1},sid:{2}", dirmember.SchemaClassName.ToLower(), dirmember.Name, sid));
                        if (sid.ToString() == uSid)
                        {
                            return true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                SOLDERALogger.SETUP.Error(Resource.WindowsUtil_IsMemberOf_Check_if_the_user_is_in_the_group_error, ex);
                // Errors outside the per-member handling are logged and rethrown; IsAdminRole
                // catches them.
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Checks the local machine's administrators group, first looked up by the name
        /// "Administrators" and then by the name WindowsBuiltInRole.Administrator gives
        /// ("Administrator"); any exception yields false with a warning.
        /// </summary>
        private static bool IsAdminRole(string pCurrentDomain, string sid)
        {
            bool isAdmin = false;
            //Machine IsAdmin: "Administrators"
            try
            {
                using (PrincipalContext context = new PrincipalContext(ContextType.Machine, null))
                {
                    SOLDERALogger.SETUP.DebugFormat(string.Format("IsMemberOf(\"Administrators\"):{0}. domain:{1}", sid, pCurrentDomain));
                    GroupPrincipal administrators = GroupPrincipal.FindByIdentity(context, "Administrators");
                    if (IsMemberOf(sid, administrators, pCurrentDomain))
                    {
                        isAdmin = true;
                    }
                    SOLDERALogger.SETUP.DebugFormat(string.Format("IsMemberOf(\"Administrators\"):{0}. domain:{1}", isAdmin, pCurrentDomain));
                    if (!isAdmin)
                    {
                        // Alternative: "AdministratorsGroup":Open detached group throws an exception
                        administrators = GroupPrincipal.FindByIdentity(context, WindowsBuiltInRole.Administrator.ToString());
                        if (IsMemberOf(sid, administrators, pCurrentDomain))
                        {
                            isAdmin = true;
                        }
                    }

                    SOLDERALogger.SETUP.DebugFormat(string.Format("IsMemberOf(\"Administrator\"):{0}. domain:{1}", isAdmin, pCurrentDomain));
                }
            }
            catch (System.Exception ex)
            {
                SOLDERALogger.SETUP.Warn(Resource.WindowsUtil_IsAdminRole_Verify_Local_admin_role_, ex);
            }
            return isAdmin;
        }

        /// <summary>
        /// Runs the action while impersonating an account logged on with NEW_CREDENTIALS; if the
        /// logon fails the action is skipped and only an error is logged.
        /// </summary>
        public static void ImpersonateLogon(string logonUser, string logonPwd, Action action)
        {
            string loginDomain, shortName;
            bool isLocal;
            StringUtil.ParseLogonUser(logonUser, out loginDomain, out shortName, out isLocal);
            IntPtr tokenHandle = new IntPtr(0);
            WindowsIdentity wi = null;
            bool ret = LogonUser(shortName, loginDomain, logonPwd, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref tokenHandle);
            if (ret)
            {
                SOLDERALogger.SETUP.DebugFormat("Logon successful using LOGON32_LOGON_NEW_CREDENTIALS. [{0}]", shortName);
                using (wi = new WindowsIdentity(tokenHandle))
                {
                    // Disposing the impersonation context reverts the thread to its prior
                    // identity, also when the action throws, and the exception then goes on to the
                    // caller.
                    using (wi.Impersonate())
                    {
                        action.Invoke();
                    }
                }
            }
            else
            {
                SOLDERALogger.SETUP.ErrorFormat("Logon Failed using LOGON32_LOGON_NEW_CREDENTIALS. [domain: {0}, user: {1}]", loginDomain, shortName);
            }
        }

        /// <summary>
        /// Test whether it is an non-interactive user
        /// Non-interactive users have no logon rights assigned, hence they fail LogonUser test.
        /// But keep in mind that failure of LogonUser doesn't always indicate non-interactive.
        /// Need to test the same AD account using another logon type (e.g. LOGON32_LOGON_NET)
        /// if LogonUser with LOGON_INTERACTIVE failed, and the NT error code is 1326(ERROR_USER_DOES_NOT_EXIST)
        /// If that test failed as well, then the account is not existed at all or password incorrect
        /// If that test passed, then the account is an non-interactive account
        /// </summary>
        /// <param name="logon">Could be [domain]\[user] OR [upn] OR [samname]</param>
        /// <param name="password"></param>
        /// <returns>true if the user credentials can pass LogonUser interactive-logon test</returns>
        public static bool IsNonInteractiveUser(string logon, string password)
        {
            // Tries an interactive logon and reports true when it is refused; a refusal with error
            // 1326 is raised as a Win32Exception instead of being returned.
            IntPtr tokenHandle = new IntPtr(0);

            string loginDomain, shortName;
            bool isLocal;
            StringUtil.ParseLogonUser(logon, out loginDomain, out shortName, out isLocal);

            bool returnValue = false;
            //LOGON32_LOGON_INTERACTIVE will not work if user does not have previleges to allow interactive logon
            int logonType = LOGON32_LOGON_INTERACTIVE;
            returnValue = LogonUser(shortName, loginDomain, password, logonType, LOGON32_PROVIDER_DEFAULT, ref tokenHandle);

            // The last error is read whether or not LogonUser succeeded.
            int errorCode = Marshal.GetLastWin32Error();
            if (errorCode == 1326)
            {
                throw new Win32Exception(errorCode);
            }

            // True means the interactive logon was refused for a reason other than 1326.
            bool ret = !returnValue;
            SOLDERALogger.SETUP.DebugFormat("[{0}] is the non-interactive account? [{1}]", logon, ret);
            return ret;
        }

        /// <summary>
        /// Get HEX SID of user
        /// </summary>
        /// <param name="logon"></param>
        /// <returns>hex sid: 0x010203...</returns>
        public static string GetHexSid(string logon)
        {
            // Resolves the account by its short name in the machine or domain context chosen by
            // ParseLogonUser, and returns its SID in the "0x" hex form.
            string loginDomain, shortName;
            bool isLocal;
            StringUtil.ParseLogonUser(logon, out loginDomain, out shortName, out isLocal);

            SOLDERALogger.SETUP.InfoFormat("[{0}] isLocal = [{1}]", logon, isLocal);

            PrincipalContext context = null;
            if(isLocal)
            {
                context = new PrincipalContext(ContextType.Machine);
            }
            else
            {
                // The domain context is made from the domain part of the logon, so the lookup runs
                // against that domain's directory.
                context = new PrincipalContext(ContextType.Domain, loginDomain);
            }
            UserPrincipal user = UserPrincipal.FindByIdentity(context, shortName);
            string strSid = string.Format("0x{0}", StringToHex(user.Sid.ToString()));
            SOLDERALogger.SETUP.InfoFormat("[{0}] SID: [{1}]", logon, strSid);
            return strSid;
        }
    }
}
