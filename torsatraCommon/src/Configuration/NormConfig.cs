/*
 * Loads the Install settings tree from an XML settings file, keeps the parsed result in static
 * fields, and writes it back or renders parts of it as XML text through SerializeHelper. Load()
 * picks a path once and stores it in cfgFile. Load(path) then reads the text, substitutes an older
 * home folder, and reparses only when the text differs from the last text seen, so repeated calls
 * return one shared instance. NormalizeConsole is an ordered, case-insensitive key/value
 * collection with its own XML reading and writing, and it adds three default entries after reading
 * when they are absent.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using torsatra.Common.Model;
using System.Linq;
using System.Xml.Schema;
using SOLDERALog;

namespace torsatra.Common.Configuration
{
    /// <summary>
    /// Wraps one Install object; the static members hold the chosen settings path and the shared
    /// instance that every Load call returns.
    /// </summary>
    [Serializable][XmlRoot(IsNullable = true)]
    public class NormConfig
    {
        /// <summary>
        /// Settings path used by Load() and Save(); once it is non-blank, neither method recomputes
        /// it.
        /// </summary>
        public static string cfgFile = "";
        /// <summary>
        /// Result of the most recent reparse in Load(path). Every caller of Load receives this same
        /// object, so in-memory changes to it are seen by later callers until the file text
        /// changes.
        /// </summary>
        public static NormConfig _normConfigInstance = null;
        /// <summary>
        /// Settings text, after ReplaceOldStr, that produced the shared instance; Load(path)
        /// compares the new text against it to decide whether to reparse.
        /// </summary>
        private static string _lastContext = "";
        /// <summary>
        /// Guards the compare-and-reparse in Load(path) so that two threads cannot both replace the
        /// shared instance.
        /// </summary>
        private static readonly object _lastContextLock = new object();

        private Install m_Install;

        public NormConfig(Install install)
        {
            m_Install = install;
        }

        public Install Instance
        {
            get
            {
                // Lazily creates an empty Install, so callers of Instance never get null.
                if (m_Install == null)
                    m_Install = new Install();
                return m_Install;
            }
        }

        /// <summary>
        /// Example: a TORSATRA_HOME of C:\App\Home yields C:\App\Conf\. If the variable ends in a
        /// backslash, only that separator is stripped, giving C:\App\Home\Conf\.
        /// </summary>
        public static string ConfigPath()
        {
            // GetDirectoryName drops the last path segment of TORSATRA_HOME, so the Conf folder is a
            // sibling of that segment.
            string path = Path.GetDirectoryName(Environment.GetEnvironmentVariable("TORSATRA_HOME", EnvironmentVariableTarget.Machine)) + "\\Conf\\";
            return path;
        }

        public static NormConfig Load()
        {
            // The file next to the application is preferred; the folder under the TORSATRA_HOME machine
            // variable is used only when that file is absent.
            if (String.IsNullOrWhiteSpace(cfgFile))
            {
                // ApplicationBase is the application's folder, and the fixed file name is joined
                // to it.
                cfgFile = Path.Combine(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase , "Norm.Configuration.config");
                 if (!File.Exists(cfgFile))
                 {
                     cfgFile = ConfigPath() + "Norm.Configuration.config";
                 }
            }
            // Every call, including the first, goes through Load(path), so an edited file is
            // picked up without a restart.
            return Load(cfgFile);

        }

        /// <summary>
        /// Reads the whole file, then normalizes the text under the lock and reparses only when it
        /// differs from the previous text. Otherwise it returns the existing instance untouched, so
        /// in-memory edits to that object survive repeated loads of an unchanged file.
        /// </summary>
        public static NormConfig Load(string path)
        {
            string context = null;
            using (StreamReader sr = new StreamReader(path))
            {
                context = sr.ReadToEnd();
                lock (_lastContextLock)
                {
                    // The substitution runs before the comparison, so a change to the home
                    // variables alone also causes a reparse.
                    context = ReplaceOldStr(context);
                    if (!String.Equals(_lastContext, context))
                    {
                        _lastContext = context;
                        _normConfigInstance = LoadXmlString(_lastContext);
                        // One specific Description text and one specific DisplayName text are
                        // rewritten to a fixed replacement; any other values are kept.
                        if (_normConfigInstance.Instance.Normalize.NormalizeService.Description == "Technopedia Normalize Service")
                        {
                            _normConfigInstance.Instance.Normalize.NormalizeService.Description = "Example Data Platform Service";
                        }
                        if (_normConfigInstance.Instance.Normalize.NormalizeService.DisplayName == "Technopedia Normalize Service")
                        {
                            _normConfigInstance.Instance.Normalize.NormalizeService.DisplayName = "Example Data Platform Service";
                        }
                        //奇怪的，终端和平台都是从文件读取的，有用IO读取的，但是结果不一致，终端可以去掉空值全部，但是平台没有，这里特意处理下
                        string[] delimiterArr = _normConfigInstance.Instance.Normalize.Delimiters.Distinct().ToArray();
                        // The list is deduplicated in first-seen order and refilled in place, so
                        // anything holding the list sees the change. For example, the delimiters ,
                        // ; , become , ; and nothing else.
                        _normConfigInstance.Instance.Normalize.Delimiters.Clear();
                        _normConfigInstance.Instance.Normalize.Delimiters.AddRange(delimiterArr);
                        // When the settings list no delimiter at all, comma and semicolon are
                        // used.
                        if (_normConfigInstance.Instance.Normalize.Delimiters.Count == 0)
                        {
                            _normConfigInstance.Instance.Normalize.Delimiters.AddRange(new string[] { ",", ";" });
                        }
                    }
                }
            }
            return _normConfigInstance;
        }
        /// <summary>
        /// Example: with PRE_TORSATRA_HOME = D:\Old and TORSATRA_HOME = E:\New, the text
        /// D:\Old\data becomes E:\New\data. Matching is ordinal and case-sensitive. If
        /// TORSATRA_HOME is unset, the replacement value is null, and string.Replace then removes
        /// each occurrence.
        /// </summary>
        private static string ReplaceOldStr(string xmlContext)
        {
            var dict = new Dictionary<string, string>();
            var key = Environment.GetEnvironmentVariable("PRE_TORSATRA_HOME", EnvironmentVariableTarget.Machine);
            // When PRE_TORSATRA_HOME is set, every occurrence of it in the settings text is replaced by
            // TORSATRA_HOME before parsing.
            if (!string.IsNullOrWhiteSpace(key))
            {
                dict.Add(key, Environment.GetEnvironmentVariable("TORSATRA_HOME", EnvironmentVariableTarget.Machine));

                foreach (var k in dict)
                {
                    if (xmlContext.Contains(k.Key))
                    {
                        xmlContext = xmlContext.Replace(k.Key, k.Value);
                    }
                }
            }
            return xmlContext;
        }

        /// <summary>
        /// Deserializes the text into an Install and wraps it. A failure is logged and rethrown
        /// with throw, keeping the original exception and stack for the caller.
        /// </summary>
        public static NormConfig LoadXmlString(string xmlContext)
        {
            try
            {
                NormConfig _detainInstance = new NormConfig(new Install());
                Install post = SerializeHelper.DeSerilizeObjectByXMLString<Install>(xmlContext);
                _detainInstance = new NormConfig(post);
                return _detainInstance;
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// 保存配置到当前cfgFile的值
        /// </summary>
        /// <param name="cfg"></param>
        public static void Save(NormConfig cfg)
        {
            // When no path is set yet, the path is chosen as in Load(), except that it is built
            // from BaseDirectory with an explicit separator. cfg.Instance is then serialized to
            // that path, so a cfg with no Install saves an empty one.
            if (String.IsNullOrWhiteSpace(cfgFile))
            {
                cfgFile = AppDomain.CurrentDomain.BaseDirectory + "\\Norm.Configuration.config";
                if (!File.Exists(cfgFile))
                {
                    cfgFile = ConfigPath() + "Norm.Configuration.config";
                }
            }
            SerializeHelper.SerilizeObject(cfg.Instance,cfgFile);
        }
        /// <summary>
        /// Returns XML text for the whole settings tree without touching any file; the overloads
        /// below do the same for single sections.
        /// </summary>
        public static string ToXML(NormConfig cfg)
        {
            return SerializeHelper.SerilizeObject(cfg.Instance);
        }

        public static string ToXML(SCCMServer sccmServer)
        {
            return SerializeHelper.SerilizeObject(sccmServer);
        }

        public static string ToXML(CentralSite Server)
        {
            return SerializeHelper.SerilizeObject(Server);
        }

        public static string ToXML(Normalize Server)
        {
            return SerializeHelper.SerilizeObject(Server);
        }
    }

    /// <summary>
    /// Stores settings as key/value pairs in two structures: dataHash gives case-insensitive lookup
    /// and keyValList gives order. Add and Remove update both structures.
    /// </summary>
    [Serializable][XmlRoot(IsNullable = true)]
    public class NormalizeConsole : IXmlSerializable 
    {
        #region IXmlSerializable Members
        /*
        * 以key和value元素的形式序列化
        * **/
        public void WriteXml(XmlWriter write)
        {
            // Each entry becomes a key element followed by a value element, and each wraps a
            // serialized string. The value goes through StrValue, so non-string values are
            // converted first and null becomes an empty string.
            XmlSerializer StringSerializer = new XmlSerializer(typeof(string));
            XmlSerializer ObjectSerializer = new XmlSerializer(typeof(string));
            for (int i = 0; i < this.Count; i++)
            {
                write.WriteStartElement("key");
                StringSerializer.Serialize(write, this[i].Key, SerializeHelper.GetNamespaces());
                write.WriteEndElement();
                write.WriteStartElement("value");
                ObjectSerializer.Serialize(write, this[i].StrValue, SerializeHelper.GetNamespaces());
                write.WriteEndElement();
            }
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer StringSerializer = new XmlSerializer(typeof(string));
            XmlSerializer ObjectSerializer = new XmlSerializer(typeof(string));
            // An empty element is skipped and gains only the default settings; otherwise key and value elements
            // are read in pairs until the closing tag.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                AddNewNodes();
                return;
            }
            if (!reader.Read())
                return;
            // Read() has moved into the first child. The loop runs until the parent's closing tag
            // is reached.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("key");//key
                string key = (string)StringSerializer.Deserialize(reader);
                reader.ReadEndElement();//key
                reader.ReadStartElement("value");//value
                string val = (string)ObjectSerializer.Deserialize(reader);
                reader.ReadEndElement();//value
                // Add resolves repeated keys, so when a key appears twice the last value read
                // wins.
                this.Add(key, val);
                // Skips whitespace and comments so that the loop test sees either the next key
                // start tag or the parent's end tag.
                reader.MoveToContent();
            }
            // Consumes the parent's end tag so that the outer reader continues after this element.
            reader.ReadEndElement();
            AddNewNodes();
        }

        /// <summary>
        /// 加入新节点
        /// </summary>
        private void AddNewNodes()
        {
            //20130904  AutoDeleteUnmatch实现
            Dictionary<string, object> newNodes = new Dictionary<string, object>();
            // These defaults are added only when no entry has exactly the same key, so values read
            // from the file normally stay as they are.
            newNodes.Add("AUTO_DELETE_UNMATCH", true);
            newNodes.Add("SYNC_REQUEST_MODEL", "4.3");//20151010 从4.1修改为4.3，返回message类型出错修正
            newNodes.Add("NORMALIZE_DB_VERSION", "5.0.0");

            Dictionary<string, bool> isAdded = new Dictionary<string, bool>();
            isAdded.Add("AUTO_DELETE_UNMATCH", false);
            isAdded.Add("SYNC_REQUEST_MODEL", false);
            isAdded.Add("NORMALIZE_DB_VERSION", false);
            // This comparison is case-sensitive, unlike Add. A key read as auto_delete_unmatch is
            // not counted as present, and the Add below then replaces it through its
            // case-insensitive lookup with the default value true.
            for (int i = 0; i < this.Count; i++)
            {
                foreach (var kpair in newNodes)
                {
                    if (this[i].Key == kpair.Key)
                    {
                        isAdded[kpair.Key] = true;
                    }
                }
            }

            foreach (var kpair in newNodes)
            {
                if (!isAdded[kpair.Key])
                {
                     //add to this
                    this.Add(kpair.Key, kpair.Value);
                }
            }
        }
        public XmlSchema GetSchema()
        {
            return null;
        }
        #endregion


        /// <summary>
        /// The hashtable indexes entries by upper-cased key for case-insensitive lookup, while the
        /// list keeps insertion order for index access and serialization.
        /// </summary>
        // Not binary-serialized: Mono cannot serialize a synchronized Hashtable (its GetObjectData
        // throws PlatformNotSupportedException), so it is rebuilt from keyValList after deserializing.
        [NonSerialized]
        private Hashtable dataHash = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Runs after binary deserialization. It refills the lookup from keyValList, indexing each
        /// entry by its upper-cased key.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void RebuildDataHash(System.Runtime.Serialization.StreamingContext context)
        {
            dataHash = Hashtable.Synchronized(new Hashtable());
            foreach (KeyVal keyVal in keyValList)
            {
                dataHash[keyVal.Key.ToUpper()] = keyVal;
            }
        }
        //保存key,val数据，用来是控制序列化后配置文件的顺序和dataHash相同
        private List<KeyVal> keyValList = new List<KeyVal>();

        /// <summary>
        /// The key is upper-cased for lookup but kept as given inside KeyVal. An existing key is
        /// removed from the list and the new entry is appended, so a replaced key moves to the end.
        /// Example: adding a, then b, then A gives the order b, A.
        /// </summary>
        public void Add(string key, object val)
        {
            //移除已存在的
            object temp = dataHash[key.ToUpper()];
            if (temp != null)
            {
                KeyVal keyVal = (KeyVal)dataHash[key.ToUpper()];
                keyValList.Remove(keyVal);
                keyValList.RemoveAll(i => i.Key == key.ToUpper());

                keyVal = new KeyVal(key, val);
                dataHash[key.ToUpper()] = keyVal;
                keyValList.Add(keyVal);
            }
            else
            {
                KeyVal keyVal = new KeyVal(key, val);
                //添加
                dataHash.Add(key.ToUpper(),keyVal);
                keyValList.Add(keyVal);
            }
        }

        /// <summary>
        /// Case-insensitive: ContainsKey("host") and ContainsKey("HOST") give the same answer.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return dataHash.ContainsKey(key.ToUpper());
        }

        /// <summary>
        /// The val argument is not consulted. Matching is case-insensitive and drops every list
        /// entry whose key matches.
        /// </summary>
        public void Remove(string key, object val)
        {
            if (dataHash.ContainsKey(key.ToUpper()))
            {
                dataHash.Remove(key.ToUpper());
                keyValList.RemoveAll(i => i.Key.ToUpper() == key.ToUpper());
            }
        }
        /// <summary>
        /// Copies the entries in list order into a DataItem, with each value converted to a string.
        /// </summary>
        public DataItem ToItem()
        {
            DataItem di = new DataItem();
            for (int i = 0; i < this.Count; i++)
            {
                di.SetData(this[i].Key, this[i].StrValue);
            }
            return di;
        }
        /// <summary>
        /// Values go through StrValue, so a null value becomes an empty string in the dictionary.
        /// </summary>
        public Dictionary<string, string> ToDict()
        {
            Dictionary<string, string> di = new Dictionary<string, string>();
            for (int i = 0; i < this.Count; i++)
            {
                di.Add(this[i].Key, this[i].StrValue);
            }
            return di;
        }

        /// <summary>
        /// Converts with Convert.ChangeType through GetObjTranNull. A missing key converts an empty
        /// string instead: that gives "" for string and default(T) for types such as int, because
        /// converting "" to int fails and the failure is caught.
        /// </summary>
        public T Val<T>(string key)
        {
            if (dataHash.ContainsKey(key.ToUpper()))
            {
                return KeyVal.GetObjTranNull<T>(this[key].Value);
            }
            return KeyVal.GetObjTranNull<T>("");
        }

        /// <summary>
        /// Returns null for a missing key, because the hashtable yields null and converting null to
        /// a reference type gives null.
        /// </summary>
        public KeyVal this[string key]
        {
            get
            {
                return KeyVal.GetObjTranNull<KeyVal>(dataHash[key.ToUpper()]);
            }
        }

        /// <summary>
        /// The index follows insertion order, not hashtable order; an index outside 0..Count-1
        /// throws from the list.
        /// </summary>
        public KeyVal this[int index]
        {
            get
            {
                return keyValList[index];
            }
        }

        public int Count
        {
            get
            {
                return dataHash.Count;
            }
        }

        [Serializable]
        public class KeyVal
        {
            private string key = "";
            private object value = "";

            public KeyVal(string key, object value)
            {
                this.key = key;
                this.value = value;
            }
            public string Key
            {
                get
                {
                    return this.key;
                }
                set
                {
                    this.key = value;
                }
            }
            public object Value
            {
                get
                {
                    return this.value;
                }
                set
                {
                    this.value = value;
                }
            }
            public string StrValue
            {
                get
                {
                    return GetObjTranNull<string>(this.value);
                }
                set
                {
                    this.value = value;
                }
            }


            /// <summary>
            /// Null gives "" when T is string. Any failed conversion is caught and gives
            /// default(T): "abc" as int gives 0, and null as int also gives 0.
            /// </summary>
            public static T GetObjTranNull<T>(object obj)
            {
                try
                {
                    if (obj == null && typeof(T) == typeof(string))
                    {
                        return (T)Convert.ChangeType("", typeof(T));
                    }
                    return (T)Convert.ChangeType(obj, typeof(T));
                }
                catch(Exception)
                {
                }
                return default(T);
            }
        }
    }
}
