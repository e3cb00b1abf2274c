/*
 * Keeps a list of RSA key pairs in a kp.json file under the home path, each pair AES-encoded and
 * numbered by Idx, and hands out the highest-numbered pair as the default. The list is reloaded
 * only when the file's last write time is newer than the last successful read, and it is mirrored
 * into a DataItem keyed by the Idx string for FindKey. New pairs, whether generated or imported
 * after a round-trip check, get the next index, and the whole list is saved at once. Dispose
 * writes the in-memory list back when the file has diverged from it.
 */
using torsatra.Common.Util;
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace torsatra.Common.Model
{
    /// <summary>
    /// K Password RSA PairKey
    /// </summary>
    public class DPKeyPair : IComparable
    {
        /// <summary>
        /// Index
        /// </summary>
        public int Idx { get; set; }

        /// <summary>
        /// Time Stamp
        /// </summary>
        public string TimeStamp { get; set; }

        /// <summary>
        /// public Key
        /// </summary>
        public string PublicKey { get; set; }

        /// <summary>
        /// Private Key
        /// </summary>
        public string PrivateKey { get; set; }

        /// <summary>
        /// Runs the stored PublicKey through EncryptUtil.SafeDecode on each read; JsonIgnore keeps
        /// this derived value out of kp.json.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string PublicOKey
        {
            get
            {
                return EncryptUtil.SafeDecode(PublicKey);
            }
        }

        /// <summary>
        /// Same as PublicOKey, for the stored PrivateKey.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string PrivateOKey
        {
            get
            {
                return EncryptUtil.SafeDecode(PrivateKey);
            }
        }

        /// <summary>
        /// Compare
        /// </summary>
        public int CompareTo(object obj)
        {
            // Orders pairs by Idx ascending, which List.Sort in ReadKeys relies on. The argument
            // must be a DPKeyPair or the cast throws.
            DPKeyPair compareKey = (DPKeyPair)obj;
            return this.Idx.CompareTo(compareKey.Idx);
        }
    }

    /// <summary>
    /// Each instance loads the key file in its constructor; Instance returns the shared one kept by
    /// SingletonProvider.
    /// </summary>
    public class DPKeyProvider: IDisposable
    {
        /// <summary>
        /// Keys
        /// </summary>
        public List<DPKeyPair> Keys { get { return _keys; } set { _keys = value; } }
        /// <summary>
        /// Last write time of kp.json at the last successful load. Starting at MinValue means the
        /// first check loads any existing file.
        /// </summary>
        private DateTime _latestReadTime = DateTime.MinValue;
        private List<DPKeyPair> _keys = new List<DPKeyPair>();
        /// <summary>
        /// Index of the same pairs by Idx string. Init rebuilds it and SaveNewKeys extends it;
        /// FindKey reads only this.
        /// </summary>
        DataItem _keyItem = new DataItem();
        /// <summary>
        /// Raw text of kp.json as last read, exposed through KeyContext.
        /// </summary>
        string _contextBody = "";

        public DPKeyProvider()
        {
            Init();
        }
        #region Private Function
        /// <summary>
        /// Key File changed
        /// </summary>
        private bool IsKeyChanged() 
        {
            string jsonPath = GetKeyJsonPath();
            DateTime dt = DateTime.MinValue;
            if (File.Exists(jsonPath))
            {
                FileInfo fileInfo = new FileInfo(jsonPath);
                dt = fileInfo.LastWriteTime;
            }
            // A missing file leaves dt at MinValue, which is never later than _latestReadTime, so
            // with no file nothing is reloaded.
            return dt.CompareTo(_latestReadTime) > 0;//File Changed.
        }

        /// <summary>
        /// Get Key Json File Path
        /// </summary>
        public string GetKeyJsonPath()
        {
            string homePath = FileUtil.GetHomePath();
            return Path.Combine(homePath, "kp.json");
        }
        /// <summary>
        /// Read key from Json File
        /// </summary>
        private List<DPKeyPair> ReadKeys() 
        {
            string jsonPath = GetKeyJsonPath();
            List<DPKeyPair> keys = new List<DPKeyPair>();
            // The file is read only when it is newer; otherwise the current in-memory list is
            // returned unchanged.
            if (IsKeyChanged())
            {
                _contextBody = FileUtil.ReadFileContext(jsonPath);
                // Empty text keeps the current list and leaves _latestReadTime alone, so the next
                // check tries again.
                if (string.IsNullOrWhiteSpace(_contextBody)) { SOLDERALogger.DEFAULT.Debug("Context is empty when deserialize json");return _keys; }
                try
                {
                    keys = CommonUtil.JsonDeserialize<List<DPKeyPair>>(_contextBody);
                }
                catch (Exception e)
                {
                    // If deserializing fails, the keys already in memory are kept and no read time
                    // is recorded, so the file is read again on the next check.
                    SOLDERALogger.DEFAULT.Warn("An error occurred when deserialize json",e);
                    return _keys;
                }
                FileInfo fileInfo = new FileInfo(jsonPath);
                DateTime dt = fileInfo.LastWriteTime;
                _latestReadTime = dt;
                // Sorting by Idx puts the highest index last, which is where DefaultKey looks.
                keys.Sort();
                return keys;
            }
            else 
            {
                return _keys;
            }
        }

        public string KeyContext
        {
            get { return _contextBody; }
        }

        /// <summary>
        /// Generates a fresh RSA pair with the provider's default key size. ToXmlString(false)
        /// exports only the public parameters and ToXmlString(true) includes the private ones; both
        /// go to SaveNewKeys.
        /// </summary>
        public DPKeyPair CreateAndSaveNewKey()
        {
            RSACryptoServiceProvider rSA = new RSACryptoServiceProvider();
            string pubKey = rSA.ToXmlString(false);//Public Key
            string priKey = rSA.ToXmlString(true);//Private Key
            return SaveNewKeys(pubKey, priKey);
        }
        private DPKeyPair SaveNewKeys(string pubKey, string priKey)
        {
            lock (_keys)
            {
                DPKeyPair defaultKey = DefaultKey;
                DPKeyPair dpKeyPair = new DPKeyPair();
                // The new index follows the last pair's: with pairs 1, 2 and 3 loaded the new one
                // is 4, and an empty list starts at 1.
                dpKeyPair.Idx = defaultKey == null ? 1 : defaultKey.Idx + 1;//New Key        
                // Both halves are AES-encoded before storage; PublicOKey and PrivateOKey read the
                // stored strings back through SafeDecode.
                dpKeyPair.PrivateKey = EncryptUtil.AESEncode(priKey);
                dpKeyPair.PublicKey = EncryptUtil.AESEncode(pubKey);
                // Local time written as fourteen digits, from year to seconds.
                dpKeyPair.TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                _keys.Add(dpKeyPair);
                _keyItem.SetData(dpKeyPair.Idx.ToString(), dpKeyPair);
                // Save writes the whole list, then the file is read back so that KeyContext
                // matches what was written.
                Save();//Save Keys To Json
                string jsonPath = GetKeyJsonPath();
                _contextBody = FileUtil.ReadFileContext(jsonPath);
                return dpKeyPair;
            }
        }

        /// <summary>
        /// Export DPKey to file
        /// </summary>
        public void ExportDPKey(string distFilePath) 
        {
            // Only the default (highest-index) pair is exported, and only its public half as
            // PublicOKey returns it.
            DPKeyPair dpKeyPair = DefaultKey;
            if (dpKeyPair == null){throw new Exception("No available key was found. Please generate first.");}
            FileInfo fi = new FileInfo(distFilePath);
            if (fi.Exists)
            {
                SOLDERALogger.DEFAULT.WarnFormat("The file already exists. It will be overwritten. path=[{0}]", fi.FullName);
            }
            // FileMode.Create truncates an existing file. Unlike SaveContextToFile, this method
            // does not create the target directory.
            StreamWriter streamWriter = new StreamWriter(new FileStream(distFilePath, FileMode.Create, FileAccess.Write));
            try
            {
                streamWriter.Write(dpKeyPair.PublicOKey);
                streamWriter.Flush();
            }
            finally
            {
                if (streamWriter != null)
                    streamWriter.Dispose();
            }
            SOLDERALogger.DEFAULT.WarnFormat("The public key has been exported, path=[{0}]", fi.FullName);
        }

        private void SaveContextToFile(string filContext, string distFilePath) 
        {
            FileInfo fi = new FileInfo(distFilePath);
            if (fi.Exists)
            {
                SOLDERALogger.DEFAULT.WarnFormat("The file already exists. It will be overwritten. path=[{0}]", fi.FullName);
            }
            // Missing parent directories are created before writing.
            if (!fi.Directory.Exists) {
                fi.Directory.Create();
            }
            StreamWriter sw = new StreamWriter(new FileStream(distFilePath, FileMode.Create, FileAccess.Write));
            try
            {
                sw.Write(filContext);
                sw.Flush();
            }
            finally
            {
                if (sw != null)
                    sw.Dispose();
            }
            SOLDERALogger.DEFAULT.WarnFormat("The file has been exported, path=[{0}]", fi.FullName);
        }

        /// <summary>
        /// Writes a new pair to the two given files as RSA XML without adding it to kp.json;
        /// ImportDPKey can take such files later.
        /// </summary>
        public void GenerateKey(string distPubPath,string distPriPath)
        {            
            RSACryptoServiceProvider rSA = new RSACryptoServiceProvider();
            string pubKey = rSA.ToXmlString(false);//Public Key
            string priKey = rSA.ToXmlString(true);//Private Key
            SaveContextToFile(pubKey, distPubPath);
            SaveContextToFile(priKey, distPriPath);
        }

        /// <summary>
        /// Import DP Key public key and private key
        /// </summary>
        public void ImportDPKey(string pubKeyPath,string priKeyPath) 
        {
            string pubKey = "";
            string priKey = "";

            if (!File.Exists(pubKeyPath))
            {
                throw new Exception(string.Format("The system could not find the file path:{0}", pubKeyPath));
            }
            if (!File.Exists(priKeyPath))
            {
                throw new Exception(string.Format("The system could not find the file path:{0}", priKeyPath));
            }
            pubKey = FileUtil.ReadFileContext(pubKeyPath);
            priKey = FileUtil.ReadFileContext(priKeyPath);

            // A fixed test string is encrypted with the public key and decrypted with the private
            // key, and only a pair that returns the same text is saved.
            string checkStr = "123456";//verificationText
            string checkEncok = "";//encodeText
            string checkDecok = "";//decodeText

            // To verify that the Key has been modified, first encrypted public key.
            try
            {
                // use public key encrypt data
                checkEncok = EncryptUtil.RSAEncode(checkStr, pubKey);
            }
            catch (Exception e) {
                SOLDERALogger.DEFAULT.Error(e);
                throw new Exception("The public key is not a valid format.");
            }

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            try
            {
                // XML without private parameters loads as public-only and is rejected. Any failure
                // in this block reaches the caller as the same invalid-format message.
                rsa.FromXmlString(priKey);
                // check the private key becomes a public key
                if (rsa.PublicOnly) { throw new Exception("The private key is not a valid format."); }
            }
            catch (Exception e) {
                SOLDERALogger.DEFAULT.Error(e);
                throw new Exception("The private key is not a valid format!");
            }
            try
            {
                //This private key is used to decrypt the data is encrypted with a public key
                checkDecok = EncryptUtil.RSADecode(checkEncok, priKey);
            }
            catch (Exception e) {
                SOLDERALogger.DEFAULT.Error(e);
                throw new Exception("The private key does not match the public key.");
            }
            if (!string.Equals(checkStr, checkDecok)) { throw new Exception("The private key does not match the public key!"); }

            // The verified pair is appended as the new default key and saved to kp.json.
            SaveNewKeys(pubKey, priKey);//Save Keys
        }

        /// <summary>
        /// Save
        /// </summary>
        public void Save() 
        {
            string jsonPath = GetKeyJsonPath();
            // FileMode.Create truncates kp.json, so the file is replaced by the complete current
            // list rather than appended to.
            using (StreamWriter streamWriter = new StreamWriter(new FileStream(jsonPath, FileMode.Create, FileAccess.Write)))
            {
                streamWriter.Write(Keys.JsonFormateSerializer());
                streamWriter.Flush();
            }
            Console.WriteLine(string.Format("The kp file has been saved.[{0}]",jsonPath));
        }

        /// <summary>
        /// Init keys from json file
        /// </summary>
        public void Init() 
        {
            // Does nothing when the file hasn't changed since the last load, so calling Init again
            // costs only a timestamp check.
            if (IsKeyChanged())
            {
                lock (_keys)
                {
                    _keys = ReadKeys();
                    // Cleared and rebuilt so that entries from a previous load don't linger.
                    _keyItem.Clear();
                    foreach (DPKeyPair key in _keys)
                    {
                        _keyItem.SetData(key.Idx.ToString(), key);
                    }
                }
            }
        }

        #endregion

        #region public Function
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose() 
        {
            // ReadKeys returns the in-memory list itself when the file is unchanged, which gives
            // equal JSON and no save. When the file is newer and its parsed content differs from
            // memory, the in-memory list is written over it.
            string oldJsonKey = CommonUtil.JsonSerializer(_keys); //old key
            List<DPKeyPair> newKeyPairs = ReadKeys();
            string newJsonKey = CommonUtil.JsonSerializer(newKeyPairs);//update read from Json File;
            if (!string.Equals(oldJsonKey, newJsonKey))
            {//save
                Save();
            }
        }
        /// <summary>
        /// Find out key from idx
        /// </summary>
        public DPKeyPair FindKey(int idx) 
        {
            // Looks the pair up by Idx string, and returns null when no pair with that index has
            // been loaded or added.
            if (_keyItem.ContainsKey(idx.ToString())) { return _keyItem.GetValByKey<DPKeyPair>(idx.ToString()); }
            return null;            
        }

        /// <summary>
        /// Get Default key for encoding
        /// </summary>
        public DPKeyPair DefaultKey
        {
            get
            {
                // The last element holds the highest Idx, because ReadKeys sorts ascending and
                // SaveNewKeys appends the next index; null when the list is empty.
                if (_keys != null && _keys.Count > 0) { return _keys[_keys.Count - 1]; }
                return null;
            }
        }

        public static DPKeyProvider Instance
        {
            get
            {
                return SingletonProvider<DPKeyProvider>.Instance;
            }
        }
        #endregion

    }
}
