using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace SOLDERA.Web.Templates
{
    /// <summary>
    /// The templates of the site, by key, as listed in a config file of the form
    /// &lt;Templates&gt;&lt;Template key="LOGIN" file="Templates/Login.html"/&gt;&lt;/Templates&gt;,
    /// where each file is relative to the config file's folder.
    /// </summary>
    public sealed class TemplateCenter
    {
        private static readonly TemplateCenter _instance = new TemplateCenter();

        private Dictionary<string, Template> _templates = null;

        private TemplateCenter()
        {
        }

        /// <summary>
        /// The single instance.
        /// </summary>
        public static TemplateCenter Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Loads the template list from root + configRelativePath. Backslashes in either part are
        /// taken as directory separators. A missing config file throws FileNotFoundException.
        /// </summary>
        public void InitByTruePath(string root, string configRelativePath)
        {
            string configPath = Path.Combine(ToLocalPath(root), ToLocalPath(configRelativePath));
            if (!File.Exists(configPath))
            {
                throw new FileNotFoundException("Template config file not found: " + configPath, configPath);
            }
            string configDir = Path.GetDirectoryName(Path.GetFullPath(configPath));

            XmlDocument doc = new XmlDocument();
            doc.Load(configPath);

            Dictionary<string, Template> templates = new Dictionary<string, Template>(StringComparer.OrdinalIgnoreCase);
            foreach (XmlNode node in doc.SelectNodes("/Templates/Template"))
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                string key = element.GetAttribute("key");
                string file = element.GetAttribute("file");
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(file))
                {
                    throw new InvalidOperationException("Template config entry needs key and file: " + element.OuterXml);
                }
                templates[key] = new Template(key, Path.Combine(configDir, ToLocalPath(file)));
            }
            _templates = templates;
        }

        /// <summary>
        /// The template listed under the key. Throws KeyNotFoundException for a key the config
        /// does not list, and InvalidOperationException before InitByTruePath.
        /// </summary>
        public Template this[string key]
        {
            get
            {
                Dictionary<string, Template> templates = _templates;
                if (templates == null)
                {
                    throw new InvalidOperationException("TemplateCenter is not initialized: call InitByTruePath first.");
                }
                Template template;
                if (key == null || !templates.TryGetValue(key, out template))
                {
                    throw new KeyNotFoundException(string.Format("Template [{0}] is not listed in the template config.", key));
                }
                return template;
            }
        }

        private static string ToLocalPath(string path)
        {
            return (path ?? "").Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
