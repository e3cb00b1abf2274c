/*
 * Encrypts and decrypts strings with RSA, using XML key strings read from two embedded resources,
 * one per direction. Encrypt cuts the text into chunks of at most 50 characters, encrypts each
 * chunk as UTF-16 bytes with PKCS#1 v1.5 padding, and joins the Base64 results with commas.
 * Decrypt splits on commas and reverses each chunk, skipping chunks that fail. Both public methods
 * return the input unchanged when the core step throws or yields null or empty text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using torsatra.Common.Exceptions;

namespace torsatra.Common.Encryption
{
    public class EncryptionProcessor
    {
        public static String Encrypt(string source)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            String xmlText = "";
            // The key is read before the try block, so a failure to read the resource is not
            // caught here.
            using (Stream getstream = assembly.GetManifestResourceStream("torsatra.Common.ekey.txt"))
            using (StreamReader reader = new StreamReader(getstream))
            {
                xmlText = reader.ReadToEnd();
            }

            try
            {
                string result = EnFilt(source, xmlText);
                // An empty or null result falls back to the original text, so callers always get a
                // non-null string for non-null input.
                return !string.IsNullOrEmpty(result) ? result : source;
            }
            catch
            {
                return source;
            }
        }

        public static String Decrypt(string source)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            String xmlText = "";
            using (Stream getstream = assembly.GetManifestResourceStream("torsatra.Common.dkey.txt"))
            using (StreamReader reader = new StreamReader(getstream))
            {
                xmlText = reader.ReadToEnd();
            }

            try
            {
                string result = DecFilt(source, xmlText);
                return !string.IsNullOrEmpty(result) ? result : source;
            }
            catch
            {
                return source;
            }
        }

        private static string DecFilt(string resource, string key)
        {
            if (!string.IsNullOrEmpty(resource))
            {
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.FromXmlString(key);

                // RemoveEmptyEntries drops the empty piece after the trailing comma that EnFilt
                // always writes.
                string[] s = resource.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                byte[] b, deb;
                StringBuilder decData = new StringBuilder();
                {
                    for (int i = 0; i < s.Length; i++)
                    {
                        try
                        {
                            deb = Convert.FromBase64String(s[i]);
                            // false selects PKCS#1 v1.5 padding, matching the encrypt side.
                            b = RSA.Decrypt(deb, false);
                            decData.Append((new UnicodeEncoding()).GetString(b));
                        }
                        catch
                        {
                            //測試環境會出現不認識的字樣,跳過即可
                        }
                    }
                }
                return decData.ToString();
            }
            // Null or empty input yields null, which Decrypt turns back into the original input.
            return null;
        }

        private static string EnFilt(string source, string key)
        {
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();

            if (!string.IsNullOrEmpty(source))
            {
                RSA.FromXmlString(key); //載入公鑰

                byte[] b;

                byte[] re = null;

                // Example: 120 characters give ceiling(2.4) = 3 chunks of 50, 50 and 20
                // characters. Each full chunk is 100 bytes in UTF-16.
                var mid = (int)Math.Ceiling(source.Length / 50.00);

                StringBuilder cipherText = new StringBuilder();

                try
                {
                    for (int i = 0; i <= mid - 1; i++)       //分段加密
                    {
                        b = (new UnicodeEncoding()).GetBytes(source.Substring(i * 50, (((source.Length - (i * 50)) > 50) ? 50 : (source.Length - (i * 50)))));
                        re = RSA.Encrypt(b, false);

                        cipherText.Append(Convert.ToBase64String(re) + ",");
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                return cipherText.ToString();
            }
            return null;
        }
    }
}
