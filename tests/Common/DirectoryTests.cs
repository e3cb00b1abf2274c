/*
 * Exercises the LDAP helpers against a local directory server and the role manager against the
 * running site. Every LDAP test builds fresh settings from Config, whose port comes from an
 * environment variable with a fallback, so tests share no connection state. Users are found by the
 * uid attribute under the People base and groups by cn under the Groups base. Bad settings must
 * surface as exceptions. Role tests save a role under a new temporary folder and list it back.
 */
using System;
using System.IO;
using System.Linq;
using torsatra.Common.Configuration;
using torsatra.Common.DTO.Jober.Security;
using torsatra.Common.Model;
using torsatra.Common.Util;
using Xunit;

#pragma warning disable 0618 // LDAPUtil is marked obsolete in favour of LDAPADUtil, which needs Windows
namespace SOLDERA.Tests.Common
{
    /// <summary>
    /// Against the slapd that test.sh starts from stubs/ldap (port in SOLDERA_LDAP_PORT); roles with
    /// the role-mapping API behind the site that test.sh starts.
    /// </summary>
    public class DirectoryTests
    {
        // LDAPUtil narrows a search by inserting before the filter's last ")", so filters are "(&...)".
        static LDAPConfig Config()
        {
            // GroupSearchFilter carries a {0} placeholder that takes a member DN, since
            // groupOfNames members are listed by DN.
            return new LDAPConfig
            {
                URL = "127.0.0.1:" + (Environment.GetEnvironmentVariable("SOLDERA_LDAP_PORT") ?? "13890"),
                ManagerDN = "cn=admin,dc=soldera,dc=local", Password = "admin",
                UserSearchBase = "ou=People,dc=soldera,dc=local", UserSearchFilter = "(&(objectClass=inetOrgPerson))", UserAttribute = "uid",
                AuthoritiesSearchBase = "ou=Groups,dc=soldera,dc=local", AuthoritiesSearchFilter = "(&(objectClass=groupOfNames))", AuthoritiesRoleAtrribute = "cn",
                GroupSearchBase = "ou=Groups,dc=soldera,dc=local", GroupSearchFilter = "(member={0})", GroupRoleAtrribute = "cn",
            };
        }

        /// <summary>
        /// IsExistLDAPUser returns 0 when the bind succeeds and 1 otherwise. Another user's
        /// password, a blank password and a user absent from the directory all give 1.
        /// </summary>
        [Theory]
        [InlineData("alice", "alice123", 0)]
        [InlineData("bob", "bob123", 0)]
        [InlineData("alice", "bob123", 1)]
        [InlineData("alice", " ", 1)]
        [InlineData("carol", "carol123", 1)]
        public void BindsAUserWithItsPasswordOnly(string user, string password, int expected)
        {
            Assert.Equal(expected, LDAPUtil.IsExistLDAPUser(user, password, Config()));
        }

        [Fact]
        public void ListsUsersGroupsAndAUsersGroups()
        {
            LDAPConfig config = Config();
            Assert.True(LDAPUtil.TestLDAPConnection(config));
            // User and group lists come back in no fixed order, hence the sorting before
            // comparison.
            Assert.Equal(new[] { "alice", "bob" }, LDAPUtil.GetLDAPUser(config).OrderBy(u => u));
            // The limited search takes a maximum count and a name fragment.
            Assert.Equal(new[] { "bob" }, LDAPUtil.GetLDAPUserLimit(config, 5, "bo"));
            // The DN lookup matches the user name regardless of case and returns the stored
            // lower-case uid.
            Assert.Equal("uid=alice,ou=People,dc=soldera,dc=local", LDAPUtil.GetLDAPUserDN(config, "ALICE"));
            Assert.Equal(new[] { "admins", "users" }, LDAPUtil.GetLDAPAuthorities(config).OrderBy(g => g));
            Assert.Equal(new[] { "admins" }, LDAPUtil.GetLDAPGroup(config, 5, "adm"));
            Assert.Equal(new[] { "admins", "users" }, LDAPUtil.GetLDAPGroupForUser(config, "alice").OrderBy(g => g));
            Assert.Equal(new[] { "users" }, LDAPUtil.GetLDAPGroupForUser(config, "bob"));
            // Passing the user's DN directly gives the same groups as letting the helper look it
            // up.
            Assert.Equal(new[] { "users" }, LDAPUtil.GetLDAPGroup(config, "bob", "uid=bob,ou=People,dc=soldera,dc=local"));
            Assert.Equal(new[] { "admins", "users" }, LDAPUtil.GetLDAPGroup(config, "alice").OrderBy(g => g));
        }

        [Fact]
        public void RolesAreListedFromTheFileTheyAreSavedTo()
        {
            Uri site = new Uri(SOLDERA.Tests.Console.Site.Url);
            var manager = new UserRightMgr(site.Host, site.Port, site.Scheme);
            // A new random folder keeps this run's saved roles apart from any other, so the listed
            // role can only come from this save.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            manager.InitByBasePath(dir);
            manager.AddRoles(new UserRoles { RoleId = "AUDITOR", RoleName = "Auditor", Description = "" });
            Assert.Contains("AUDITOR", manager.FindJsonUserRolesList());
        }

        /// <summary>
        /// Each row breaks one setting: a URL with no port or a non-numeric port, a wrong manager
        /// password, an empty or nonexistent search base, and an unbalanced filter. Every one must
        /// make the group lookup throw.
        /// </summary>
        [Theory]
        [InlineData("URL", "127.0.0.1")]
        [InlineData("URL", "127.0.0.1:port")]
        [InlineData("Password", "wrong")]
        [InlineData("GroupSearchBase", "")]
        [InlineData("UserSearchBase", "ou=Nobody,dc=soldera,dc=local")]
        [InlineData("UserSearchFilter", "(&(uid=a)")]
        public void RefusesBadSettings(string setting, string value)
        {
            LDAPConfig config = Config();
            // Reflection sets the named property, so each row's first value must match an
            // LDAPConfig property name exactly. Otherwise GetProperty returns null and the test
            // fails for the wrong reason.
            typeof(LDAPConfig).GetProperty(setting).SetValue(config, value);
            Assert.ThrowsAny<Exception>(() => LDAPUtil.GetLDAPGroup(config, "bob"));
        }
    }
}
