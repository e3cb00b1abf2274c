// Stand-in for the Normalize service's configuration service (IConfigurationService): the norm
// configuration file, the console's own settings, the registered company/key and the versions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using torsatra.Common.Configuration;
using torsatra.Common.Model;
using torsatra.Common.ServiceInterfaces;

namespace NormalizeService
{
    /// <summary>DIR/License.json</summary>
    public class LicenseInfo
    {
        public string CompName { get; set; }
        public string UserKey { get; set; }
    }

    /// <summary>DIR/Catalog.json</summary>
    public class CatalogInfo
    {
        public string Version { get; set; }
    }

    public partial class ConfigurationService : MarshalByRefObject, IConfigurationService
    {
        public const string NormConfigFile = "Norm.Configuration.config";
        public const string ConsoleConfigFile = "ConsoleNormConfig.json";
        public const string LicenseFile = "License.json";
        public const string CatalogFile = "Catalog.json";

        private static readonly object NormLock = new object();

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Creates the norm configuration on first start (LDAP pointing at ldapUrl), or updates its
        /// LDAP URL when it differs.
        /// </summary>
        public static void EnsureNormConfig(string ldapUrl)
        {
            lock (NormLock)
            {
                string path = Store.Data.PathOf(NormConfigFile);
                NormConfig.cfgFile = path;
                if (!File.Exists(path))
                {
                    var c = new NormConfig(new Install());
                    LDAPConfig l = c.Instance.LDAP;
                    l.URL = ldapUrl;
                    l.Type = LDAPType.LDAP;
                    l.ManagerDN = "cn=admin,dc=soldera,dc=local";
                    l.Password = "admin";
                    l.BaseDN = "dc=soldera,dc=local";
                    l.UserSearchBase = "ou=People,dc=soldera,dc=local";
                    l.UserSearchFilter = "(&(objectClass=inetOrgPerson))";
                    l.UserAttribute = "uid";
                    l.AuthoritiesSearchBase = "ou=Groups,dc=soldera,dc=local";
                    l.AuthoritiesSearchFilter = "(&(objectClass=groupOfNames))";
                    l.AuthoritiesRoleAtrribute = "cn";
                    l.GroupSearchBase = "ou=Groups,dc=soldera,dc=local";
                    l.GroupSearchFilter = "(member={0})";
                    l.GroupRoleAtrribute = "cn";
                    l.UserAuthentication = ApplicationAuth.NONE;
                    NormConfig.Save(c);
                    return;
                }
                NormConfig cfg = NormConfig.Load(path);
                if (cfg.Instance.LDAP.URL != ldapUrl)
                {
                    cfg.Instance.LDAP.URL = ldapUrl;
                    NormConfig.cfgFile = path;
                    NormConfig.Save(cfg);
                }
            }
        }

        public NormConfig GetNormConfig()
        {
            lock (NormLock)
            {
                return NormConfig.Load(Store.Data.PathOf(NormConfigFile));
            }
        }

        public DataItem GetConsoleNormConfig()
        {
            var stored = Store.Data.Load<Dictionary<string, object>>(ConsoleConfigFile);
            var item = new DataItem();
            foreach (var pair in stored)
            {
                item.SetData(pair.Key, FromJson(pair.Value));
            }
            return item;
        }

        public void SaveConsoleNormConfig(DataItem config)
        {
            var stored = new Dictionary<string, object>();
            if (config != null)
            {
                foreach (SandData sd in config.DataList)
                {
                    stored[sd.Key] = sd.Value;
                }
            }
            Store.Data.Save(ConsoleConfigFile, stored);
        }

        public string GetCompName()
        {
            return Store.Data.Load<LicenseInfo>(LicenseFile).CompName ?? "";
        }

        public string GetUserKey()
        {
            return Store.Data.Load<LicenseInfo>(LicenseFile).UserKey ?? "";
        }

        public string GetNormalizeVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public string GetTechnopediaVersion()
        {
            return Store.Data.Load<CatalogInfo>(CatalogFile).Version ?? "";
        }

        /// <summary>
        /// JSON values come back as plain values; nested objects and arrays as their JSON text, since
        /// JToken does not cross the Remoting boundary.
        /// </summary>
        private static object FromJson(object value)
        {
            JValue v = value as JValue;
            if (v != null) return v.Value ?? "";
            JToken t = value as JToken;
            if (t != null) return t.ToString(Newtonsoft.Json.Formatting.None);
            return value ?? "";
        }
    }
}
