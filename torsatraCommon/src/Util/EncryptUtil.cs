using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using torsatra.Common.DTO;
using torsatra.Common.Encryption;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Key types that EncryptAttribute.RSAType names.
    /// </summary>
    public static class KeyTypeADV
    {
        public const int AES = 0;
        public const int RSA1024 = 1;
    }

    /// <summary>
    /// Encodes the passwords and keys kept in configuration files. Encode/Decode (and AESEncode)
    /// use AES with the product's key; the RSA methods use the embedded key pair (ekey/dkey) or a
    /// key given in XML. The Safe methods take null as empty and give back the text unchanged when
    /// it can't be decoded.
    /// </summary>
    public static class EncryptUtil
    {
        private static readonly byte[] AesKey = new Rfc2898DeriveBytes("torsatra.Common.EncryptUtil", Encoding.UTF8.GetBytes("torsatra.Common"), 1000).GetBytes(32);

        /// <summary>
        /// Lets the framework's non-FIPS algorithms run on a host whose policy allows only FIPS ones.
        /// </summary>
        public static void ResetConfigFips()
        {
            AppContext.SetSwitch("Switch.System.Security.Cryptography.UseLegacyFipsThrow", false);
        }

        public static string Encode(string source)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = AesKey;
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(source);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        public static string Decode(string source)
        {
            byte[] data = Convert.FromBase64String(source);
            using (Aes aes = Aes.Create())
            {
                aes.Key = AesKey;
                byte[] iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        public static string AESEncode(string source)
        {
            return Encode(source);
        }

        public static string SafeEncode(string source)
        {
            return string.IsNullOrEmpty(source) ? "" : Encode(source);
        }

        public static string SafeDecode(string source)
        {
            if (string.IsNullOrEmpty(source)) return "";
            try
            {
                return Decode(source);
            }
            catch (Exception)
            {
                return source;
            }
        }

        public static string SafeRSAEncode(string source)
        {
            return string.IsNullOrEmpty(source) ? "" : EncryptionProcessor.Encrypt(source);
        }

        public static string SafeRSADecode(string source)
        {
            return string.IsNullOrEmpty(source) ? "" : EncryptionProcessor.Decrypt(source);
        }

        /// <summary>
        /// Decodes with the embedded private key; text that is not its cipher comes back unchanged.
        /// </summary>
        public static string RSADecode(string source)
        {
            return EncryptionProcessor.Decrypt(source);
        }

        /// <summary>
        /// Encrypts with the public (or private) key given as RSA key XML: base64 blocks of 50
        /// characters each, ended by commas.
        /// </summary>
        public static string RSAEncode(string source, string xmlKey)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(xmlKey);
                StringBuilder cipher = new StringBuilder();
                for (int i = 0; i < source.Length; i += 50)
                {
                    byte[] block = Encoding.Unicode.GetBytes(source.Substring(i, Math.Min(50, source.Length - i)));
                    cipher.Append(Convert.ToBase64String(rsa.Encrypt(block, false))).Append(',');
                }
                return cipher.ToString();
            }
        }

        /// <summary>
        /// Decrypts what RSAEncode made, with the private key given as RSA key XML.
        /// </summary>
        public static string RSADecode(string source, string xmlKey)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(xmlKey);
                StringBuilder text = new StringBuilder();
                foreach (string block in source.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    text.Append(Encoding.Unicode.GetString(rsa.Decrypt(Convert.FromBase64String(block), false)));
                }
                return text.ToString();
            }
        }

        /// <summary>
        /// Encodes, in place, every string property marked with [Encrypt]: with the embedded RSA
        /// pair where RSAType is RSA1024, else with AES. Returns the same object.
        /// </summary>
        public static T EncryptObject<T>(T obj)
        {
            if (obj == null) return obj;
            foreach (PropertyInfo property in obj.GetType().GetProperties())
            {
                EncryptAttribute attribute = (EncryptAttribute)Attribute.GetCustomAttribute(property, typeof(EncryptAttribute));
                if (attribute == null || property.PropertyType != typeof(string) || !property.CanWrite) continue;
                string value = (string)property.GetValue(obj, null);
                property.SetValue(obj, attribute.RSAType == KeyTypeADV.RSA1024 ? SafeRSAEncode(value) : SafeEncode(value), null);
            }
            return obj;
        }
    }
}
