/*
 * Converts between a string dictionary and a flat XML form: a root element whose Property children
 * carry Name and Value attributes. ToXML writes this form and FromXML reads it back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace torsatra.Common.Util
{
    //convert a dictoionary to Xml String
    public class DictionaryUtil
    {
        public static Dictionary<String, String> FromXML(String xml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched while loading.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            XmlElement root = doc.DocumentElement;
            Dictionary<String, String> dict = new Dictionary<string, string>();
            // Only direct Property children of the root are read; the root's name is not checked.
            XmlNodeList nameValueNodes = root.SelectNodes("Property");

            foreach (XmlElement nameNode in nameValueNodes)
            {
                String name = nameNode.GetAttribute("Name");
                String value = nameNode.GetAttribute("Value");
                // A missing attribute reads as "", and when a Name repeats, the last value wins.
                dict[name] = value;
            }

            doc = null;
            return dict;
        }

        /// <summary>
        /// Writes an indented fragment without an XML declaration, with entries in the dictionary's
        /// enumeration order.
        /// </summary>
        public static String ToXML(Dictionary<String, String> dict)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings setting = new XmlWriterSettings();
            setting.Indent = true;
            setting.OmitXmlDeclaration = true;

            string outstr;
            using (XmlWriter xw = XmlWriter.Create(sb, setting))
            {
                xw.WriteStartElement("Dictionary");
                foreach (var kvp in dict)
                {
                    xw.WriteStartElement("Property");
                    xw.WriteAttributeString("Name", kvp.Key);
                    xw.WriteAttributeString("Value", kvp.Value);
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
                xw.Flush();
                outstr = sb.ToString();
            }
            return outstr;
        }
    }
}
