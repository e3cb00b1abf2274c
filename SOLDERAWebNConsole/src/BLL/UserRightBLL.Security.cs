using System;
using System.Collections.Generic;
using System.Linq;
using LicenseLib;
using SOLDERALog;
using torsatra.Common.Configuration;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.Security;
using torsatra.Common.Model;
using torsatra.Common.Util;

namespace SOLDERA.Web.BLL.BLL
{
    /// <summary>
    /// The Security jobs: rights and roles kept by UserRightMgr (roles in App_Data/WebRoles.json,
    /// rights behind the API's role_mapping), the directory's users and groups through LDAPUtil
    /// (LDAPADUtil for Active Directory), and the licence and Analyze settings the pages show.
    /// </summary>
    public static partial class UserRightBLL
    {
        private const string RoleNormalizeAdmin = "NORMALIZE_ADMIN";
        private const string RoleTechnopediaAdmin = "TECHNOPEDIA_ADMIN";
        private const string TypeUser = "User";
        private const string TypeGroup = "Group";

        /// <summary>How many directory names a search by keyword answers at most.</summary>
        private const int LDAPSearchLimit = 100;

        /// <summary>How many directory names a settings test answers at most.</summary>
        private const int LDAPTestLimit = 10;

        #region Rights and roles

        /// <summary>
        /// The number of users and groups holding rights whose name contains the keyword (all of
        /// them when the keyword is empty).
        /// </summary>
        public static int GetUserRightTotalCount(string keyword)
        {
            return UserRightMgr.Instance.GetUserRightTotalCount(keyword);
        }

        /// <summary>
        /// One page (1-based) of users and groups with the names of their roles, as JSON
        /// [{"Key":"USER_TYPE:MATCH_NAME","Value":"Role name, ..."}].
        /// </summary>
        public static string GetJsonUserRightList(int currPage, int pageSize, string keyword)
        {
            return UserRightMgr.Instance.GetJsonUserRightList(currPage, pageSize, keyword);
        }

        /// <summary>
        /// Every user and group holding rights, as GetJsonUserRightList gives them.
        /// </summary>
        public static string FindJsonUserRightList()
        {
            return UserRightMgr.Instance.FindJsonUserRightList();
        }

        /// <summary>
        /// The rights (one entry a role) of a user or group, as JSON.
        /// </summary>
        public static string FindJsonUserRight(string matchName)
        {
            return UserRightMgr.Instance.FindJsonUserRight(matchName);
        }

        /// <summary>
        /// The rights given to the user name (with or without a domain).
        /// </summary>
        public static List<UserRights> FindJsonUserRightByUser(string userName)
        {
            return UserRightMgr.Instance.FindJsonUserRightByUser(userName);
        }

        /// <summary>
        /// The roles of App_Data/WebRoles.json, as JSON.
        /// </summary>
        public static string FindUserRolesList()
        {
            return UserRightMgr.Instance.FindJsonUserRolesList();
        }

        /// <summary>
        /// The ids of the authorized roles the user holds, given to the user's name or to one of
        /// the user's directory groups, as a JSON list.
        /// </summary>
        public static string GetRoles(string userName)
        {
            List<string> groups = new List<string>();
            try
            {
                groups = GetLDAPGroupForUser(userName);
            }
            catch (Exception ex)
            {
                // A user the directory does not know has no groups: only rights given to the name count.
                SOLDERALogger.WEB.Warn(string.Format("GetRoles: no groups for [{0}]", userName), ex);
            }

            List<string> roles = new List<string>();
            foreach (UserRights right in UserRightMgr.Instance.GetAllUserRights())
            {
                if (right.IsAuth != 1 || roles.Contains(right.RoleId, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (SameName(right.MatchName, userName) || SameName(right.UserName, userName)
                    || groups.Any(g => SameName(right.MatchName, g)))
                {
                    roles.Add(right.RoleId);
                }
            }
            return CommonUtil.JsonSerializer(roles);
        }

        /// <summary>
        /// The users and groups holding the Technopedia administrator role, as JSON rights.
        /// </summary>
        public static string GetUsersForTechadmin()
        {
            return CommonUtil.JsonSerializer(UserRightMgr.Instance.GetUserRightList(RoleTechnopediaAdmin));
        }

        public static bool IsExistsMatchName(string matchName)
        {
            return UserRightMgr.Instance.IsExistsMatchName(matchName);
        }

        public static bool IsExistsUserName(string userName)
        {
            return UserRightMgr.Instance.IsExistsUserName(userName);
        }

        /// <summary>
        /// Gives the user or group the rights of the JSON list (they replace the ones it held).
        /// action "edit" changes a holder's rights; any other action adds a new holder, which must
        /// hold no rights yet. A new holder must be a user or group of the directory. The rights
        /// may not take the last administrator's role away. Returns "" when saved, else the reason.
        /// </summary>
        public static string AddOrUpdateUserRight(string matchName, string jsonUserRights, string action)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(matchName))
                {
                    return "The user or group name is empty.";
                }
                matchName = matchName.Trim();
                List<UserRights> rights = CommonUtil.JsonDeserialize<List<UserRights>>(jsonUserRights) ?? new List<UserRights>();
                bool isEdit = string.Equals(action, "edit", StringComparison.OrdinalIgnoreCase);
                bool holdsRights = UserRightMgr.Instance.FindUserRight(matchName).Count > 0;
                if (!isEdit && holdsRights)
                {
                    return string.Format("The user or group [{0}] already has rights.", matchName);
                }
                if (!holdsRights && !CheckUserOrGroup(matchName))
                {
                    return string.Format("The user or group [{0}] is not in the directory.", matchName);
                }
                string userType = rights.Select(r => r.UserType).FirstOrDefault(t => !string.IsNullOrEmpty(t));
                foreach (UserRights right in rights)
                {
                    right.MatchName = matchName;
                    right.UserType = string.IsNullOrEmpty(right.UserType) ? (userType ?? TypeUser) : right.UserType;
                }
                return AppendUserCredential(matchName, rights);
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Saves the list as all the rights of the user (they replace the ones it held), unless it
        /// takes the last administrator's role away. Returns "" when saved, else the reason.
        /// </summary>
        public static string AppendUserCredential(string userName, List<UserRights> userRights)
        {
            try
            {
                if (TakesLastRole(userName, userRights, RoleNormalizeAdmin))
                {
                    return "Must keep more than one platform administrator user";
                }
                if (TakesLastRole(userName, userRights, RoleTechnopediaAdmin))
                {
                    return "Must keep more than one user console report manager user";
                }
                UserRightMgr.Instance.AddOrUpdateUserRight(userName, userRights);
                return "";
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Removes all rights of the comma-separated users and groups. Throws (nothing removed)
        /// when that would leave no administrator. Returns "" when removed.
        /// </summary>
        public static string RemoveUserRightByMatchNames(string matchNames)
        {
            UserRightMgr.Instance.RemoveUserRightByMatchNames(matchNames);
            return "";
        }

        /// <summary>
        /// True when the name now holds the role (authorized), the new rights do not, and no one
        /// else holds it.
        /// </summary>
        private static bool TakesLastRole(string matchName, List<UserRights> newRights, string roleId)
        {
            bool keeps = newRights.Any(r => r.IsAuth == 1 && SameName(r.RoleId, roleId));
            bool holds = UserRightMgr.Instance.FindUserRight(matchName).Any(r => r.IsAuth == 1 && SameName(r.RoleId, roleId));
            return holds && !keeps && UserRightMgr.Instance.CountRoleInUserRight(roleId) <= 1;
        }

        private static bool SameName(string a, string b)
        {
            return !string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b)
                && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Directory users and groups

        private static bool IsAD(LDAPConfig config)
        {
            return config.Type == LDAPType.ActiveDirectory;
        }

        /// <summary>
        /// True when the name (its domain left out) is a user or a group of the directory.
        /// </summary>
        public static bool CheckUserOrGroup(string matchName)
        {
            if (string.IsNullOrWhiteSpace(matchName))
            {
                return false;
            }
            string name = matchName.Substring(matchName.IndexOf("\\") + 1).Trim();
            List<UserRights> candidates = new List<UserRights>
            {
                new UserRights { MatchName = name, UserType = TypeUser },
                new UserRights { MatchName = name, UserType = TypeGroup }
            };
            LDAPConfig config = GetLDAPConfig();
            List<UserRights> missing = IsAD(config)
                ? LDAPADUtil.PickNonExistingUsers(config, candidates)
                : LDAPUtil.PickNonExistingUsers(config, candidates);
            return missing.Count < candidates.Count;
        }

        /// <summary>
        /// All user names of the directory, as a JSON list.
        /// </summary>
        public static string GetJsonLDAPUserList()
        {
            LDAPConfig config = GetLDAPConfig();
            return CommonUtil.JsonSerializer(IsAD(config) ? LDAPADUtil.GetLDAPUser(config) : LDAPUtil.GetLDAPUser(config));
        }

        /// <summary>
        /// The directory's user names that contain the keyword (at most LDAPSearchLimit), as a
        /// JSON list.
        /// </summary>
        public static string GetJsonLDAPUserList(string keyword)
        {
            return CommonUtil.JsonSerializer(FindLDAPUsers(keyword, LDAPSearchLimit));
        }

        /// <summary>
        /// Tests the LDAP settings: a few user names as a JSON list, or, when isTest and the
        /// directory cannot be searched, the error's text.
        /// </summary>
        public static string GetJsonLDAPUserList(bool isTest)
        {
            if (!isTest)
            {
                return GetJsonLDAPUserList();
            }
            try
            {
                return CommonUtil.JsonSerializer(FindLDAPUsers("", LDAPTestLimit));
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Warn("LDAP user test failed.", ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// All group names of the directory, as a JSON list.
        /// </summary>
        public static string GetJsonLDAPGroupList()
        {
            LDAPConfig config = GetLDAPConfig();
            return CommonUtil.JsonSerializer(IsAD(config) ? LDAPADUtil.GetLDAPGroup(config) : LDAPUtil.GetLDAPGroup(config));
        }

        /// <summary>
        /// The directory's group names that contain the keyword (at most LDAPSearchLimit), as a
        /// JSON list.
        /// </summary>
        public static string GetJsonLDAPGroupList(string keyword)
        {
            return CommonUtil.JsonSerializer(FindLDAPGroups(keyword, LDAPSearchLimit));
        }

        /// <summary>
        /// Tests the LDAP settings: a few group names containing the keyword as a JSON list, or,
        /// when isTest and the directory cannot be searched, the error's text.
        /// </summary>
        public static string GetJsonLDAPGroupList(bool isTest, string keyword)
        {
            if (!isTest)
            {
                return GetJsonLDAPGroupList(keyword);
            }
            try
            {
                return CommonUtil.JsonSerializer(FindLDAPGroups(keyword, LDAPTestLimit));
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Warn("LDAP group test failed.", ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// The directory's users, then groups, whose names contain the keyword, at most limitCount
        /// in all, as JSON [{"NAME":"alice","TYPE":"User"}, {"NAME":"admins","TYPE":"Group"}].
        /// </summary>
        public static string GetJsonLDAPUserOrGroupByName(string keyword, int limitCount)
        {
            int limit = limitCount > 0 ? limitCount : LDAPSearchLimit;
            List<Dictionary<string, string>> found = new List<Dictionary<string, string>>();
            foreach (string user in FindLDAPUsers(keyword, limit))
            {
                found.Add(new Dictionary<string, string> { { "NAME", user }, { "TYPE", TypeUser } });
            }
            if (found.Count < limit)
            {
                foreach (string group in FindLDAPGroups(keyword, limit - found.Count))
                {
                    found.Add(new Dictionary<string, string> { { "NAME", group }, { "TYPE", TypeGroup } });
                }
            }
            return CommonUtil.JsonSerializer(found.Take(limit).ToList());
        }

        private static List<string> FindLDAPUsers(string keyword, int count)
        {
            LDAPConfig config = GetLDAPConfig();
            return IsAD(config)
                ? LDAPADUtil.GetLDAPUserLimit(config, count, keyword, 3)
                : LDAPUtil.GetLDAPUserLimit(config, count, keyword);
        }

        private static List<string> FindLDAPGroups(string keyword, int count)
        {
            LDAPConfig config = GetLDAPConfig();
            return IsAD(config)
                ? LDAPADUtil.GetLDAPGroup(config, count, keyword)
                : LDAPUtil.GetLDAPGroup(config, count, keyword);
        }

        #endregion

        #region Licence and Analyze settings

        /// <summary>
        /// What the licence allows, as JSON: the licence check's message ("" when licensed), the
        /// product, trial, and the modules it holds (all false unless the licence is valid).
        /// </summary>
        public static string GetLicenseInfo()
        {
            LicenserHelper helper = new LicenserHelper(JobBLL.GetCompName(), JobBLL.GetUserKey());
            string checkMsg = helper.IsLicenseOK() ?? "";
            bool licensed = checkMsg.Length == 0;
            Dictionary<string, object> info = new Dictionary<string, object>
            {
                { "LicenseCheckMsg", checkMsg },
                { "ProductName", helper.ProductName ?? "" },
                { "IsTrial", licensed && helper.IsTrialLicensed() },
                { "HasAnalyze", licensed && helper.IsContainBI() },
                { "HasUserConsole", licensed && helper.IsContainUserConsole() },
                { "HasSSRS", licensed && helper.IsConstrinSSRS() },
                { "OnlyNCM", licensed && helper.IsOnlyContainsNCM() }
            };
            return CommonUtil.JsonSerializer(info);
        }

        /// <summary>
        /// The Analyze (user console) settings of the console's norm configuration, without the
        /// password, as JSON (the BI_CONFIG_ names).
        /// </summary>
        public static string GetAnalyzeSettings()
        {
            NormalizeBICfg cfg = JobBLL.GetNormalizeBIConfig();
            cfg.BIPassword = "";
            return CommonUtil.JsonSerializer(cfg);
        }

        #endregion
    }
}
