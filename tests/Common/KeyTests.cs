/*
 * Checks the product's encryption helpers: the built-in EncryptionProcessor, the RSA key pairs
 * that DPKeyProvider keeps in kp.json under the TORSATRA_HOME folder, the checks on imported key
 * files, and settings types whose password properties must not reach their XML in plain text.
 * Tests that touch key storage point TORSATRA_HOME at a fresh temporary folder through Home and
 * clear the variable in finally, so each provider starts without a key file. The serialization
 * test round-trips through SerializeHelper to prove that the encoded value decodes back.
 */
using System;
using System.IO;
using System.Linq;
using torsatra.Common.Configuration;
using torsatra.Common.Encryption;
using torsatra.Common.Model;
using torsatra.Common.Util;
using Xunit;

namespace SOLDERA.Tests.Common
{
    public class KeyTests
    {
        [Fact]
        public void EncryptsAndDecryptsWithTheEmbeddedKeysIn50CharBlocks()
        {
            // 123 characters from a 40-character range starting at U+00E0, all outside ASCII; in
            // 50-character blocks that is 50 + 50 + 23, hence three comma-separated cipher pieces.
            string text = string.Concat(Enumerable.Range(0, 123).Select(i => (char)('\u00e0' + i % 40)));
            string cipher = EncryptionProcessor.Encrypt(text);
            Assert.Equal(3, cipher.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.Equal(text, EncryptionProcessor.Decrypt(cipher));
            // Text that does not decrypt comes back unchanged instead of throwing, even when it
            // contains a comma.
            Assert.Equal("plain,text", EncryptionProcessor.Decrypt("plain,text"));
        }

        /// <summary>
        /// Points TORSATRA_HOME at a new empty temporary folder; the variable is process-wide, so
        /// each caller resets it in finally.
        /// </summary>
        static string Home()
        {
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("TORSATRA_HOME", home);
            return home;
        }

        [Fact]
        public void KeepsKeyPairsInKpJsonAndEncryptsAPasswordWithThem()
        {
            string home = Home();
            try
            {
                var provider = new DPKeyProvider();
                // With no key created yet, exporting throws; Assert.Throws requires exactly
                // Exception, not a subclass.
                Assert.Throws<Exception>(() => provider.ExportDPKey(Path.Combine(home, "none.pub")));
                DPKeyPair first = provider.CreateAndSaveNewKey();
                // Indexes count up from 1 with each saved key, so the second one gets 2.
                Assert.Equal(2, provider.CreateAndSaveNewKey().Idx);
                // The file must not contain the RSA key in its XML form as plain text.
                Assert.DoesNotContain("RSAKeyValue", File.ReadAllText(Path.Combine(home, "kp.json")));

                // A new provider reads kp.json back; the last created key is the default, and
                // older keys stay findable by index.
                var reloaded = new DPKeyProvider();
                Assert.Equal(2, reloaded.DefaultKey.Idx);
                // Encrypting with key 1's public half and decrypting with the first pair's private
                // half proves the reloaded key is the one that was created.
                string cipher = EncryptUtil.RSAEncode("db-p@ss", reloaded.FindKey(1).PublicOKey);
                Assert.Equal("db-p@ss", EncryptUtil.RSADecode(cipher, first.PrivateOKey));

                reloaded.ExportDPKey(Path.Combine(home, "default.pub"));
                Assert.Equal(reloaded.DefaultKey.PublicOKey, File.ReadAllText(Path.Combine(home, "default.pub")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORSATRA_HOME", null);
            }
        }

        /// <summary>
        /// Each row gives the public and private files to import and an expected error fragment,
        /// null for success: b.key belongs to the other pair, b.pub is a public key in the private
        /// slot, junk holds an empty RSAKeyValue element, and none does not exist.
        /// </summary>
        [Theory]
        [InlineData("a.pub", "a.key", null)]
        [InlineData("a.pub", "b.key", "does not match")]
        [InlineData("a.pub", "b.pub", "private key is not a valid format")]
        [InlineData("junk", "a.key", "public key is not a valid format")]
        [InlineData("none", "a.key", "could not find")]
        public void ImportsOnlyAMatchingKeyPair(string publicFile, string privateFile, string error)
        {
            string home = Home();
            try
            {
                var provider = new DPKeyProvider();
                provider.GenerateKey(Path.Combine(home, "a.pub"), Path.Combine(home, "a.key"));
                provider.GenerateKey(Path.Combine(home, "b.pub"), Path.Combine(home, "b.key"));
                File.WriteAllText(Path.Combine(home, "junk"), "<RSAKeyValue/>");
                Exception thrown = Record.Exception(() => provider.ImportDPKey(Path.Combine(home, publicFile), Path.Combine(home, privateFile)));
                if (error == null)
                {
                    Assert.Null(thrown);
                    Assert.Equal(File.ReadAllText(Path.Combine(home, "a.pub")), new DPKeyProvider().DefaultKey.PublicOKey);
                }
                else
                {
                    Assert.Contains(error, thrown.Message);
                    // A refused import must leave no kp.json behind.
                    Assert.False(File.Exists(Path.Combine(home, "kp.json")));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TORSATRA_HOME", null);
            }
        }

        /// <summary>
        /// The element name equals the property name in every row; Catalog is set through the
        /// null-conditional call on types that have it.
        /// </summary>
        [Theory]
        [InlineData(typeof(Service), "LogonPassword", "LogonPassword")]
        [InlineData(typeof(CentralSite), "UserPassword", "UserPassword")]
        [InlineData(typeof(CentralSite), "Conn_Password", "Conn_Password")]
        [InlineData(typeof(SecuritySetting), "ServicePassword", "ServicePassword")]
        [InlineData(typeof(DBConnection), "Password", "Password")]
        [InlineData(typeof(DBConnectionSQLServer), "ConnectAsPassword", "ConnectAsPassword")]
        [InlineData(typeof(DBConnectionOracle), "Password", "Password")]
        public void SafePasswordPropertiesWriteOnlyTheEncodedText(Type type, string property, string element)
        {
            object settings = Activator.CreateInstance(type);
            // The value holds XML special characters, so the round trip also checks escaping.
            type.GetProperty(property).SetValue(settings, "s3cret<&>");
            type.GetProperty("Catalog")?.SetValue(settings, "db");
            string xml = SerializeHelper.SerilizeObject(settings);
            Assert.DoesNotContain("s3cret", xml);
            Assert.Contains("<" + element, xml);

            // The generic deserializer is called through reflection because the type is known only
            // at run time.
            object loaded = typeof(SerializeHelper).GetMethod("DeSerilizeObjectByXMLString").MakeGenericMethod(type).Invoke(null, new object[] { xml });
            Assert.Equal("s3cret<&>", type.GetProperty(property).GetValue(loaded));
        }

        [Fact]
        public void LdapManagerPasswordIsKeptEncoded()
        {
            var ldap = new LDAPConfig { Password = "admin" };
            // The dictionary behind the config holds the encoded form while the property decodes
            // it; an unset password reads back as empty, not null.
            Assert.NotEqual("admin", ldap.ValueDict.GetDictVal<string>("Password"));
            Assert.Equal("admin", ldap.Password);
            Assert.Equal("", new LDAPConfig().Password);
        }
    }
}
