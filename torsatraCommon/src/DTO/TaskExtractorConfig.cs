/*
 * Holds an extraction job's settings and converts them to and from one XML document. The settings
 * are a loader config name, an optional connection, begin and final SQL scripts, and table
 * definitions with their fields, validations and per-table scripts. FromXML builds a new config
 * from the root element's attributes and its Connection, Scripts and Tables children. ToXML walks
 * the same object graph with an XmlWriter and writes the layout FromXML reads back. FindTable and
 * FindTables search the loaded tables by type, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml;
using torsatra.Common.Model;
using torsatra.Common.Util;
using SOLDERALog;
namespace torsatra.Common.DTO
{
    [Serializable]
    public class TaskExtractorConfig
    {
        #region fields
        /// <summary>
        /// Text of the root LoaderConfig attribute, carried through unchanged in both directions.
        /// </summary>
        private String m_LoaderConfig;
        /// <summary>
        /// Stays null unless the XML has a Connection element. ToXML then writes no Connection
        /// element, so a missing connection survives a save and reload.
        /// </summary>
        private Connection m_Connection;
        /// <summary>
        /// Initialised here so a new instance can be searched or written without a null check;
        /// FromXML appends each Table element to this list in document order.
        /// </summary>
        private BindingList<TaskExtractorConfigTable> m_Tables = new BindingList<TaskExtractorConfigTable>();
        private string m_isExternalEncryptData="";
        /// <summary>
        /// FromXML replaces both script lists with new empty ones before reading, so scripts
        /// already on an instance never mix with loaded ones.
        /// </summary>
        private BindingList<String> m_beginScript = new BindingList<String>();
        private BindingList<String> m_finalScript = new BindingList<String>();
        #endregion

        #region properties
        /// <summary>
        /// FromXML sets this only when the Disc_Source attribute exists, so otherwise it stays
        /// null; ToXML always writes the attribute.
        /// </summary>
        public string DiscoveredSource { get; set; }

        public String LoaderConfig
        {
            get { return m_LoaderConfig; }
            set { m_LoaderConfig = value; }
        }
        public Connection Connection
        {
            get { return m_Connection; }
            set { m_Connection = value; }
        }
        public BindingList<TaskExtractorConfigTable> Tables
        {
            get { return m_Tables; }
            set { m_Tables = value; }
        }

        /// <summary>
        /// Raw attribute text. FromXML overwrites it only when the attribute is present, otherwise
        /// it keeps the initial "".
        /// </summary>
        public string IsExternalEncryptData
        {
            set { m_isExternalEncryptData = value; }
            get { return m_isExternalEncryptData; }
        }

        /// <summary>
        /// Compares the stored text with "1" exactly, so "", "0", "true" and " 1" all give false.
        /// </summary>
        public bool IsExternalEncryptDataOn
        {
            get { return m_isExternalEncryptData == "1"; }
        }

        public BindingList<String> BeginScripts
        {
            get { return m_beginScript; }
            set { m_beginScript = value; }
        }
        public BindingList<String> FinalScripts
        {
            get { return m_finalScript; }
            set { m_finalScript = value; }
        }

        #endregion

        #region methods
        /// <summary>
        /// Scans the list in order and returns the first table whose TableType matches, ignoring
        /// case under the current culture; returns null when none match. With types "Main" and
        /// "main", FindTable("MAIN") returns the first, and the second is only reachable through
        /// FindTables.
        /// </summary>
        public TaskExtractorConfigTable FindTable(String tableType)
        {
            foreach (TaskExtractorConfigTable table in this.Tables)
            {
                if (String.Equals(table.TableType, tableType, StringComparison.CurrentCultureIgnoreCase))
                {
                    return table;
                }
            }
            return null;
        }
        /// <summary>
        /// Uses the same comparison but collects every match in list order, returning an empty list
        /// rather than null when nothing matches.
        /// </summary>
        public IList<TaskExtractorConfigTable> FindTables(String tableType)
        {
            IList<TaskExtractorConfigTable> tables = new List<TaskExtractorConfigTable>();
            foreach (TaskExtractorConfigTable table in this.Tables)
            {
                if (String.Equals(table.TableType, tableType, StringComparison.CurrentCultureIgnoreCase))
                {
                    tables.Add(table);
                }
            }
            return tables;
        }

        public static TaskExtractorConfig FromXML(String xml)
        {
            var doc = new XmlDocument();
            // LoadXml throws XmlException on malformed text, so a bad document yields an exception
            // and never a partly filled config.
            doc.LoadXml(xml);
            var rootElement = doc.DocumentElement;
            var config = new TaskExtractorConfig();
            // GetAttribute returns an empty string, not null, for a missing attribute, so
            // LoaderConfig becomes "" when absent.
            config.LoaderConfig = rootElement.GetAttribute("LoaderConfig");
            if (rootElement.HasAttribute("Disc_Source"))
            {
                config.DiscoveredSource = rootElement.GetAttribute("Disc_Source");
            }
            if (rootElement.HasAttribute("IsExternalEncryptData"))
            {
                config.IsExternalEncryptData = rootElement.GetAttribute("IsExternalEncryptData");
            }

            // Only the first Connection child is used, and the whole element is handed to
            // Connection.CreateNew to read.
            var connectNode = rootElement.SelectSingleNode("Connection") as XmlElement;
            if (connectNode != null)
            {
                config.Connection = Connection.CreateNew(connectNode);
            }
            config.BeginScripts = new BindingList<string>();
            config.FinalScripts = new BindingList<string>();
            //Begin Scripts
            foreach (XmlElement sqlNode in rootElement.SelectNodes("Scripts/BeginScript/SQL"))
            {
                String script = sqlNode.InnerText;
                config.BeginScripts.Add(script);
            }
            //Final Scripts
            foreach (XmlElement sqlNode in rootElement.SelectNodes("Scripts/FinalScript/SQL"))
            {
                String script = sqlNode.InnerText;
                config.FinalScripts.Add(script);
            }
            // Each Table element becomes one table, fully built before it is appended, so list
            // order follows the document.
            foreach (XmlElement tableNode in rootElement.SelectNodes("Tables/Table"))
            {
                var table = new TaskExtractorConfigTable();
                table.TableType = tableNode.GetAttribute("Type");
                table.Name = tableNode.GetAttribute("Name");
                if (tableNode.HasAttribute("HiddenFields")) table.HiddenFields = tableNode.GetAttribute("HiddenFields");
                // An empty or missing Dynamic_subtype leaves DYNAMIC_SUBTYPE at the table's
                // default; ToXML likewise writes the attribute only when it is non-empty.
                var Dynamic_Subtype = tableNode.GetAttribute("Dynamic_subtype");
                if (!string.IsNullOrEmpty(Dynamic_Subtype))
                {
                    table.DYNAMIC_SUBTYPE = Dynamic_Subtype;
                }
                if (tableNode.HasAttribute("Label")) table.TableLabel = tableNode.GetAttribute("Label");
                // Field definitions sit inside a Fields wrapper element under each Table.
                foreach (XmlElement fieldNode in tableNode.SelectNodes("Fields/Field"))
                {
                    var field = new TaskLoaderConfigTableField();
                    field.Name = fieldNode.GetAttribute("Name");
                    field.DataType = fieldNode.GetAttribute("DataType");
                    // Nullable must be an integer. A missing attribute gives "", and int.Parse("")
                    // throws FormatException, aborting the whole load. Any non-zero value such as
                    // "2" counts as true, and ToXML writes it back as "1".
                    field.Nullable = int.Parse(fieldNode.GetAttribute("Nullable")) == 0 ? false : true;
                    field.DefaultValue = fieldNode.GetAttribute("DefaultValue");
                    field.Comment = fieldNode.GetAttribute("Comment");
                    field.FileColumnName = fieldNode.GetAttribute("FileColumnName");
                    field.Expression = fieldNode.GetAttribute("Expression");
                    field.Key_Position =CommonUtil.GetObjTranNull<int>(fieldNode.GetAttribute("Key_Position"));
                    // A field with no FileColumnName maps to the column of the same name; for
                    // example Name "CUST_ID" reads column "CUST_ID". ToXML then writes that name
                    // explicitly.
                    if (String.IsNullOrEmpty(field.FileColumnName))
                    {
                        field.FileColumnName = field.Name;
                    }

                    // Fun and SQL validations are gathered by separate queries, so order is kept
                    // within each kind but not across them; ToXML writes all Fun entries before
                    // all SQL entries.
                    foreach (XmlElement funNode in fieldNode.SelectNodes("Validations/Fun"))
                    {
                        if (funNode != null)
                        {
                            field.ValidationFuns.Add(funNode.InnerText);
                        }
                    }
                    foreach (XmlElement funNode in fieldNode.SelectNodes("Validations/SQL"))
                    {
                        if (funNode != null)
                        {
                            field.ValidationSQLs.Add(funNode.InnerText);
                        }
                    }

                    table.Fields.Add(field);
                }
                // Only the first SQL child directly under Table becomes the table query. SQL
                // elements inside script, afterScript and finalScript go to their own lists below.
                var sqlElement = tableNode.SelectSingleNode("SQL") as XmlElement;
                {
                    //Handle for new SQL type
                    if (sqlElement != null)
                    {
                        try
                        {
                            table.SQL = sqlElement.InnerText;
                        }
                        catch (Exception ex)
                        {
                            SOLDERALogger.DEFAULT.Error(String.Format("There are an error in: {0}", tableNode.InnerText, ex));
                        }
                    }
                    // Int32.Parse throws on non-numeric or out-of-range text, aborting the load;
                    // without the attribute MaxLine keeps the table's default. ToXML omits MaxLine
                    // when it is -1.
                    if (tableNode.HasAttribute("MaxLine"))
                    {
                        string rowscnt = tableNode.Attributes["MaxLine"].Value;
                        table.MaxLine = Int32.Parse(rowscnt);
                    }
                    if (tableNode.HasAttribute("Label"))
                    {
                        string label = tableNode.Attributes["Label"].Value;
                        table.TableLabel = label;
                    }
                    // The first SP child's text becomes StoredProcedureString; without one the
                    // property keeps its default.
                    var spNode = tableNode.SelectSingleNode("SP");
                    if (spNode != null)
                    {
                        var sp = spNode.InnerText;
                        table.StoredProcedureString = sp;
                    }
                }
                // XPath names are case-sensitive, so only lowercase script, afterScript and
                // finalScript elements are read; a "Script" element would be skipped silently.
                foreach (XmlElement sqlNode in tableNode.SelectNodes("script/SQL"))
                {
                    var sql = sqlNode.InnerText;
                    table.Script.Add(sql);
                }

                //After Script
                foreach (XmlElement sqlNode in tableNode.SelectNodes("afterScript/SQL"))
                {
                    var sql = sqlNode.InnerText;
                    table.EndScript.Add(sql);
                }

                //Final Script
                foreach (XmlElement sqlNode in tableNode.SelectNodes("finalScript/SQL"))
                {
                    var sql = sqlNode.InnerText;
                    table.FinalScript.Add(sql);
                }
                config.Tables.Add(table);
            }
            return config;
        }

        /// <summary>
        /// Writes the config in the layout FromXML reads. Passwords are encoded with
        /// EncryptUtil.SafeRSAEncode, which Connection.CreateNew decodes, both the connection
        /// password and any setting named PASSWORD in any letter case.
        /// </summary>
        public static String ToXML(TaskExtractorConfig extractorConfig)
        {
            var sb = new StringBuilder();
            // With indentation on and the declaration omitted, the returned text begins directly
            // with the configuration element.
            var setting = new XmlWriterSettings();
            setting.Indent = true;
            setting.OmitXmlDeclaration = true;
            using (var writer = XmlWriter.Create(sb, setting))
            {
                // FromXML reads whatever the document element is and never checks this name.
                writer.WriteStartElement("configuration");
                writer.WriteAttributeString("LoaderConfig", extractorConfig.LoaderConfig);
                writer.WriteAttributeString("Disc_Source", extractorConfig.DiscoveredSource);
                // Written even when it is "", which reads back as "" and keeps
                // IsExternalEncryptDataOn false.
                writer.WriteAttributeString("IsExternalEncryptData", extractorConfig.IsExternalEncryptData);
                //Connection configuration
                var connection = extractorConfig.Connection;

               if (connection != null)
                {
                    writer.WriteStartElement("Connection");
                    // Type and Impersonate are written with ToString, and Connection.CreateNew is
                    // left to parse them back.
                    writer.WriteAttributeString("Type", connection.Type.ToString());
                    writer.WriteAttributeString("Impersonate", connection.Impersonate.ToString());
                    writer.WriteAttributeString("User", connection.ConnectAsUser);
                    writer.WriteAttributeString("Password", EncryptUtil.SafeRSAEncode(connection.ConnectAsPassword));
                    // Each setting becomes a Property element with Name and Value attributes.
                    foreach (var pair in connection.Settings)
                    {
                        writer.WriteStartElement("Property");
                        writer.WriteAttributeString("Name", pair.Key);
                        if (pair.Key.Equals("PASSWORD", StringComparison.CurrentCultureIgnoreCase))
                        {
                            writer.WriteAttributeString("Value", EncryptUtil.SafeRSAEncode(pair.Value));
                        }
                        else
                        {
                            writer.WriteAttributeString("Value", pair.Value);
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                // Scripts is written only when at least one list has entries. Both BeginScript and
                // FinalScript are then written, even if one is empty, and FromXML yields empty
                // lists either way.
                if (extractorConfig.BeginScripts.Count > 0 || extractorConfig.FinalScripts.Count > 0)
                {
                    writer.WriteStartElement("Scripts");
                    writer.WriteStartElement("BeginScript");
                    foreach (String script in extractorConfig.BeginScripts)
                    {
                        writer.WriteStartElement("SQL");
                        // CDATA keeps characters such as < and & in SQL unescaped, and FromXML
                        // recovers them through InnerText.
                        writer.WriteCData(script);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("FinalScript");
                    foreach (String script in extractorConfig.FinalScripts)
                    {
                        writer.WriteStartElement("SQL");
                        writer.WriteCData(script);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteStartElement("Tables");
                foreach (var table in extractorConfig.Tables)
                {
                    writer.WriteStartElement("Table");
                    writer.WriteAttributeString("Type", table.TableType);
                    // -1 means no MaxLine is written. For example, 500 writes MaxLine="500", which
                    // FromXML parses back to 500.
                    if (table.MaxLine != -1)
                    {
                        writer.WriteAttributeString("MaxLine", table.MaxLine.ToString());
                    }
                    if (!string.IsNullOrEmpty(table.Name))
                    {
                        writer.WriteAttributeString("Name", table.Name);
                    }

                    if (!string.IsNullOrEmpty(table.DYNAMIC_SUBTYPE))
                    {
                        writer.WriteAttributeString("Dynamic_subtype", table.DYNAMIC_SUBTYPE);
                    }

                    if (!string.IsNullOrEmpty(table.TableLabel))
                    {
                        writer.WriteAttributeString("Label", table.TableLabel);
                    }
                    // Always written, whereas FromXML sets HiddenFields only when the attribute is
                    // present.
                    writer.WriteAttributeString("HiddenFields", table.HiddenFields);
                    //field
                    writer.WriteStartElement("Fields");
                    foreach (var field in table.Fields)
                    {
                        writer.WriteStartElement("Field");
                        writer.WriteAttributeString("Name", field.Name);
                        writer.WriteAttributeString("DataType", field.DataType);
                        writer.WriteAttributeString("Nullable", field.Nullable ? "1" : "0");
                        writer.WriteAttributeString("DefaultValue", field.DefaultValue);
                        writer.WriteAttributeString("Comment", field.Comment);
                        // Concatenating with "" turns Key_Position into its text form for the
                        // attribute.
                        writer.WriteAttributeString("Key_Position", field.Key_Position+"");
                        writer.WriteAttributeString("FileColumnName", field.FileColumnName);
                        writer.WriteAttributeString("Expression", field.Expression);
                        // A Validations element appears only for fields that have at least one
                        // rule.
                        if (field.ValidationSQLs.Count > 0 || field.ValidationFuns.Count > 0)
                        {
                            writer.WriteStartElement("Validations");
                            if (field.ValidationFuns.Count > 0)
                            {
                                foreach (var funcValid in field.ValidationFuns)
                                {
                                    writer.WriteStartElement("Fun");
                                    writer.WriteCData(funcValid);
                                    writer.WriteEndElement();
                                }
                            }
                            foreach (var sqlValid in field.ValidationSQLs)
                            {
                                writer.WriteStartElement("SQL");
                                writer.WriteCData(sqlValid);
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    //SQL
                    writer.WriteStartElement("SQL");
                    writer.WriteCData(table.SQL);
                    writer.WriteEndElement();
                    //SP
                    writer.WriteStartElement("SP");
                    writer.WriteCData(table.StoredProcedureString);
                    writer.WriteEndElement();
                    //Start Script
                    writer.WriteStartElement("script");
                    foreach (var sql in table.Script)
                    {
                        writer.WriteStartElement("SQL");
                        writer.WriteCData(sql);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    //Finish Script
                    writer.WriteStartElement("afterScript");
                    foreach (var sql in table.EndScript)
                    {
                        writer.WriteStartElement("SQL");
                        writer.WriteCData(sql);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    //Final Script
                    writer.WriteStartElement("finalScript");
                    foreach (var sql in table.FinalScript)
                    {
                        writer.WriteStartElement("SQL");
                        writer.WriteCData(sql);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                // Closes Tables; the next call closes configuration.
                writer.WriteEndElement();
                writer.WriteEndElement();
                // Flush pushes buffered output into the StringBuilder. The return expression is
                // evaluated before the writer is disposed, so without Flush the returned string
                // could be cut short.
                writer.Flush();
                return sb.ToString();
            }
        }
        #endregion
    }
}
