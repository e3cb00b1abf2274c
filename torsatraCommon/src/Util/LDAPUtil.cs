/*
 * Wraps a Novell LDAP connection for binding and searching, and adds static helpers that read an
 * LDAPConfig to test a server, list users, groups and authorities, resolve user DNs, check
 * passwords and check admin membership, plus Windows-domain lookups built on
 * System.DirectoryServices. Each static helper splits config.URL into host and port, creates its
 * own LDAPUtil in a using block, sets server, port, bind DN, password and SSL, and calls Connect
 * explicitly so bind failures surface as a connect error. A Search that completes normally closes
 * the connection, and the next Search reconnects from the stored properties, so a helper that runs
 * several searches binds again for each. Filters are built either by formatting a configured
 * template with escaped values or by splicing an extra clause in before the filter's last
 * character.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Novell.Directory.Ldap;
using System.Security;
using SOLDERALog;
using torsatra.Common.I18N;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using Microsoft.VisualBasic;
using torsatra.Common.Component;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Server;
using torsatra.Common.Model;
using torsatra.Common.DTO.Jober.Security;
using System.Linq;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Instances own one Novell LdapConnection, created in the constructor and closed through
    /// Dispose; the static helpers each create a short-lived instance inside a using block so the
    /// connection is closed even when a search throws.
    /// </summary>
    [Obsolete("LDAPUtil is deprecated, please use LDAPADUtil instead.")]
    public class LDAPUtil : IDisposable
    {
        #region "Fields"
        /// <summary>
        /// The connection owned by this instance; it is created once, reused across every Connect
        /// and Disconnect cycle, and exposed read-only so callers can set SecureSocketLayer or
        /// attach certificate callbacks before connecting.
        /// </summary>
        private LdapConnection m_ldapConn;
        /// <summary>
        /// Built on first use by SearchConstraints and then shared by every Search on this instance
        /// that passes no constraints of its own.
        /// </summary>
        private LdapSearchConstraints m_searchcons;
        /// <summary>
        /// Set by Dispose(bool) so a repeated Dispose call does not disconnect again.
        /// </summary>
        private bool m_disposed;


        #endregion

        #region "Property Defination"
        /// <summary>
        /// Host read only by the parameterless Connect, which Search also calls when it reconnects;
        /// the static helpers fill it from the host part of config.URL.
        /// </summary>
        public string LdapServer { get; set; }

        /// <summary>
        /// Port for the parameterless Connect; a value of 0 is replaced inside Connect with 389,
        /// the standard LDAP port.
        /// </summary>
        public int LdapServerPort { get; set; }

        /// <summary>
        /// Bind DN used on every connect and reconnect; helpers set either the configured manager
        /// DN or, when checking a password, the DN of the user being tested.
        /// </summary>
        public string LoginDN { get; set; }

        /// <summary>
        /// Password paired with LoginDN on every bind, including the automatic reconnect inside
        /// Search.
        /// </summary>
        public string LoginPassword { get; set; }

        /// <summary>
        /// The underlying LDAP connection
        /// </summary>
        public LdapConnection LdapConnection
        {
            // Changes made through this reference, such as SecureSocketLayer or certificate
            // delegates, stay on the connection for all later reconnects of the same instance.
            get { return m_ldapConn; }
        }

        /// <summary>
        /// The default search constraints
        /// </summary>
        private LdapSearchConstraints SearchConstraints
        {
            get
            {
                // Cached after the first call, so a caller that changes the returned object
                // changes the defaults for every later search on this instance.
                if (m_searchcons == null)
                {
                    m_searchcons = new LdapSearchConstraints();
                    // Novell measures this limit in milliseconds, so a search stops waiting after
                    // 30 seconds.
                    m_searchcons.TimeLimit = 30000;
                    // Referrals are followed by the library; the static helpers still catch
                    // LdapReferralException and turn it into an empty result, null or a specific
                    // exception.
                    m_searchcons.ReferralFollowing = true;
                    // A batch size of 1 lets hasMore and next hand back each result as soon as it
                    // arrives rather than after the whole result set.
                    m_searchcons.BatchSize = 1;
                    // Caps a search at 100 entries; Search enforces the same number in its own
                    // loops, treating a MaxResults of 0 as no local cap, so callers needing more
                    // must pass their own constraints.
                    m_searchcons.MaxResults = 100;
                }
                return m_searchcons;
            }
        }
        #endregion

        #region "Construction functions"
        /// <summary>
        /// Create the extend LDAP utility class
        /// </summary>
        public LDAPUtil()
        {
            //create own connection instance
            m_ldapConn = new LdapConnection();
        }
        #endregion

        #region "Public functions"

        /// <summary>
        /// Dispose the object
        /// </summary>
        public void Dispose()
        {
            // Runs the shared disposing path, which disconnects, and then suppresses finalization
            // for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the first call does any work; the flag below is set on both the disposing and
            // non-disposing paths, so a later Dispose is a no-op.
            if (!this.m_disposed)
            {
                // Disconnect touches the managed connection object, so it runs only when called
                // from Dispose and not from a finalizer path.
                if (disposing)
                {
                    //dispose managed
                    this.Disconnect();
                }
            }
            this.m_disposed = true;
        }

        /// <summary>
        /// Connect the ldap server with clear text
        /// </summary>
        /// <param name="ldapServer">The LdapURL of ldap server</param>
        /// <param name="loginDN">The login user DN</param>
        /// <param name="pwd">The login password</param>
        public void Connect(string ldapServer, int serverPort, string loginDN, string pwd)
        {
            // Connects first and then binds, because a bind needs an open connection; a wrong DN
            // or password raises an LdapException from Bind, while an unreachable host fails in
            // Connect.
            if (serverPort == 0)
                serverPort = 389;

            // connect to server
            this.LdapConnection.Connect(ldapServer, serverPort);

            // login to server
            this.LdapConnection.Bind(loginDN, pwd);
        }

        /// <summary>
        /// Connect the ldap server with parameter values
        /// </summary>
        public void Connect()
        {
            // The callback must be in place before connecting because TLS is negotiated inside
            // Connect; with SecureSocketLayer false no callback is added, so callers set SSL on
            // the connection before calling this.
            if (m_ldapConn.SecureSocketLayer)
            {
                m_ldapConn.UserDefinedServerCertValidationDelegate += (c, d) =>
                {
                    // Accepts the server certificate only when the platform reported no policy
                    // errors, so chain or host-name errors end the handshake.
                    return d == System.Net.Security.SslPolicyErrors.None;
                };
            }

            // Delegates to the explicit overload with the stored properties, so a stored port of 0
            // still becomes 389.
            this.Connect(this.LdapServer, this.LdapServerPort, this.LoginDN, this.LoginPassword);
        }


        /// <summary>
        /// Disonnect the ldap server
        /// </summary>
        public void Disconnect()
        {
            // disonnect to server
            if (this.LdapConnection.Connected)
            {
                // Mono's Novell client races its reader thread when it unbinds a bound connection
                // (NullReferenceException or a crash); an anonymous one closes without an unbind.
                try { this.LdapConnection.Bind(null, null); } catch (LdapException) { }
                // Reached only while Connected is true, so calling Disconnect on a closed or
                // never-opened instance does nothing.
                this.LdapConnection.Disconnect();
            }
        }


        /// <summary>
        /// 通过 filter 获取指定长度的验结果 Entry
        /// </summary>
        public List<LdapEntry> Search(string DN, int searchScope, string filter, string[] attrs, int count = 0, LdapSearchConstraints constraints = null)
        {
            // Caller constraints replace the defaults entirely, including MaxResults, which both
            // loops below read as their entry cap.
            var searchcons = constraints ?? this.SearchConstraints;

            // Reconnects and rebinds from the stored properties when an earlier Search on this
            // instance already closed the connection; the helpers depend on this to run several
            // searches on one instance.
            if (!this.LdapConnection.Connected) this.Connect();
            // typesOnly is false so values are returned along with attribute names; searchScope is
            // the LDAP scope number, 1 for one level below DN and 2 for the whole subtree.
            var absMember = this.LdapConnection.Search(DN, searchScope, filter, attrs, false,
                searchcons);
            List<LdapEntry> ldaps = new List<LdapEntry>();

            // LDAPLimit counts accepted attribute values, not entries, and drives the count cap;
            // searchLimt counts entries read and drives the MaxResults cap.
            int LDAPLimit = 0;
            int searchLimt = 0;

            // A positive count bounds the result; 0 or a negative count takes the else branch,
            // which stops only at MaxResults or at the end of the results.
            if (count > 0)
            {
                // Both caps are checked only between entries. Example: count 3 with MaxResults 100
                // stops after three accepted values or 100 entries read, whichever comes first;
                // since one entry can add several values, the list can end with more than count
                // items.
                while (LDAPLimit < count && (searchcons.MaxResults == 0 || searchLimt < searchcons.MaxResults)
                    && absMember.hasMore())
                {
                    searchLimt++;
                    // Logs once per entry read, with the library's count of results held and the
                    // requested attribute names.
                    SOLDERALogger.SETUP.InfoFormat("search count:{0} attr{1}", absMember.Count, string.Join("|", attrs));

                    // next may throw, for example on a referral or a server error; the exception
                    // leaves Search before the Disconnect below, and the using block's Dispose
                    // then closes the connection.
                    var tmp = absMember.next();
                    if (tmp != null)
                    {
                        // An entry is appended once for each requested attribute that has a
                        // non-blank value without '$', so an entry with none of them is dropped
                        // and an entry with two such attributes is appended twice.
                        foreach (var q in attrs)
                        {
                            var tA = tmp.getAttribute(q);
                            // getAttribute gives null when the entry lacks the attribute, and
                            // StringValue reads only the first value of a multi-valued attribute.
                            if (tA != null && !string.IsNullOrWhiteSpace(tA.StringValue) && !tA.StringValue.Contains("$"))
                            {
                                LDAPLimit++;
                                ldaps.Add(tmp);
                            }
                        }
                    }
                }
            }
            else
            {
                // Same acceptance rule as the bounded branch, stopping only at MaxResults entries
                // read (when MaxResults is non-zero) or when the server has no more results.
                while ((searchcons.MaxResults == 0 || searchLimt < searchcons.MaxResults) && absMember.hasMore())
                {
                    searchLimt++;
                    // Logs once per entry read, as in the bounded branch.
                    SOLDERALogger.SETUP.InfoFormat("search count:{0} attr{1}", absMember.Count, string.Join("|", attrs));
                    var tmp = absMember.next();
                    if (tmp != null)
                    {
                        foreach (var q in attrs)
                        {
                            var tA = tmp.getAttribute(q);
                            if (tA != null && !string.IsNullOrWhiteSpace(tA.StringValue) && !tA.StringValue.Contains("$"))
                            {
                                LDAPLimit++;
                                ldaps.Add(tmp);
                            }
                        }
                    }
                }
            }

            // Closes the connection after every completed search, so the next Search on this
            // instance pays for a fresh connect and bind.
            this.Disconnect();
            // Adds a fixed 100 ms pause to every completed search, which accumulates in helpers
            // that search once per user or per group.
            System.Threading.Thread.Sleep(100);
            return ldaps;
        }
        /// <summary>
        /// Subtree search with no count limit; results are still capped by the default 100 entries.
        /// </summary>
        public List<LdapEntry> Search(string DN, string filter, string[] attrs)
        {
            return this.Search(DN, 2, filter, attrs, 0);
        }
        /// <summary>
        /// isSubtree false uses one-level scope, which returns only the direct children of DN and
        /// not DN itself.
        /// </summary>
        public List<LdapEntry> Search(string DN, string filter, string[] attrs, bool isSubtree)
        {
            return this.Search(DN, isSubtree ? 2 : 1, filter, attrs, 0);
        }
        /// <summary>
        /// Subtree search that stops once count values have been accepted; see the main overload
        /// for how one entry can push the total past count.
        /// </summary>
        public List<LdapEntry> Search(string DN, string filter, string[] attrs, int count)
        {
            return this.Search(DN, 2, filter, attrs, count);
        }

        /// <summary>
        /// Tests the LDAP connect.
        /// </summary>
        /// <param name="config">The config.</param>
        public static bool TestLDAPConnection(LDAPConfig config)
        {
            // ParseLDAPURL throws on a malformed URL or an unreachable host before any LDAP
            // connection is attempted.
            SOLDERALogger.SETUP.DebugFormat("config.URL: {0}", config.URL);
            string[] arrURL = ParseLDAPURL(config.URL);
            try
            {
                using (LDAPUtil utilADLdap = new LDAPUtil())
                {
                    utilADLdap.LdapServer = arrURL[0];
                    // arrURL[1] has already been parsed once inside ParseLDAPURL, so this parse
                    // cannot fail here.
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;

                    // Set before Connect so the parameterless Connect attaches its certificate
                    // check.
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    utilADLdap.Disconnect();

                    // Any connect or bind failure escapes as an exception, so the method either
                    // returns true or throws and never returns false.
                    utilADLdap.Connect();
                    return true;
                }
            }
            catch (Exception)
            {
                // Rethrows the original exception unchanged with its stack trace; the using block
                // has already disconnected.
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Parses the LDAP URL.
        /// </summary>
        /// <param name="LdapURL">The LDAP URL.</param>
        static string[] ParseLDAPURL(string LdapURL)
        {
            string[] strURLs = LdapURL.Split(':');
            if (strURLs.Length != 2)
            {
                throw new Exception(Resource.NormalizeBIBLL_ParseLDAPURL_The_URL_is_in_wrong_format__Please_enter__IP_Port_);
            }
            try
            {
                // The parsed value is not kept; callers parse the port text again and rely on this
                // check having passed.
                int port = int.Parse(strURLs[1]);
            }
            catch
            {
                throw new Exception(Resource.NormalizeBIBLL_ParseLDAPURL_The_URL_is_in_wrong_format__Please_enter__IP_Port_);
            }

            string uri = strURLs[0];

            // A host for which NetworkUtil.Ping returns false is rejected before any LDAP traffic,
            // with the host named in the message.
            if (!NetworkUtil.Ping(uri))
            {
                throw new Exception(string.Format(Resource.NormalizeBIBLL_ParseLDAPURL_The_address__0___is_not_reachable_, uri));
            }
            // Returns the raw parts, host text first and port text second.
            return strURLs;
        }

        /// <summary>
        /// Gets all groups.
        /// </summary>
        /// <param name="config">The config.</param>
        public static List<string> GetLDAPGroup(LDAPConfig config, List<string> AuthoritiesList)
        {
            // Searches users with the user filter and, for each qualifying user, collects that
            // user's group role values; it returns the first such list containing any name from
            // AuthoritiesList, compared case-insensitively after trimming, and null when no user
            // matches, the list is null or empty, or a referral stops the search.
            string[] arrURL = ParseLDAPURL(config.URL);

            // Only the group settings are checked here; a blank user base or user filter fails
            // later, during the search.
            if (string.IsNullOrEmpty(config.GroupRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Role_Attribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.GroupSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }
            if (string.IsNullOrEmpty(config.GroupSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    // The callback goes on before Connect because the TLS handshake happens while
                    // connecting; it accepts only certificates with no policy errors.
                    if (config.IsSSL)
                    {
                        utilADLdap.LdapConnection.UserDefinedServerCertValidationDelegate += (c, d) =>
                        {
                            return d == System.Net.Security.SslPolicyErrors.None;
                        };
                    }
                    // Connecting explicitly turns any bind failure into one localized "unable to
                    // connect" exception, logged with the URL and manager DN; the searches below
                    // close this connection and reconnect on their own.
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }

                string userSearchBase = config.UserSearchBase;
                string userSearchFilter = config.UserSearchFilter;
                string userAttr = config.UserAttribute;

                string grpSearchBase = config.GroupSearchBase;
                string groupRoleAttr = config.GroupRoleAtrribute;


                List<LdapEntry> entries;
                try
                {
                    // Requests the user attribute and "dn"; the DN actually used comes from
                    // entry.DN below.
                    entries = utilADLdap.Search(userSearchBase, userSearchFilter, new string[] { userAttr, "dn" });
                    foreach (LdapEntry entry in entries)
                    {
                        var attr = entry.getAttribute(userAttr);
                        // Same acceptance rule as Search: a non-blank first value that contains no
                        // '$'.
                        if (attr != null && !string.IsNullOrWhiteSpace(attr.StringValue)
                            && !attr.StringValue.Contains("$"))
                        {
                            string userDN = entry.DN;
                            string user = attr.StringValue;

                            // GroupSearchFilter is a composite-format template where {0} receives
                            // the escaped user DN and {1} the escaped user value. Example:
                            // "(member={0})" with DN "CN=Bob,OU=Users,DC=corp" gives
                            // "(member=CN=Bob,OU=Users,DC=corp)"; literal braces in the template
                            // must be doubled.
                            string groupFilter = string.Format(config.GroupSearchFilter, EscapeCharacters(userDN), EscapeCharacters(user));
                            List<string> grouplist = new List<string>();

                            // Each group lookup reconnects and binds again, because the previous
                            // Search closed the connection.
                            List<LdapEntry> entries2 = utilADLdap.Search(grpSearchBase, groupFilter, new string[] { groupRoleAttr });
                            foreach (LdapEntry entry2 in entries2)
                            {
                                var attr2 = entry2.getAttribute(groupRoleAttr);
                                if (attr2 != null && !string.IsNullOrWhiteSpace(attr2.StringValue)
                                    && !attr2.StringValue.Contains("$"))
                                {
                                    grouplist.Add(attr2.StringValue);
                                }
                            }

                            // With a null or empty AuthoritiesList no user can match, so every
                            // user is scanned and the method ends by returning null.
                            if (AuthoritiesList != null && AuthoritiesList.Count > 0)
                            {
                                foreach (var authority in AuthoritiesList)
                                {
                                    // The first user whose groups include any authority wins, and
                                    // the remaining users are not searched.
                                    var groupFind = grouplist.FindAll(p => p.ToUpper().Trim() == authority.ToUpper().Trim());
                                    if (groupFind.Count > 0)
                                    {
                                        return grouplist;
                                    }
                                }
                            }

                        }
                    }
                }
                catch (LdapReferralException ex)
                {
                    // A referral is logged and swallowed, and the method then falls through to
                    // return null.
                    SOLDERALogger.SETUP.Error(ex);
                }
                catch (LdapException ex)
                {
                    SOLDERALogger.SETUP.Error(ex);
                    // 87 and 34 are the standard LDAP result codes for a filter error and an
                    // invalid DN syntax; both are reported as user search errors even when the
                    // group search raised them.
                    if (ex.ResultCode == 87)
                    {
                        throw new Exception(Resource.NormalizeBIBLL_GetLDAPUser_Syntax_error_in_User_Search_Filter_);
                    }
                    else if (ex.ResultCode == 34)
                    {
                        throw new Exception(Resource.NormalizeBIBLL_GetLDAPUser_Syntax_error_in_User_Search_Base_);
                    }
                    else
                    {
                        // Any other LDAP result code propagates unchanged.
                        throw;
                    }
                }
            }
            // No match yields null rather than an empty list, so callers must check for null.
            return null;

        }
        /// <summary>
        /// Gets all groups.
        /// </summary>
        /// <param name="config">The config.</param>
        public static List<string> GetLDAPGroup(LDAPConfig config, string testuser)
        {
            // Resolves the groups of one user, or of the first qualifying user when testuser is
            // blank, then looks up each group name among the authorities entries and returns their
            // role values; it returns null when no user qualifies or a referral stops the search.
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.GroupRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Role_Attribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.GroupSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }
            if (string.IsNullOrEmpty(config.GroupSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }


            // Collects authorities across all groups of the chosen user; an authority reachable
            // through two groups appears twice.
            List<string> userGroupList = new List<string>();

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    if (config.IsSSL)
                    {
                        utilADLdap.LdapConnection.UserDefinedServerCertValidationDelegate += (c, d) =>
                        {
                            return d == System.Net.Security.SslPolicyErrors.None;
                        };
                    }
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }

                string userSearchBase = config.UserSearchBase;
                string userSearchFilter = config.UserSearchFilter;
                string userAttr = config.UserAttribute;

                string grpSearchBase = config.GroupSearchBase;
                string groupRoleAttr = config.GroupRoleAtrribute;
                if (!string.IsNullOrWhiteSpace(testuser))
                {
                    // Splices "(attr=value)" in before the user filter's last character, which
                    // assumes the filter ends with the closing parenthesis of a compound filter.
                    // Example: "(&(objectClass=person))" with attribute "uid" and testuser "bob"
                    // gives "(&(objectClass=person)(uid=bob))".
                    userSearchFilter = config.UserSearchFilter.Insert(config.UserSearchFilter.Length - 1, string.Format("({1}={0})", EscapeCharacters(testuser), userAttr));
                }

                List<LdapEntry> entries;
                try
                {
                    entries = utilADLdap.Search(userSearchBase, userSearchFilter, new string[] { userAttr, "dn" });
                    foreach (LdapEntry entry in entries)
                    {
                        var attr = entry.getAttribute(userAttr);
                        if (attr != null && !string.IsNullOrWhiteSpace(attr.StringValue)
                            && !attr.StringValue.Contains("$"))
                        {
                            string userDN = entry.DN;
                            string user = attr.StringValue;

                            // Same template convention as the other overloads: {0} is the escaped
                            // user DN and {1} the escaped user value.
                            string groupFilter = string.Format(config.GroupSearchFilter, EscapeCharacters(userDN), EscapeCharacters(user));
                            List<string> grouplist = new List<string>();

                            // GroupIsSubtree chooses between subtree and one-level scope for the
                            // group search.
                            List<LdapEntry> entries2 = utilADLdap.Search(grpSearchBase, groupFilter, new string[] { groupRoleAttr }, config.GroupIsSubtree);
                            foreach (LdapEntry entry2 in entries2)
                            {
                                var attr2 = entry2.getAttribute(groupRoleAttr);
                                if (attr2 != null && !string.IsNullOrWhiteSpace(attr2.StringValue)
                                    && !attr2.StringValue.Contains("$"))
                                {
                                    grouplist.Add(attr2.StringValue);
                                }
                            }

                            string authoritiesSearchBase = config.AuthoritiesSearchBase;
                            string authoritiesRoleAtrribute = config.AuthoritiesRoleAtrribute;
                            foreach (var authority in grouplist)
                            {
                                // Builds one authorities filter per group with the same splice.
                                // Example: "(&(objectClass=group))" with role attribute "cn" and
                                // group "Admins" gives "(&(objectClass=group)(cn=Admins))".
                                var authoritiesFilter = config.AuthoritiesSearchFilter.
                                    Insert(config.AuthoritiesSearchFilter.Length - 1, string.Format("({0}={1})", authoritiesRoleAtrribute, authority));
                                // Each group costs one more search and therefore one more connect,
                                // bind and 100 ms pause.
                                var entries3 = utilADLdap.Search(authoritiesSearchBase, authoritiesFilter, new string[] { authoritiesRoleAtrribute });
                                foreach (LdapEntry entry3 in entries3)
                                {
                                    var attr3 = entry3.getAttribute(authoritiesRoleAtrribute);
                                    // Every returned entry contributes the first value of the
                                    // authorities role attribute.
                                    userGroupList.Add(attr3.StringValue);
                                }
                            }
                            // Returns after the first qualifying user; later users are never
                            // examined.
                            return userGroupList;
                        }
                    }
                }
                catch (LdapReferralException ex)
                {
                    SOLDERALogger.SETUP.Error(ex);
                }
                catch (LdapException ex)
                {
                    SOLDERALogger.SETUP.Error(ex);
                    if (ex.ResultCode == 87)
                    {
                        throw new Exception(Resource.NormalizeBIBLL_GetLDAPUser_Syntax_error_in_User_Search_Filter_);
                    }
                    else if (ex.ResultCode == 34)
                    {
                        throw new Exception(Resource.NormalizeBIBLL_GetLDAPUser_Syntax_error_in_User_Search_Base_);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Skips the user search and formats GroupSearchFilter directly with the caller's DN and
        /// user value, returning the first role value of every matching group; search exceptions
        /// propagate unchanged.
        /// </summary>
        public static List<string> GetLDAPGroup(LDAPConfig config, string user, string userdn)
        {
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.GroupRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Role_Attribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.GroupSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }
            if (string.IsNullOrEmpty(config.GroupSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }
            List<string> userGroupList = new List<string>();

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    if (config.IsSSL)
                    {
                        utilADLdap.LdapConnection.UserDefinedServerCertValidationDelegate += (c, d) =>
                        {
                            return d == System.Net.Security.SslPolicyErrors.None;
                        };
                    }
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }

                string grpSearchBase = config.GroupSearchBase;
                // {0} takes the escaped userdn and {1} the escaped user, as in the other group
                // overloads.
                string groupFilter = string.Format(config.GroupSearchFilter, EscapeCharacters(userdn), EscapeCharacters(user));
                string groupRoleAttr = config.GroupRoleAtrribute;

                List<LdapEntry> entries2 = utilADLdap.Search(grpSearchBase, groupFilter, new string[] { groupRoleAttr });
                foreach (LdapEntry entry2 in entries2)
                {
                    var attr2 = entry2.getAttribute(groupRoleAttr); 
                    // No blank or '$' check is applied to the role value here.
                    userGroupList.Add(attr2.StringValue);
                }
            }
            // An empty list means no group matched.
            return userGroupList;
        }
        /// <summary>
        /// Gets all groups.
        /// </summary>
        /// <param name="config">The config.</param>
        public static List<string> GetLDAPGroup(LDAPConfig config)
        {
            // Requires the group settings but searches GroupSearchBase with the authorities filter
            // and the authorities role attribute, returning the first role value of each matching
            // entry, capped at 100 entries.
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.GroupRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Role_Attribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.GroupSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }
            if (string.IsNullOrEmpty(config.GroupSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }
            List<string> grouplist = new List<string>();

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    if (config.IsSSL)
                    {
                        utilADLdap.LdapConnection.UserDefinedServerCertValidationDelegate += (c, d) =>
                        {
                            return d == System.Net.Security.SslPolicyErrors.None;
                        };
                    }
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }

                string grpSearchBase = config.GroupSearchBase;
                string groupFilter = config.AuthoritiesSearchFilter;
                string groupRoleAttr = config.AuthoritiesRoleAtrribute;

                List<LdapEntry> entries2 = utilADLdap.Search(grpSearchBase, groupFilter, new string[] { groupRoleAttr });
                foreach (LdapEntry entry2 in entries2)
                {
                    var attr2 = entry2.getAttribute(groupRoleAttr);
                    grouplist.Add(attr2.StringValue);
                }
            }
            return grouplist;
        }

        /// <summary>
        /// Gets LDAP group.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="count">The count.</param>
        /// <param name="extraFilter">The extra filter.</param>
        /// <exception cref="System.Exception">
        /// Role Attribute can not be null.
        /// or
        /// Searchbase can not be null.
        /// or
        /// SearchFilter can not be null.
        /// </exception>
        public static List<string> GetLDAPGroup(LDAPConfig config, int count, string extraFilter)
        {
            // Lists up to count values of the authorities role attribute found under
            // GroupSearchBase, optionally narrowed to values containing extraFilter; search errors
            // are logged and rethrown unchanged.
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.GroupRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Role_Attribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.GroupSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }
            if (string.IsNullOrEmpty(config.GroupSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }

            List<string> groupList = new List<string>();

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                #region Connect server

                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;

                    if (config.IsSSL)
                    {
                        utilADLdap.LdapConnection.UserDefinedServerCertValidationDelegate += (c, d) =>
                        {
                            return d == System.Net.Security.SslPolicyErrors.None;
                        };
                    }

                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }

                #endregion

                try
                {
                    string grpSearchBase = config.GroupSearchBase;
                    string groupFilter = config.AuthoritiesSearchFilter;
                    string groupRoleAttr = config.AuthoritiesRoleAtrribute;

                    // reset groupFilter
                    if (!string.IsNullOrWhiteSpace(extraFilter))
                    {
                        // Builds a substring match "(role=*text*)" before the filter's last
                        // character; escaping turns any '*' typed by the caller into \2a so it is
                        // matched literally. Example: "(&(objectClass=group))" with role "cn" and
                        // extraFilter "fin" gives "(&(objectClass=group)(cn=*fin*))".
                        groupFilter = config.AuthoritiesSearchFilter.
                            Insert(config.AuthoritiesSearchFilter.Length - 1, string.Format("({1}=*{0}*)", EscapeCharacters(extraFilter), groupRoleAttr));
                    }

                    // A count of 0 applies no count cap, leaving only the 100-entry limit.
                    List<LdapEntry> entries2 = utilADLdap.Search(grpSearchBase, groupFilter, new string[] { groupRoleAttr }, count);
                    foreach (LdapEntry entry2 in entries2)
                    {
                        var attr2 = entry2.getAttribute(groupRoleAttr);
                        groupList.Add(attr2.StringValue);
                    }
                }
                catch (Exception ex)
                {
                    // Logged on the DEFAULT logger and rethrown with its original stack.
                    SOLDERALogger.DEFAULT.Error(ex);
                    throw;
                }

            }
            return groupList;
        }


        /// <summary>
        /// Gets the LDAP user DN.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <param name="userName">Name of the user.</param>
        /// <exception cref="System.Exception">
        /// Searchbase can not be null.
        /// or
        /// SearchFilter can not be null.
        /// </exception>
        public static string GetLDAPUserDN(LDAPConfig config, string userName)
        {
            // Searches users by the configured user attribute and returns the DN of the first
            // entry whose value equals userName ignoring case; it returns "" when nothing matches
            // or a referral is raised, and turns filter or base syntax errors into localized
            // exceptions.
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.UserSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }
            if (string.IsNullOrEmpty(config.UserSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }

            List<string> list = new List<string>();

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }
                string userSearchBase = config.UserSearchBase;
                string userSearchFilter = config.UserSearchFilter;
                string userAttr = config.UserAttribute;
                // recreate the search filter
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    // Narrows the filter by splicing "(attr=name)" before its last character.
                    // Example: "(&(objectClass=user))" with attribute "sAMAccountName" and name
                    // "bob" gives "(&(objectClass=user)(sAMAccountName=bob))".
                    userSearchFilter = config.UserSearchFilter.Insert(config.UserSearchFilter.Length - 1, string.Format("({1}={0})", EscapeCharacters(userName), userAttr));
                }

                try
                {
                    List<LdapEntry> entries = utilADLdap.Search(userSearchBase, userSearchFilter, new string[] { userAttr, "dn" });
                    foreach (LdapEntry entry in entries)
                    {
                        // A blank userName leaves the filter as configured, but then no entry can
                        // pass the comparison below, because accepted values are never blank; the
                        // method returns "".
                        var attr = entry.getAttribute(userAttr);
                        if (attr != null && !string.IsNullOrWhiteSpace(attr.StringValue)
                            && !attr.StringValue.Contains("$") &&
                            string.Compare(attr.StringValue, userName, true) == 0)
                        {
                            // string.Compare with ignoreCase true, so "BOB" matches "bob"; the
                            // first such entry's DN is returned.
                            return entry.DN;
                        }
                    }
                }
                catch (LdapReferralException)
                {
                    // A referral ends the lookup with "", the same result as no match.
                    return "";
                }
                catch (LdapException ex)
                {
                    if (ex.ResultCode == 87)
                    {
                        throw new Exception(Resource.NormalizeBIBLL_GetLDAPUser_Syntax_error_in_User_Search_Filter_);
                    }
                    else if (ex.ResultCode == 34)
                    {
                        throw new Exception(Resource.NormalizeBIBLL_GetLDAPUser_Syntax_error_in_User_Search_Base_);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            // Reached when no entry matched.
            return "";

        }

        public static List<string> GetLDAPUserLimit(LDAPConfig config, int count)
        {
            // Passing "" skips the substring narrowing, so all users up to count are listed.
            return GetLDAPUserLimit(config, count, "");
        }


        /// <summary>
        /// Gets the LDAP users.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <exception cref="System.Exception">
        /// Searchbase can not be null.
        /// or
        /// SearchFilter can not be null.
        /// </exception>
        public static List<string> GetLDAPUserLimit(LDAPConfig config, int count, string extraFilter)
        {
            // Lists up to count qualifying values of the user attribute, optionally narrowed to
            // values containing extraFilter; because entries are read only after Search returns, a
            // referral raised during the search yields an empty list.
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.UserSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }
            if (string.IsNullOrEmpty(config.UserSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }

            List<string> list = new List<string>();

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }

                string userSearchBase = config.UserSearchBase;
                string userSearchFilter = config.UserSearchFilter;
                // Logs the filter as configured, before any narrowing.
                SOLDERALogger.DEFAULT.DebugFormat("User Filter is {0}", userSearchFilter);
                string userAttr = config.UserAttribute;

                // reset userSearchFilter
                if (!string.IsNullOrWhiteSpace(extraFilter))
                {
                    // Same substring splice as the group version, e.g. "(&(objectClass=user))"
                    // with attribute "uid" and "jo" gives "(&(objectClass=user)(uid=*jo*))".
                    userSearchFilter = config.UserSearchFilter.
                        Insert(config.UserSearchFilter.Length - 1, string.Format("({1}=*{0}*)", EscapeCharacters(extraFilter), userAttr));
                }

                try
                {
                    // Only the user attribute is requested, so only entries with a qualifying
                    // value for it are returned.
                    List<LdapEntry> entries = utilADLdap.Search(userSearchBase, userSearchFilter, new string[] { userAttr }, count);
                    foreach (LdapEntry entry in entries)
                    {
                        var attr = entry.getAttribute(userAttr);
                        if (attr != null && !string.IsNullOrWhiteSpace(attr.StringValue)
                            && !attr.StringValue.Contains("$"))
                        {
                            list.Add(attr.StringValue);
                        }
                    }
                }
                catch (LdapReferralException)
                {
                    return list;
                }
                catch (LdapException ex)
                {
                    if (ex.ResultCode == 87)
                    {
                        throw new Exception(Resource.NormalizeBIBLL_GetLDAPUser_Syntax_error_in_User_Search_Filter_);
                    }
                    else if (ex.ResultCode == 34)
                    {
                        throw new Exception(Resource.NormalizeBIBLL_GetLDAPUser_Syntax_error_in_User_Search_Base_);
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // Catches only exceptions from the try body; the exceptions thrown by the
                    // LdapException handler above are not caught here.
                    SOLDERALogger.DEFAULT.Error(ex);
                    throw;
                }

            }
            return list;
        }


        /// <summary>
        /// Gets the LDAP user.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <exception cref="System.Exception">
        /// Searchbase can not be null.
        /// or
        /// SearchFilter can not be null.
        /// </exception>
        public static List<string> GetLDAPUser(LDAPConfig config)
        {
            // Lists the qualifying values of the user attribute for every user the configured
            // filter matches, capped at 100 entries; a referral returns an empty list.
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.UserSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }
            if (string.IsNullOrEmpty(config.UserSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }

            List<string> list = new List<string>();

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }

                string userSearchBase = config.UserSearchBase;
                string userSearchFilter = config.UserSearchFilter;
                string userAttr = config.UserAttribute;

                try
                {
                    List<LdapEntry> entries = utilADLdap.Search(userSearchBase, userSearchFilter, new string[] { userAttr });
                    foreach (LdapEntry entry in entries)
                    {
                        var attr = entry.getAttribute(userAttr);
                        if (attr != null && !string.IsNullOrWhiteSpace(attr.StringValue)
                            && !attr.StringValue.Contains("$"))
                        {
                            list.Add(attr.StringValue);
                        }
                    }
                }
                catch (LdapReferralException)
                {
                    return list;
                }
                catch (LdapException ex)
                {
                    if (ex.ResultCode == 87)
                    {
                        throw new Exception(Resource.NormalizeBIBLL_GetLDAPUser_Syntax_error_in_User_Search_Filter_);
                    }
                    else if (ex.ResultCode == 34)
                    {
                        throw new Exception(Resource.NormalizeBIBLL_GetLDAPUser_Syntax_error_in_User_Search_Base_);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Escapes filter-value special characters in the RFC 4515 style: backslash first, so the
        /// backslashes added for the later characters are not escaped again, then '(' and ')', '*'
        /// and NUL. Example: "a(b)*" becomes "a\28b\29\2a". A null input throws on Contains.
        /// </summary>
        private static string EscapeCharacters(string str)
        {
            var chars = new List<string>() { "\\", "(", ")" };
            foreach (var c in chars)
            {
                if (str.Contains(c))
                {
                    // "{0:x2}" writes the character code as two lowercase hex digits: backslash
                    // (92) becomes \5c, '(' (40) becomes \28 and ')' (41) becomes \29.
                    str = str.Replace(c, string.Format(@"\{0:x2}", (int)c[0]));
                }
            }
            // These run after the backslash pass, so the backslash each one adds stays single.
            str = str.Replace("*", @"\2a").Replace("\0", @"\00");
            return str;
        }

        /// <summary>
        /// Finds a user whose configured UserAttribute equals the given name and returns the first
        /// matching entry, with cn, sAMAccountName and memberOf requested; when nothing matches it
        /// returns an empty LdapEntry rather than null, and callers test for a blank DN.
        /// </summary>
        public static LdapEntry GetLDAPUser(LDAPConfig config, string sAMAccountName)
        {
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.UserSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }
            if (string.IsNullOrEmpty(config.UserSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }
            // This empty entry is returned unchanged when the search finds nothing.
            LdapEntry userEntryTmp = new LdapEntry();

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }

                string userSearchBase = config.UserSearchBase;
                // Drops the filter's last character and appends "(attr=value))". Example:
                // "(&(objectClass=user))" with UserAttribute "sAMAccountName" and name "bob" gives
                // "(&(objectClass=user)(sAMAccountName=bob))"; UserAttribute is concatenated into
                // the format string itself.
                string userSearchFilter = config.UserSearchFilter.Substring(0, config.UserSearchFilter.Length - 1) + string.Format
                    ("(" + config.UserAttribute + "={0}))", EscapeCharacters(sAMAccountName));
                // Search keeps only entries that have at least one of cn, sAMAccountName or
                // memberOf with a non-blank first value free of '$'.
                string userAttr = "cn";
                SOLDERALogger.SETUP.DebugFormat(Resource.NormalizeBIBLL_GetLDAPUser_Looking_for_User_DN_of___0__, sAMAccountName);
                SOLDERALogger.SETUP.DebugFormat(Resource.NormalizeBIBLL_GetLDAPUser_UserSearchBase____0__, userSearchBase);
                SOLDERALogger.SETUP.DebugFormat(Resource.NormalizeBIBLL_GetLDAPUser_filter____0__, userSearchFilter);
                // Search exceptions are not translated here and reach the caller unchanged.
                List<LdapEntry> entries = utilADLdap.Search(userSearchBase, userSearchFilter, new string[] { userAttr, "sAMAccountName", "memberOf" });
                foreach (LdapEntry entry in entries)
                {
                    // Takes the first result and stops; any further matches are ignored.
                    userEntryTmp = entry;
                    break;
                }
            }

            return userEntryTmp;
        }

        /// <summary>
        /// Gets all authorities.
        /// </summary>
        /// <param name="config">The config.</param>
        public static List<string> GetLDAPAuthorities(LDAPConfig config, int count, string extraFilter)
        {
            // Lists up to count values of the authorities role attribute under the authorities
            // base, optionally narrowed by a cn substring; a referral returns an empty list, and
            // result codes 87 and 34 become authorities-specific messages.
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.AuthoritiesRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_RoleAtrribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.AuthoritiesSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_SearchBase_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.AuthoritiesSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }

            List<string> list = new List<string>();

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                #region connect server
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }
                #endregion

                string groupSearchBase = config.AuthoritiesSearchBase;
                string groupSearchFilter = config.AuthoritiesSearchFilter;
                string groupRoleAtrribute = config.AuthoritiesRoleAtrribute;

                // recreate the search filter
                if (!string.IsNullOrWhiteSpace(extraFilter))
                {
                    // The substring clause always tests cn, e.g. "(&(objectClass=group))" with
                    // "ops" gives "(&(objectClass=group)(cn=*ops*))"; the role attribute only
                    // decides which value is returned.
                    groupSearchFilter = config.AuthoritiesSearchFilter.
                        Insert(config.AuthoritiesSearchFilter.Length - 1, string.Format("(cn=*{0}*)", EscapeCharacters(extraFilter), groupRoleAtrribute));
                }

                SOLDERALogger.DEFAULT.DebugFormat("Authorities Search Filter is {0}", groupSearchFilter);

                try
                {
                    // A count of 0 means only the 100-entry cap applies.
                    List<LdapEntry> entries = utilADLdap.Search(groupSearchBase, groupSearchFilter, new string[] { groupRoleAtrribute }, count);
                    foreach (LdapEntry entry in entries)
                    {
                        var attr = entry.getAttribute(groupRoleAtrribute);
                        // Each entry contributes the first value of the role attribute.
                        list.Add(attr.StringValue);
                    }
                }
                catch (LdapReferralException)
                {
                    return list;
                }
                catch (LdapException ex)
                {
                    if (ex.ResultCode == 87)
                    {
                        // These messages are fixed English text rather than localized resources.
                        throw new Exception("Syntax error in Authorities Search Filter.");
                    }
                    else if (ex.ResultCode == 34)
                    {
                        throw new Exception("Syntax error in Authorities Search Base.");
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // Catches only exceptions from the try body; it logs them to DEFAULT and
                    // rethrows them unchanged.
                    SOLDERALogger.DEFAULT.Error(ex);
                    throw;
                }
            }
            return list;
        }

        /// <summary>
        /// Gets all authorities.
        /// </summary>
        /// <param name="config">The config.</param>
        public static List<string> GetLDAPAuthorities(LDAPConfig config)
        {
            // Lists the first role value of every entry the authorities filter matches under the
            // authorities base, with no narrowing and the default 100-entry cap.
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.AuthoritiesRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_RoleAtrribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.AuthoritiesSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_SearchBase_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.AuthoritiesSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }

            List<string> list = new List<string>();

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                #region connect server
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }
                #endregion

                string authoritiesSearchBase = config.AuthoritiesSearchBase;
                string authoritiesSearchFilter = config.AuthoritiesSearchFilter;
                string authoritiesRoleAtrribute = config.AuthoritiesRoleAtrribute;
                try
                {
                    List<LdapEntry> entries = utilADLdap.Search(authoritiesSearchBase, authoritiesSearchFilter, new string[] { authoritiesRoleAtrribute });
                    foreach (LdapEntry entry in entries)
                    {
                        var attr = entry.getAttribute(authoritiesRoleAtrribute);
                        list.Add(attr.StringValue);
                    }
                }
                catch (LdapReferralException)
                {
                    return list;
                }
                catch (LdapException ex)
                {
                    if (ex.ResultCode == 87)
                    {
                        throw new Exception("Syntax error in Authorities Search Filter.");
                    }
                    else if (ex.ResultCode == 34)
                    {
                        throw new Exception("Syntax error in Authorities Search Base.");
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            return list;
        }




        /// <summary>
        ///  Password checking when login;
        /// </summary>
        public static int IsExistLDAPUser(string userName, string password, LDAPConfig ldapConfig)
        {
            // Returns 0 when the user's DN can be found with the manager account and a bind with
            // that DN and the given password succeeds; it returns 1 for a blank password, an
            // unknown user or any other failure, including configuration or network errors, which
            // are logged as warnings.
            try
            {
                // A simple bind with a DN and an empty password is an unauthenticated bind that
                // LDAP servers may accept, so a blank password is rejected before any bind.
                if (string.IsNullOrWhiteSpace(password))
                {
                    return 1;
                }
                // Runs on a separate connection bound as the manager and turns the login name into
                // a DN; its exceptions are caught below and yield 1.
                LdapEntry userEntry = GetLDAPUser(ldapConfig, userName);
                if (userEntry == null || string.IsNullOrWhiteSpace(userEntry.DN))
                {
                    return 1;
                }

                string[] arrURL = ParseLDAPURL(ldapConfig.URL);
                using (LDAPUtil utilADLdap = new LDAPUtil())
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    // Binding as the user is the password check itself; nothing is searched on
                    // this connection.
                    utilADLdap.LoginDN = userEntry.DN;
                    utilADLdap.LoginPassword = password;
                    utilADLdap.LdapConnection.SecureSocketLayer = ldapConfig.IsSSL;
                    utilADLdap.Disconnect();
                    utilADLdap.Connect();
                    // Returns 0 once Connect succeeds; the using block then disconnects.
                    return 0;
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, ldapConfig.URL, ldapConfig.ManagerDN);
                SOLDERALogger.SETUP.Warn(msg, ex);
                return 1;
            }
        }

        /// <summary>
        /// Returns the distinct authorities role values of entries that match both the authorities
        /// filter and the group membership filter for one user; any failure, including a user
        /// lookup that finds nothing, is logged and rethrown as the generic connect error.
        /// </summary>
        public static List<string> GetLDAPGroupForUser(LDAPConfig config, string userName)
        {
            string[] arrURL;
            List<string> userGroupList;
            LdapEntry userEntry;
            string authoritiesSearchBase;
            string authoritiesSearchFilter;
            string leftBracket;
            string rightBracket;
            Regex entired;
            string _RightBackMatch;
            List<LdapEntry> _SerchResult;
            List<string> _matchStrs;

            try
            {
                arrURL = ParseLDAPURL(config.URL);
                userGroupList = new List<string>();
                using (LDAPUtil utilADLdap = new LDAPUtil())
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    // Binds as the manager first so bad settings fail here; the Search below
                    // reconnects on its own.
                    utilADLdap.Connect();
                    // GetLDAPUser opens and closes its own connection to find the user entry.
                    userEntry = GetLDAPUser(config, userName);
                    authoritiesSearchBase = config.AuthoritiesSearchBase;
                    string format;
                    // Any '&' in the authorities filter makes the group filter sit inside its own
                    // AND. Examples: "(objectClass=group)" with "(member={0})" gives
                    // "(&(objectClass=group)(member={0}))"; "(&(objectClass=group))" gives
                    // "(&(&(objectClass=group))(&(member={0})))".
                    if (config.AuthoritiesSearchFilter.IndexOf("&") > -1)
                    {
                        format = "(&{0}(&{1}))";
                    }
                    else
                    {
                        format = "(&{0}{1})";
                    }
                    // The combined text is itself a format template for the next Format, so braces
                    // in AuthoritiesSearchFilter are read as placeholders there too.
                    authoritiesSearchFilter = string.Format(format, config.AuthoritiesSearchFilter, config.GroupSearchFilter);
                    string gp = EscapeCharacters(userEntry.DN);
                    SOLDERALogger.SETUP.DebugFormat("GetLDAPGroupForUser UserDN: [{0}]",gp);
                    // The second Format fills the group filter's {0} with the escaped user DN and
                    // {1} with the escaped userName.
                    authoritiesSearchFilter = string.Format(authoritiesSearchFilter, gp, EscapeCharacters(userName));
                    SOLDERALogger.SETUP.DebugFormat("GetLDAPGroupForUser groupfilter: [{0}]", authoritiesSearchFilter);
                    string authoritiesRoleAtrribute = config.AuthoritiesRoleAtrribute;
                    leftBracket = "\\(";
                    rightBracket = "=";
                    // The pattern takes the text after the first "(" up to the next "=", lazily
                    // and across lines: "(member={0})" yields "member", while "(&(member={0}))"
                    // yields "&(member" because the match starts right after the first "(".
                    entired = new Regex("(?<=(" + leftBracket + "))[.\\s\\S]*?(?=(" + rightBracket + "))", RegexOptions.Multiline | RegexOptions.Singleline);
                    _RightBackMatch = entired.Match(config.GroupSearchFilter).Value.ToString();
                    // Requests the authorities role attribute plus the membership attribute name
                    // taken from the group filter.
                    _SerchResult = utilADLdap.Search(authoritiesSearchBase, authoritiesSearchFilter, new string[] { authoritiesRoleAtrribute, _RightBackMatch });
                    _matchStrs = new List<string>();
                    foreach (LdapEntry entry2 in _SerchResult)
                    {
                        var groupAttr = entry2.getAttribute(authoritiesRoleAtrribute);

                        // Adds each role value once, comparing trimmed upper-case forms, so
                        // "Admins " and "admins" count as one value and the first spelling seen is
                        // kept.
                        if (userGroupList.FindAll(p => p.ToUpper().Trim() == groupAttr.StringValue.ToUpper().Trim()).ToList().Count() < 1)
                        {
                            _matchStrs.Add(groupAttr.StringValue);
                            userGroupList.Add(groupAttr.StringValue);
                        }
                    }
                }
                return userGroupList;
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error(ex);
                // Every error, including search and format errors, is reported with the same
                // connect message; the original is only in the log.
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
            }
        }
        public static bool IsNBIAdminUser(string ServiceUserName, string ServicePassword, LDAPConfig ldapConfig, List<GroupRoleMap> GroupRoleMaps)
        {
            // Begin to connect ldap function
            string[] arrURL = ParseLDAPURL(ldapConfig.URL);
            // Authorities settings must be present, while the membership check below uses
            // GroupSearchBase, GroupSearchFilter and GroupRoleAtrribute.
            if (string.IsNullOrEmpty(ldapConfig.AuthoritiesRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_RoleAtrribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(ldapConfig.AuthoritiesSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_SearchBase_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(ldapConfig.AuthoritiesSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }

            if (ServiceUserName.Contains(@"\"))
            {
                throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_Please_don_t_input_domain_name_);
            }
            // The manager account resolves the user on its own connection; search errors from that
            // lookup propagate unchanged.
            LdapEntry userEntry = GetLDAPUser(ldapConfig, ServiceUserName);
            // GetLDAPUser returns an empty entry rather than null when nothing matches, so a blank
            // DN means the user was not found.
            if (string.IsNullOrWhiteSpace(userEntry.DN))
            {
                SOLDERALogger.SETUP.Error("User DN is empty");
                SOLDERALogger.SETUP.Debug("Service username: " + ServiceUserName + Resource.TheuserisnoinActiveDirectory);
                throw new Exception(Resource.TheuserisnoinActiveDirectory);
            }
            // This connection exists only to test the password: either Connect succeeds and the
            // instance is disposed, or the wrong-credentials exception is thrown.
            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = userEntry.DN;
                    utilADLdap.LoginPassword = ServicePassword;
                    utilADLdap.LdapConnection.SecureSocketLayer = ldapConfig.IsSSL;
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    // Logs the user DN that failed to bind rather than the manager DN.
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, ldapConfig.URL, utilADLdap.LoginDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_The_username_or_password_is_incorrect_);
                }
            }
            // convert ldap roles to NBI roles
            // Begin to validate the administrator roles
            LDAPConfig LDAPConfigStatic = ldapConfig;
            // A second connection bound as the manager runs the group search, so the role check
            // does not depend on the user's own read rights.
            using (LDAPUtil utilADStaticLdap = new LDAPUtil())
            {
                try
                {
                    utilADStaticLdap.LdapServer = arrURL[0];
                    utilADStaticLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADStaticLdap.LoginDN = LDAPConfigStatic.ManagerDN;
                    utilADStaticLdap.LoginPassword = LDAPConfigStatic.Password;
                    utilADStaticLdap.LdapConnection.SecureSocketLayer = LDAPConfigStatic.IsSSL;
                    utilADStaticLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, LDAPConfigStatic.URL, LDAPConfigStatic.ManagerDN);
                    SOLDERALogger.SETUP.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }

                string authoritiesSearchBase = LDAPConfigStatic.AuthoritiesSearchBase;
                string authoritiesSearchFilter = LDAPConfigStatic.AuthoritiesSearchFilter;
                string authoritiesRoleAtrribute = LDAPConfigStatic.AuthoritiesRoleAtrribute;

                List<string> adminGroups = new List<string>();
                foreach (GroupRoleMap item in GroupRoleMaps)
                {
                    // Only maps whose AuthName is exactly "Admin", case-sensitive, count as
                    // administrator groups.
                    if (item.AuthName == "Admin")
                    {
                        adminGroups.Add(item.GroupName);
                    }
                }
                // assert the administrator roles
                if (adminGroups.Count < 1)
                {
                    // Thrown before any search when no group is mapped to Admin.
                    throw new Exception("Please assign at least one LADP group to \"Administrator\" role. ");
                }
                SOLDERALogger.SETUP.DebugFormat("AdminGroupsCount: [{0}]", adminGroups.Count);
                SOLDERALogger.SETUP.DebugFormat(Resource.NormalizeBIBLL_IsNBIAdminUser_AdminGroups____0__, string.Join("] [", adminGroups));

                try
                {
                    // format the admin group search filter
                    SOLDERALogger.SETUP.DebugFormat("GroupSearchFilter: [{0}]", LDAPConfigStatic.GroupSearchFilter);
                    SOLDERALogger.SETUP.DebugFormat("UserDN: [{0}]", userEntry.DN);
                    SOLDERALogger.SETUP.DebugFormat("ServiceUserName: [{0}]", ServiceUserName);
                    // Same template convention as GetLDAPGroup: {0} is the escaped user DN and {1}
                    // the escaped service user name.
                    var adminGroupSearchFilter = string.Format(LDAPConfigStatic.GroupSearchFilter, EscapeCharacters(userEntry.DN), EscapeCharacters(ServiceUserName));

                    SOLDERALogger.SETUP.DebugFormat("GroupSearchBase: [{0}]", LDAPConfigStatic.GroupSearchBase);
                    SOLDERALogger.SETUP.DebugFormat("Filter: [{0}]", adminGroupSearchFilter);
                    SOLDERALogger.SETUP.DebugFormat("GroupRoleAtrribute: [{0}]", LDAPConfigStatic.GroupRoleAtrribute);
                    List<LdapEntry> entries2 = utilADStaticLdap.Search(LDAPConfigStatic.GroupSearchBase, adminGroupSearchFilter, new string[] { LDAPConfigStatic.GroupRoleAtrribute });
                    if (entries2 != null && entries2.Count > 0)
                    {
                        SOLDERALogger.SETUP.DebugFormat("GroupSearchCount: [{0}]", entries2.Count);
                        foreach (LdapEntry entry2 in entries2)
                        {
                            var groupAttr = entry2.getAttribute(LDAPConfigStatic.GroupRoleAtrribute);
                            SOLDERALogger.SETUP.DebugFormat("GroupSearchResult: [{0}]", groupAttr.StringValue);
                            foreach (var group in adminGroups)
                            {
                                // Ordinal, case-insensitive equality between the group's first
                                // role value and a mapped admin group name; the first match
                                // returns true.
                                if (string.Compare(groupAttr.StringValue, group, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (LdapReferralException ex)
                {
                    SOLDERALogger.SETUP.Debug(Resource.NormalizeBIBLL_IsNBIAdminUser_AD_Ldap_can_not_get_search_result, ex);
                    // A referral is reported as a missing group rather than swallowed.
                    throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_Can_not_find_the_relevant_group_for_the_service_account__Please_verify_the_Group_settings_);
                }
                catch (LdapException ex)
                {
                    SOLDERALogger.SETUP.Debug(Resource.NormalizeBIBLL_IsNBIAdminUser_AD_Ldap_can_not_get_search_result, ex);
                    if (ex.ResultCode == 87)
                    {
                        // Result codes 87 and 34 are reported here as group filter and group base
                        // errors.
                        throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_Syntax_error_in_Group_Search_Filter_);
                    }
                    else if (ex.ResultCode == 34)
                    {
                        throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_Syntax_error_in_Group_Search_Base_);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            // Reached when the user's groups include no admin group, so the method reports failure
            // by throwing and never returns false.
            throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_The_user_is_not_in__Administrator__role_);
        }

        public static void GetInfoUseCurrent()
        {
            // Uses the domain this computer is joined to, not a configured server.
            Domain localDomain = Domain.GetComputerDomain();
            WindowsIdentity myIdentity = WindowsIdentity.GetCurrent();
            // Requires the "DOMAIN\account" form of the Windows name; a name without a backslash
            // makes index 1 out of range.
            var account = myIdentity.Name.Split('\\')[1];
            DirectoryEntry entry = localDomain.GetDirectoryEntry();
            // Matches user objects whose sAMAccountName equals the account part of the current
            // identity.
            DirectorySearcher mySearcher = new DirectorySearcher(entry, string.Format("(&(objectCategory=user)(sAMAccountName={0}))", account));
            var results = mySearcher.FindAll();
            foreach (SearchResult sr in results)
            {
                if (sr != null)
                {
                    var uservalue = sr.GetDirectoryEntry().Properties["distinguishedName"].Value;
                    if (uservalue != null)
                    {
                        uservalue.ToString();
                    }
                    else
                    {
                        var result = string.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Gets the domain controller ip.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        public static string GetDomainControllerIp(string userName, string password)
        {
            // Returns the IP address of a domain controller for the user's domain while
            // impersonating the given account; any failure, including failed impersonation, is
            // logged at debug level and yields null.
            try
            {
                using (Impersonation imp = new Impersonation())
                {
                    try
                    {
                        imp.Impersonate(userName, password);
                    }
                    catch (Exception ex)
                    {
                        // Wrapped with context and caught by the outer handler, so it never leaves
                        // the method.
                        throw new Exception("Impersonation failed", ex);
                    }

                    // Begin to connect ldap function
                    DirectoryContext directoryContext = new DirectoryContext(DirectoryContextType.Domain, WindowsUtil.GetDomainName(userName));
                    // FindOne locates one domain controller for the domain named by
                    // WindowsUtil.GetDomainName, while the impersonation scope is still open.
                    DomainController searchDomainController = DomainController.FindOne(directoryContext);
                    return searchDomainController.IPAddress;
                }
            }
            catch (Exception ex)
            {
                SOLDERALogger.SETUP.Debug("GetDomainControllerIp", ex);
            }
            return null;
        }


        /// <summary>
        /// Gets the user dn.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        public static string GetUserDn(string userName, string password)
        {
            // Looks up the user's distinguishedName by sAMAccountName in the user's domain; when
            // the lookup throws or finds nothing, it falls back to GetUserLdapInfo(userName,
            // password).ManagerDN.
            try
            {
                using (Impersonation imp = new Impersonation())
                {
                    try
                    {
                        imp.Impersonate(userName, password);
                    }
                    catch (Exception ex)
                    {
                        // A failed impersonation is only logged; the domain lookup below still
                        // runs.
                        SOLDERALogger.SETUP.DebugFormat("Can not login in:{0}", userName, ex);
                    }
                    // Begin to connect ldap function
                    DirectoryContext directoryContext = new DirectoryContext(DirectoryContextType.Domain, WindowsUtil.GetDomainName(userName));
                    Domain _domain = Domain.GetDomain(directoryContext);

                    // Requires "DOMAIN\account"; without a backslash this throws, is caught below,
                    // and the fallback runs.
                    string account = userName.Split('\\')[1];
                    DirectoryEntry entry = _domain.GetDirectoryEntry();
                    DirectorySearcher mySearcher = new DirectorySearcher(entry, string.Format("(&(objectCategory=user)(sAMAccountName={0}))", EscapeCharacters(account)));

                    var results = mySearcher.FindAll();
                    foreach (SearchResult sr in results)
                    {
                        if (sr != null)
                        {
                            var uservalue = sr.GetDirectoryEntry().Properties["distinguishedName"].Value;
                            // A result without distinguishedName returns "" directly, and in that
                            // case the fallback is not tried.
                            var result = uservalue == null ? string.Empty : uservalue.ToString();
                            SOLDERALogger.SETUP.Debug(result);
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SOLDERALogger.SETUP.Debug("GetInfoByUser", ex);
            }

            // The fallback binds again with the same credentials, so a failure there yields an
            // empty or null ManagerDN rather than an exception.
            return GetUserLdapInfo(userName, password).ManagerDN;
        }

        public static bool ServerCallBack(System.DirectoryServices.Protocols.LdapConnection connection, System.Security.Cryptography.X509Certificates.X509Certificate certificate)
        {
            // Accepts the certificate only when X509Certificate2.Verify passes chain validation
            // and LDAPADUtil.IsCertificateForHost accepts it for the session's host name.
            X509Certificate2 cert = new X509Certificate2(certificate);
            return cert.Verify() && LDAPADUtil.IsCertificateForHost(cert, connection.SessionOptions.HostName);
        }

        public static string GetUserDn(string baseDN, System.DirectoryServices.Protocols.LdapConnection con, string username)
        {
            // Scans every entry under baseDN and returns the first DN whose leading RDN value
            // equals username ignoring case; it returns "" when nothing matches or any error
            // occurs, logged at debug level.
            try
            {
                // "(objectClass=*)" matches every entry, so the match is decided entirely in the
                // loop below, not by the server.
                var filter = "(objectClass=*)";
                var request = new System.DirectoryServices.Protocols.SearchRequest(baseDN,
                    filter, System.DirectoryServices.Protocols.SearchScope.Subtree, new string[0]);
                var response = (System.DirectoryServices.Protocols.SearchResponse)con.SendRequest(request);
                SOLDERALogger.SETUP.InfoFormat("GetUserDn -> the response's entries count is [{0}]", response.Entries.Count.ToString());
                foreach (System.DirectoryServices.Protocols.SearchResultEntry entry in response.Entries)
                {
                    // The leading RDN is the text before the first comma, and its value is
                    // everything after the first '='. Example: "CN=Bob Smith,OU=Users,DC=corp"
                    // gives "Bob Smith".
                    var rdn = entry.DistinguishedName.Split(',')[0];
                    if (string.Equals(rdn.Substring(rdn.IndexOf('=') + 1).Trim(), username, StringComparison.OrdinalIgnoreCase))
                    {
                        return entry.DistinguishedName;
                    }
                }
            }
            catch (Exception ex)
            {
                SOLDERALogger.SETUP.Debug(ex);
            }
            return "";
        }

        /// <summary>
        /// Gets the user LDAP info.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="host">The ip address of server.</param>
        /// <param name="port">The port.</param>
        /// <param name="isSSL">The is SSL.</param>
        /// <param name="baseDN">the root label caculated by dns information where the user in </param>
        public static string GetUserLdapInfo(string username, string password, string host, int port, bool isSSL, string baseDN)
        {
            // Tries three ways in order to find the user's DN: an anonymous bind with a full
            // subtree scan, then a basic bind with the user's credentials and the same scan, then
            // an ADSI search by sAMAccountName; it returns "" when all three fail.
            var dn = "";
            try
            {
                var conn = new System.DirectoryServices.Protocols.LdapConnection(new System.DirectoryServices.Protocols.LdapDirectoryIdentifier(host, port));
                conn.SessionOptions.SecureSocketLayer = isSSL;
                // ServerCallBack decides whether the server certificate is accepted when SSL is
                // on.
                conn.SessionOptions.VerifyServerCertificate = new System.DirectoryServices.Protocols.VerifyServerCertificateCallback(ServerCallBack);
                conn.Credential = new NetworkCredential(string.Empty, string.Empty);
                // An anonymous bind with empty credentials is tried first, so directories that
                // allow anonymous reads need no user password.
                conn.AuthType = System.DirectoryServices.Protocols.AuthType.Anonymous;
                conn.Bind();
                dn = GetUserDn(baseDN, conn, username);

                if (string.IsNullOrWhiteSpace(dn))
                {
                    // Nothing matched anonymously, so the same connection binds again with the
                    // user's own credentials.
                    SOLDERALogger.SETUP.Info(Resource.LDAPUtil_GetUserLdapInfo_Can_not_find_the_user__0__when_using_none_credential_mode__try_login_mode_);
                    SOLDERALogger.SETUP.DebugFormat(Resource.Username, username);
                    conn.Credential = new NetworkCredential(username, password);
                    conn.AuthType = System.DirectoryServices.Protocols.AuthType.Basic;
                    conn.Bind();
                    dn = GetUserDn(baseDN, conn, username);
                }
            }
            catch (Exception ex)
            {
                // Errors from either bind or scan are logged, leaving dn blank so the ADSI attempt
                // below runs.
                SOLDERALogger.SETUP.Debug(ex);
            }
            if (string.IsNullOrWhiteSpace(dn))
            {
                SOLDERALogger.SETUP.InfoFormat("Can not find user when using System.DirectoryServices.Protocols.LdapConnection");
                SOLDERALogger.SETUP.DebugFormat(Resource.Username, username);
                var directoryEntry = new DirectoryEntry(string.Format("{0}://{1}:{2}/{3}", isSSL ? "LDAPS" : "LDAP", host, port, baseDN), username, password,
                    System.DirectoryServices.AuthenticationTypes.Secure);
                try
                {
                    var mySearcher = new DirectorySearcher(directoryEntry, string.Format("(&(objectCategory=user)(sAMAccountName={0}))", EscapeCharacters(username)));

                    var results = mySearcher.FindAll();
                    foreach (SearchResult sr in results)
                    {
                        if (sr != null)
                        {
                            var uservalue = sr.GetDirectoryEntry().Properties["distinguishedName"].Value;
                            var result = uservalue == null ? string.Empty : uservalue.ToString();
                            SOLDERALogger.SETUP.Debug(result);
                            // Returns the first result's DN, or "" when that result lacks
                            // distinguishedName.
                            return result;
                        }
                    }
                }
                catch (Exception ex)
                {
                    SOLDERALogger.SETUP.Debug(ex);
                }
            }
            return dn;
        }

        public static LDAPConfig GetUserLdapInfo(string userName, string password)
        {
            // Builds an LDAPConfig describing the user's own domain: UserName and Password from
            // the arguments, URL as a domain controller IP with port 389, and ManagerDN as the
            // user's distinguishedName; a failure is logged and leaves the remaining fields unset.
            var ldapConfig = new LDAPConfig();
            try
            {
                // Requires "DOMAIN\account"; without a backslash the catch below returns an empty
                // config.
                var account = userName.Split('\\')[1];
                var realmName = WindowsUtil.GetDomainName(userName);
                var users = new DirectoryEntry(string.Format("LDAP://{0}", realmName.IndexOf('.') > 0 ? "DC=" + realmName.Replace(".", ",DC=") : string.Format("DC={0},DC=com", realmName)), account, password);
                var mySearcher = new DirectorySearcher(users, string.Format("(&(objectCategory=user)(sAMAccountName={0}))", EscapeCharacters(account)));
                ldapConfig.UserName = userName;
                ldapConfig.Password = password;
                // Set before the search so it survives a search failure; a null IP from
                // GetDomainControllerIp gives just ":389", because concatenation treats null as
                // empty.
                ldapConfig.URL = GetDomainControllerIp(userName, password) + ":389";

                var results = mySearcher.FindAll();
                foreach (SearchResult sr in results)
                {
                    if (sr != null)
                    {
                        var uservalue = sr.GetDirectoryEntry().Properties["distinguishedName"].Value;
                        var result = uservalue == null ? string.Empty : uservalue.ToString();
                        SOLDERALogger.SETUP.Debug(string.Format("distinguishedName: {0}", result));
                        // The loop does not stop at the first result, so with several results the
                        // last one's DN is kept.
                        ldapConfig.ManagerDN = result;
                    }
                }
            }
            catch (Exception ex)
            {
                SOLDERALogger.SETUP.Debug("GetInfoByUser", ex);
            }
            return ldapConfig;
        }

        /// <summary>
        /// Gets the LDAP groupDN.
        /// </summary>
        /// <param name="config">The config.</param>
        public static string GetLDAPGroupDNByUserDN(LDAPConfig config, string user, string userdn, out string groupname)
        {
            // An out parameter must be assigned before a normal return; setting it first also
            // makes it "" when no group matches.
            groupname = "";
            // Returns the DN of the first group matched by the formatted group filter and sets
            // groupname to that group's first role value; both stay "" when no group matches.
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.GroupRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Role_Attribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.GroupSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Searchbase_can_not_be_null_);
            }
            if (string.IsNullOrEmpty(config.GroupSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }
            string ret = "";
            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    if (config.IsSSL)
                    {
                        utilADLdap.LdapConnection.UserDefinedServerCertValidationDelegate += (c, d) =>
                        {
                            return d == System.Net.Security.SslPolicyErrors.None;
                        };
                    }
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.DEFAULT.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }


                string grpSearchBase = config.GroupSearchBase;
                // {0} takes the escaped userdn and {1} the escaped user, as in the other group
                // lookups.
                string groupFilter = string.Format(config.GroupSearchFilter, EscapeCharacters(userdn), EscapeCharacters(user));
                string groupRoleAttr = config.GroupRoleAtrribute;

                List<LdapEntry> entries2 = utilADLdap.Search(grpSearchBase, groupFilter, new string[] { groupRoleAttr });
                if (entries2 != null && entries2.Count > 0)
                {
                    // Only the first matching group is used, in whatever order the server returned
                    // the entries.
                    ret = entries2[0].DN;
                    groupname = entries2[0].getAttribute(groupRoleAttr).StringValue;
                }
            }
            return ret;
        }

        /// <summary>
        /// Pick Non Existing Users
        /// </summary>
        public static List<UserRights> PickNonExistingUsers(LDAPConfig config, List<UserRights> UserList)
        {
            // Returns the items of UserList whose user or group can no longer be found; each item
            // runs its own lookup with its own connection, so the cost grows with the list.
            List<UserRights> users = new List<UserRights>();
            if (UserList.Count == 0)
                return users;

            foreach (UserRights r in UserList)
            {
                // Only "User" (any case) is looked up as a user; any other UserType, including
                // "Group", is looked up as an authorities entry.
                if (r.UserType.Equals("User", StringComparison.OrdinalIgnoreCase))
                {
                    LdapEntry userEntry = GetLDAPUser(config, r.UserName);
                    // GetLDAPUser returns an empty entry when nothing matches, so a blank DN marks
                    // the user as missing.
                    if (userEntry == null || string.IsNullOrWhiteSpace(userEntry.DN))
                    {
                        users.Add(r);
                    }
                }
                else
                {
                    LdapEntry groupEntry = GetLDAPGroupEntry(config, r.UserName);
                    // GetLDAPGroupEntry returns null when nothing matches; the blank-DN test
                    // covers both forms of absence.
                    if (groupEntry == null || string.IsNullOrWhiteSpace(groupEntry.DN))
                    {
                        users.Add(r);
                    }
                }
            }
            return users;
        }

        public static LdapEntry GetLDAPGroupEntry(LDAPConfig config, string groupName)
        {
            // Returns the first authorities entry whose role attribute equals groupName exactly as
            // the server compares it, or null when none matches.
            string[] arrURL = ParseLDAPURL(config.URL);

            if (string.IsNullOrEmpty(config.AuthoritiesRoleAtrribute))
            {
                throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_RoleAtrribute_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.AuthoritiesSearchBase))
            {
                throw new Exception(Resource.NormalizeBIBLL_IsNBIAdminUser_SearchBase_can_not_be_null_);
            }

            if (string.IsNullOrEmpty(config.AuthoritiesSearchFilter))
            {
                throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_SearchFilter_can_not_be_null_);
            }

            LdapEntry authEntry = null;

            using (LDAPUtil utilADLdap = new LDAPUtil())
            {
                #region connect server
                try
                {
                    utilADLdap.LdapServer = arrURL[0];
                    utilADLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilADLdap.LoginDN = config.ManagerDN;
                    utilADLdap.LoginPassword = config.Password;
                    utilADLdap.LdapConnection.SecureSocketLayer = config.IsSSL;
                    if (config.IsSSL)
                    {
                        utilADLdap.LdapConnection.UserDefinedServerCertValidationDelegate += (c, d) =>
                        {
                            return d == System.Net.Security.SslPolicyErrors.None;
                        };
                    }
                    utilADLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, config.URL, config.ManagerDN);
                    SOLDERALogger.DEFAULT.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }
                #endregion

                string groupSearchBase = config.AuthoritiesSearchBase;
                // Same splice as GetLDAPUser: "(&(objectClass=group))" with role "cn" and name
                // "Admins" gives "(&(objectClass=group)(cn=Admins))".
                string groupSearchFilter = config.AuthoritiesSearchFilter.Substring(0, config.AuthoritiesSearchFilter.Length - 1) + string.Format
                    ("(" + config.AuthoritiesRoleAtrribute + "={0}))", EscapeCharacters(groupName));
                string groupRoleAtrribute = config.AuthoritiesRoleAtrribute;
                List<LdapEntry> entries = utilADLdap.Search(groupSearchBase, groupSearchFilter, new string[] { groupRoleAtrribute });
                if (entries != null && entries.Count > 0)
                {
                    // Only the first match is returned.
                    authEntry = entries[0];
                }
            }
            return authEntry;
        }

        public static string GetLDAPUserAttributeValueByBindingAccout(LDAPConfig ldapConfig)
        {
            // Returns the configured user attribute of the bind account itself, found by the first
            // RDN of ManagerDN, and falls back to ldapConfig.UserName when no entry matches.
            string attributeValue = "";
            string[] arrURL = ParseLDAPURL(ldapConfig.URL);
            using (LDAPUtil utilLdap = new LDAPUtil())
            {
                #region connect server
                try
                {
                    utilLdap.LdapServer = arrURL[0];
                    utilLdap.LdapServerPort = int.Parse(arrURL[1]);
                    utilLdap.LoginDN = ldapConfig.ManagerDN;
                    utilLdap.LoginPassword = ldapConfig.Password;
                    utilLdap.LdapConnection.SecureSocketLayer = ldapConfig.IsSSL;
                    if (ldapConfig.IsSSL)
                    {
                        utilLdap.LdapConnection.UserDefinedServerCertValidationDelegate += (c, d) =>
                        {
                            return d == System.Net.Security.SslPolicyErrors.None;
                        };
                    }
                    utilLdap.Connect();
                }
                catch (Exception ex)
                {
                    string msg = string.Format(Resource.NormalizeBIBLL_TestLDAPConnection_, ldapConfig.URL, ldapConfig.ManagerDN);
                    SOLDERALogger.DEFAULT.Error(msg, ex);
                    throw new Exception(Resource.NormalizeBIBLL_GetLDAPGroup_Unable_to_connect_Ldap_server_);
                }
                #endregion

                string userSearchBase = ldapConfig.UserSearchBase;
                // Example: "CN=svc-ldap,OU=Service,DC=corp" gives "CN=svc-ldap", which is inserted
                // into the filter as is, without escaping.
                string currentUserFilter = ldapConfig.ManagerDN.Split(',')[0].Trim();
                SOLDERALogger.DEFAULT.InfoFormat("GetLDAPUserAttributeValueByBindingAccount userSearchExtendFilter is [{0}]", currentUserFilter);

                // Replaces the filter's last character with the RDN clause and a closing
                // parenthesis: "(&(objectClass=user))" becomes
                // "(&(objectClass=user)(CN=svc-ldap))".
                string userSearchFilter = ldapConfig.UserSearchFilter.Substring(0, ldapConfig.UserSearchFilter.Length - 1) + string.Format
                    ("({0}))", currentUserFilter);
                SOLDERALogger.DEFAULT.InfoFormat("GetLDAPUserAttributeValueByBindingAccount userSearchFilter is [{0}]", userSearchFilter);
                string userAttr = ldapConfig.UserAttribute;

                // A count of 1 stops the search after the first accepted value.
                List<LdapEntry> entries = utilLdap.Search(userSearchBase, userSearchFilter, new string[] { userAttr }, 1);
                if (entries != null && entries.Count > 0)
                {
                    LdapEntry ldapEntry = entries[0];
                    attributeValue = ldapEntry.getAttribute(userAttr).StringValue;
                }
                else
                {
                    // With no matching entry, the configured UserName is returned in place of the
                    // directory value.
                    attributeValue = ldapConfig.UserName;
                }
            }

            return attributeValue;
        }
    }
}
