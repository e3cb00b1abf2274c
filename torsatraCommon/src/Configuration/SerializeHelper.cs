/*
 * Turns configuration objects into indented UTF-8 XML without a byte-order mark, and back, using
 * XmlSerializer for the object's runtime type. The file overload writes the same text that the
 * string overload returns.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace torsatra.Common.Configuration
{
    /// <summary>
    /// XML serialization of configuration objects, without the xsi/xsd namespace declarations.
    /// </summary>
    public static class SerializeHelper
    {
        public static XmlSerializerNamespaces GetNamespaces()
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            return namespaces;
        }

        public static T DeSerilizeObjectByXMLString<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public static string SerilizeObject(object obj)
        {
            // Using obj.GetType() serializes a derived type with its own properties; a null obj
            // throws here.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                {
                    serializer.Serialize(writer, obj, GetNamespaces());
                }
                // The writer is disposed before the stream is read, so its buffered output is
                // flushed by then.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Writes the object's XML to the file, replacing it; returns the XML.
        /// </summary>
        public static string SerilizeObject(object obj, string path)
        {
            string xml = SerilizeObject(obj);
            // The encoding without a byte-order mark keeps the file identical to the returned
            // string.
            File.WriteAllText(path, xml, new UTF8Encoding(false));
            return xml;
        }
    }
}
