/*
 * Holds a loading job's settings and converts them to and from XML. The settings are a type, a
 * task type, a loader config name, named templates, begin and final SQL scripts, and table
 * definitions. FromXML reads the root element and, for each Table element, can ask an
 * XML_TEMPLATE_HANDLER for a substitute element to read the definition from, keeping the original
 * element's markup. ToXML writes such tables back as that saved markup unless in test mode, and
 * writes every other table element by element. Tables are looked up by type or name, ignoring
 * case.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Data;
using System.Xml;
using torsatra.Common.Model;
using torsatra.Common.Util;

namespace torsatra.Common.DTO
{
    [Serializable]
    public class TaskLoaderConfig
    {
        #region Constuctor
        /// <summary>
        /// FromXML calls this once per Table element. It passes the config built so far, with type,
        /// task type, templates, scripts and earlier tables already set, and passes the table
        /// element. A returned element becomes the source of the table definition and TemplateName;
        /// returning null means the table element itself is read.
        /// </summary>
        public delegate XmlElement XML_TEMPLATE_HANDLER(TaskLoaderConfig loadConfig, XmlElement tableElement);



        #endregion

        #region Extends methods
        
        /// <summary>
        /// FromXML replaces this with a new DataItem holding each Template's inner text under its
        /// Name, and ToXML writes every entry back as CDATA.
        /// </summary>
        public DataItem TemplateItem
        {
            set { _templateItem=value; }
            get { return _templateItem; }
        }

        public string Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public string TaskType
        {
            get { return m_TaskType; }
            set { m_TaskType = value; }
        }

        [Obsolete("This method is error check in.")]
        public string TableName
        {
            // Backed by its own field and not linked to Tables; FindTableFromName compares against
            // each table's TableName, not this value.
            get { return m_tableName; }
            set { m_tableName = value; }
        }

        /// <summary>
        /// this method used to (deep) cloning this object.
        /// </summary>
        /// <returns>new clone object</returns>
        public object Clone()
        {
            return CommonUtil.DeepClone(this);
        }
        #endregion

        #region fields
        private string m_Type;
        private string m_TaskType;


        private String m_LoaderConfig;
        private BindingList<TaskLoaderConfigTable> m_Tables = new BindingList<TaskLoaderConfigTable>();
        private BindingList<String> m_beginScript = new BindingList<String>();
        private BindingList<String> m_finalScript = new BindingList<String>();
        private DataItem _templateItem = new DataItem(); 
        private string m_tableName;

        #endregion

        #region properties
        public String LoaderConfig
        {
            get { return m_LoaderConfig; }
            set { m_LoaderConfig = value; }
        }
        public BindingList<TaskLoaderConfigTable> Tables
        {
            get { return m_Tables; }
            set { m_Tables = value; }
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
        /// Returns the first table whose TableType matches, ignoring case under the current
        /// culture, or null when none does.
        /// </summary>
        public TaskLoaderConfigTable FindTable(String tableType)
        {
            foreach (TaskLoaderConfigTable table in this.Tables)
            {
                if (String.Equals(table.TableType, tableType, StringComparison.CurrentCultureIgnoreCase))
                {
                    return table;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no table has that type; otherwise returns the result of that table's
        /// Clone instead of the list entry itself.
        /// </summary>
        public TaskLoaderConfigTable CloneTable(String tableType)
        {
            var table = FindTable(tableType);
            if (table != null)
            {
                return (TaskLoaderConfigTable)table.Clone();
            }
            return null;
        }

        /// <summary>
        /// Matches each table's TableName property, not the BaseName read from the Name attribute,
        /// ignoring case; returns the first match or null.
        /// </summary>
        public TaskLoaderConfigTable FindTableFromName(String tableName)
        {
            foreach (var table in Tables)
            {
                if (String.Equals(table.TableName, tableName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return table;
                }
            }
            return null;
        }

        public static TaskLoaderConfig FromXML(string xml,XML_TEMPLATE_HANDLER templateHandler=null)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var rootElement = doc.DocumentElement;
            var config = new TaskLoaderConfig();
            config.Type = rootElement.GetAttribute("Type");
            // Finds the TaskType attribute in any letter case, such as "tasktype". SingleOrDefault
            // throws InvalidOperationException if two attribute names differ only by case, and
            // TaskType stays null when none exists.
            var attrDomain = rootElement.Attributes.Cast<XmlAttribute>().Where(a => string.Compare(a.Name, "TaskType", true) == 0).SingleOrDefault();
            if (attrDomain != null)
                config.TaskType = attrDomain.Value;
            config.LoaderConfig = rootElement.GetAttribute("LoaderConfig");
            //Template
            config.TemplateItem = new DataItem();
            // Templates are read before any table, so the handler called in the table loop can
            // already use config.TemplateItem.
            foreach (XmlElement templateNode in rootElement.SelectNodes("Templates/Template"))
            {
                var templateType = templateNode.GetAttribute("Name");
                config.TemplateItem.SetData(templateType, templateNode.InnerText);
            }
            // New empty lists, so a document without Scripts yields empty script lists rather than
            // null.
            config.BeginScripts = new BindingList<string>();
            config.FinalScripts = new BindingList<string>();
            //Begin Scripts
            foreach (XmlElement sqlNode in rootElement.SelectNodes("Scripts/BeginScript/SQL"))
            {
                var script = sqlNode.InnerText;
                config.BeginScripts.Add(script);
            }
            //Final Scripts
            foreach (XmlElement sqlNode in rootElement.SelectNodes("Scripts/FinalScript/SQL"))
            {
                String script = sqlNode.InnerText;
                config.FinalScripts.Add(script);
            }
            foreach (XmlElement tableNode in rootElement.SelectNodes("Tables/Table"))
            {
                var table = new TaskLoaderConfigTable();
                XmlElement templateTableNode = null;
                if (templateHandler != null)
                {
                    // Without a handler, which is the default, every table is read from its own
                    // element.
                    templateTableNode = templateHandler(config, tableNode); 
                }
                
                //Store template handler
                if (templateTableNode != null)
                {
                    // XMLContext keeps the original Table element's markup, not the substitute's,
                    // so ToXML can write the reference back unchanged.
                    table.TemplateName = templateTableNode.GetAttribute("TemplateName");
                    table.XMLContext = tableNode.OuterXml;
                }
                else
                {
                    templateTableNode = tableNode;
                }
                // Everything from here on is read from templateTableNode. When a handler supplied
                // an element, the original element's own attributes and children are kept only
                // inside XMLContext.
                table.BaseName = templateTableNode.GetAttribute("Name");
                table.BasePostFix = templateTableNode.GetAttribute("Postfix");
                table.LoadOrder = templateTableNode.GetAttribute("Order");
                if (String.IsNullOrEmpty(table.LoadOrder))
                {
                    // A missing or empty Order becomes "-1"; the order stays a string.
                    table.LoadOrder = "-1";
                }
                table.TableType = templateTableNode.GetAttribute("Type");
                table.Postfix4GenID = templateTableNode.GetAttribute("Postfix4GenID");
                // When absent, Postfix4GenID copies table.Postfix. ToXML writes it only when it
                // differs from Postfix, so a defaulted value is not written back.
                if (String.IsNullOrEmpty(table.Postfix4GenID))
                {
                    table.Postfix4GenID = table.Postfix;
                }

                // Fields are direct Field children of the table element, with no Fields wrapper,
                // and an empty FileColumnName is kept as "".
                foreach (XmlElement fieldNode in templateTableNode.SelectNodes("Field"))
                {
                    var field = new TaskLoaderConfigTableField();
                    field.Name = fieldNode.GetAttribute("Name");
                    field.DataType = fieldNode.GetAttribute("DataType");
                    // Nullable must be an integer: a missing attribute makes int.Parse("") throw
                    // FormatException, and any non-zero value counts as true.
                    field.Nullable = int.Parse(fieldNode.GetAttribute("Nullable")) == 0?false:true;
                    field.DefaultValue = fieldNode.GetAttribute("DefaultValue");
                    field.Comment=fieldNode.GetAttribute("Comment");
                    field.FileColumnName = fieldNode.GetAttribute("FileColumnName");
                    field.Expression = fieldNode.GetAttribute("Expression");
                    // Fun and SQL validations are read by separate queries, so the order between
                    // the two kinds is lost.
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
                // These XPath names are case-sensitive, so only lowercase script, afterScript and
                // finalScript elements are read.
                foreach (XmlElement sqlNode in templateTableNode.SelectNodes("script/SQL"))
                {
                    var sql = sqlNode.InnerText;
                    table.Script.Add(sql);
                }

                foreach (XmlElement sqlNode in templateTableNode.SelectNodes("afterScript/SQL"))
                {
                    var sql = sqlNode.InnerText;
                    table.EndScript.Add(sql);
                }
                foreach (XmlElement sqlNode in templateTableNode.SelectNodes("finalScript/SQL"))
                {
                    var sql = sqlNode.InnerText;
                    table.FinalScript.Add(sql);
                }

                config.Tables.Add(table);
            }
            return config;
        }




        /// <summary>
        /// When isTest is true, tables loaded through a template are written out in full instead of
        /// as their saved original markup.
        /// </summary>
        public static String ToXML(TaskLoaderConfig loaderConfig, bool isTest = false)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings setting = new XmlWriterSettings();
            setting.Indent = true;
            setting.OmitXmlDeclaration = true;
            using (var writer = XmlWriter.Create(sb, setting))
            {
                writer.WriteStartElement("configuration");
                writer.WriteAttributeString("Type", loaderConfig.Type);
                writer.WriteAttributeString("LoaderConfig", loaderConfig.LoaderConfig);
                // Always written as "TaskType", which FromXML also accepts in other letter cases.
                writer.WriteAttributeString("TaskType", loaderConfig.TaskType);
                //Template
                writer.WriteStartElement("Templates");
                foreach (SandData pair in loaderConfig.TemplateItem)
                {
                    writer.WriteStartElement("Template");
                    writer.WriteAttributeString("Name", pair.Key);
                    writer.WriteCData(pair.GetValue<string>());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                // Scripts is written only when at least one list has entries; FromXML gives empty
                // lists when it is absent.
                if (loaderConfig.BeginScripts.Count > 0 || loaderConfig.FinalScripts.Count > 0)
                {
                    writer.WriteStartElement("Scripts");
                    writer.WriteStartElement("BeginScript");
                    foreach (String script in loaderConfig.BeginScripts)
                    {
                        writer.WriteStartElement("SQL");
                        writer.WriteCData(script);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("FinalScript");
                    foreach (String script in loaderConfig.FinalScripts)
                    {
                        writer.WriteStartElement("SQL");
                        writer.WriteCData(script);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteStartElement("Tables");
                foreach (var table in loaderConfig.Tables)
                {
                    // The saved markup is used only when TemplateName and XMLContext are both
                    // non-empty and isTest is false. WriteRaw inserts the text unchecked, so later
                    // edits to such a table's fields or scripts are not written.
                    if (!string.IsNullOrEmpty(table.TemplateName) && !string.IsNullOrEmpty(table.XMLContext)&&!isTest)
                    {
                        writer.WriteRaw(table.XMLContext);
                    }
                    else
                    {
                        writer.WriteStartElement("Table");
                        writer.WriteAttributeString("Type", table.TableType);
                        // BaseName and BasePostFix go back to the Name and Postfix attributes
                        // FromXML reads them from.
                        writer.WriteAttributeString("Name", table.BaseName);
                        writer.WriteAttributeString("Order", table.LoadOrder);
                        writer.WriteAttributeString("Postfix", table.BasePostFix);
                        // Written only when set and different from Postfix under an ordinal
                        // comparison, which mirrors the default FromXML applies.
                        if (!String.IsNullOrEmpty(table.Postfix4GenID) && !String.Equals(table.Postfix, table.Postfix4GenID))
                        {
                            writer.WriteAttributeString("Postfix4GenID", table.Postfix4GenID);
                        }
                        // Field elements are written directly under Table, matching the Field
                        // query in FromXML.
                        foreach (var field in table.Fields)
                        {
                            writer.WriteStartElement("Field");
                            writer.WriteAttributeString("Name", field.Name);
                            writer.WriteAttributeString("DataType", field.DataType);
                            writer.WriteAttributeString("Nullable", field.Nullable ? "1" : "0");
                            writer.WriteAttributeString("DefaultValue", field.DefaultValue);
                            writer.WriteAttributeString("Comment",field.Comment);
                            writer.WriteAttributeString("FileColumnName", field.FileColumnName);
                            writer.WriteAttributeString("Expression", field.Expression);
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
                    
                    
                }
                // Closes Tables; the next call closes configuration.
                writer.WriteEndElement();
                writer.WriteEndElement();
                // Flush moves buffered output into the StringBuilder before the return expression
                // reads it, since the writer is disposed only afterwards.
                writer.Flush();
                return sb.ToString();
            }
        }
        #endregion
    }
}
