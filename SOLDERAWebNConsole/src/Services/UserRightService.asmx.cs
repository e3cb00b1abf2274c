/*
 * Manages user and group role assignments and directory lookups through web methods that delegate
 * to UserRightBLL. Query methods return JSON built by the BLL, and several also pass it to
 * InvokeJsonResponse, so callers that supply a valid jsoncallback get JSONP instead. Methods that
 * change role assignments first answer read-only sessions with the localized no-authorization
 * text. They then write a tracking record under the session's user name through JobBLL, and only
 * after that call the BLL. The combined user-or-group search HTML-encodes its keyword and turns
 * any failure into an empty JSON array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Services;
using System.Web.Services;
using System.ComponentModel;
using SOLDERA.Web.BLL;
using SOLDERA.Web.BLL.BLL;
using torsatra.Common.Util;
using torsatra.Common.DTO.Jober.Security;
using SOLDERA.Web.Tool;
using SOLDERALog;

namespace SOLDERA.Web.NConsole.Services
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [ScriptService]
    public class UserRightService : System.Web.Services.WebService
    {
        /// <summary>
        /// Writes JSONP and ends the response only for a dotted-identifier jsoncallback; otherwise
        /// the normal return is sent.
        /// </summary>
        private void InvokeJsonResponse(HttpContext httpContext, object serObject)
        {
            string jsonpcb = httpContext.Request["jsoncallback"];
            if (!string.IsNullOrEmpty(jsonpcb) && Regex.IsMatch(jsonpcb, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$"))
            {
                string jsonp = jsonpcb + "(" + CommonUtil.JsonSerializer(serObject) + ")";
                httpContext.Response.ContentType = "application/javascript";
                httpContext.Response.Write(jsonp);
                httpContext.Response.End();
            }
        }

        /// <summary>
        /// Blocks a change only when a matched session's user is read-only; an unmatched session
        /// returns false.
        /// </summary>
        private bool IsNormalizeReadOnly()
        {
            var r = false;
            UserSession userSession = new UserSession(HttpContext.Current);
            if (userSession.IsMatch())
            {
                r = userSession.IsNormalizeReadOnly();
            }

            return r;
        }

        [WebMethod(Description = "string GetUserRightTotalCount(string keyword)")]
        public int GetUserRightTotalCount(string keyword)
        {
            int count =UserRightBLL.GetUserRightTotalCount(keyword);
            // When a JSONP callback is present, the count is serialized as a JSON number inside
            // the callback call.
            InvokeJsonResponse(System.Web.HttpContext.Current, count);
            return count;
        }

        [WebMethod(Description = "string GetJsonUserRightList(int currPage, int pageSize, string keyword)")]
        public string GetJsonUserRightList(int currPage, int pageSize, string keyword)
        {
            string json = UserRightBLL.GetJsonUserRightList(currPage, pageSize, keyword);
            InvokeJsonResponse(System.Web.HttpContext.Current, json);
            return json;
        }

        [WebMethod(Description = "string FindUserRolesList()")]
        public string FindUserRolesList()
        {
            string json = UserRightBLL.FindUserRolesList();
            InvokeJsonResponse(System.Web.HttpContext.Current, json);
            return json;
        }

        [WebMethod(Description = "string FindJsonUserRightList()")]
        public string FindJsonUserRightList()
        {
            string json = UserRightBLL.FindJsonUserRightList();
            InvokeJsonResponse(System.Web.HttpContext.Current, json);
            return json;
        }

        [WebMethod(Description = "string AddOrUpdateUserRight(string matchName, string jsonUserRights)")]
        public string AddOrUpdateUserRight(string matchName, string jsonUserRights, string action)
        {
            if(IsNormalizeReadOnly()){ return l18N.Resource_en.NoAuth; }

            // Only an action of edit, in any letter case, selects the edit label; new, null or any
            // other value is tracked as an assignment. The action itself is passed to the BLL
            // unchanged.
            if (string.Equals(action, "edit", StringComparison.OrdinalIgnoreCase))
            {
                AddTracking("EIDT_USER_ROLE", string.Format("User/Group:{0},jsonRights:{1}", matchName, jsonUserRights));
            }
            else
            {
                AddTracking("ASSIGN_USER_ROLE", string.Format("User/Group:{0},jsonRights:{1}", matchName, jsonUserRights));
            }
            return UserRightBLL.AddOrUpdateUserRight(matchName, jsonUserRights, action);
        }

        [WebMethod(Description = "void AssignUserRoleByNormalizeCMD(string username, string roles)")]
        public string AssignUserRoleByNormalizeCMD(string username, string roles,string usertype)
        {
            if (IsNormalizeReadOnly()) { return l18N.Resource_en.NoAuth; }
            // The action is new when the user name is unknown or has no rights yet, and edit when
            // existing rights are found. Only the tracking label depends on it; the BLL call below
            // is the same either way.
            string action = "edit";
            List<UserRights> userrightList = null;
            bool isExistsUsername = UserRightBLL.IsExistsUserName(username);
            if (!isExistsUsername)//normalize没有记录
            {
                action = "new";
            }
            else//normalize有记录
            {
                // Existing rights are kept, and the new roles are appended after them, so the list
                // sent to the BLL holds both.
                userrightList = UserRightBLL.FindJsonUserRightByUser(username);
                if (userrightList.Count> 0)
                {
                    action = "edit";
                }
                else
                {
                    action = "new";
                }
            }
            // The list is still null only when the user name was unknown, because that branch
            // skips the lookup.
            SOLDERALogger.WEB.Debug("userrightList not exists: " + (userrightList == null).ToString());
            if (userrightList == null)
            {
                userrightList = new List<UserRights>();
            }
            // Each comma-separated entry becomes one authorized right for this user, with no
            // trimming and no duplicate check. For example, two existing rights plus roles r1,r2
            // give four entries, and roles a,,b add three entries, one with an empty RoleId. A
            // null roles value throws here.
            string[] userRoles = roles.Split(',');
            UserRights curUserRight;
            foreach (string userRole in userRoles)
            {
                curUserRight = new UserRights();
                curUserRight.MatchName = username;
                curUserRight.RoleId = userRole;
                curUserRight.IsAuth = 1;
                curUserRight.UserType = usertype;
                userrightList.Add(curUserRight);
            }
            SOLDERALogger.WEB.Info("userrightList count: " + userrightList.Count);
            string tracktype = string.Empty;
            if (string.Equals(action, "edit", StringComparison.OrdinalIgnoreCase))
            {
                tracktype = "EIDT_USER_ROLE";
            }
            else
            {
                tracktype = "ASSIGN_USER_ROLE";
            }
            // The tracking record stores the raw roles text rather than the combined list.
            AddTracking(tracktype, string.Format("User/Group:{0},jsonRights:{1}", username,roles));
            // AppendUserCredential receives the full combined list, and its string result is
            // returned to the caller unchanged.
            return UserRightBLL.AppendUserCredential(username, userrightList);
        }

        [WebMethod(Description = "string FindJsonUserRight(string matchName)")]
        public string FindJsonUserRight(string matchName)
        {
            string json = UserRightBLL.FindJsonUserRight(matchName);
            InvokeJsonResponse(System.Web.HttpContext.Current, json);
            return json;
        }

        [WebMethod(Description = "bool IsExistsMatchName(string matchName)")]
        public bool IsExistsMatchName(string matchName)
        {
            return UserRightBLL.IsExistsMatchName(matchName);
        }

        [WebMethod(Description = "string RemoveUserRightByMatchNames(string matchNames)")]
        public string RemoveUserRightByMatchNames(string matchNames)
        {
            if (IsNormalizeReadOnly()) { return l18N.Resource_en.NoAuth; }

            // Any exception from tracking or removal is logged at debug level and its message is
            // returned as the result, so error text arrives in the same string a success would.
            try
            {
                AddTracking("DELETE_USER_ROLE", matchNames);
                return UserRightBLL.RemoveUserRightByMatchNames(matchNames);
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Debug(ex);
                return ex.Message;

            }
        }

        [WebMethod(Description = "bool CheckUserOrGroup(string matchName)")]
        public bool CheckUserOrGroup(string matchName)
        {
            return UserRightBLL.CheckUserOrGroup(matchName);
        }

        [WebMethod(Description = "string GetAnalyzeSettings()")]
        public string GetAnalyzeSettings()
        {           
            return UserRightBLL.GetAnalyzeSettings();
        }

        [WebMethod(Description = "string GetLicenseInfo()")]
        public string GetLicenseInfo()
        {
            return UserRightBLL.GetLicenseInfo();
        }

        [WebMethod(Description = "string GetJsonLDAPUserList()")]
        public string GetJsonLDAPUserList()
        {
            return UserRightBLL.GetJsonLDAPUserList();
        }
        [WebMethod(Description = "string GetJsonLDAPUserListByName(string keyword)")]
        public string GetJsonLDAPUserListByName(string keyword)
        {
            return UserRightBLL.GetJsonLDAPUserList(keyword);
        }
        [WebMethod(Description = "string GetJsonLDAPUserListTest()")]
        public string GetJsonLDAPUserListTest()
        {
            return UserRightBLL.GetJsonLDAPUserList(true);
        }
        [WebMethod(Description = "string GetJsonLDAPGroupList()")]
        public string GetJsonLDAPGroupList()
        {
            return UserRightBLL.GetJsonLDAPGroupList();
        }
        [WebMethod(Description = "string GetJsonLDAPGroupListByName(string keyword)")]
        public string GetJsonLDAPGroupListByName(string keyword)
        { 
            return UserRightBLL.GetJsonLDAPGroupList(keyword);
        }
        [WebMethod(Description = "string GetJsonLDAPGroupListTest(string keyword)")]
        public string GetJsonLDAPGroupListTest(string keyword)
        {
            return UserRightBLL.GetJsonLDAPGroupList(true,keyword);
        }
        [WebMethod(Description = "string GetJsonLDAPUserOrGroupByName(string keyword, int limitCount)")]
        public string GetJsonLDAPUserOrGroupByName(string keyword, int limitCount)
        {
            try
            {
                // The keyword is HTML-encoded before the search, so characters such as < or &
                // reach the BLL as entities; limitCount is passed through unchanged.
                return UserRightBLL.GetJsonLDAPUserOrGroupByName(Server.HtmlEncode(keyword), limitCount);
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(ex);
                // Failures are logged and reported as an empty JSON array, which looks the same as
                // a search with no matches.
                return "[]";
            }
        }
        [WebMethod(Description = "string GetRoles(string username)")]
        public string GetRoles(string username)
        {
            return UserRightBLL.GetRoles(username);
        }
        
        [WebMethod(Description = "int IsExistLDAPUser(string loginUser, string pwd)")]
        public int IsExistLDAPUser(string loginUser, string pwd)
        {
            return UserRightBLL.IsExistLDAPUser(loginUser, pwd);
        }

        /// <summary>
        /// Tracking uses JobBLL with the session's user name, the same as the other services, so
        /// role changes appear alongside process and schedule changes.
        /// </summary>
        private int AddTracking(string orpType, object data)
        {
            UserSession userSession = new UserSession(HttpContext.Current);
            return JobBLL.AddTracking(userSession.UserName, orpType, data);
        }
    }
}
