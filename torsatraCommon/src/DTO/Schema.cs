/*
 * Holds a schema definition (ids, name, abbreviation, description, public flag, publish schema)
 * with its list of SchemaTable entries. It converts this to and from an XML element: attributes
 * carry the scalar fields, and Tables/Table/script/SQL children carry each table's type and SQL
 * statements. ToXML and FromXML use the same names, so the output of one reads back through the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace torsatra.Common.DTO
{
    public class Schema
    {
        #region 成員變數宣告區
        /// <summary>
        /// The three ids stay -1 unless they are set or read from a non-empty attribute.
        /// </summary>
        private int m_SchemaID = -1;
        private int m_CompID   = -1;
        private int m_UserID   = -1;
        private string m_Name;
        private string m_Abbreviation;
        private string m_Description;
        private bool  m_PublicFlag;
        private string m_PublishSchema;

        #endregion

        #region 資料屬性宣告區

        public int SchemaID
        {
            get { return m_SchemaID; }
            set { m_SchemaID = value; }
        }
        public int CompID
        {
            get { return m_CompID; }
            set { m_CompID = value; }
        }
        public int UserID
        {
            get { return m_UserID; }
            set { m_UserID = value; }
        }
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        public string Publish_Schema
        {
            get { return m_PublishSchema; }
            set { m_PublishSchema = value; }
        }
        public string Abbreviation
        {
            get { return m_Abbreviation; }
            set { m_Abbreviation = value; }
        }
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }
        public bool PublicFlag
        {
            get { return m_PublicFlag; }
            set { m_PublicFlag = value; }
        }
        /// <summary>
        /// Starts empty, so tables can be added at once; FromXML appends to it.
        /// </summary>
        private List<SchemaTable> m_tables = new List<SchemaTable>();
        public List<SchemaTable> Tables
        {
            get { return m_tables; }
            set { m_tables = value; }
        }
        #endregion
 
        #region function
        #region Util

        /// <summary>
        /// Builds a new Schema from text without checking the root element's name; it reads only
        /// the root's attributes and its Tables/Table children. Absent or empty id and PublicFlag
        /// attributes keep their defaults (-1, false). Absent string attributes become "", because
        /// GetAttribute returns "" rather than null. Malformed XML throws XmlException, and
        /// non-numeric id or flag text throws FormatException.
        /// </summary>
        public static Schema FromXML(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            XmlElement root = doc.DocumentElement;

            Schema schema = new Schema();
            string attrValue = root.GetAttribute("SchemaID");
            if (!string.IsNullOrEmpty(attrValue))
            {
                schema.SchemaID = Convert.ToInt32(attrValue);
            }
            attrValue = root.GetAttribute("CompID");
            if (!string.IsNullOrEmpty(attrValue))
            {
                schema.CompID = Convert.ToInt32(attrValue);
            }
            attrValue = root.GetAttribute("UserID");
            if (!string.IsNullOrEmpty(attrValue))
            {
                schema.UserID = Convert.ToInt32(attrValue);
            }
            schema.Name         = root.GetAttribute("Name"); 
            schema.Abbreviation = root.GetAttribute("Abbreviation");
            schema.Description  = root.GetAttribute("Description");
            schema.Publish_Schema = root.GetAttribute("PublishSchema");

            attrValue = root.GetAttribute("PublicFlag");
            if (!string.IsNullOrEmpty(attrValue))
            {
                // Any non-zero number counts as true: "1" and "2" give true, and "0" gives false.
                schema.PublicFlag   = Convert.ToInt32(attrValue) == 0 ? false : true;
            }

            //主要回圈
            foreach (XmlElement tableEle in root.SelectNodes("Tables/Table"))
            {
                // Creates one SchemaTable per Table element, added in document order.
                SchemaTable table = new SchemaTable();
                // Type is matched to a SchemaTableType name ignoring case, so "workflow" gives
                // WorkFlow; a missing or unknown Type throws ArgumentException.
                table.TableType = (SchemaTableType)Enum.Parse(typeof(SchemaTableType), tableEle.GetAttribute("Type"), true);
     
                // Each SQL element under script becomes one statement, kept in order; InnerText
                // returns the CDATA contents that ToXML writes, without the CDATA markers.
                foreach (XmlElement sqlEle in tableEle.SelectNodes("script/SQL"))
                {
                    string sqlstmt = sqlEle.InnerText;
                    table.Script.Add(sqlstmt);
                }
                schema.Tables.Add(table);                
            }
            doc = null;
            return schema;
            
        }

        /// <summary>
        /// Writes the root element torsatra_schema with the ids as attributes (-1 when not set) and
        /// PublicFlag as "1" or "0", which FromXML reads back.
        /// </summary>
        public static string ToXML(Schema schema)
        {
            StringBuilder sb = new StringBuilder();
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            // The output is an indented fragment with no XML declaration, built in sb and returned
            // once the writer has been flushed and disposed.
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("torsatra_schema");
                writer.WriteAttributeString("SchemaID", Convert.ToString(schema.SchemaID));
                writer.WriteAttributeString("CompID", Convert.ToString(schema.CompID));
                writer.WriteAttributeString("UserID", Convert.ToString(schema.UserID));

                writer.WriteAttributeString("Name", schema.Name);
                writer.WriteAttributeString("Abbreviation", schema.Abbreviation);
                writer.WriteAttributeString("Description", schema.Description);
                writer.WriteAttributeString("PublicFlag", schema.PublicFlag ? "1" : "0");
                writer.WriteAttributeString("PublishSchema", schema.Publish_Schema);

                // Tables is written even when the list is empty, giving an empty element that
                // FromXML reads as no tables.
                writer.WriteStartElement("Tables");
                foreach (SchemaTable t in schema.Tables)
                {
                    writer.WriteStartElement("Table");
                    // Writes the enum member name, which FromXML's case-insensitive Enum.Parse
                    // maps back to the same member.
                    writer.WriteAttributeString("Type", t.TableType.ToString()); 

                    writer.WriteStartElement("script");
                    foreach (string sql in t.Script)
                    {
                        writer.WriteStartElement("SQL");
                        // CDATA keeps characters such as < and & unescaped in the SQL text; a
                        // statement containing "]]>" makes the writer throw ArgumentException.
                        writer.WriteCData(sql);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }
                // Closes Tables; the next call closes the root element.
                writer.WriteEndElement();
                
                writer.WriteEndElement();
                writer.Flush();
            }
            return sb.ToString();
        }
        #endregion
        #endregion
    }
}
