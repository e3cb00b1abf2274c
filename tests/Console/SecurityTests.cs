/*
 * Exercises the user-rights web service end to end over HTTP, signed in as the default account.
 * Call posts name/value pairs to a service method and returns the text of the XML answer's root,
 * which is JSON, a message, or an empty string on success. Rights are given to the users group
 * through GiveUsersReadOnly and then checked in the service's lists, in RoleMapping.json and in
 * each user's roles. xUnit builds a new instance for each test, so each test gets a freshly
 * signed-in _site, and Dispose clears the users group's right afterwards.
 */
using System;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;

namespace SOLDERA.Tests.Console
{
    /// <summary>
    /// Rights, roles and directory users through UserRightService and AdminConsoleService. The
    /// seeded right (group admins = NORMALIZE_ADMIN) stays; the rights these tests give the group
    /// users (alice and bob) are removed after each test.
    /// </summary>
    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// A user-type right with the administrator role, used only as what a user without rights
        /// tries to give himself; the test then checks that it was not stored.
        /// </summary>
        private const string AdminRight = "[{\"USER_TYPE\":\"User\",\"ROLE_ID\":\"NORMALIZE_ADMIN\",\"IS_AUTH\":1}]";
        /// <summary>
        /// A group-type read-only right; it is what GiveUsersReadOnly gives the users group.
        /// </summary>
        private const string ReadOnlyRight = "[{\"USER_TYPE\":\"Group\",\"ROLE_ID\":\"NORMALIZE_READ_ONLY\",\"IS_AUTH\":1}]";
        /// <summary>
        /// Signed in once per test instance; every Rights call and Dispose share its cookies.
        /// </summary>
        private readonly Site _site = new Site().SignIn();

        /// <summary>The method's answer: the text of the XML answer's root element.</summary>
        private static string Call(Site site, string service, string method, params string[] nameValues)
        {
            // ASMX methods take form-posted name/value pairs at Services/<service>.asmx/<method>.
            HttpResponseMessage response = site.Post("Services/" + service + ".asmx/" + method, nameValues);
            string text = Site.Text(response);
            // A non-success status fails here with the method name and the body, so the service's
            // error text shows instead of a later XML parse error.
            Assert.True(response.IsSuccessStatusCode, method + ": " + text);
            return XDocument.Parse(text).Root.Value;
        }

        private string Rights(string method, params string[] nameValues)
        {
            return Call(_site, "UserRightService", method, nameValues);
        }

        /// <summary>
        /// Answers an empty string when the right is added, or a message such as "already has
        /// rights" when the group holds one already.
        /// </summary>
        private string GiveUsersReadOnly()
        {
            return Rights("AddOrUpdateUserRight", "matchName", "users", "jsonUserRights", ReadOnlyRight, "action", "new");
        }

        public void Dispose()
        {
            // "[]" means the group holds no right, so removal is only attempted when some test
            // gave one.
            if (Rights("FindJsonUserRight", "matchName", "users") != "[]")
            {
                Rights("RemoveUserRightByMatchNames", "matchNames", "users");
            }
            // The site is disposed last because the cleanup calls above still need its signed-in
            // session.
            _site.Dispose();
        }

        [Fact]
        public void AGivenRoleIsListedStoredAndInTheMembersRoles()
        {
            // An empty answer is the service's success; any message here would mean the add was
            // refused.
            Assert.Equal("", GiveUsersReadOnly());
            Assert.Contains("{\"Key\":\"Group:users\",\"Value\":\"Normalize Read Only\"}", Rights("FindJsonUserRightList"));
            // The add is also written to the service's RoleMapping.json, where the group name
            // appears quoted.
            Assert.Contains("\"users\"", Site.ServiceFile("RoleMapping.json"));
            // bob holds the role through his group; alice holds both groups' roles.
            Assert.Equal("[\"NORMALIZE_READ_ONLY\"]", Rights("GetRoles", "username", "bob"));
            // This user is in the admins group as well, so the seeded administrator role shows up
            // next to the read-only one.
            string alice = Rights("GetRoles", "username", "alice");
            Assert.Contains("NORMALIZE_ADMIN", alice);
            Assert.Contains("NORMALIZE_READ_ONLY", alice);
        }

        [Fact]
        public void ANewHolderMustBeNewAndInTheDirectory()
        {
            GiveUsersReadOnly();
            // A second "new" add for the same group is refused rather than treated as an update.
            Assert.Contains("already has rights", GiveUsersReadOnly());
            Assert.Contains("not in the directory",
                Rights("AddOrUpdateUserRight", "matchName", "nobody", "jsonUserRights", ReadOnlyRight, "action", "new"));
            Assert.Equal("[]", Rights("FindJsonUserRight", "matchName", "nobody"));
        }

        [Fact]
        public void RightsArePagedAndSearched()
        {
            GiveUsersReadOnly();
            // An empty keyword counts every holder: the seeded admins right plus the users right
            // just given, so at least 2.
            int total = int.Parse(Rights("GetUserRightTotalCount", "keyword", ""));
            Assert.True(total >= 2);
            // With one right per page, pages 1 and 2 must show different holders.
            string first = Rights("GetJsonUserRightList", "currPage", "1", "pageSize", "1", "keyword", "");
            string second = Rights("GetJsonUserRightList", "currPage", "2", "pageSize", "1", "keyword", "");
            Assert.NotEqual(first, second);
            // One page past the total, for example page 3 when the total is 2, is empty rather
            // than an error.
            Assert.Equal("[]", Rights("GetJsonUserRightList", "currPage", (total + 1).ToString(), "pageSize", "1", "keyword", ""));
            // The keyword is matched without regard to case: "USE" finds only Group:users, and the
            // page below finds the same single holder with "use".
            Assert.Equal("1", Rights("GetUserRightTotalCount", "keyword", "USE"));
            Assert.Equal("[{\"Key\":\"Group:users\",\"Value\":\"Normalize Read Only\"}]",
                Rights("GetJsonUserRightList", "currPage", "1", "pageSize", "10", "keyword", "USE"));
            // The Security page renders the same search's count in its count span.
            Assert.Contains("<span id=\"count\">1</span>", Site.Text(_site.Get("Security/Security.aspx?key=use")));
        }

        [Fact]
        public void AHoldersRightsAreRemoved()
        {
            GiveUsersReadOnly();
            // Removal by a comma-separated list answers empty on success; here the list has one
            // name.
            Assert.Equal("", Rights("RemoveUserRightByMatchNames", "matchNames", "users"));
            Assert.Equal("[]", Rights("FindJsonUserRight", "matchName", "users"));
            // Removal also takes the group back out of RoleMapping.json.
            Assert.DoesNotContain("\"users\"", Site.ServiceFile("RoleMapping.json"));
        }

        [Fact]
        public void TheLastAdministratorIsKept()
        {
            GiveUsersReadOnly();
            Assert.Contains("Must keep more than one platform administrator",
                Rights("RemoveUserRightByMatchNames", "matchNames", "admins,users"));
            Assert.Contains("Must keep more than one platform administrator",
                Rights("AddOrUpdateUserRight", "matchName", "admins", "jsonUserRights", ReadOnlyRight, "action", "edit"));
            Assert.Contains("NORMALIZE_ADMIN", Rights("FindJsonUserRight", "matchName", "admins"));
            Assert.Contains("NORMALIZE_READ_ONLY", Rights("FindJsonUserRight", "matchName", "users"));
        }

        [Fact]
        public void DirectoryUsersAndGroupsAreFoundByKeyword()
        {
            // Directory lookups match by name prefix: "ali" finds one user and "adm" one group.
            Assert.Equal("[\"alice\"]", Rights("GetJsonLDAPUserListByName", "keyword", "ali"));
            Assert.Equal("[\"admins\"]", Rights("GetJsonLDAPGroupListByName", "keyword", "adm"));
            // The combined lookup tags each match with its type; "b" matches one user and no
            // group, and "user" matches only the users group.
            Assert.Equal("[{\"NAME\":\"bob\",\"TYPE\":\"User\"}]", Rights("GetJsonLDAPUserOrGroupByName", "keyword", "b", "limitCount", "10"));
            Assert.Equal("[{\"NAME\":\"users\",\"TYPE\":\"Group\"}]", Rights("GetJsonLDAPUserOrGroupByName", "keyword", "user", "limitCount", "10"));
            // CheckUserOrGroup answers the strings "true" or "false" for whether the name is in
            // the directory.
            Assert.Equal("true", Rights("CheckUserOrGroup", "matchName", "users"));
            Assert.Equal("false", Rights("CheckUserOrGroup", "matchName", "nobody"));
        }

        [Fact]
        public void AUserWithoutRightsIsRefusedBeforeTheMethodRuns()
        {
            // A second session, signed in as a directory user who normally holds no right.
            using (Site bob = new Site().SignIn("bob", "bob123"))
            {
                HttpResponseMessage response = bob.Post("Services/UserRightService.asmx/AddOrUpdateUserRight",
                    "matchName", "bob", "jsonUserRights", AdminRight, "action", "new");
                // 401; or, while another test gives bob a read-only right, the service's own refusal.
                Assert.True(response.StatusCode == System.Net.HttpStatusCode.Unauthorized
                    || Site.Text(response).Contains("not authorized"), Site.Text(response));
                if (Rights("FindJsonUserRight", "matchName", "users") == "[]")
                {
                    // A page request from a user with no right is redirected to the 401 page; the
                    // check is skipped when the users group has a right, since the user then holds
                    // one.
                    Assert.EndsWith("/401.htm", bob.Get("Process/DeployPKG.aspx?jobid=1").Headers.Location.ToString());
                }
            }
            // The administrator session still reaches the same page, so the refusal above is about
            // the user, not the page.
            Assert.Contains("Fingerprints package", Site.Text(_site.Get("Process/DeployPKG.aspx?jobid=1")));
            Assert.DoesNotContain("NORMALIZE_ADMIN", Rights("FindJsonUserRight", "matchName", "bob"));
        }

        [Fact]
        public void AdminConsoleServiceAnswersLoopbackAndRefusesAWrongSafekey()
        {
            // A session that never signs in; AdminConsoleService answers such loopback calls
            // without a login.
            using (Site anonymous = new Site())
            {
                // Only the administrator role is expected here, which holds while the users group
                // has no right.
                Assert.Equal("[\"NORMALIZE_ADMIN\"]", Call(anonymous, "AdminConsoleService", "GetRoles", "username", "alice"));
                Assert.Equal("0", Call(anonymous, "AdminConsoleService", "IsExistLDAPUser", "loginUser", "bob", "pwd", "bob123"));
                // Methods that take a safekey answer with the refusal text rather than an error
                // status when the key is wrong.
                Assert.Equal("The safe key is not correct.", Call(anonymous, "AdminConsoleService", "FindJsonUserRightList", "safekey", "wrong"));
                Assert.Equal("The safe key is not correct.",
                    Call(anonymous, "AdminConsoleService", "RemoveUserRightByMatchNames", "matchNames", "admins", "safekey", "wrong"));
                // A refused AppendUserCredential throws (an error answer).
                Assert.False(anonymous.Post("Services/AdminConsoleService.asmx/AppendUserCredential",
                    "username", "bob", "roldid", "NORMALIZE_ADMIN", "safekey", "wrong").IsSuccessStatusCode);
            }
            // The refused calls changed nothing: the user holds no administrator right and admins
            // still does.
            Assert.DoesNotContain("NORMALIZE_ADMIN", Rights("FindJsonUserRight", "matchName", "bob"));
            Assert.Contains("NORMALIZE_ADMIN", Rights("FindJsonUserRight", "matchName", "admins"));
        }
    }
}
