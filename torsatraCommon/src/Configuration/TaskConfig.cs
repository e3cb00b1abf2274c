/*
 * Holds a task configuration made of five lists of attribute-based entries that round-trip through
 * XML. Load reads a file's text and parses it only when the text differs from the last text parsed
 * successfully. The result is kept in a static field that all callers share, so unchanged content
 * returns the same instance. LoadXmlString logs and rethrows parse failures. Save and ToXML hand
 * the object to SerializeHelper. A new instance starts with empty lists, so an absent section is
 * seen as an empty list.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace torsatra.Common.Configuration {
    [Serializable]
    public class TaskConfig {
        /// <summary>
        /// Public and static, so the cached instance is shared by every caller and can be replaced
        /// from outside.
        /// </summary>
        public static TaskConfig _taskConfigInstance = null;
        /// <summary>
        /// Holds the text of the last file parsed successfully, and is compared in full on each
        /// Load.
        /// </summary>
        private static string _lastContext = "";
        private List<UnmatchReportFile> _unmatchReport = new List<UnmatchReportFile>();
        private List<UnmatchReportProcess> _unmatchProcess = new List<UnmatchReportProcess>();
        private List<ExportResultFile> _exportResult = new List<ExportResultFile>();
        private List<Regular> _regular = new List<Regular>();
        private List<KeyWords> _keyWords = new List<KeyWords>();



        /// <summary>
        /// The cache is keyed on content, not on path. Loading a.xml and then b.xml with identical
        /// text returns the instance from a.xml without parsing again.
        /// </summary>
        public static TaskConfig Load(string path) {
            using (StreamReader tr = new StreamReader(path)) {
                string curContext = tr.ReadToEnd();
                if (!string.Equals(_lastContext, curContext)) {
                    // If parsing throws, the exception leaves before _lastContext is updated. The
                    // old cache stays, and the same text is parsed again on the next call.
                    _taskConfigInstance = LoadXmlString(curContext);
                    _lastContext = curContext;
                }
            }
            // Callers get the shared instance, so changing its lists affects every holder until
            // different text is loaded.
            return _taskConfigInstance;
        }

        public static TaskConfig LoadXmlString(string xmlContext) {
            try {
                TaskConfig result = SerializeHelper.DeSerilizeObjectByXMLString<TaskConfig>(xmlContext);
                return result;
            } catch (System.Exception ex) {
                SOLDERALog.SOLDERALogger.DEFAULT.Error(ex);
                // Rethrows with the original stack after logging, so Load callers still see the
                // failure.
                throw;
            }
        }

        public static void Save(TaskConfig cfg, string path) {
            SerializeHelper.SerilizeObject(cfg, path);
        }

        public static string ToXML(TaskConfig cfg) {
            return SerializeHelper.SerilizeObject(cfg);
        }

        /// <summary>
        /// Items are written as File elements inside an array element that XmlSerializer names
        /// after the property. This is how UnmatchReport and ExportResult can both use File without
        /// a clash.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem(ElementName = "File")]
        public List<UnmatchReportFile> UnmatchReport {
            get { return _unmatchReport; }
            set { _unmatchReport = value; }
        }

        [System.Xml.Serialization.XmlArrayItem(ElementName = "Process")]
        public List<UnmatchReportProcess> UnmatchProcess {
            get { return _unmatchProcess; }
            set { _unmatchProcess = value; }
        }

        [System.Xml.Serialization.XmlArrayItem(ElementName = "File")]
        public List<ExportResultFile> ExportResult {
            get { return _exportResult; }
            set { _exportResult = value; }
        }

        [System.Xml.Serialization.XmlArrayItem(ElementName = "Regular")]
        public List<Regular> ExtractorRegularProcess {
            get { return _regular; }
            set { _regular = value; }
        }

        [System.Xml.Serialization.XmlArrayItem(ElementName = "KeyWords")]
        public List<KeyWords> ExtractorKeyWordProcess {
            get { return _keyWords; }
            set { _keyWords = value; }
        }
    }

    /// <summary>
    /// Every property maps to an XML attribute, and three use shorter names in the XML: FileName,
    /// ResKey and ResKeyForCount.
    /// </summary>
    [Serializable]
    public class UnmatchReportFile {
        /// <summary>
        /// The fields start as empty strings rather than null, so a new instance never holds null
        /// for these values.
        /// </summary>
        private string _type = "";
        private string _catalog = "";
        private string _reportFileName = "";
        private string _scriptResKey = "";
        private string _scriptResKeyForCount = "";

        [System.Xml.Serialization.XmlAttribute]
        public string Type {
            get { return _type; }
            set { _type = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string Catalog {
            get { return _catalog; }
            set { _catalog = value; }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "FileName")]
        public string ReportFileName {
            get { return _reportFileName; }
            set { _reportFileName = value; }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ResKey")]
        public string ScriptResKey {
            get { return _scriptResKey; }
            set { _scriptResKey = value; }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ResKeyForCount")]
        public string ScriptResKeyForCount {
            get { return _scriptResKeyForCount; }
            set { _scriptResKeyForCount = value; }
        }
    }

    [Serializable]
    public class UnmatchReportProcess {
        private string _scriptResKey = "";
        private string _tableType = "";
        private string _tableMerge = "";

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ResKey")]
        public string ScriptResKey {
            get { return _scriptResKey; }
            set { _scriptResKey = value; }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "TableType")]
        public string TableType {
            get { return _tableType; }
            set { _tableType = value; }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "TableMerge")]
        public string TableMerge {
            get { return _tableMerge; }
            set { _tableMerge = value; }
        }

    }

    [Serializable]
    public class ExportResultFile {
        private string _type = "";
        private string _exportLvl = "";
        [System.Xml.Serialization.XmlAttribute]
        public string Type {
            get { return _type; }
            set { _type = value; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string ExportLvl {
            get { return _exportLvl; }
            set { _exportLvl = value; }
        }


    }

    [Serializable]
    public class Regular {
        private string _type = "";
        private string _replacement = "";
        private string _expression = "";

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Type")]
        public string Type {
            get { return _type; }
            set { _type = value; }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Replacement")]
        public string Replacement {
            get { return _replacement; }
            set { _replacement = value; }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Expression")]
        public string Expression {
            get { return _expression; }
            set { _expression = value; }
        }


    }

    [Serializable]
    public class KeyWords {
        private string _type = "";
        private string _value = "";

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Type")]
        public string Type {
            get { return _type; }
            set { _type = value; }
        }
        /// <summary>
        /// Value is the element's text content, so KeyWords with Type="x" around the text abc reads
        /// as Type "x" and Value "abc".
        /// </summary>
        [System.Xml.Serialization.XmlText]
        public string Value {
            get { return _value; }
            set { _value = value; }
        }


    }


}
