using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using System.Web;
using System.Web.SessionState;
using torsatra.Common.Configuration;
using torsatra.Common.DTO.Jober.Security;
using torsatra.Common.Util;
using SOLDERALog;

namespace SOLDERA.Web.Tool
{
    /// <summary>
    /// The signed-in user of a request: the forms-authenticated name, the values kept in the
    /// session, and the user's rights from UserRightMgr. When the request has no session, the
    /// session values read as "" and writes to them are ignored.
    /// </summary>
    public class UserSession
    {
        private const string GroupsKey = "UserSession.Groups";
        private const string LastLoginTimeKey = "UserSession.LastLoginTime";
        private const string LastActiveTimeKey = "UserSession.LastActiveTime";
        private const string ActiveTimeFormat = "yyyy-MM-dd HH:mm:ss";
        private const int DefaultTimeoutMinutes = 20;

        private readonly HttpContext _context;

        /// <summary>
        /// A user session for the given request.
        /// </summary>
        public UserSession(HttpContext context)
        {
            _context = context;
        }

        /// <summary>
        /// A user session for the current request.
        /// </summary>
        public UserSession()
            : this(HttpContext.Current)
        {
        }

        /// <summary>
        /// The forms-authenticated user name, or "" when the user is anonymous.
        /// </summary>
        public string UserName
        {
            get
            {
                IPrincipal user = _context == null ? null : _context.User;
                if (user == null || user.Identity == null || !user.Identity.IsAuthenticated)
                {
                    return "";
                }
                return user.Identity.Name ?? "";
            }
        }

        /// <summary>
        /// The user's directory groups as a JSON list of names, kept in the session. A session
        /// that has none yet (sign-in renews the session) reads them again from the directory, and
        /// so does every request without a session (ASMX methods have none), once a request.
        /// </summary>
        public string Groups
        {
            get
            {
                string groups = GetSessionValue(GroupsKey);
                if (string.IsNullOrEmpty(groups) && UserName.Length > 0)
                {
                    groups = _context.Items[GroupsKey] as string;
                    if (groups == null)
                    {
                        groups = CommonUtil.JsonSerializer(SOLDERA.Web.BLL.BLL.UserRightBLL.GetLDAPGroupForUser(UserName));
                        _context.Items[GroupsKey] = groups;
                    }
                    SetSessionValue(GroupsKey, groups);
                }
                return groups;
            }
            set { SetSessionValue(GroupsKey, value); }
        }

        /// <summary>
        /// The time the session started, as text, kept in the session.
        /// </summary>
        public string LastLoginTime
        {
            get { return GetSessionValue(LastLoginTimeKey); }
            set { SetSessionValue(LastLoginTimeKey, value); }
        }

        /// <summary>
        /// The user's last activity in UTC, "yyyy-MM-dd HH:mm:ss" (invariant), kept in the session.
        /// </summary>
        public string LastActiveTime
        {
            get { return GetSessionValue(LastActiveTimeKey); }
            set { SetSessionValue(LastActiveTimeKey, value); }
        }

        /// <summary>
        /// True when the user holds at least one right: one granted to the user's name or to one of
        /// the user's groups.
        /// </summary>
        public bool IsMatch()
        {
            return GetMatchedRights().Count > 0;
        }

        /// <summary>
        /// True when the user's rights include NORMALIZE_READ_ONLY and not NORMALIZE_ADMIN.
        /// </summary>
        public bool IsNormalizeReadOnly()
        {
            bool readOnly = false;
            foreach (UserRights right in GetMatchedRights())
            {
                if (string.Equals(right.RoleId, "NORMALIZE_ADMIN", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                if (string.Equals(right.RoleId, "NORMALIZE_READ_ONLY", StringComparison.OrdinalIgnoreCase))
                {
                    readOnly = true;
                }
            }
            return readOnly;
        }

        /// <summary>
        /// True when the system setting HttpsInIISFirst is "true".
        /// </summary>
        public bool IsHttpsInIISFirst()
        {
            bool value;
            return bool.TryParse(SysInit.GetValue("HttpsInIISFirst").Trim(), out value) && value;
        }

        /// <summary>
        /// Seconds left before the session times out for inactivity, counted from LastActiveTime
        /// and the system setting SessionTimeoutMinutes; never below 0. When no activity is
        /// recorded yet, the activity starts now and the whole timeout is left.
        /// </summary>
        public int MonitorLoginTimeout()
        {
            int timeoutSeconds = GetTimeoutMinutes() * 60;
            DateTime lastActive;
            if (!DateTime.TryParseExact(LastActiveTime, ActiveTimeFormat, DateTimeFormatInfo.InvariantInfo,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out lastActive))
            {
                KeepSessionActive();
                return timeoutSeconds;
            }

            double left = timeoutSeconds - (DateTime.UtcNow - lastActive).TotalSeconds;
            if (left <= 0)
            {
                return 0;
            }
            return (int)Math.Min(left, timeoutSeconds);
        }

        /// <summary>
        /// Records now (UTC) as the user's last activity.
        /// </summary>
        public void KeepSessionActive()
        {
            LastActiveTime = DateTime.UtcNow.ToString(ActiveTimeFormat, DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// The authorized rights (IsAuth 1) granted to the user's name or to one of the user's
        /// groups. None for an anonymous user, or when the rights cannot be read.
        /// </summary>
        private List<UserRights> GetMatchedRights()
        {
            List<UserRights> matched = new List<UserRights>();
            string userName = UserName;
            if (string.IsNullOrEmpty(userName))
            {
                return matched;
            }

            IList<UserRights> rights;
            try
            {
                rights = UserRightMgr.Instance.GetAllUserRights();
            }
            catch (Exception ex)
            {
                // Rights that cannot be read grant nothing.
                SOLDERALogger.WEB.Error("UserSession: user rights could not be read.", ex);
                return matched;
            }

            List<string> groups = GetGroupList();
            foreach (UserRights right in rights)
            {
                if (right == null || right.IsAuth != 1)
                {
                    continue;
                }
                if (SameName(right.UserName, userName) || SameName(right.MatchName, userName)
                    || groups.Exists(g => SameName(right.MatchName, g)))
                {
                    matched.Add(right);
                }
            }
            return matched;
        }

        private List<string> GetGroupList()
        {
            string json;
            try
            {
                json = Groups;
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error("UserSession: the user's groups could not be read.", ex);
                return new List<string>();
            }
            if (string.IsNullOrWhiteSpace(json))
            {
                return new List<string>();
            }
            try
            {
                List<string> groups = CommonUtil.JsonDeserialize<List<string>>(json);
                return groups ?? new List<string>();
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        private static bool SameName(string a, string b)
        {
            if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b))
            {
                return false;
            }
            return string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private int GetTimeoutMinutes()
        {
            int minutes;
            if (int.TryParse(SysInit.GetValue("SessionTimeoutMinutes").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out minutes) && minutes > 0)
            {
                return minutes;
            }
            HttpSessionState session = Session;
            return session != null && session.Timeout > 0 ? session.Timeout : DefaultTimeoutMinutes;
        }

        private HttpSessionState Session
        {
            get { return _context == null ? null : _context.Session; }
        }

        private string GetSessionValue(string key)
        {
            HttpSessionState session = Session;
            if (session == null)
            {
                return "";
            }
            object value = session[key];
            return value == null ? "" : value.ToString();
        }

        private void SetSessionValue(string key, string value)
        {
            HttpSessionState session = Session;
            if (session != null)
            {
                session[key] = value;
            }
        }
    }
}
