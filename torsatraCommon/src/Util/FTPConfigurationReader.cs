/*
 * Loads the XML transport config and picks one server element by its type. Every getter reads
 * attributes or child elements of that element, so Read and IdentifyServer must run first.
 */
using System.Xml;

namespace torsatra.Common.Util
{
    public class FTPConfigurationReader : ConfigurationReader
    {
        private XmlDocument configuration = new XmlDocument();
        private XmlElement root;
        private XmlElement server;

        public void Read(string filePath)
        {
            // With no resolver, external references in the file, such as DTDs, are not fetched.
            configuration.XmlResolver = null;
            configuration.Load(filePath);
            root = configuration.DocumentElement;
        }

        public void IdentifyServer(string type)
        {
            // The type match ignores case and the loop never stops early, so with two servers of
            // type "ftp" the later one is kept; with no match, server keeps its earlier value.
            XmlNodeList nodes = root.SelectNodes("/configuration/server-configuration/server");
            foreach (XmlNode node in nodes)
            {
                XmlElement eNode = (XmlElement)node;
                if (type.ToLower().Equals(eNode.GetAttribute("type").ToLower()))
                {
                    server = eNode;
                }
            }
        }

        public string GetServerIP()
        {
            return server.GetAttribute("ip");
        }

        public string GetServerPort()
        {
            return server.GetAttribute("port");
        }

        public string GetMode()
        {
            return server.GetAttribute("mode");
        }

        /// <summary>
        /// The first category whose name matches, ignoring case, gives its path; no match returns
        /// null.
        /// </summary>
        public string GetRemotePath(string category)
        {
            XmlNodeList nodes = server.SelectNodes("categories/category");
            foreach (XmlNode node in nodes)
            {
                XmlElement category_element = (XmlElement)node;
                if (category.ToLower().Equals(category_element.GetAttribute("name").ToLower()))
                {
                    return category_element.GetAttribute("path");
                }
            }
            return null;
        }

        public int GetBuffer()
        {
            XmlNodeList nodes = server.SelectNodes("transport-configuration/property");
            foreach (XmlNode node in nodes)
            {
                XmlElement property = (XmlElement)node;
                if ("buffer".Equals(property.GetAttribute("name").ToLower()))
                {
                    // The value must be an integer, since int.Parse throws otherwise; with no
                    // buffer property the size is 2048.
                    return int.Parse(property.GetAttribute("value"));
                }
            }
            return 2048;
        }

        public bool CheckResumable()
        {
            XmlNodeList nodes = server.SelectNodes("transport-configuration/property");
            foreach (XmlNode node in nodes)
            {
                XmlElement property = (XmlElement)node;
                // Only a value of "true", in any letter case, turns resume on.
                if ("resumable".Equals(property.GetAttribute("name").ToLower()) && "true".Equals(property.GetAttribute("value").ToLower()))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
