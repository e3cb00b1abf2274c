/*
 * Keeps a process-wide cache of web roles and of user-role assignments, and keeps both in step
 * with their sources. Roles are read from a WebRoles.json file; assignments are fetched from an
 * HTTP API under soldera-api/api/ux/. Role edits change the in-memory role set and then rewrite
 * the whole JSON file. Assignment changes are posted to the API first and then applied to the
 * cache, whose keys join a match name and a role id with "^~^". Read methods build filtered lists,
 * JSON pages grouped by match name, counts of authorized entries per role, and role-mapping
 * objects for the TECHNOPEDIA_ roles. Whichever of InitTnstance or Instance runs first creates the
 * single instance, so a non-default API address must be set before Instance is first used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using torsatra.Common.DTO.Jober.Security;
using torsatra.Common.Model;
using torsatra.Common.Util;
using SOLDERALog;
using Newtonsoft.Json;

namespace torsatra.Common.Configuration
{
    /// <summary>
    /// Common for user right
    /// </summary>
    public class UserRightMgr
    {
        //********************************
        // Instance
        //********************************
        private static UserRightMgr _instance = null;
        /// <summary>
        /// Shared lock for Instance and InitTnstance, so that at most one of them can create the
        /// instance.
        /// </summary>
        private static object _lockInstance = new object();
        private static string _protocol = "http";
        private static string _host = "localhost";
        private static int _port = 80;

        /// <summary>
        /// Get user right instance method 
        /// if it's null, then create a new instance (double-lock)
        /// </summary>
        public static UserRightMgr Instance
        {
            get
            {
                // The unlocked check lets every call after creation skip the lock. The second
                // check inside the lock stops two threads that both saw null from each creating an
                // instance.
                if (_instance == null)
                {
                    try
                    {
                        // lock instance object
                        Monitor.Enter(_lockInstance);
                        // check instance object again
                        if (_instance == null)
                        {
                            // must use default constructor here
                            _instance = new UserRightMgr();
                        }
                    }
                    finally
                    {
                        // Exit runs in finally, so the lock is released even when the constructor
                        // throws while reading the roles file or calling the API.
                        Monitor.Exit(_lockInstance);
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Init user right manager by protocol, host and port.
        /// </summary>
        /// <param name="protocol"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public static void InitTnstance(string host, int port, string protocol)
        {
            try
            {
                // lock instance object
                Monitor.Enter(_lockInstance);

                // When an instance already exists, the arguments are ignored and the API address
                // stays as it was.
                if (_instance == null)
                {
                    _instance = new UserRightMgr(host, port, protocol);
                }
            }
            finally
            {
                Monitor.Exit(_lockInstance);
            }
        }

        //********************************
        // Private properties
        //********************************
        private DataItem _rolesItem = new DataItem();
        /// <summary>
        /// Assignment cache keyed "MatchName^~^RoleId", for example "CORP\alice^~^NORMALIZE_ADMIN",
        /// with a UserRights value for each key.
        /// </summary>
        private DataItem _userRightItem = new DataItem();
        /// <summary>
        /// Stays empty until a constructor or InitByBasePath sets it. FindJsonUserRolesList and
        /// SaveRolesToConfig both use it.
        /// </summary>
        private string _rolesConfigPath = "";

        //********************************
        // construction
        //********************************
        public UserRightMgr()
        {
            // Loads roles from <base directory>/App_Data/WebRoles.json, then fetches assignments
            // from the API using whatever static address is current.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string jsonPath = Path.Combine(baseDir, @"App_Data", @"WebRoles.json");
            InitRoles(jsonPath);
            InitUserRight();
            _rolesConfigPath = jsonPath;
        }
        public UserRightMgr(string host, int port, string protocol)
        {
            // These are static fields, so the new address applies to every later API call made by
            // this class.
            _protocol = protocol;
            _host = host;
            _port = port;
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string jsonPath = Path.Combine(baseDir, @"App_Data", @"WebRoles.json");
            InitRoles(jsonPath);
            InitUserRight();
            _rolesConfigPath = jsonPath;
        }

        private string GetTAPIAddress()
        {
            return String.Format("{2}://{0}:{1}/soldera-api/api/ux/", _host, _port, _protocol);
        }

        //*********************************
        // Public method
        //*********************************
        /// <summary>
        /// Init user right manager by specific web roles config file
        /// </summary>
        public void InitByBasePath(string basePath)
        {
            // Points the roles file at basePath and reloads both caches. Later saves also write to
            // this file.
            _rolesConfigPath = Path.Combine(basePath, "WebRoles.json");
            InitRoles(_rolesConfigPath);
            InitUserRight();
        }

        /// <summary>
        /// Get role list from output json path
        /// </summary>
        /// <param name="jsonPath"></param>
        public void InitRoles(string jsonPath)
        {
            // A fresh DataItem replaces the old one before the lock, so the lock is taken on the
            // new object. A missing file leaves the role set empty.
            _rolesItem = new DataItem();
            lock (_rolesItem)
            {
                if (File.Exists(jsonPath) == true)
                {
                    List<UserRoles> jsonRoleList = new List<UserRoles>();
                    string json = "";
                    using (StreamReader reader = new StreamReader(new FileStream(jsonPath, FileMode.Open, FileAccess.Read)))
                    {
                        json = reader.ReadToEnd();
                    }
                    // A blank file leaves the role set empty and is not deserialized.
                    if (String.IsNullOrWhiteSpace(json)) return;

                    jsonRoleList = CommonUtil.JsonDeserialize<List<UserRoles>>(json);
                    foreach (UserRoles userRoles in jsonRoleList)
                    {
                        // Keyed by RoleId. That is the key that AddRoles, EditRoles and
                        // RemoveRoles check, and the key the grouping methods use to look up role
                        // names.
                        _rolesItem.SetData(userRoles.RoleId, userRoles);
                    }
                }
            }
        }

        /// <summary>
        /// Get user right list from the API
        /// </summary>
        public void InitUserRight()
        {
            // The cache is replaced the same way before fetching "role_mapping/all". A blank
            // response leaves it empty.
            _userRightItem = new DataItem();
            lock (_userRightItem)
            {
                String json = String.Empty;
                json = HttpUtil.Get(GetTAPIAddress() + "role_mapping/all");

                if (String.IsNullOrWhiteSpace(json)) return;
                
                List<UserRights> jsonUserRight = CommonUtil.JsonDeserialize<List<UserRights>>(json);
                foreach (UserRights userRight in jsonUserRight)
                {

                    // The "^~^" separator lets the prefix and suffix searches further down match a
                    // whole match name or a whole role id.
                    _userRightItem.SetData(userRight.MatchName+"^~^"+userRight.RoleId, userRight);
                }
            }
        }

       

        /// <summary>
        /// Search role list from json path
        /// </summary>
        /// <returns></returns>
        public string FindJsonUserRolesList()
        {
            // The file the roles were read from and are saved to.
            string jsonPath = _rolesConfigPath;
            string json = "";
            // Returns the raw file text without deserializing it, so the result is exactly what
            // the file holds.
            using (StreamReader reader = new StreamReader(new FileStream(jsonPath, FileMode.Open, FileAccess.Read)))
            {
                json = reader.ReadToEnd();
            }

            return json;
        }

        /// <summary>
        /// Save role list to output json path
        /// </summary>
        public void SaveRolesToConfig()
        {
            // FileMode.Create creates the file or truncates it. The file is therefore rewritten
            // from the full in-memory role list each time, and roles no longer in memory disappear
            // from it.
            using (FileStream fs = new FileStream(_rolesConfigPath, FileMode.Create))
            using (StreamWriter sw = new StreamWriter(fs))
            {
                sw.Write(CommonUtil.JsonFormateSerializer(_rolesItem.DataValueToList<UserRoles>()));
            }
        }

        /// <summary>
        /// Add role
        /// </summary>
        /// <returns></returns>
        public void AddRoles(UserRoles userRoles)
        {
            // The duplicate check runs before the lock and throws with the role id in the message.
            // The file is rewritten only after the insert.
            if (_rolesItem.ContainsKey(userRoles.RoleId) == true)
            {
                throw new Exception(String.Format("This role[{0}] has already exists!", userRoles.RoleId));
            }

            lock (_rolesItem)
            {
                _rolesItem.SetData(userRoles.RoleId, userRoles);
            }
            SaveRolesToConfig();
        }

        /// <summary>
        /// Edit role
        /// </summary>
        /// <returns></returns>
        public void EditRoles(UserRoles userRoles)
        {
            // Only a role whose RoleId is already cached can be edited; its entry is set again
            // under the same key.
            if (_rolesItem.ContainsKey(userRoles.RoleId) == true)
            {
                lock (_rolesItem)
                {
                    _rolesItem.SetData(userRoles.RoleId, userRoles);
                }
                SaveRolesToConfig();
            }
            else
            {
                throw new Exception(String.Format("This role[{0}] does not exist!", userRoles.RoleId));
            }
        }

        /// <summary>
        /// Remove role
        /// </summary>
        /// <returns></returns>
        public void RemoveRoles(string roleName)
        {
            // The argument is matched against the RoleId keys.
            if (_rolesItem.ContainsKey(roleName) == true)
            {
                lock (_rolesItem)
                {
                    _rolesItem.RemoveDataByKey(roleName);
                }
                SaveRolesToConfig();
            }
            else
            {
                throw new Exception(String.Format("This role[{0}] does not exist!", roleName));
            }
        }

        /// <summary>
        /// find all user rights
        /// </summary>
        /// <returns></returns>
        public IList<UserRights> GetAllUserRights()
        {
            // Comes straight from the cache with no IsAuth filter.
            return _userRightItem.DataValueToList<UserRights>();
        }
        /// <summary>
        /// Find a list of user right by matchName
        /// </summary>
        /// <param name="matchName"></param>
        /// <returns></returns>
        public List<UserRights> FindUserRight(String matchName)
        {
            List<UserRights> userRightList = new List<UserRights>();

            foreach (UserRights userRight in _userRightItem.DataValueToList<UserRights>())
            {
                // Exact match, ignoring case. Unauthorized entries are included, and the list is
                // empty when nothing matches.
                if (userRight.MatchName.Equals(matchName, StringComparison.OrdinalIgnoreCase))
                {
                    userRightList.Add(userRight);
                }
            }
            return userRightList;
        }

        /// <summary>
        /// Search user right for json string
        /// </summary>
        /// <param name="matchName"></param>
        /// <returns></returns>
        public string FindJsonUserRight(String matchName)
        {
            List<UserRights> userRightList = new List<UserRights>();

            foreach (UserRights userRight in _userRightItem.DataValueToList<UserRights>())
            {
                if (userRight.MatchName.Equals(matchName, StringComparison.OrdinalIgnoreCase))
                {
                    userRightList.Add(userRight);
                }
            }

            // Uses the same filter as FindUserRight, but returns the result serialized as JSON.
            return CommonUtil.JsonSerializer(userRightList);
        }

        /// <summary>
        /// Get user right's total count, only for auth's user right!
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public int GetUserRightTotalCount(String keyword)
        {
            // Counts grouped entries, one per match name processed, not individual assignments.
            // GetJsonUserRightList pages the same grouping, so this total and its pages agree.
            DataItem dataUserRightItem = new DataItem();
            // get auth user right data item
            if (String.IsNullOrEmpty(keyword))
            {
                dataUserRightItem = GetUserRightDataItem();
            }
            else
            {
                dataUserRightItem = GetUserRightDataItem(keyword);
            }
            // get total count
            return dataUserRightItem.DataList.Count;
        }

        /// <summary>
        /// Get a page of the user right list as json string
        /// </summary>
        /// <returns></returns>
        public string GetJsonUserRightList(int currPage, int pageSize,String keyword)
        {
            DataItem dataUserRightItem = new DataItem();
            // get auth user right data item
            if (String.IsNullOrEmpty(keyword))
            {
                dataUserRightItem = GetUserRightDataItem();
            }
            else
            {
                dataUserRightItem = GetUserRightDataItem(keyword);
            }

            DataItem displayList = new DataItem();

            // currPage starts at 1. With 25 groups and pageSize 10: page 1 gives items 0 to 9,
            // page 3 gives index 20 and items 20 to 24, and page 4 gives index 30, which is at
            // least 25, so it returns "[]". Page 0 gives index -10 and also returns "[]".
            int index = (currPage - 1) * pageSize;
            if (index >= dataUserRightItem.DataList.Count || index < 0) return "[]";
            // Stops at the page end or the list end, whichever comes first, so the last page can
            // be shorter than pageSize.
            for (int i = index; i < (index + pageSize) && i < dataUserRightItem.DataList.Count; i++)
            {
                displayList.Add(dataUserRightItem.DataList[i]);
            }
            

            return CommonUtil.JsonSerializer(displayList);
        }
        /// <summary>
        /// Find user right list of json string
        /// </summary>
        /// <returns></returns>
        public string FindJsonUserRightList()
        {
            // Serializes every group, without paging.
            return CommonUtil.JsonSerializer(GetUserRightDataItem());
        }
        /// <summary>
        /// Builds one entry per match name, keyed "UserType:MatchName", whose value is the
        /// comma-joined names of that name's authorized roles.
        /// </summary>
        private DataItem GetUserRightDataItem()
        {
            DataItem result = new DataItem();
            
            List<UserRights> userRightList = new List<UserRights>(_userRightItem.DataValueToList<UserRights>());
            string matchName = "";
            string roleName = "";
            foreach (UserRights userRight in userRightList)
            {
                // The skip compares only with the previously processed match name,
                // case-sensitively. Assignments for one name collapse only when they sit next to
                // each other in list order.
                if (userRight.MatchName == matchName)
                {
                    continue;
                }
                
                // Rescans the whole list to gather every authorized role of this match name, so
                // the work grows with the square of the list size.
                foreach (UserRights uusrRight in userRightList)
                {
                    if (uusrRight.MatchName == userRight.MatchName && uusrRight.IsAuth == 1)
                    {
                        // Role names come from the role cache by RoleId, so roles must be loaded
                        // before this runs.
                        roleName += _rolesItem.GetValByKey<UserRoles>(uusrRight.RoleId).RoleName + ", ";
                    }
                }
                
                // Trims the trailing ", ". For example, "Admin, Viewer, " becomes "Admin, Viewer".
                // A name with no authorized roles gets "".
                roleName = roleName.Length > 0 ? roleName.Substring(0, roleName.Length - 2)  : "";
                result.SetData(userRight.UserType + ":" + userRight.MatchName, roleName);
                
                matchName = userRight.MatchName;
                // Reset so that the next group starts with an empty role string.
                roleName = "";
            }

            return result;
        }
        private DataItem GetUserRightDataItem(String keyword)
        {
            DataItem result = new DataItem();
            
            List<UserRights> userRightList = new List<UserRights>(_userRightItem.DataValueToList<UserRights>());
            string matchName = "";
            string roleName = "";
            foreach (UserRights userRight in userRightList)
            {
                // Substring filter that ignores case, so "ali" matches "CORP\Alice". Filtered-out
                // entries do not update matchName.
                if (userRight.MatchName.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                if (userRight.MatchName == matchName)
                {
                    continue;
                }
                
                foreach (UserRights uusrRight in userRightList)
                {
                    if (uusrRight.MatchName == userRight.MatchName && uusrRight.IsAuth == 1)
                    {
                        roleName += _rolesItem.GetValByKey<UserRoles>(uusrRight.RoleId).RoleName + ", ";
                    }
                }

                roleName = roleName.Length > 0 ? roleName.Substring(0, roleName.Length - 2) : "";
                result.SetData(userRight.UserType + ":" + userRight.MatchName, roleName);

                matchName = userRight.MatchName;
                roleName = "";
            }
            
            return result;
        }
        /// <summary>
        /// Format role's name by technopedia role
        /// </summary>
        private string FormatRoleNameToTechnopedia(string roleName)
        {
            // Any role id other than these three maps to "".
            string formatRoleName = "";
            switch (roleName)
            {
                case "TECHNOPEDIA_EDITOR":
                    formatRoleName = "Editor";
                    break;
                case "TECHNOPEDIA_VIEWER":
                    formatRoleName = "Viewer";
                    break;
                case "TECHNOPEDIA_ADMIN":
                    formatRoleName = "Admin";
                    break;
            }
            return formatRoleName;
        }
        

        public RoleMapping GetTechnopediaRoleMapping()
        {
            // An empty replacement list means no account's assignments are replaced.
            return GetTechnopediaRoleMapping(new List<UserRights>());
        }
        public RoleMapping GetTechnoepediaRoleMappingByReomveName(String matchNames)
        {
            RoleMapping roleMapping = new RoleMapping();

            List<UserRights> userRightListAll = new List<UserRights>(_userRightItem.DataValueToList<UserRights>());
            List<UserRights> userRightList = new List<UserRights>(_userRightItem.DataValueToList<UserRights>());
            List<RoleMappingMapping> mappingArray = new List<RoleMappingMapping>();

            // Split does not trim, so "a, b" yields " b", which will not equal "b".
            string[] removeMatchNames = matchNames.Split(',');
            // get technopedia role user
            foreach (UserRights user in userRightListAll)
            {
                foreach (string name in removeMatchNames)
                {
                    // Drops an entry when its name is in the removal list or its role id lacks
                    // "TECHNOPEDIA_". What is meant to remain is the TECHNOPEDIA_ assignments of
                    // the other accounts.
                    if ((String.Equals(user.MatchName, name,StringComparison.OrdinalIgnoreCase)) || !user.RoleId.Contains("TECHNOPEDIA_"))
                    {
                        userRightList.Remove(user);
                    }
                }
            }

            //========================
            // 1. add User type and account
            string matchName = "";
            for (int i = 0; i < userRightList.Count; i++)
            {
                UserRights ur = userRightList[i];
                // Same adjacency-based grouping as GetUserRightDataItem.
                if (ur.MatchName == matchName)
                {
                    continue;
                }

                List<RoleMappingMappingRolesRole> rolesList = new List<RoleMappingMappingRolesRole>();

                // 2. Add user right
                for (int r = 0; r < userRightList.Count; r++)
                {
                    UserRights userRight = userRightList[r];
                    // Only authorized entries add roles. An account with none still gets a
                    // mapping, with an empty roles array.
                    if (userRight.MatchName == ur.MatchName && userRight.IsAuth == 1)
                    {
                        RoleMappingMappingRolesRole roleJsonObj = new RoleMappingMappingRolesRole();
                        // check role name
                        roleJsonObj.Value = FormatRoleNameToTechnopedia(userRight.RoleId);
                        rolesList.Add(roleJsonObj);
                    }
                }
                string matchName2 = ur.MatchName;
                // The account is the segment after the backslash: "CORP\bob" gives "bob". Index 1
                // means "a\b\c" gives "b". A name without a backslash is used whole.
                if (matchName2.Contains("\\"))
                {
                    matchName2 = ur.MatchName.Split('\\')[1];
                }
                // Add user right maaping
                RoleMappingMapping roleMappingObj = new RoleMappingMapping();
                roleMappingObj.type = ur.UserType;
                roleMappingObj.account = matchName2;
                roleMappingObj.roles = rolesList.ToArray();
                mappingArray.Add(roleMappingObj);

                matchName = ur.MatchName;
            }

            // 3. return new json object
            roleMapping.Items = mappingArray.ToArray();
            return roleMapping;
        }

        /// <summary>
        /// Returns the TECHNOPEDIA_ mapping with one account's cached assignments replaced by the
        /// supplied list.
        /// </summary>
        public RoleMapping GetTechnopediaRoleMapping(List<UserRights> userRightLists)
        {
            RoleMapping roleMapping = new RoleMapping();
            
            List<UserRights> userRightList = new List<UserRights>();
            List<UserRights> userRightListAll = new List<UserRights>(_userRightItem.DataValueToList<UserRights>());
            List<RoleMappingMapping> mappingArray = new List<RoleMappingMapping>();

            string oldMatchName = "";
            if (userRightLists.Count > 0)
            {
                // The account to replace is taken from the first element only. The supplied
                // entries are expected to share its MatchName.
                oldMatchName = userRightLists[0].MatchName;
            }
            
            // 0 . remove old data and get technopedia role user
            foreach (UserRights user in userRightListAll)
            {
                // Keeps the TECHNOPEDIA_ entries of every other account, comparing names without
                // regard to case. With an empty supplied list, oldMatchName is "", so only entries
                // whose match name is empty are dropped.
                if (user.RoleId.Contains("TECHNOPEDIA_") && !string.Equals(user.MatchName, oldMatchName, StringComparison.OrdinalIgnoreCase))
                {
                    userRightList.Add(user);
                }
            }
			// The supplied entries go at the end, so they sit together and form one group when
			// their MatchName values are identical.
			if(userRightLists.Count > 0)
            	userRightList.AddRange(userRightLists);

            //========================
            // 1. add User type and account
            string matchName = "";
            for (int i = 0; i < userRightList.Count; i++)
            {
                UserRights ur = userRightList[i];
                if (ur.MatchName == matchName)
                {
                    continue;
                }
                
                List<RoleMappingMappingRolesRole> rolesList = new List<RoleMappingMappingRolesRole>();
                
                // 2. Add user right
                for (int r = 0; r < userRightList.Count; r++)
                {
                    UserRights userRight = userRightList[r];
                    if (userRight.MatchName == ur.MatchName && userRight.IsAuth == 1)
                    {
                        RoleMappingMappingRolesRole roleJsonObj = new RoleMappingMappingRolesRole();
                        // check role name
                        roleJsonObj.Value = FormatRoleNameToTechnopedia(userRight.RoleId);
                        rolesList.Add(roleJsonObj);
                    }
                }

                // Add user right maaping
                RoleMappingMapping roleMappingObj = new RoleMappingMapping();
                roleMappingObj.type = ur.UserType;
                // Here the account comes from UserName, whereas
                // GetTechnoepediaRoleMappingByReomveName derives it from MatchName.
                roleMappingObj.account = ur.UserName;
                roleMappingObj.roles = rolesList.ToArray();
                mappingArray.Add(roleMappingObj);

                matchName = ur.MatchName;
            }

            // 3. return new json object
            roleMapping.Items = mappingArray.ToArray();
            return roleMapping;
        }

        /// <summary>
        /// Post user right list to the API
        /// Remove old user right, must seach user right data item all key string
        /// Add or update user right to data item
        /// </summary>
        public void AddOrUpdateUserRight(String matchName, List<UserRights> userRightList)
        {
            // The lock is held across the HTTP post and the cache update, so other locked readers
            // of this cache wait for both.
            lock (_userRightItem)
            {
                string domain = "";
                string userName = "";
                // Splits at the first backslash: "CORP\alice" gives domain "CORP" and userName
                // "alice", while "alice" gives an empty domain.
                if (matchName.IndexOf("\\") > -1)
                {
                    domain = matchName.Substring(0, matchName.IndexOf("\\"));
                    userName = matchName.Substring(matchName.IndexOf("\\") + 1);
                }
                else
                {
                    userName = matchName;
                }

                // Logs the exact URL that is posted next.
                SOLDERALogger.WEB.Debug(GetTAPIAddress() + "role_mapping" + "?domain=" + HttpUtil.UrlEncode(domain) + "&userName=" + HttpUtil.UrlEncode(userName));
                // The API gets the account's full new assignment list first, and the cache is
                // changed after Post returns.
                HttpUtil.Post(GetTAPIAddress() + "role_mapping" + "?domain=" + HttpUtil.UrlEncode(domain) + "&userName=" + HttpUtil.UrlEncode(userName), CommonUtil.JsonSerializer(userRightList));

               // find user right data item key 
                List<String> keyList = new List<String>();
                // Keys are collected first and removed in a separate loop, so the cache is not
                // changed while it is being enumerated. Including the separator in the prefix
                // stops "CORP\al" from matching "CORP\alice^~^...".
                foreach (SandData sandData in _userRightItem)
                {
                    if (sandData.Key.StartsWith(matchName + "^~^", StringComparison.OrdinalIgnoreCase))
                    {
                        keyList.Add(sandData.Key);
                    }
                }
                // remove old user right data
                foreach (String key in keyList)
                {
                    _userRightItem.RemoveDataByKey(key);
                }

                // 1. add or set value to user right data item
                foreach (UserRights userRight in userRightList)
                {
                    // New keys use each entry's own MatchName, not the matchName argument.
                    _userRightItem.SetData(userRight.MatchName + "^~^" + userRight.RoleId, userRight);
                }
            }
        }

        /// <summary>
        /// Check whether removing the match names removes all platform administrators
        /// </summary>
        public bool IsRemoveAllAdmin(String matchNames)
        {
            // A comma-separated list; names are not trimmed.
            string[] removeMatchNames = matchNames.Split(',');
            // Total authorized NORMALIZE_ADMIN assignments across all accounts.
            int administratorCount = CountRoleInUserRight("NORMALIZE_ADMIN");
            int isAuthTrueCount = 0;
            foreach (string name in removeMatchNames)
            {
                foreach (SandData sandData in _userRightItem)
                {
                    // Counts the authorized NORMALIZE_ADMIN assignments that belong to the names
                    // being removed.
                    if (sandData.Key.StartsWith(name + "^~^", StringComparison.OrdinalIgnoreCase) && sandData.Key.EndsWith("^~^" + "NORMALIZE_ADMIN", StringComparison.OrdinalIgnoreCase) && sandData.GetValue<UserRights>().IsAuth == 1)
                    {
                        isAuthTrueCount++;
                    }
                }
            }
            // With 2 admins in total, removing both gives 2 <= 2, so true; removing one gives 2 <=
            // 1, so false. With no admins at all, the removed count is 0, so false.
            if (isAuthTrueCount > 0 && administratorCount <= isAuthTrueCount)
            {
                return true;
            }
            
            return false;
        }


        /// <summary>
        /// Check whether removing the match names removes all technopedia administrators
        /// </summary>
        public bool IsRemoveAllTechAdmin(String matchNames)
        {
            string[] removeMatchNames = matchNames.Split(',');
            // Same check as IsRemoveAllAdmin, applied to TECHNOPEDIA_ADMIN.
            int administratorCount = CountRoleInUserRight("TECHNOPEDIA_ADMIN");
            int isAuthTrueCount = 0;
            foreach (string name in removeMatchNames)
            {
                foreach (SandData sandData in _userRightItem)
                {
                    if (sandData.Key.StartsWith(name + "^~^", StringComparison.OrdinalIgnoreCase) && sandData.Key.EndsWith("^~^" + "TECHNOPEDIA_ADMIN", StringComparison.OrdinalIgnoreCase) && sandData.GetValue<UserRights>().IsAuth == 1)
                    {
                        isAuthTrueCount++;
                    }
                }
            }
            // Returns true when every authorized TECHNOPEDIA_ADMIN entry would be removed. With
            // zero such admins nothing is removed: false.
            if (isAuthTrueCount > 0 && administratorCount <= isAuthTrueCount)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Remove user right by match name
        /// </summary>
        public void RemoveUserRightByMatchNames(String matchNames)
        {
            SOLDERALogger.WEB.Debug("RemoveUserRightByMatchNames");
            // Both guards run before the lock and the API call, so a thrown exception leaves the
            // API and the cache untouched.
            if (IsRemoveAllAdmin(matchNames))
            {
                throw new Exception("Must keep more than one platform administrator user");
            }

            if(IsRemoveAllTechAdmin(matchNames))
            {
                throw new Exception("Must keep more than one user console report manager user");
            }
            string[] removeMatchNames = matchNames.Split(',');
            lock (_userRightItem)
            {
                // Posts the array of names to the delete endpoint, then drops their cached keys.
                HttpUtil.Post(GetTAPIAddress() + "role_mapping/delete", CommonUtil.JsonSerializer(removeMatchNames));

                // find user right data item key 
                List<String> keyList = new List<String>();
                // Gathers the keys for all names first and removes them afterwards, matching whole
                // names through the "^~^" prefix without regard to case.
                foreach (string name in removeMatchNames)
                {
                    foreach (SandData sandData in _userRightItem)
                    {
                        if (sandData.Key.StartsWith(name + "^~^", StringComparison.OrdinalIgnoreCase))
                        {
                            keyList.Add(sandData.Key);
                        }
                    }
                }
                foreach (String key in keyList)
                {
                    _userRightItem.RemoveDataByKey(key);
                }
            }
        }

        /// <summary>
        /// Is exists user right by match name
        /// </summary>
        public bool IsExistsMatchName(String matchName)
        {
            bool result = false;

            foreach (UserRights userRight in _userRightItem.DataValueToList<UserRights>())
            {
                // Only authorized assignments count. The loop keeps scanning after a match, but
                // the result stays true.
                if (userRight.MatchName.Equals(matchName, StringComparison.OrdinalIgnoreCase) && userRight.IsAuth == 1)
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Is exists user right by user name
        /// </summary>
        public bool IsExistsUserName(String userName)
        {
            bool existsFalgs = false;

            foreach (UserRights userRight in _userRightItem.DataValueToList<UserRights>())
            {
                // Unlike IsExistsMatchName, this compares UserName rather than MatchName and
                // counts entries with any IsAuth value.
                if (userRight.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase))
                {
                    existsFalgs = true;
                }
            }
            return existsFalgs;
        }

        /// <summary>
        /// Search user right by user name
        /// </summary>
        public List<UserRights> FindJsonUserRightByUser(String userName)
        {
            List<UserRights> userRightList = new List<UserRights>();

            foreach (UserRights userRight in _userRightItem.DataValueToList<UserRights>())
            {
                // Returns UserRights objects, not a JSON string, including unauthorized entries.
                if (userRight.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase))
                {
                    userRightList.Add(userRight);
                }
            }

            return userRightList;
        }

        /// <summary>
        /// Get user right total number by roles, 
        /// Because must keep more than one administrator ,
        /// so add this function  
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public int CountRoleInUserRight(String roleId)
        {
            int counter = 0;
            lock (_userRightItem)
            {
                foreach (SandData sandData in _userRightItem)
                {
                    // Matches the whole role id after the separator, ignoring case, and counts
                    // only authorized entries.
                    if (sandData.Key.EndsWith("^~^" + roleId, StringComparison.OrdinalIgnoreCase) && sandData.GetValue<UserRights>().IsAuth == 1)
                    {
                        counter += 1;
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// Get user right list with role ids
        /// </summary>
        /// <param name="roleIds">role id array</param>
        /// <returns></returns>
        public List<UserRights> GetUserRightList(string[] roleIds)
        {
            List<UserRights> ret = new List<UserRights>();
            // Concatenates the results for each role, so an account holding several of the listed
            // roles appears once per role.
            foreach (var roleId in roleIds)
            {
                ret.AddRange(GetUserRightList(roleId));
            }
            return ret;
        }
        /// <summary>
        /// Get authorized user right list with role id
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public List<UserRights> GetUserRightList(string roleId)
        {
            List<UserRights> urs = new List<UserRights>();
            lock (_userRightItem)
            {
                foreach (SandData sandData in _userRightItem)
                {
                    // Uses the same filter as CountRoleInUserRight, so for the same role this
                    // list's length equals that count.
                    if (sandData.Key.EndsWith("^~^" + roleId, StringComparison.OrdinalIgnoreCase) && sandData.GetValue<UserRights>().IsAuth == 1)
                    {
                        urs.Add(sandData.GetValue<UserRights>());
                    }
                }
            }
            return urs;
        }

        /// <summary>
        /// Use in more than one administrator 
        /// </summary>
        /// <param name="lestCount"></param>
        /// <returns></returns>
        public bool LessThanAdministrRole(int lestCount)
        {
            // The admin count is computed twice, once for the log line and once for the
            // comparison.
            SOLDERALogger.WEB.Debug(CountRoleInUserRight("NORMALIZE_ADMIN") + "|" + lestCount);
            // Strict comparison: with 1 admin, lestCount 1 gives false and lestCount 2 gives true.
            return CountRoleInUserRight("NORMALIZE_ADMIN") < lestCount;
        }

        /// <summary>
        /// Use in more than one administrator 
        /// </summary>
        /// <param name="lestCount"></param>
        /// <returns></returns>
        public bool MoreThanAdministrRole(int lestCount)
        {
            // Strict comparison: with 2 admins, lestCount 1 gives true and lestCount 2 gives
            // false.
            return CountRoleInUserRight("NORMALIZE_ADMIN") > lestCount;
        }
    }
}
