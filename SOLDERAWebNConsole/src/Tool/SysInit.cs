using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace SOLDERA.Web.Tool
{
    /// <summary>
    /// System settings of the site, read once at start from an XML file of the form
    /// &lt;SystemConfig&gt;&lt;add key="..." value="..."/&gt;&lt;/SystemConfig&gt;.
    /// </summary>
    public static class SysInit
    {
        private static Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Loads the settings file dir + fileName. Backslashes in either part are taken as
        /// directory separators. A missing file throws FileNotFoundException.
        /// </summary>
        public static void InitByTruePath(string dir, string fileName)
        {
            string path = Path.Combine(ToLocalPath(dir), ToLocalPath(fileName));
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("System config file not found: " + path, path);
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(path);

            // A new table is filled and then swapped in, so readers never see a half-loaded one.
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (XmlNode node in doc.SelectNodes("/SystemConfig/add"))
            {
                XmlElement element = node as XmlElement;
                if (element == null || string.IsNullOrEmpty(element.GetAttribute("key")))
                {
                    continue;
                }
                values[element.GetAttribute("key")] = element.GetAttribute("value");
            }
            _values = values;
        }

        /// <summary>
        /// Returns the value of a setting, or "" when the setting is absent.
        /// </summary>
        public static string GetValue(string key)
        {
            string value;
            if (key != null && _values.TryGetValue(key, out value))
            {
                return value ?? "";
            }
            return "";
        }

        private static string ToLocalPath(string path)
        {
            return (path ?? "").Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
