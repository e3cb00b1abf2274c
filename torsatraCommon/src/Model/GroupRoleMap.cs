/*
 * Fixed role names, plus a record that pairs an authentication name with a group name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace torsatra.Common.Model
{
    public class GroupRoleMap
    {
        public const string ADMINISTRATOR = "Admin";
        public const string ANALYST = "Viewer";
        public const string AUTHENTICATED = "Editor";

        /// <summary>
        /// Builds a new list in the order Admin, Viewer, Editor on every call, so changes a caller
        /// makes to it don't carry over.
        /// </summary>
        public static IList<string> RoleList
        {
            get
            {
                IList<string> roles = new List<string>();
                roles.Add(ADMINISTRATOR);
                roles.Add(ANALYST);
                roles.Add(AUTHENTICATED);
                return roles;
            }
        }

        public string AuthName { get; set; }
        public string GroupName { get; set; }
    }
}
