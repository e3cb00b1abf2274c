/*
 * Round-trips a NormConfig through its file: the static cfgFile is pointed at a fresh temporary
 * path, a configuration with LDAP settings, two passwords and a parallel count is saved, then
 * loaded back. The saved XML must hold neither password in plain text, while the loaded values
 * match and defaults such as the comma and semicolon delimiters survive.
 */
using System.IO;
using torsatra.Common.Configuration;
using torsatra.Common.Model;
using Xunit;

namespace SOLDERA.Tests.Common
{
    public class NormConfigTests
    {
        [Fact]
        public void SavesAndLoadsTheNormConfigurationFile()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Norm.Configuration.config");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // cfgFile is static, so this path stays in effect for later code in the same process.
            NormConfig.cfgFile = file;

            NormConfig config = new NormConfig(new Install());
            config.Instance.LDAP.URL = "127.0.0.1:3890";
            config.Instance.LDAP.Type = LDAPType.LDAP;
            config.Instance.LDAP.Password = "secret";
            config.Instance.ServicePassword = "svc-pass";
            config.Instance.ParallelCount = 8;
            NormConfig.Save(config);

            string xml = File.ReadAllText(file);
            Assert.DoesNotContain("secret", xml);
            Assert.DoesNotContain("svc-pass", xml);

            NormConfig loaded = NormConfig.Load(file);
            Assert.Equal("127.0.0.1:3890", loaded.Instance.LDAP.URL);
            Assert.Equal(LDAPType.LDAP, loaded.Instance.LDAP.Type);
            Assert.Equal("secret", loaded.Instance.LDAP.Password);
            Assert.Equal("svc-pass", loaded.Instance.ServicePassword);
            Assert.Equal(8, loaded.Instance.ParallelCount);
            Assert.Equal(new[] { ",", ";" }, loaded.Instance.Normalize.Delimiters);
            Assert.True(loaded.Instance.NormalizeConsole.ContainsKey("AUTO_DELETE_UNMATCH"));
        }
    }
}
