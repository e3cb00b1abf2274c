/*
 * Holds validation rules grouped by table type and field name, and converts them to and from XML
 * shaped as configuration/Tables/Table[@Type]/Field[@Name]/Validations, with Fun and SQL children
 * where SQL carries a Type attribute. FromXml builds ValidationTable, ValidationField and
 * ValidationSQL objects, and ToXML writes the same shape back. The two lookups find the first
 * table whose type matches ignoring case and delegate the field search to it. Lookups that find
 * nothing return a new empty list.
 */
using torsatra.Common.Model;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace torsatra.Common.DTO
{
    [System.Serializable]
    public class ValidationConf
    {
        private List<ValidationTable> m_tables = new List<ValidationTable>();
        public List<ValidationTable> Tables
        {
            get { return m_tables; }
            set { m_tables = value; }
        }

        public static ValidationConf FromXml(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            XmlElement root = xmlDoc.DocumentElement;

            ValidationConf vconf = new ValidationConf();

            // The path is relative to the root element, whose own name is not checked. Missing
            // Type or Name attributes come back from GetAttribute as empty strings.
            foreach (XmlElement tab in root.SelectNodes("Tables/Table"))
            {
                ValidationTable vtab = new ValidationTable();
                vtab.TableType = tab.GetAttribute("Type");

                foreach (XmlElement field in tab.SelectNodes("Field"))
                {
                    ValidationField vfield = new ValidationField();
                    vfield.FieldName = field.GetAttribute("Name");

                    foreach (XmlElement fun in field.SelectNodes("Validations/Fun"))
                    {
                        if (fun != null)
                        {
                            vfield.ValidationFuns.Add(fun.InnerText);
                        }
                    }

                    foreach (XmlElement sql in field.SelectNodes("Validations/SQL"))
                    {
                        if (sql != null)
                        {
                            ValidationSQL vsql = new ValidationSQL();
                            // The type string is stored unchecked here. An unsupported value only
                            // fails later, when ToXML or a SQL lookup reads it through
                            // ValidationSQL.
                            vsql.DatabaseType = sql.GetAttribute("Type");
                            vsql.SQL = sql.InnerText;
                            vfield.ValidationSQLs.Add(vsql);
                        }
                    }

                    vtab.Fields.Add(vfield);
                }
                vconf.Tables.Add(vtab);
            }
            xmlDoc = null;
            return vconf;
        }

        public static string ToXML(ValidationConf validationConf)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings setting = new XmlWriterSettings();
            setting.Indent = true;
            setting.OmitXmlDeclaration = true;

            string result;
            using (XmlWriter writer = XmlWriter.Create(sb, setting))
            {
                writer.WriteStartElement("configuration");

                writer.WriteStartElement("Tables");
                foreach (ValidationTable vtab in validationConf.Tables)
                {
                    writer.WriteStartElement("Table");
                    // Fun and SQL bodies are written as CDATA, so characters such as < in them are
                    // kept without entity escaping.
                    writer.WriteAttributeString("Type", vtab.TableType);

                    foreach (ValidationField vfield in vtab.Fields)
                    {
                        writer.WriteStartElement("Field");
                        writer.WriteAttributeString("Name", vfield.FieldName);
                        writer.WriteStartElement("Validations");
                        foreach (string fun in vfield.ValidationFuns)
                        {
                            writer.WriteStartElement("Fun");
                            writer.WriteCData(fun);
                            writer.WriteEndElement();
                        }
                        foreach (ValidationSQL vsql in vfield.ValidationSQLs)
                        {
                            writer.WriteStartElement("SQL");
                            // Reading DatabaseType here throws for any type other than Oracle or
                            // MsSqlServer, which aborts the whole serialization.
                            writer.WriteAttributeString("Type", vsql.DatabaseType);
                            writer.WriteCData(vsql.SQL);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Flush();
                result = sb.ToString();
            }
            return result;
        }

        public List<string> FindFieldFuns(string tableType, string fieldName)
        {
            foreach (ValidationTable vtab in Tables)
            {
                // Only the first table with a matching type is searched. If that table lacks the
                // field, the result is empty even when a later table of the same type has it.
                if (string.Equals(vtab.TableType, tableType, System.StringComparison.OrdinalIgnoreCase))
                {
                    return vtab.FindFieldFuns(fieldName);
                }
            }
            return new List<string>();
        }

        public List<string> FindFieldSQLs(string tableType, string fieldName, ConnectionType databaseType)
        {
            foreach (ValidationTable vtab in Tables)
            {
                if (string.Equals(vtab.TableType, tableType, System.StringComparison.OrdinalIgnoreCase))
                {
                    // Same first-match rule; ValidationTable then keeps only the SQL entries for
                    // databaseType.
                    return vtab.FindFieldSQLs(fieldName, databaseType);
                }
            }
            return new List<string>();
        }
    }
}
