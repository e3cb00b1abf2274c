using SOLDERALog;
using torsatra.Common.DTO.Jober.Security;
using torsatra.Common.Model;
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using torsatra.Common.I18N;
using System.Net;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Static helpers that read a directory over System.DirectoryServices.Protocols. Every public
    /// operation opens its own connection through LDAPCore, binds, runs one piece of work and
    /// disposes the connection, so no connection state is kept between calls.
    /// </summary>
    public class LDAPADUtil
    {
        #region Workflow
        /// <summary>
        /// Connect to Server by login parameters
        /// </summary>
        /// <param name="loginDN">the login user distinguished name</param>
        /// <param name="loginPassword">the login user password.</param>
        /// <param name="isSSL">whether is ssl</param>
        /// <param name="isTLS">whether is tls</param>
        /// <param name="ldapConnection">the ldap connection</param>
        private static void Connect(string loginDN, string loginPassword, bool isSSL, bool isTLS, ref LdapConnection ldapConnection)
        {
            // This overload does the real bind. The order matters: the session options and the
            // certificate callback must be set before StartTransportLayerSecurity and Bind,
            // because both of those start the handshake.
            NetworkCredential networkCredential = new System.Net.NetworkCredential(loginDN, loginPassword);
            ldapConnection.SessionOptions.SecureSocketLayer = isSSL;
            if (isSSL || isTLS)
            {
                // The callback is installed for both LDAPS and StartTLS, so both are checked by
                // VerifyServerCertificate.
                ldapConnection.SessionOptions.VerifyServerCertificate = new VerifyServerCertificateCallback(VerifyServerCertificate);
            }

            // StartTLS is only issued on a plain connection. When SecureSocketLayer is already on,
            // the channel is encrypted from the start.
            if (isTLS && !isSSL)
            {
                ldapConnection.SessionOptions.StartTransportLayerSecurity(null);
            }

            // StartTLS and simple binds need LDAP version 3.
            ldapConnection.SessionOptions.ProtocolVersion = 3;
            // Basic means a simple bind that sends the DN and password. Without SSL or TLS they
            // travel in clear text.
            ldapConnection.AuthType = System.DirectoryServices.Protocols.AuthType.Basic;
            ldapConnection.Credential = networkCredential;
            ldapConnection.Bind();
        }

        /// <summary>
        /// Connect to Server by login parameters
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <param name="ldapConnection">the ldap connection.</param>
        /// <param name="cLoginDN">the login dn, use manager dn if null</param>
        /// <param name="cLoginPassword">the login password, use manage password if null</param>
        private static void Connect(LDAPConfig ldapConfig, ref LdapConnection ldapConnection, string cLoginDN = "", string cLoginPassword = "")
        {
            // login info
            string loginDN = string.IsNullOrEmpty(cLoginDN) ? ldapConfig.ManagerDN : cLoginDN;
            // A null or empty DN or password falls back to the manager credentials. A caller that
            // passes an empty password for a real user therefore binds as the manager instead.
            string loginPassword = string.IsNullOrEmpty(cLoginPassword) ? ldapConfig.Password : cLoginPassword;
            bool isSSL = ldapConfig.IsSSL;
            bool isTLS = ldapConfig.IsTLS;

            Connect(loginDN, loginPassword, isSSL, isTLS, ref ldapConnection);
        }

        /// <summary>
        /// Search by ldap connection, Limiting the maximum number of entries that the Ldap Server should return.
        /// </summary>        
        /// <param name="ldapConnection">the ldap connection</param>
        /// <param name="sizeLimit">the limit of result count for Ldap Server</param>
        /// <param name="searchPath">the search base</param>
        /// <param name="filter">the search filter</param>
        /// <param name="isSubtree">whether search subtree</param>
        /// <param name="attrs">the search attribute</param>
        /// <returns>Matching search result</returns>
        private static SearchResultEntryCollection Search(LdapConnection ldapConnection, int sizeLimit, string searchPath, string filter, bool isSubtree, params string[] attrs)
        {
            try
            {
                SearchScope searchScope = isSubtree ? SearchScope.Subtree : SearchScope.OneLevel;

                SearchRequest req = new SearchRequest(searchPath, filter, searchScope, attrs);
                // A sizeLimit of 0 or less sends no client limit, so only the server's own limit
                // applies.
                if (sizeLimit > 0)
                {
                    req.SizeLimit = sizeLimit;
                }

                SearchResponse searchResponse = (SearchResponse)ldapConnection.SendRequest(req);
                SOLDERALogger.SETUP.InfoFormat("Search Path: [{0}], Search Filter: [{1}], Use Subtree: [{2}], Search Attribute: [{3}], Entries count: [{4}]", searchPath, filter, isSubtree, string.Join(",", attrs), searchResponse.Entries.Count);

                return searchResponse.Entries;
            }
            catch (DirectoryOperationException ex)
            {
                // When the server ends the search because the size limit was exceeded, the entries
                // already returned are kept and used as the result instead of failing the call.
                // Any other error response is rethrown. GetLDAPUserLimit and GetLDAPAuthorities
                // depend on this to return the first "count" entries.
                SearchResponse searchResponse = ex.Response as SearchResponse;
                if (searchResponse == null || searchResponse.ResultCode != ResultCode.SizeLimitExceeded)
                {
                    throw;
                }
                SOLDERALogger.SETUP.InfoFormat("Search Path: [{0}], Search Filter: [{1}], Use Subtree: [{2}], Search Attribute: [{3}], Entries count: [{4}]", searchPath, filter, isSubtree, string.Join(",", attrs), searchResponse.Entries.Count);
                return searchResponse.Entries;
            }
            catch
            {
                SOLDERALogger.SETUP.Error(string.Format("Search ldap entry failed. Search Path: [{0}], Search Filter: [{1}], " +
                    "Use Subtree: [{2}], Search Attribute: [{3}]", searchPath, filter, isSubtree, string.Join(",", attrs)));
                // Every other failure is logged with the search parameters and then rethrown
                // unchanged.
                throw;
            }            
        }

        /// <summary>
        /// Search by ldap connection
        /// </summary>        
        /// <param name="ldapConnection">the ldap config</param>
        /// <param name="searchPath">the search base</param>
        /// <param name="filter">the search filter</param>
        /// <param name="isSubtree">whether search subtree</param>
        /// <param name="attrs">the search attribute</param>
        /// <returns>Matching search result</returns>
        private static SearchResultEntryCollection Search(LdapConnection ldapConnection, string searchPath, string filter, bool isSubtree, params string[] attrs)
        {
            return Search(ldapConnection, 0, searchPath, filter, isSubtree, attrs);
        }

        /// <summary>
        /// get attribute value given by SearchResultEntry
        /// </summary>
        /// <param name="entry">the ldap entry</param>
        /// <param name="attributeName">the attribute name</param>
        /// <param name="throwException">whether throw exception in case the attribute is not found</param>
        /// <returns></returns>
        private static string GetAttributeValue(SearchResultEntry entry, string attributeName, bool throwException = true)
        {
            SearchResultAttributeCollection collection = entry.Attributes;
            DirectoryAttribute directoryAttr = collection[attributeName];
            if (directoryAttr == null)
            {
                // With throwException false, a missing attribute is logged as a warning and
                // returns "". Callers that collect names skip empty results.
                if (throwException)
                {
                    throw new LdapException(string.Format("The [{0}] attribute does not found in Ldap Entry: [{1}].", attributeName, entry.DistinguishedName));
                }
                else
                {
                    SOLDERALogger.SETUP.WarnFormat("The [{0}] attribute does not found in Ldap Entry: [{1}].", attributeName, entry.DistinguishedName);
                    return "";
                }
            }

            // Only the first value of a multi-valued attribute is returned.
            object[] value = collection[attributeName].GetValues(Type.GetType("System.String"));
            string roleName = CommonUtil.GetObjTranNull<string>(value[0]);

            return roleName;

        }

        /// <summary>
        /// Check whether all parameters required by group configuration is not null
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        private static void CheckGroupConfig(LDAPConfig ldapConfig)
        {
            // The Check*Config methods throw before any connection is opened, so a missing setting
            // never costs a network round trip.
            if (string.IsNullOrEmpty(ldapConfig.GroupRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Role_Attribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(ldapConfig.GroupSearchBase))
            {
                //Group search base can not be null
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(ldapConfig.GroupSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }
        }

        /// <summary>
        /// Check whether all parameters required by user configuration is not null
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        private static void CheckUserConfig(LDAPConfig ldapConfig)
        {
            if (string.IsNullOrEmpty(ldapConfig.UserSearchBase))
            {
                //User search base can not be null
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(ldapConfig.UserSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }
        }

        /// <summary>
        /// Check whether all parameters required by authorities configuration is not null
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        private static void CheckAuthoritiesConfig(LDAPConfig ldapConfig)
        {
            if (string.IsNullOrEmpty(ldapConfig.AuthoritiesRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_RoleAtrribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(ldapConfig.AuthoritiesSearchBase))
            {
                //Authorities search base can not be null
                throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_SearchBase_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(ldapConfig.AuthoritiesSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }
        }

        /// <summary>
        /// Add a filter by extra attribute and value
        /// </summary>        
        /// <param name="orinalFilter">the search filter.</param>
        /// <param name="attr">the extra attr.</param>
        /// <param name="val">the extra value.</param>
        /// <param name="matchMode">the match mode. 0-Exact Match; 1-End; 2-Start; 3-Anywhere</param>
        /// <returns></returns>
        private static string ExtendSearchFilterByExtraAttrVal(string orinalFilter, string attr, string val, int matchMode)
        {
            string parameter = "";

            // Any matchMode other than 1, 2 or 3 falls through to an exact match.
            switch (matchMode)
            {
                case 1:
                    parameter = "({0}=*{1})";
                    break;
                case 2:
                    parameter = "({0}={1}*)";
                    break;
                case 3:
                    parameter = "({0}=*{1}*)";
                    break;
                case 0:
                default:
                    parameter = "({0}={1})";
                    break;
            }

            // Places the extra clause just before the last character of the filter, so the filter
            // must be non-empty and end with its closing parenthesis. For example,
            // "(&(objectClass=person))" with attr "uid", value "bob" and matchMode 3 becomes
            // "(&(objectClass=person)(uid=*bob*))". An empty filter makes Length - 1 equal -1, and
            // Insert then throws. The value is escaped, so a "*" or parenthesis in it matches
            // literally and does not act as a wildcard or grouping.
            return orinalFilter.Insert(orinalFilter.Length - 1, string.Format(parameter, attr, EscapeCharacters(val)));
        }   

        /// <summary>
        /// Extend the search filter by the administrator userDN and filter configuration
        /// </summary>
        /// <param name="ldapConfig"></param>
        /// <param name="userDN"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        private static string ExtendGroupSearchFilterBySetting(LDAPConfig ldapConfig, string userDN, string userName)
        {
            string ldapFormat = null;

            // The authorities filter and the group filter are joined under one AND. When the
            // authorities filter holds an "&", the group filter is wrapped in its own "(&...)".
            if (ldapConfig.AuthoritiesSearchFilter.IndexOf("&") > -1)
            {
                ldapFormat = "(&{0}(&{1}))";
            }
            else
            {
                ldapFormat = "(&{0}{1})";
            }

            // Formatting happens in two passes. The first pass embeds both configured filters. The
            // second pass fills the {0} (user DN) and {1} (user name) placeholders that those
            // filters may hold. For example, "(objectClass=groupOfNames)" and "(member={0})"
            // become "(&(objectClass=groupOfNames)(member={0}))", and then
            // "(&(objectClass=groupOfNames)(member=cn=bob,ou=people))". Any other literal brace in
            // either filter makes string.Format throw.
            string factFormat = string.Format(ldapFormat, ldapConfig.AuthoritiesSearchFilter, ldapConfig.GroupSearchFilter);
            // Both values are escaped before they are substituted, so parentheses or "*" in a DN
            // cannot change the structure of the filter.
            factFormat = string.Format(factFormat, EscapeCharacters(userDN), EscapeCharacters(userName));

            return factFormat;
        }

        private static string ExtendSearchFilterByManagerDN(LDAPConfig ldapConfig)
        {
            string extraFilter = GetCNFromUserDN(ldapConfig.ManagerDN);
            SOLDERALogger.SETUP.InfoFormat("ExtendGroupSearchFilterByManagerDN extraFilter is [{0}]", extraFilter);

            // Drops the last character of the user filter, which is expected to be ")", and
            // appends the manager's "cn=..." clause plus a new closing parenthesis. For example,
            // "(&(objectClass=person))" becomes "(&(objectClass=person)(cn=isAdmin))". If
            // ManagerDN has no comma, the clause is "()".
            string filter = ldapConfig.UserSearchFilter.Substring(0, ldapConfig.UserSearchFilter.Length - 1) + string.Format("({0}))", extraFilter);
            return filter;
        }

        /// <summary>
        /// Get the following information from the distinguished name:
        /// Result.Groups[0]: All extra information after the cn of distinguished name             
        /// Result.Groups[1]: The cn of distinguished name
        /// </summary>
        /// <param name="userDN">the distinguished name</param>
        /// <returns></returns>
        private static GroupCollection GetInfoFromUserDN(string userDN)
        {
            // Lazily matches up to the first comma that is not preceded by a backslash, so an
            // escaped comma stays inside the first RDN. For "cn=Smith\, John,ou=people", Groups[0]
            // is "cn=Smith\, John," (with the comma) and Groups[1] is "cn=Smith\, John". A DN with
            // no unescaped comma does not match, and the method returns null.
            string unEscapedCRegex = @"^(?<cn>.+?)(?<!\\),";
            var regexObj = new Regex(unEscapedCRegex, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
            Match match = regexObj.Match(userDN);
            if (match.Success)
            {
                return match.Groups;
            }

            return null;
        }

        /// <summary>
        /// Get cn from distinguished name
        /// <para>e.g., isAdmin form isAdmin,ou=admins,ou=system</para>
        /// </summary>
        /// <param name="userDN">user distinguished name</param>
        /// <returns>cn</returns>
        private static string GetCNFromUserDN(string userDN)
        {
            GroupCollection collection = GetInfoFromUserDN(userDN);

            if (collection != null)
            {
                string cn = collection[1].Value;
                // Removes every backslash from the RDN, so "cn=Smith\, John" is returned as
                // "cn=Smith, John". The result keeps the attribute prefix, such as "cn=".
                cn = cn.Replace("\\", "");
                SOLDERALogger.SETUP.InfoFormat("The cn from dn is: [{0}]", cn);

                return cn;
            }

            return "";
        }

        /// <summary>
        /// Return the BaseDN form user-DN
        /// e.g., the base dn returned should be ou=people,ou=fim in user-DN:[cn=userlvl5,ou=people,ou=fim]
        /// </summary>        
        /// <param name="userDN">Distinguished Name of the group.</param>
        /// <returns>BaseDN</returns>
        public static string GetBasednFromUserDN(string userDN)
        {
            // Returns "" when the DN holds a single RDN and no comma.
            GroupCollection collection = GetInfoFromUserDN(userDN);

            if (collection != null)
            {
                string cn = collection[0].Value;
                // Groups[0] includes the trailing comma, so removing it leaves the parent DN. For
                // example, "cn=userlvl5,ou=people,ou=fim" gives "ou=people,ou=fim". Replace
                // removes every occurrence of that text, not only the leading one.
                string basednFilter = userDN.Replace(cn, "");

                SOLDERALogger.SETUP.InfoFormat("The base DN from user DN: [{0}]", basednFilter);                

                return basednFilter;
            }

            return "";
        }

        /// <summary>
        /// escape special characters.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static string EscapeCharacters(string str)
        {
            // Null and empty input are returned unchanged, so an empty value still yields a clause
            // such as "(uid=)".
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }

            // Values are escaped as RFC 4515 hex pairs. The backslash entry is listed before NUL,
            // "*", "(" and ")". This order relies on the entries being visited as listed, so that the
            // backslashes those later replacements introduce are not escaped a second time.
            Dictionary<string, string> characters = new Dictionary<string, string>()
            {
                {"\\", "\\5c"},
                {"\0", "\\00"},
                {"*", "\\2a"},
                {"(", "\\28"},
                {")", "\\29"}
            };

            foreach (KeyValuePair<string, string> kv in characters)
            {
                if (str.Contains(kv.Key))
                {
                    str = str.Replace(kv.Key, kv.Value);
                }
            }

            return str;
        }

        /// <summary>
        /// The core method to finish all ldap operation
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <param name="cLoginDN">the login dn, use manager dn if null</param>
        /// <param name="cLoginPassword">the login password, use manage password if null</param>
        private static void LDAPCore(LDAPConfig ldapConfig, string cLoginDN, string cLoginPassword, Action<LdapConnection> action)
        {
            // The connection is created inside the try block so that the finally block can dispose
            // it even when the bind or the action fails. When the constructor itself throws, it is
            // still null and nothing is disposed.
            LdapConnection ldapConnection = null;
            try
            {
                SOLDERALogger.SETUP.DebugFormat("Connecting to LDAP/AD server: [{0}]", ldapConfig.URL);

                // connect to ldap/ad server
                ldapConnection = new LdapConnection(ldapConfig.URL);
                // The bind happens before the action runs. A bind failure, such as a wrong
                // password, therefore throws out of LDAPCore and the action never runs.
                // IsExistLDAPUser and IsNBIAdminUser rely on this.
                Connect(ldapConfig, ref ldapConnection, cLoginDN, cLoginPassword);

                // execute method
                action(ldapConnection);

            }
            catch
            {
                throw;
            }
            finally
            {
                if (ldapConnection != null)
                {
                    ldapConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Get user entries by setting and given conditions.
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <param name="ldapConnection">the ldap connection.</param>
        /// <param name="userName">the user name.</param>
        /// <param name="sizeLimit">the limit of result count for Ldap Server</param>
        /// <param name="matchMode">the match mode. 0-Exact Match; 1-End; 2-Start; 3-Anywhere</param>
        /// <param name="throwException">whether throw exception in case of none result</param>
        /// <returns></returns>
        private static SearchResultEntryCollection GetUserEntries(LDAPConfig ldapConfig, LdapConnection ldapConnection, string userName, int sizeLimit, int matchMode, bool throwException = true)
        {
            string searchPath = ldapConfig.UserSearchBase;
            string filter = ldapConfig.UserSearchFilter;
            string searchAttr = ldapConfig.UserAttribute;

            // A null or whitespace userName leaves the configured filter as it is and lists every
            // user it matches.
            if (!string.IsNullOrWhiteSpace(userName))
            {
                filter = ExtendSearchFilterByExtraAttrVal(filter, searchAttr, userName, matchMode);
            }

            // Searches are always subtree searches and request only the user attribute. Callers
            // that need the DN read DistinguishedName, which is returned without being requested.
            SearchResultEntryCollection searchResultEntryCollection = Search(ldapConnection, sizeLimit, searchPath, filter, true, searchAttr);
            if (throwException)
            {
                // An empty result becomes an LdapException only when throwException is true.
                // Otherwise callers get an empty collection.
                if (searchResultEntryCollection == null || searchResultEntryCollection.Count == 0)
                {
                    string errorMessage = string.Format("No user entry found, please check the user search setting. SearchBase: [{0}], SearchFilter: [{1}]", searchPath, filter);
                    throw new System.DirectoryServices.Protocols.LdapException(errorMessage);
                }
            }

            return searchResultEntryCollection;
        }

        /// <summary>
        /// Get the first matched user entry by setting and given conditions.
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <param name="ldapConnection">the ldap connection.</param>
        /// <param name="userName">the user name.</param>
        /// <returns></returns>
        private static SearchResultEntry GetLDAPUser(LDAPConfig ldapConfig, LdapConnection ldapConnection, string userName)
        {
            SearchResultEntry searchResultEntry = null;

            // The user is looked up by exact match and without throwing, so a missing user gives
            // null rather than an exception.
            SearchResultEntryCollection searchResultEntryCollection = GetUserEntries(ldapConfig, ldapConnection, userName, 0, 0, false);

            if (searchResultEntryCollection != null && searchResultEntryCollection.Count > 0)
            {
                searchResultEntry = searchResultEntryCollection[0];
            }

            return searchResultEntry;
        }

        /// <summary>
        /// Get the first matching group entry by setting and given conditions.
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <param name="ldapConnection">the ldap connection.</param>
        /// <param name="groupName">the group name.</param>
        /// <returns></returns>
        private static SearchResultEntry GetLDAPGroupEntry(LDAPConfig ldapConfig, LdapConnection ldapConnection, string groupName)
        {
            SearchResultEntry searchResultEntry = null;

            // 1. get search info
            string searchPath = ldapConfig.AuthoritiesSearchBase;
            // The group name is matched exactly on the authorities role attribute. Only the first
            // matching entry is used.
            string filter = ExtendSearchFilterByExtraAttrVal(ldapConfig.AuthoritiesSearchFilter, ldapConfig.AuthoritiesRoleAtrribute, groupName, 0);
            string attr = ldapConfig.AuthoritiesRoleAtrribute;

            // 2. get group entry
            SearchResultEntryCollection searchResultEntryCollection = Search(ldapConnection, searchPath, filter, true, attr);

            if (searchResultEntryCollection != null && searchResultEntryCollection.Count > 0)
            {
                searchResultEntry = searchResultEntryCollection[0];
            }

            return searchResultEntry;
        }

        /// <summary>
        /// Tests the ldap connection version for not consuming individual methods
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <param name="cLoginDN">the login dn.</param>
        /// <param name="cLoginPassword">the login password.</param>
        /// <returns></returns>
        public static bool TestLDAPConnection(LDAPConfig ldapConfig, string cLoginDN, string cLoginPassword)
        {
            SOLDERALogger.SETUP.InfoFormat("Test LDAP/AD connection [{0}]", ldapConfig.URL);
            SOLDERALogger.SETUP.InfoFormat("Login DN: [{0}]", cLoginDN);
            SOLDERALogger.SETUP.InfoFormat("Is SSL?: [{0}]", ldapConfig.IsSSL);

            Boolean result = false;
            LdapConnection ldapConnection = null;
            try
            {
                // connect to ldap/ad Server
                ldapConnection = new LdapConnection(ldapConfig.URL);
                // The test binds with the given DN and password and does not fall back to the
                // manager credentials.
                TestConnect(cLoginDN, cLoginPassword, ldapConfig.IsSSL, ref ldapConnection, ldapConfig);

                result = true;       
            }
            catch (Exception e)
            {
                SOLDERALogger.SETUP.ErrorFormat("LDAP connection failed: [{0}]", e.Message);
                result = false;
                // The failure is logged and rethrown, so this method either returns true or
                // throws. The finally block still logs the result and disposes the connection.
                throw;
            }
            finally
            {
                SOLDERALogger.SETUP.InfoFormat("LDAP/AD connection test is successful? [{0}]", result);

                if (ldapConnection != null)
                {
                    ldapConnection.Dispose(); 
                }
            }

            return result;
        }

        /// <summary>
        /// test the connection given login parameters
        /// </summary>
        /// <param name="loginDN">the login user distinguished name.</param>
        /// <param name="loginPassword">the login user password.</param>
        /// <param name="isSSL">whether is ssl</param>
        /// <param name="ldapConnection"> the ldap connection</param>
        /// <param name="ldapConfig">the ldap configuration, ensure it connect successfully when certificate is validated by OS.</param>
        private static void TestConnect(string loginDN, string loginPassword, bool isSSL, ref LdapConnection ldapConnection, LDAPConfig ldapConfig)
        {
            NetworkCredential networkCredential = new System.Net.NetworkCredential(loginDN, loginPassword);
            // The test path sets up SSL or StartTLS. Its certificate check goes through
            // CertificateVerifier, which receives the config, instead of VerifyServerCertificate.
            ldapConnection.SessionOptions.SecureSocketLayer = isSSL;

            if (isSSL || ldapConfig.IsTLS)
            {
                CertificateVerifier certificateVerifier = new CertificateVerifier(ldapConfig);
                ldapConnection.SessionOptions.VerifyServerCertificate = new VerifyServerCertificateCallback(certificateVerifier.TestServerCertificate);
            }

            ldapConnection.SessionOptions.ProtocolVersion = 3;
            if (ldapConfig.IsTLS && !isSSL)
            {
                ldapConnection.SessionOptions.StartTransportLayerSecurity(null);
            }
            ldapConnection.AuthType = System.DirectoryServices.Protocols.AuthType.Basic;
            ldapConnection.Credential = networkCredential;

            try
            {
                SOLDERALogger.SETUP.InfoFormat("Testing binding");

                ldapConnection.Bind();

                SOLDERALogger.SETUP.InfoFormat("Successfully bound.");
            }
            catch (LdapException ex)
            {
                // 49 is the LDAP invalidCredentials result code. It is logged specially and then
                // rethrown like any other error.
                if (ex.ErrorCode.Equals(49))
                {
                    SOLDERALogger.SETUP.Error("Invalid Credentials. Please make sure User DN and password are correct.");
                }

                throw;
            }
            catch (Exception ex)
            {
                SOLDERALogger.SETUP.ErrorFormat("Failed to connect. [{0}]", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// server certificate verification callback delegate
        /// </summary>
        /// <param name="ldapConnection">the ldap connection</param>
        /// <param name="certificate">the certificate</param>
        /// <returns>whether certificate is validated by OS and issued for the server</returns>
        private static Boolean VerifyServerCertificate(LdapConnection ldapConnection, X509Certificate certificate)
        {
            SOLDERALogger.SETUP.DebugFormat("Validate LDAP/AD server certificate: [{0}]", ldapConnection.SessionOptions.HostName);
            X509Certificate2 cert = new X509Certificate2(certificate);

            SOLDERALogger.SETUP.DebugFormat("Subject: [{0}]", cert.Subject);
            SOLDERALogger.SETUP.DebugFormat("Issuer: [{0}]", cert.Issuer);
            SOLDERALogger.SETUP.DebugFormat("Thumbprint: [{0}]", cert.Thumbprint);
            SOLDERALogger.SETUP.DebugFormat("Expiry Date: [{0}]", cert.NotAfter);
            SOLDERALogger.SETUP.DebugFormat("Signature Algorithm: [{0}]", cert.SignatureAlgorithm.FriendlyName);

            // use OS to verify certificate
            Boolean certVersion = cert.Verify();
            SOLDERALogger.SETUP.DebugFormat("Certificate validation passed? [{0}]", certVersion);
            if (certVersion)
            {
                // validated by OS, and issued for this server
                return IsCertificateForHost(cert, ldapConnection.SessionOptions.HostName);
            }
            else
            {
                // show more information for troubleshooting
                try
                {
                    X509Chain certChain = new X509Chain();
                    // The second chain build turns revocation checking off. Its result is what
                    // this method returns, so a certificate that fails only on revocation can
                    // still be accepted here.
                    certChain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                    certChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    certVersion = certChain.Build(cert);
                    SOLDERALogger.SETUP.DebugFormat("Certificate validation passed with no flags? [{0}]", certVersion);

                    // find the root ca
                    int root = certChain.ChainElements.Count - 1;
                    X509Certificate2 chainCert = certChain.ChainElements[root].Certificate;
                    if (root != 0)
                    {
                        SOLDERALogger.SETUP.DebugFormat("Root chain certificate information:");
                        SOLDERALogger.SETUP.DebugFormat("Root chain certificates number: [{0}]", root);
                        SOLDERALogger.SETUP.DebugFormat("Subject: [{0}]", chainCert.Subject);
                        SOLDERALogger.SETUP.DebugFormat("Issuer: [{0}]", chainCert.Issuer);
                        SOLDERALogger.SETUP.DebugFormat("Thumbprint: [{0}]", chainCert.Thumbprint);
                        SOLDERALogger.SETUP.DebugFormat("Expiry Date: [{0}]", chainCert.NotAfter);
                        SOLDERALogger.SETUP.DebugFormat("Signature Algorithm: [{0}]", chainCert.SignatureAlgorithm.FriendlyName);
                    }
                    else
                    {
                        SOLDERALogger.SETUP.DebugFormat("Chain certificate not found.");                       
                    }

                    // OS validation failed reasons
                    for (int i = 0; i < certChain.ChainStatus.Length; i++)
                    {
                        SOLDERALogger.SETUP.DebugFormat("Chain status [{0}/{1}]: [{2}]", i + 1, certChain.ChainStatus.Length, certChain.ChainStatus[i].StatusInformation);                        
                    }

                    for (int i = 0; i < certChain.ChainElements.Count; i++)
                    {                       
                        SOLDERALogger.SETUP.DebugFormat("Chain elements [{0}/{1}]: [{2}]", i + 1, certChain.ChainElements.Count, certChain.ChainElements[i].Certificate.Subject);                      
                    }
                }
                catch (System.Security.Cryptography.CryptographicException ie)
                {
                    // CryptographicException covers a certificate or chain that cannot be loaded.
                    // It and any other error both return false, which rejects the connection.
                    SOLDERALogger.SETUP.ErrorFormat("Cannot load certificate", 0);
                    SOLDERALogger.SETUP.Error(ie);
                    certVersion = false;
                }
                catch (Exception e)
                {
                    SOLDERALogger.SETUP.Error("Error found in validating certificate.",e);
                    certVersion = false;
                }
            }

            // A trusted certificate must also be issued for the server connected to.
            certVersion = certVersion && IsCertificateForHost(cert, ldapConnection.SessionOptions.HostName);
            SOLDERALogger.SETUP.DebugFormat("Certificate validation passed? [{0}]", certVersion);

            return certVersion;
        }

        /// <summary>
        /// Whether the certificate names the host (a "host:port" loses its port): one of its
        /// subject alternative DNS names or IP addresses, or its common name when it has none, is
        /// the host or, as "*.domain", the domain of the host's first label.
        /// </summary>
        internal static bool IsCertificateForHost(X509Certificate2 cert, string hostName)
        {
            string host = (hostName ?? "").Trim();
            if (host.Count(c => c == ':') == 1)
            {
                host = host.Substring(0, host.IndexOf(':'));
            }
            List<string> names = new List<string>();
            foreach (X509Extension extension in cert.Extensions)
            {
                if (extension.Oid.Value == "2.5.29.17")
                {
                    names.AddRange(Regex.Matches(extension.Format(false), @"(?:DNS Name|IP Address)=([^,\s]+)").Cast<Match>().Select(m => m.Groups[1].Value));
                }
            }
            if (names.Count == 0)
            {
                names.Add(cert.GetNameInfo(X509NameType.SimpleName, false));
            }
            int dot = host.IndexOf('.');
            return names.Exists(name => string.Equals(name, host, StringComparison.OrdinalIgnoreCase)
                || (name.StartsWith("*.") && dot > 0 && string.Equals(name.Substring(1), host.Substring(dot), StringComparison.OrdinalIgnoreCase)));
        }

        #endregion

        #region BI Methods

        /// <summary>
        /// Export user groups for UserDN or Username
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <param name="testUser">the test user to search the group.</param>
        /// <returns></returns>
        public static List<string> GetLDAPGroup(LDAPConfig ldapConfig, String testUser)
        {
            SOLDERALogger.SETUP.Info("Get the group name list of testuser...");

            CheckGroupConfig(ldapConfig);

            // all matched groups
            List<string> matchGroups = new List<string>();

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // 1. Get distinguished name
                SearchResultEntryCollection userDNEntryCollection = GetUserEntries(ldapConfig, ldapConnection, testUser, 0, 0, true);
                // The user lookup throws when nothing matches, so indexing [0] is only reached
                // with at least one entry. When several users match, the first is used.
                SearchResultEntry testUserDNEntry = userDNEntryCollection[0];
                string testUserDN = testUserDNEntry.DistinguishedName;
                // The name read from the entry, rather than the testUser argument, fills {1} in
                // the group filter.
                string testUserName = GetAttributeValue(testUserDNEntry, ldapConfig.UserAttribute, false);

                // 2. Obtain all valid groups in the ldap/AD server for this user
                List<string> validLDAPGroups = new List<string>();

                // 2.1 Get search info
                string searchPath = ldapConfig.GroupSearchBase;
                // GroupSearchFilter is a format string. {0} is the user DN and {1} is the user
                // name, and both are escaped before substitution.
                string filter = string.Format(ldapConfig.GroupSearchFilter, EscapeCharacters(testUserDN), EscapeCharacters(testUserName));                
                string attr = ldapConfig.GroupRoleAtrribute;
                // This search honours the configured GroupIsSubtree. Most other searches here
                // always use a subtree search.
                bool isSearchSubTree = ldapConfig.GroupIsSubtree;
                
                // 2.2 Get search result
                SearchResultEntryCollection searchResultEntryCollection = Search(ldapConnection, searchPath, filter, isSearchSubTree, attr);

                // 2.3 Get group name and add to list
                foreach (SearchResultEntry entry in searchResultEntryCollection)
                {
                    string groupName = GetAttributeValue(entry, attr, true);                   
                    validLDAPGroups.Add(groupName);
                }

                // 3. Get all groups
                string searchRes = ldapConfig.AuthoritiesSearchBase;
                string attri = ldapConfig.AuthoritiesRoleAtrribute;

                // Each of the user's groups is looked up again under the authorities settings, so
                // only groups also visible there are returned. A name found more than once is
                // added more than once.
                foreach (string validLDAPGroupName in validLDAPGroups)
                {
                    string searchFilter = ExtendSearchFilterByExtraAttrVal(ldapConfig.AuthoritiesSearchFilter, attri, validLDAPGroupName, 0);
                    SearchResultEntryCollection validLDAPGroupEntries = Search(ldapConnection, searchRes, searchFilter, true, attri);
                    foreach (SearchResultEntry entry in validLDAPGroupEntries)
                    {
                        string matchGroupName = GetAttributeValue(entry, attri, true);

                        matchGroups.Add(matchGroupName);
                    }
                }

            });

            return matchGroups;
        }

        /// <summary>
        /// Export all user groups
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <returns></returns>
        public static List<string> GetLDAPGroup(LDAPConfig ldapConfig)
        {
            SOLDERALogger.SETUP.Info("Get the group name list by ldap setting...");

            CheckGroupConfig(ldapConfig);

            List<string> groups = new List<string>();

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // 1. Get the search info
                string searchPath = ldapConfig.GroupSearchBase;
                string filter = ldapConfig.AuthoritiesSearchFilter;
                string attr = ldapConfig.AuthoritiesRoleAtrribute;

                // 2. Get group entry collection
                SearchResultEntryCollection searchResultEntryCollection = Search(ldapConnection, searchPath, filter, true, attr);
                
                // 3. Get group name and add to list
                foreach (SearchResultEntry entry in searchResultEntryCollection)
                {
                    string groupName = GetAttributeValue(entry, attr, true);
                    groups.Add(groupName);
                }
            });

            return groups;
        }

        /// <summary>
        /// Gets the LDAP group.
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <param name="count">The count.</param>
        /// <param name="extraFilter">The extra filter.</param>
        /// <returns></returns>
        public static List<string> GetLDAPGroup(LDAPConfig ldapConfig, int count, String extraFilter)
        {
            SOLDERALogger.SETUP.Info("Get the group name list by the specified extra filter and query count...");

            CheckGroupConfig(ldapConfig);

            List<string> groups = new List<string>();

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // 1. Get the search info
                string searchPath = ldapConfig.GroupSearchBase;
                string filter = ldapConfig.AuthoritiesSearchFilter;
                string attr = ldapConfig.AuthoritiesRoleAtrribute;

                // 2. Get the extended filter
                if (!string.IsNullOrWhiteSpace(extraFilter))
                {
                    // Mode 3 matches extraFilter anywhere in the group name.
                    filter = ExtendSearchFilterByExtraAttrVal(filter, attr, extraFilter, 3);
                }

                // 3. Get group entry collection with size limit
                SearchResultEntryCollection searchResultEntryCollection = Search(ldapConnection, count, searchPath, filter, true, attr);

                // 4. Get group name and add to list
                foreach (SearchResultEntry entry in searchResultEntryCollection)
                {
                    string groupName = GetAttributeValue(entry, attr, true);
                    groups.Add(groupName);
                }
            });

            return groups;
        }

        /// <summary>
        /// Gets the LDAP user DN.
        /// </summary>
        /// <param name="ldapConfig">The LDAP config.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns></returns>
        public static string GetLDAPUserDN(LDAPConfig ldapConfig, string userName)
        {
            SOLDERALogger.SETUP.Info("Get the distinguished name of the specified user...");

            CheckUserConfig(ldapConfig);
            string userDN = "";

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // Get user entries with no size limit
                SearchResultEntryCollection searchResultEntryCollection = GetUserEntries(ldapConfig, ldapConnection, userName, 0, 0, true);
                SearchResultEntry entry = searchResultEntryCollection[0];
                userDN = entry.DistinguishedName;
            });

            return userDN;
        }

        /// <summary>
        /// Gets the group DN.
        /// </summary>
        /// <param name="ldapConfig">The LDAP config.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <returns></returns>
        public static string GetLDAPGroupDN(LDAPConfig ldapConfig, String groupName)
        {
            SOLDERALogger.SETUP.Info("Get the distinguished name of the specified group...");

            CheckAuthoritiesConfig(ldapConfig);
            string groupDN = "";

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // When the group is missing, groupDN stays "" and no exception is thrown.
                SearchResultEntry entry = GetLDAPGroupEntry(ldapConfig, ldapConnection, groupName);
                if (entry != null)
                {
                    groupDN = entry.DistinguishedName;
                }
            });

            return groupDN;
        }

        /// <summary>
        /// Gets the LDAP user limit.
        /// </summary>
        /// <param name="ldapConfig">The LDAP config.</param>
        /// <param name="count">The count.</param>
        /// <param name="extraFilter">The extra filter.</param>
        /// <param name="matchMode">The match mode.</param>
        /// <returns></returns>
        public static List<string> GetLDAPUserLimit(LDAPConfig ldapConfig, int count, String extraFilter, int matchMode)
        {
            SOLDERALogger.SETUP.Info("Get the user name list by the specified extra filter and query count...");

            CheckUserConfig(ldapConfig);

            List<string> users = new List<string>();

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // Get user entries with size limit
                SearchResultEntryCollection searchResultEntryCollection = GetUserEntries(ldapConfig, ldapConnection, extraFilter, count, matchMode, false);

                // Get user name and add to list
                foreach (SearchResultEntry dets in searchResultEntryCollection)
                {
                    string userName = GetAttributeValue(dets, ldapConfig.UserAttribute, false);
                    if (!string.IsNullOrEmpty(userName))
                    {
                        users.Add(userName);
                    }
                }
            });

            return users;
        }

        /// <summary>
        /// Gets the LDAP user.
        /// </summary>
        /// <param name="ldapConfig">The LDAP config.</param>
        /// <returns></returns>
        public static List<string> GetLDAPUser(LDAPConfig ldapConfig)
        {
            SOLDERALogger.SETUP.Info("Get all user name list...");

            CheckUserConfig(ldapConfig);

            List<string> users = new List<string>();

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // Get user entries with no size limit
                SearchResultEntryCollection searchResultEntryCollection = GetUserEntries(ldapConfig, ldapConnection, null, 0, 0, false);

                // Get user name and add to list
                foreach (SearchResultEntry dets in searchResultEntryCollection)
                {
                    string userName = GetAttributeValue(dets, ldapConfig.UserAttribute, false);

                    if (!string.IsNullOrEmpty(userName))
                    {
                        users.Add(userName);
                    }
                }
            });

            return users;
        }

        /// <summary>
        /// Gets the LDAP authorities.
        /// </summary>
        /// <param name="ldapConfig">The LDAP config.</param>
        /// <param name="count">The count.</param>
        /// <param name="extraFilter">The extra filter.</param>
        /// <returns></returns>
        public static List<string> GetLDAPAuthorities(LDAPConfig ldapConfig, int count, String extraFilter)
        {
            SOLDERALogger.SETUP.Info("Get group name list by the specified extra filter and query count limit using authorities setting...");

            CheckAuthoritiesConfig(ldapConfig);

            List<string> groups = new List<string>();

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // 1. Get the search info
                string searchPath = ldapConfig.AuthoritiesSearchBase;
                string filter = ldapConfig.AuthoritiesSearchFilter;
                string attr = ldapConfig.AuthoritiesRoleAtrribute;

                // 2. Get the extended filter
                if (!string.IsNullOrWhiteSpace(extraFilter))
                {
                    filter = ExtendSearchFilterByExtraAttrVal(filter, attr, extraFilter, 3);
                }                
                SOLDERALogger.DEFAULT.DebugFormat("GetLDAPAuthorities -> Authorities search filter is [{0}]", filter);
                // 3. Get group entry collection with size limit
                SearchResultEntryCollection searchResultEntryCollection = Search(ldapConnection, count, searchPath, filter, true, attr);

                // 4. Get group name and add to list
                foreach (SearchResultEntry entry in searchResultEntryCollection)
                {
                    string groupName = GetAttributeValue(entry, attr, true);
                    groups.Add(groupName);
                }
            });

            return groups;
        }

        /// <summary>
        /// Determines whether [is NBI admin user] [the specified service user name].
        /// </summary>
        /// <param name="ldapConfig">The LDAP config.</param>
        /// <param name="ServiceUserName">Name of the service user.</param>
        /// <param name="ServicePassword">The service password.</param>
        /// <param name="ServiceUserRole">The service user role.</param>
        /// <returns>
        ///   <c>true</c> if [is NBI admin user] [the specified service user name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNBIAdminUser(LDAPConfig ldapConfig, string ServiceUserName, string ServicePassword, string ServiceUserRole)
        {
            SOLDERALogger.SETUP.Info("Check if the ServiceUserName is the NBI administrator user...");

            CheckUserConfig(ldapConfig);
            CheckGroupConfig(ldapConfig);

            string dnOfServiceUserName = "";

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // The first connection binds as the manager and only resolves the service user's
                // DN.
                SearchResultEntryCollection searchResultEntryCollection = GetUserEntries(ldapConfig, ldapConnection, ServiceUserName, 0, 0, true);
                SearchResultEntry entry = searchResultEntryCollection[0];
                dnOfServiceUserName = entry.DistinguishedName;
            });

            bool result = false;

            // The second connection binds as the service user with ServicePassword, so a wrong
            // password throws here before any group check. The group search then runs with that
            // user's own rights.
            LDAPCore(ldapConfig, dnOfServiceUserName, ServicePassword, delegate(LdapConnection ldapConnection)
            {
                // Get search info
                string searchPath = ldapConfig.GroupSearchBase;
                string filter = string.Format(ldapConfig.GroupSearchFilter, EscapeCharacters(dnOfServiceUserName), EscapeCharacters(ServiceUserName));
                string attr = ldapConfig.GroupRoleAtrribute;

                // Get search result
                SearchResultEntryCollection searchResultEntryCollection = Search(ldapConnection, searchPath, filter, true, attr);

                // Check if user belongs to service role
                foreach (SearchResultEntry entry in searchResultEntryCollection)
                {
                    string groupName = GetAttributeValue(entry, attr, true);
                    // Role names are compared ordinal and case-insensitive. The first match ends
                    // the loop.
                    if (groupName.Equals(ServiceUserRole, StringComparison.OrdinalIgnoreCase))
                    {
                        result = true;
                        break;
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Determines whether the specified user exists and can log in with the given password
        /// </summary>
        /// <param name="userName">the user name</param>
        /// <param name="password">the user password.</param>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <returns></returns>
        public static int IsExistLDAPUser(string userName, String password, LDAPConfig ldapConfig)
        {
            SOLDERALogger.SETUP.Info("Check whether the specified user and password exist in ldap server...");

            // 1 -> connection is failed, 0 -> user exist
            int result = 1;

            try
            {
                // An empty or whitespace password is rejected before any request is made. A simple
                // bind with an empty password can succeed as an unauthenticated bind, and the
                // empty value would also make Connect fall back to the manager password.
                if (string.IsNullOrWhiteSpace(password))
                {
                    return result;
                }

                // 1. Get the user dn
                string distinguishedName = GetLDAPUserDN(ldapConfig, userName);

                // 2. Connect to server with given username/password
                LDAPCore(ldapConfig, distinguishedName, password, delegate(LdapConnection ldapConnection)
                {
                    // Reaching the action means the bind with the user's own DN and password
                    // succeeded.
                    result = 0;
                });
            }
            catch (Exception ex)
            {
                String msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, ldapConfig.URL, ldapConfig.ManagerDN);
                SOLDERALogger.SETUP.Warn(msg, ex);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Get the LDAP Group of the specified user
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <param name="userName">the user name.</param>
        /// <returns></returns>
        public static List<string> GetLDAPGroupForUser(LDAPConfig ldapConfig, string userName)
        {
            SOLDERALogger.SETUP.Info("Get the group name list of the specified user...");
            List<string> result = new List<string>();

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // 1. Get the user dn
                SearchResultEntryCollection searchResultEntryCollection = GetUserEntries(ldapConfig, ldapConnection, userName, 0, 0, true);
                SearchResultEntry entry = searchResultEntryCollection[0];
                string userDN = entry.DistinguishedName;
                SOLDERALogger.SETUP.DebugFormat("GetLDAPGroupForUser UserDN: [{0}]", userDN);

                // 2. Get search info
                string searchPath = ldapConfig.AuthoritiesSearchBase;
                // The combined authorities and group filter is searched under the authorities
                // base, so a group counts only if it meets both filters.
                string filter = ExtendGroupSearchFilterBySetting(ldapConfig, userDN, userName);
                SOLDERALogger.SETUP.DebugFormat("GetLDAPGroupForUser groupfilter: [{0}]", filter);
                string attr = ldapConfig.AuthoritiesRoleAtrribute;

                string start = "\\(";
                string end = "=";
                // Extracts the text between the first "(" and the next "=" of GroupSearchFilter.
                // For example, "(member={0})" gives "member" and
                // "(&(objectClass=group)(member={0}))" gives "&(objectClass". That text is
                // requested as an extra attribute.
                Regex regex = new Regex("(?<=(" + start + "))[.\\s\\S]*?(?=(" + end + "))", RegexOptions.Multiline | RegexOptions.Singleline);
                string temStirng = regex.Match(ldapConfig.GroupSearchFilter).Value;

                SearchResultEntryCollection searchResultEntryCollection1 =
                    Search(ldapConnection, searchPath, filter, true, attr, temStirng);

                List<String> exitsNames = new List<string>();         
                
                // Get groups
                foreach (SearchResultEntry entry1 in searchResultEntryCollection1)
                {
                    string groupName = GetAttributeValue(entry1, attr, true);
                    // Duplicates are dropped case-insensitively, and the first spelling seen is
                    // kept.
                    if (exitsNames.FindAll(delegate(string p) { return p.Equals(groupName, StringComparison.OrdinalIgnoreCase); }).ToList().Count < 1)
                    {
                        exitsNames.Add(groupName);
                        result.Add(groupName);
                    }
                }
            });

            return result;
        }

        /// <summary>
        /// Get the group dn in the user dn
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <param name="userName">the user name.</param>
        /// <param name="userDN">the user distinguished name.</param>
        /// <param name="groupName">the group name.</param>
        /// <returns></returns>
        public static string GetLDAPGroupDNByUserDN(LDAPConfig ldapConfig, string userName, string userDN, out string groupName)
        {
            SOLDERALogger.SETUP.Info("Get the group name and group distinguished name by user distinguished name...");

            CheckGroupConfig(ldapConfig);
            string groupDN = "";
            string cGroupName = "";

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // 1. Get search info
                string searchPath = ldapConfig.GroupSearchBase;
                string filter = string.Format(ldapConfig.GroupSearchFilter, EscapeCharacters(userDN), EscapeCharacters(userName));               
                string attr = ldapConfig.GroupRoleAtrribute;

                // 2. Get search result
                SearchResultEntryCollection searchResultEntryCollection = Search(ldapConnection, searchPath, filter, true, attr);

                // When no group matches, both the returned DN and groupName are "". Otherwise the
                // first entry is used.
                if (searchResultEntryCollection != null && searchResultEntryCollection.Count > 0)
                {
                    SearchResultEntry entry = searchResultEntryCollection[0];
                    groupDN = entry.DistinguishedName;
                    cGroupName = GetAttributeValue(entry, attr, true);
                }
            });

            groupName = cGroupName;
            return groupDN;
        }

        /// <summary>
        /// Returns the users and groups of the given list that do not exist in the LDAP server
        /// </summary>
        /// <param name="ldapConfig">the ldap config.</param>
        /// <param name="UserList">the users and groups to check.</param>
        /// <returns>List of Non Existing LDAP Users.</returns>
        public static List<UserRights> PickNonExistingUsers(LDAPConfig ldapConfig, List<UserRights> UserList)
        {
            SOLDERALogger.SETUP.Info("Pick out all non-existing users and groups to list from UserList...");

            CheckUserConfig(ldapConfig);
            CheckAuthoritiesConfig(ldapConfig);

            List<UserRights> NonExistingUsers = new List<UserRights>();

            // An empty list returns without connecting.
            if (UserList.Count == 0)
            {
                return NonExistingUsers;
            }

            LDAPCore(ldapConfig, null, null, delegate(LdapConnection ldapConnection)
            {
                // Check each user/group in the user list
                foreach (UserRights ur in UserList)
                {
                    // For a user
                    if (ur.UserType.Equals("User", StringComparison.OrdinalIgnoreCase))
                    {
                        // Users are matched exactly on UserAttribute, and groups exactly on the
                        // authorities role attribute. A null entry or a blank DN counts as
                        // non-existing.
                        SearchResultEntry entry = GetLDAPUser(ldapConfig, ldapConnection, ur.UserName);
                        if ((entry == null || string.IsNullOrWhiteSpace(entry.DistinguishedName)))
                        {
                            NonExistingUsers.Add(ur);
                        }
                    }
                    else
                    {
                        SearchResultEntry entry = GetLDAPGroupEntry(ldapConfig, ldapConnection, ur.UserName);
                        if ((entry == null || string.IsNullOrWhiteSpace(entry.DistinguishedName)))
                        {
                            NonExistingUsers.Add(ur);
                        }
                    }
                }                
            });

            return NonExistingUsers;
        }

        /// <summary>
        /// Gets the default administrator account by the given distinguished name(assume in a standard ldap server: e.g., cn=isAdmin,ou=admins,ou=system)
        /// </summary>
        /// <param name="userDN">The distinguished name</param>
        /// <returns>the account</returns>
        public static string GetDefaultAdminAccountByUserDN(string userDN)
        {
            string adminAccount = "";
            string cn = GetCNFromUserDN(userDN);

            // Splits the RDN on "=" and takes the second part. For example,
            // "cn=isAdmin,ou=admins,ou=system" gives "cn=isAdmin" and then "isAdmin". The result
            // is "" when the RDN has no "=". With more than one "=", only the text between the
            // first and second "=" is kept.
            string[] adminArray = cn.Split(new char[] { '=' });
            if (adminArray.Length > 1)
            {
                adminAccount = adminArray[1];
            }
            return adminAccount;
        }

        /// <summary>
        /// Exports to PEM.
        /// </summary>
        /// <param name="cert">The cert.</param>
        /// <returns></returns>
        public static string ExportToPEM(X509Certificate cert)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("-----BEGIN CERTIFICATE-----");
            // Exports the DER bytes as Base64. InsertLineBreaks wraps the output every 76
            // characters.
            builder.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert),
                Base64FormattingOptions.InsertLineBreaks));
            builder.AppendLine("-----END CERTIFICATE-----");

            return builder.ToString();
        }
        #endregion
    }
}
