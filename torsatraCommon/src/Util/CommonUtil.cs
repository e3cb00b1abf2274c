/*
 * Static helpers for hashing files and strings, converting loosely typed values and data rows to
 * JSON, deep-copying objects, parsing US-style dates, applying ROT13, and rewriting password
 * values found in JSON text. The archive digests unzip into a freshly named temporary folder, hash
 * each top-level file (descending into nested zip files), join the hex digests, hash the joined
 * string, and then delete the folder. GetObjTranNull is the shared conversion step behind the JSON
 * and DataItem helpers: it turns null or DBNull into an empty string for string targets, and a
 * failed conversion into the type's default value. GetSH1CodeByAPPTMP holds a static lock for its
 * whole run and uses a shared counter when it builds its folder names.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Threading;
using SOLDERALog;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;
using Newtonsoft.Json;
using torsatra.Common.Model;

namespace torsatra.Common.Util
{
    public class CommonUtil
    {
        public CommonUtil() { }
        /// <summary>
        /// Computes HMAC-SHA1 with a fixed 64-byte key over the ASCII bytes of the input and
        /// returns 40 uppercase hex characters. Encoding.ASCII turns any non-ASCII character into
        /// '?', so such inputs can collide.
        /// </summary>
        private static String GetSH1CodeByString(String input)
        {
            StringBuilder sb = new StringBuilder();

            byte[] keyByte = new byte[64];
            HMACSHA1 hmacsha = new HMACSHA1(keyByte);
            byte[] keyBytes = Encoding.ASCII.GetBytes(input);
            byte[] hashValue = hmacsha.ComputeHash(keyBytes);

            for (int i = 0; i < hashValue.Length; i++)
            {
                sb.Append(hashValue[i].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Finds the match on lowercased copies but cuts and keeps the original text, then recurses
        /// on the rest after the match, so every occurrence is replaced: ("Hello HELLO", "hello",
        /// "hi") gives "hi hi".
        /// </summary>
        public static string IgnoreCaseReplace(string strSource, string strRe, string strTo)
        {
            string s = strSource.ToLower();
            string t = strRe.ToLower();
            int index = s.IndexOf(t);
            if (index != -1)
            {
                strSource = strSource.Substring(0, index) + strTo + IgnoreCaseReplace(strSource.Substring(index + strRe.Length), strRe, strTo);
            }
            return strSource;
        }

        /// <summary>
        /// Streams the file through the same fixed-key HMAC-SHA1 as GetSH1CodeByString, so file and
        /// string digests share one 40-character uppercase hex format.
        /// </summary>
        public static string GetSH1CodeByFilePath(string zipFilePath)
        {
            StringBuilder sb = new StringBuilder();

            using (FileStream fileStream = File.OpenRead(zipFilePath))
            {
                byte[] keyByte = new byte[64];
                HMACSHA1 hmac = new HMACSHA1(keyByte);
                byte[] hashValue = hmac.ComputeHash(fileStream);
                for (int i = 0; i < hashValue.Length; i++)
                {
                    sb.Append(hashValue[i].ToString("X2"));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Visits only the top-level files of the folder, appends one hex digest per file, and then
        /// hashes the concatenation, so the result depends on every file's content and on the
        /// listing order.
        /// </summary>
        private static string GetSH1CodeByFolder(String unZipPath)
        {
            string fileSh1 = "";
            foreach (string f in Directory.GetFiles(unZipPath))
            {
                FileInfo fileInfo = new FileInfo(f);
                // Any extension that contains these letters counts as an archive, not only ".zip".
                if (fileInfo.Extension.Contains("zip"))
                {
                    SOLDERALogger.WEB.Debug("multiple zip file: " + f);
                    // A nested archive is unpacked into a new temp subfolder of this same folder,
                    // and its folder digest is hashed once more before it is appended; the file
                    // list was read before this, so the subfolder is never visited as a file.
                    fileSh1 += GetSH1CodeByString(GetSh1CodeWithUnzip(fileInfo.FullName, unZipPath));
                }
                else
                {
                    fileSh1 += GetSH1CodeByFilePath(fileInfo.FullName);
                }
            }
            return GetSH1CodeByString(fileSh1);
        }

        /// <summary>
        /// Unpacks the archive into a new temp folder under workFolder, digests it with
        /// GetSH1CodeByFolder, and removes the folder again.
        /// </summary>
        public static string GetSh1CodeWithUnzip(string zipFilePath, string workFolder)
        {
            string unZipPath = Path.Combine(workFolder, "temp" + DateTime.Now.Ticks);
            // The folder name comes from the current tick count; while a folder with that name
            // exists, it waits 800 ms and builds a new name.
            while (Directory.Exists(unZipPath))
            {
                System.Threading.Thread.Sleep(800);
                unZipPath = Path.Combine(workFolder, "temp" + DateTime.Now.Ticks);
            }
            Directory.CreateDirectory(unZipPath);

            ZipUtil.FastUnZip(zipFilePath, unZipPath);
            string sh1 = GetSH1CodeByFolder(unZipPath);
            // Recursive delete, which also removes the temp folders of any nested archives.
            Directory.Delete(unZipPath, true);

            return sh1;
        }

        /// <summary>
        /// Lock-serialized variant that unpacks under the application's tmp_dir folder. If
        /// unpacking fails, it hashes the zip file itself, so the caller gets a 40-character digest
        /// either way, but it is computed differently.
        /// </summary>
        public static string GetSH1CodeByAPPTMP(string zipFilePath)
        {
            string unZipPath;
            try
            {
                Monitor.Enter(_lockObj);
                // The counter runs up to 65526 and then goes back to 0; it is appended to the tick
                // count to vary the folder name.
                Interlocked.Increment(ref tempcount);
                if (tempcount > 65525)
                {
                    tempcount = 0;
                }

                unZipPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp_dir", "temp" + DateTime.Now.Ticks + tempcount);
                while (Directory.Exists(unZipPath))
                {
                    System.Threading.Thread.Sleep(800);
                    unZipPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmp_dir", "temp" + DateTime.Now.Ticks + tempcount);
                }
                Directory.CreateDirectory(unZipPath);

                bool unSuccess = false;
                try
                {
                    ZipUtil.FastUnZip(zipFilePath, unZipPath);
                    unSuccess = true;
                }
                catch (Exception e)
                {
                    SOLDERALogger.WEB.Error("GetSH1CodeByAPPTMP fast unZip " + unZipPath + " error.", e);
                }
                // On a failed unzip, the temp folder is left in place and control falls through to
                // hashing the raw file.
                if (unSuccess)
                {
                    System.Threading.Thread.Sleep(100);
                    string sh1 = GetSH1CodeByFolder(unZipPath);
                    Directory.Delete(unZipPath, true);
                    return sh1;
                }
                return GetSH1CodeByFilePath(zipFilePath);
            }
            finally
            {
                Monitor.Exit(_lockObj);
            }
        }

        //function to calculate the md5
        public static String GetFileMD5(String filepath)
        {
            // Returns the MD5 of the file's bytes as 32 lowercase hex characters ("x2"), unlike
            // CalculateMD5Hash, which returns uppercase.
            StringBuilder sb = new StringBuilder();
            FileInfo f = new FileInfo(filepath);
            using (MD5 md5 = MD5.Create())
            {
                using (FileStream fs = File.OpenRead(filepath))
                {
                    byte[] b = md5.ComputeHash(fs);
                    foreach (byte x in b)
                    {
                        sb.Append(x.ToString("x2"));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// MD5 counterpart of GetSh1CodeWithUnzip. It unpacks under App_Data, joins the per-file
        /// lowercase MD5 strings, and returns the uppercase MD5 of that joined text.
        /// </summary>
        public static String GetFilesMd5(String ZipFilePath)
        {
            string unZipPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "temp" + DateTime.Now.Ticks);
            while (Directory.Exists(unZipPath))
            {
                System.Threading.Thread.Sleep(800);
                unZipPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "temp" + DateTime.Now.Ticks);
            }
            Directory.CreateDirectory(unZipPath);

            ZipUtil.FastUnZip(ZipFilePath, unZipPath);

            string filemd5 = "";
            foreach (string f in Directory.GetFiles(unZipPath))
            {
                FileInfo fileinfo = new FileInfo(f);
                if (fileinfo.Extension.Contains("zip"))
                {
                    SOLDERALogger.WEB.Debug("multiple zip file: " + f);
                    // A nested archive is digested by a recursive call, which unpacks it into its
                    // own App_Data temp folder; that result is hashed again before it is appended.
                    filemd5 += CalculateMD5Hash(GetFilesMd5(fileinfo.FullName));
                }
                else
                {
                    filemd5 += GetFileMD5(fileinfo.FullName);
                }
            }
            Directory.Delete(unZipPath, true);
            return CalculateMD5Hash(filemd5);
        }

        public static String CalculateMD5Hash(String input)
        {
            // Defaults to ASCII, so non-ASCII characters are hashed as '?'.
            return CalculateMD5Hash(input, Encoding.ASCII);
        }

        /// <summary>
        /// Returns 32 uppercase hex characters.
        /// </summary>
        public static String CalculateMD5Hash(String input, Encoding encoding)
        {
            MD5 md5 = MD5.Create();
            byte[] inputBytes = encoding.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// A 32-bit hash computed as hash*33 + char for each UTF-16 code unit, with overflow
        /// wrapping. For "ab": 'a' gives 97, then 'b' gives 97&lt;&lt;5 + 97 + 98 = 3299.
        /// </summary>
        public static int CalculateHashCode(String input, Encoding encoding)
        {
            int length = input.Length;
            int hash = 0;

            for (int index = 0; index < length; index++)
            {
                unchecked
                {
                    hash = (hash << 5) + (hash + input[index]);
                }
            }

            return hash;
        }

        /// <summary>
        /// Returns the SHA-1 of the encoded input as 40 uppercase hex characters.
        /// </summary>
        public static String CalculateSHA1Hash(String input, Encoding encoding)
        {
            SHA1 sha1 = new SHA1CryptoServiceProvider();
            byte[] inputBytes = encoding.GetBytes(input);
            byte[] hash = sha1.ComputeHash(inputBytes);

            // step 2, convert byte array to hex string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        //convert a object from oracle ,if it is null,return empty
        public static T GetObjTranNull<T>(object obj)
        {
            // For a string target, null and DBNull become "". A value that already has type T is
            // returned as is. Nullable targets convert to the underlying type first, so ("5" to
            // int?) gives 5, and anything else goes through Convert.ChangeType. For example,
            // GetObjTranNull<int>("12") gives 12.
            try
            {
                if ((obj == null || obj == DBNull.Value) && typeof(T) == typeof(String))
                    return (T)Convert.ChangeType("", typeof(T));
                if (obj is T)
                    return (T)obj;
                if (typeof(T).IsGenericType)
                {
                    Type underlyingType = typeof(T).GetGenericTypeDefinition();
                    if (underlyingType == typeof(Nullable<>))
                        return (T)Convert.ChangeType(obj, Nullable.GetUnderlyingType(typeof(T)));
                }
                return (T)Convert.ChangeType(obj, typeof(T));
            }
            catch (InvalidCastException)
            {
                // On an invalid cast, a direct cast is tried as a last resort; null input skips
                // it. A DBNull for an int target fails both steps and ends at 0.
                try
                {
                    if (obj != null)
                        return (T)obj;
                }
                catch (Exception) { }
            }
            catch (Exception) { }

            // Reached by any failed conversion, for example "abc" to int, or null for a nullable
            // or value type.
            return default(T);
        }

        #region json string

        /// <summary>
        /// only convert to json string, not specified 
        /// </summary>
        public static string JsonSerializer(object jsonObject)
        {
            // Properties whose value is null are left out of the output.
            return JsonConvert.SerializeObject(jsonObject, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        /// <summary>
        /// deserialize json string to object
        /// </summary>
        public static T JsonDeserialize<T>(String jsonString)
        {
            // Null or empty input gives "" when T is string and default(T) otherwise, with no
            // parse attempted.
            if (string.IsNullOrEmpty(jsonString))
            {
                return GetObjTranNull<T>(null);
            }
            JsonSerializerSettings jsSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,//ignore null property in json string
                DefaultValueHandling = DefaultValueHandling.Ignore//ignore default value in json string
            };
            // With these settings, JSON members whose value is null or the default are not
            // assigned to the target.
            return JsonConvert.DeserializeObject<T>(jsonString, jsSettings);
        }

        /// <summary>
        /// serialize an object to json string
        /// </summary>
        public static string JsonFormateSerializer(object jsonObject)
        {
            // Same as JsonSerializer, but indented for readability.
            return JsonConvert.SerializeObject(jsonObject, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented });
        }
        
        /// <summary>
        /// Builds a JObject from the item's key/value pairs. JToken values are kept as structure,
        /// and every other value becomes a string, with null turned into "". The result is then
        /// round-tripped through JSON into T, where Json.NET converts the string values back to the
        /// property types. A repeated key makes JObject.Add throw.
        /// </summary>
        public static T GetJsonDTOWithItem<T>(DataItem dataItem)
        {
            JObject dtoJObj = new JObject();
            JToken dtoToken;
            foreach (SandData item in dataItem)
            {
                dtoToken = new JProperty(item.Key, item.Value as JToken ?? (object)GetObjTranNull<string>(item.Value));
                dtoJObj.Add(dtoToken);
            }
            string dtoJson = CommonUtil.JsonSerializer(dtoJObj);
            return CommonUtil.JsonDeserialize<T>(dtoJson);
        }

        /// <summary>
        /// Every value is passed through GetObjTranNull&lt;string&gt;, so, unlike
        /// GetJsonDTOWithItem, a JToken value is not kept as nested structure.
        /// </summary>
        public static string GetJsonStrWithItem(DataItem dataItem)
        {
            JObject dtoJObj = new JObject();
            JToken dtoToken;
            foreach (SandData item in dataItem)
            {
                dtoToken = new JProperty(item.Key, GetObjTranNull<string>(item.Value));
                dtoJObj.Add(dtoToken);
            }
            string dtoJson = CommonUtil.JsonSerializer(dtoJObj);
            return dtoJson;
        }

        /// <summary>
        /// Merges the two sources into dataItem. Properties of oldInstance are copied only where
        /// dataItem lacks the key, so dataItem wins: old {A:1,B:2} with item {B:"3"} gives A="1",
        /// B="3". The caller's dataItem is changed in place.
        /// </summary>
        public static T GetJsonDTOWithItem<T>(object oldInstance,DataItem dataItem)
        {
            string jsonString = CommonUtil.JsonSerializer(oldInstance);
            JObject dtoJObj = CommonUtil.JsonDeserialize<JObject>(jsonString);

            foreach (KeyValuePair<string, JToken> item in dtoJObj)
            {
                if (!dataItem.ContainsKey(item.Key))
                {
                    // Objects and arrays are stored as JToken so they stay structured; scalars are
                    // stored as strings.
                    dataItem.SetData(item.Key, item.Value is JContainer ? (object)item.Value : item.Value.ToObject<String>());
                }
                
            }
            return GetJsonDTOWithItem<T>(dataItem);
        }

        /// <summary>
        /// Flattens an object's JSON form into a DataItem. Values that have children become nested
        /// DataItems built by recursion, and leaves become strings. If the JSON is not an object,
        /// the catch branch reads it as an array instead.
        /// </summary>
        public static DataItem GetJsonDataItem(Object instance)
        {
            string jsontString = JsonSerializer(instance);
            try
            {
                JObject jsonObj = JsonDeserialize<JObject>(jsontString);
                DataItem _DataItem = new DataItem();

                foreach(KeyValuePair<string, JToken> item in jsonObj)
                {
                    if (item.Value.HasValues)  // this is an embeded object. use Convert.ToString(jToken) to convert the embeded object 
                    {
                        _DataItem.SetData(item.Key, GetJsonDataItem(item.Value));
                    }else
                        _DataItem.SetData(item.Key, item.Value.ToObject<string>());
                }
                return _DataItem;
            }catch
            {
                // this is an array.  if"["JObject: {"mng-catalog-item":[{"mng-item-dependency":{"t":"r"}}]}
                JArray arr = CommonUtil.JsonDeserialize<JArray>(jsontString);
                // Array elements are stored under the keys "0", "1" and so on. Leaf elements are
                // stored as the JToken itself rather than as a string.
                DataItem _DataItem = new DataItem();

                if (arr != null)
                {
                    for (int i = 0; i < arr.Count; i++)
                    {
                        if(arr[i].HasValues)
                        {
                            _DataItem.SetData(i.ToString(), GetJsonDataItem(arr[i]));
                        }else
                            _DataItem.SetData(i.ToString(), arr[i]);
                    }
                }
                
                return _DataItem;

            }
        }

        /// <summary>
        /// Writes a JSON array with one object per row. Every value is written as a string: a row
        /// with Id 7 and a null Name gives {"Id":"7","Name":""}. An empty table gives "[]".
        /// </summary>
        public static string DataTableToJson(DataTable tableSource)
        {
            StringWriter stringBuilder = new StringWriter();
            JsonWriter writer = new JsonTextWriter(stringBuilder);
            writer.WriteStartArray();
            if (tableSource.Rows.Count > 0)
            {
                foreach (DataRow row in tableSource.Rows)
                {
                    writer.WriteStartObject();
                    for (int i = 0; i < tableSource.Columns.Count; i++)
                    {
                        // Non-null DateTime columns are formatted as "yyyy-MM-dd HH:mm:ss". DBNull
                        // in any column falls to the else branch and becomes "".
                        if (tableSource.Columns[i].DataType == typeof(DateTime) && row[i] != DBNull.Value)
                        {
                            writer.WritePropertyName(tableSource.Columns[i].ColumnName);
                            writer.WriteValue(GetObjTranNull<DateTime>(row[i]).ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        else
                        {
                            writer.WritePropertyName(tableSource.Columns[i].ColumnName);
                            writer.WriteValue(GetObjTranNull<string>(row[i]));
                        }
                    }
                    writer.WriteEndObject();
                }
            }
            writer.WriteEndArray();
            writer.Flush();
            stringBuilder.Flush();
            return stringBuilder.GetStringBuilder().ToString();
        }

        #endregion

        /// <summary>
        /// use serializable interface
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            // Copies the object by serializing it to memory with BinaryFormatter and reading it
            // back. Every type in the graph must be marked serializable, or Serialize throws.
            using (MemoryStream stream = new MemoryStream())
            {
                System.Runtime.Serialization.IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        public static bool TryParseUSDateTime(string dateTimeStr, out DateTime dateTime) 
        {
            // Always parses with en-US rules, whatever the current culture, so "3/4" is read as
            // month 3, day 4.
            System.Globalization.DateTimeFormatInfo dtFormatInfo = new System.Globalization.CultureInfo("en-US", true).DateTimeFormat;
            return DateTime.TryParse(dateTimeStr, dtFormatInfo, System.Globalization.DateTimeStyles.None, out dateTime);
        }

        #region ROT13加密
        /// <summary>
        /// 解密ROT13加密串
        /// </summary>
        public static string ROT13Decode(string inputString)
        {
            // The "1EB_" prefix is matched ignoring case; input without the prefix is returned
            // unchanged.
            if (inputString.StartsWith("1EB_", StringComparison.OrdinalIgnoreCase))
            {
                return ROT13(inputString.Substring(4));
            }

            return inputString;
        }

        /// <summary>
        /// Rotates ASCII letters by 13 within their own case and leaves every other character as it
        /// is, so applying it twice restores the input: 'a' (97) becomes 'n' (110), and 'N' (78)
        /// becomes 'A' (65).
        /// </summary>
        public static string ROT13(string inputString)
        {
            string temp = "";
            int i = 0;
            for (i = 0; i < inputString.Length; i++)
            {
                char c = Convert.ToChar(inputString.Substring(i, 1));
                int c1 = c;

                if (c1 >= 97 && c1 <= 109)
                    c1 = c1 + 13;
                else if (c1 >= 110 && c1 <= 122)
                    c1 = c1 - 13;
                else if (c1 >= 65 && c1 <= 77)
                    c1 = c1 + 13;
                else if (c1 >= 78 && c1 <= 90)
                    c1 = c1 - 13;

                temp = temp + ((char)c1);
            }
            return temp;
        }

        /// <summary>
        /// 将密码明文转换为密文
        /// 采用ROT13对照加密, 并带1EB_加密标识
        /// </summary>
        public static string ROT13Encode(string inputString)
        {
            // Input that already carries the prefix is returned unchanged, so encoding twice never
            // rotates twice.
            if (inputString.StartsWith("1EB_", StringComparison.OrdinalIgnoreCase))
            {
                return inputString;
            }
            return "1EB_" + ROT13(inputString);
        }
        #endregion

        #region 加密

        /// <summary>
        /// Held by GetSH1CodeByAPPTMP for its whole run, so only one such unzip-and-hash runs at a
        /// time.
        /// </summary>
        private static object _lockObj = new object();
        /// <summary>
        /// Counter that GetSH1CodeByAPPTMP appends to its temp folder names.
        /// </summary>
        private static int tempcount;

        /// <summary>
        /// Rewrites the values of keys ending in "password" or "pwd", in both "key":"value" form
        /// and "key","value":"value" form. The patterns also accept backslash-escaped quotes, so
        /// JSON embedded as a string inside other JSON is matched too. Null input gives "", and any
        /// exception returns the input unchanged.
        /// </summary>
        public static string EncryptJsonPassword(string jsonString)
        {
            try
            {
                string result = GetObjTranNull<string>(jsonString);
                Dictionary<Regex, string> patternMap = new Dictionary<Regex, string>();
                patternMap[new Regex(@"password\\*""\s*:\s*\\*""(?<pwd>([^\\""]+))", RegexOptions.IgnoreCase|RegexOptions.Multiline)] = "*****";
                patternMap[new Regex(@"pwd\\*""\s*:\s*\\*""(?<pwd>([^\\""]+))", RegexOptions.IgnoreCase | RegexOptions.Multiline)] = "*****";
                patternMap[new Regex(@"pwd\\*""\s*,\s*\\*""value\\*""\s*:\s*\\*""(?<pwd>([^\\""]+))", RegexOptions.IgnoreCase | RegexOptions.Multiline)] = "*****";
                patternMap[new Regex(@"password\\*""\s*,\s*\\*""value\\*""\s*:\s*\\*""(?<pwd>([^\\""]+))", RegexOptions.IgnoreCase | RegexOptions.Multiline)] = "*****";
                // The four patterns are applied one after another, each to the output of the
                // previous one.
                foreach (KeyValuePair<Regex,string> patternMapItem in patternMap)
                {
                    if (patternMapItem.Key.IsMatch(result))
                    {
                        result = ReplaceGroupWithEncrypt(patternMapItem.Key, result, "pwd");
                    }
                }
                return result;
            }
            catch (Exception)
            {
                return jsonString;
            }
        }

        /// <summary>
        /// Rebuilds each match piece by piece. The text between captures is copied as is, and each
        /// capture of the named group is replaced by SafeEncode(SafeDecode(value)).
        /// </summary>
        private static string ReplaceGroupWithEncrypt(Regex regex, string input, string groupName)
        {
            return regex.Replace(input, m =>
            {
                Group g = m.Groups[groupName];

                StringBuilder sb = new StringBuilder();

                int prevIndexInStr = 0;
                foreach (Capture cap in g.Captures.Cast<Capture>())
                {
                    // Offsets are made relative to the start of the match. For the match
                    // password":"abc at index 10 with the capture at 21 and length 3, the code
                    // copies the first 11 characters, appends the encoded value, and takes the
                    // tail from offset 14, which is empty.
                    int capEndIndexInStr = cap.Index + cap.Length - m.Index;
                    int capStartIndexInStrBefore = cap.Index - m.Index - prevIndexInStr;

                    sb.Append(m.Value.Substring(prevIndexInStr, capStartIndexInStrBefore));
                    sb.Append(EncryptUtil.SafeEncode(EncryptUtil.SafeDecode(cap.Value)));

                    prevIndexInStr = capEndIndexInStr;
                }

                sb.Append(m.Value.Substring(prevIndexInStr));

                return sb.ToString();
            });
        }
        #endregion
    }
}
