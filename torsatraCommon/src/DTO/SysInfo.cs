/*
 * Holds a set of server, port, account and id settings and round-trips them through a flat XML
 * document whose root is SysInfo, with one child element per property. ToXML() returns that
 * document as a string and ToXML(path) writes the same layout to a file. FromXML(string) parses
 * text and FromFile parses a file, and both hand the document to FromXML(XmlDataDocument), which
 * does the actual reading. UserPwd goes through EncryptUtil.Encode when written and
 * EncryptUtil.Decode when read, so the XML holds EncryptUtil's encoding of it. Loading only
 * overwrites properties whose element has text, so reading into a populated instance merges rather
 * than replaces.
 */
using System;
using System.Text;
using System.Xml;
using torsatra.Common.Util;

namespace torsatra.Common.DTO
{
    [Serializable]
    public class SysInfo
    {
        /// <summary>
        /// Starts at -1. ToXML writes it as -1, and FromXML leaves it at -1 when InstallMod is
        /// missing or empty.
        /// </summary>
        private int m_InstallMod = -1;
        private string m_SccmServer;
        private string m_MPServer;
        /// <summary>
        /// Same -1 default and load rule as m_InstallMod, applied to the SccmServerPort element.
        /// </summary>
        private int m_SccmServerPort = -1;
        /// <summary>
        /// UserName and UserPwd start as empty strings, while the server names and both guids stay
        /// null until set or loaded.
        /// </summary>
        private string m_UserName = "";
        private string m_UserPwd = "";
        private string _isvpGuid ;
        private string _agentGuid;

        public SysInfo()
        {

        }

        public int InstallMod
        {
            get { return m_InstallMod; }
            set { m_InstallMod = value; }
        }

        public string SccmServer
        {
            get { return m_SccmServer; }
            set { m_SccmServer = value; }
        }

        public string MPServer
        {
            get { return m_MPServer; }
            set { m_MPServer = value; }
        }

        public int SccmServerPort
        {
            get { return m_SccmServerPort; }
            set { m_SccmServerPort = value; }
        }
      
        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        public string UserPwd
        {
            get { return m_UserPwd; }
            set { m_UserPwd = value; }
        }
        public string ISVPGuid
        {
            get { return _isvpGuid; }
            set { _isvpGuid = value; }
        }
        public string AgentGuid
        {
            get { return _agentGuid; }
            set { _agentGuid = value; }
        }

        public string ToXML()
        {
            // Builds into a StringBuilder with indenting and no XML declaration, so the result
            // starts directly with <SysInfo>. A null string property passed to WriteString
            // produces an empty element, which FromXML later treats as absent.
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings setting = new XmlWriterSettings();
            setting.Indent = true;
            setting.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(sb, setting))
            {
                writer.WriteStartElement("SysInfo");
                //installmod
                writer.WriteStartElement("InstallMod");
                // WriteValue(int) writes the number as plain digits, e.g. the default gives
                // <InstallMod>-1</InstallMod>.
                writer.WriteValue(InstallMod);
                writer.WriteEndElement();

                writer.WriteStartElement("SccmServer");
                writer.WriteString(SccmServer);
                writer.WriteEndElement();
                
                writer.WriteStartElement("SccmServerPort");
                writer.WriteValue(SccmServerPort);
                writer.WriteEndElement();

                writer.WriteStartElement("UserName");
                writer.WriteString(UserName);
                writer.WriteEndElement();

                writer.WriteStartElement("UserPwd");
                // s stays empty if Encode throws, so the UserPwd element is written empty. FromXML
                // then skips that element and keeps whatever password the reading instance already
                // has.
                string s = "";
                try
                {
                    s = EncryptUtil.Encode(UserPwd);
                }
                catch (Exception)
                {
                }
                writer.WriteString(s);
                writer.WriteEndElement();

                writer.WriteStartElement("MPServer");
                writer.WriteValue(MPServer);
                writer.WriteEndElement();

                writer.WriteStartElement("ISVPGuid");
                writer.WriteString(ISVPGuid);
                writer.WriteEndElement();

                writer.WriteStartElement("AgentGuid");
                writer.WriteString(AgentGuid);
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Flush();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Save the configuration file
        /// </summary>
        /// <param name="path"></param>
        public void ToXML(string path)
        {
            // Uses the same settings and element order as ToXML(), so a file written here can be
            // read back by FromFile. XmlWriter.Create with a path creates the file or overwrites
            // an existing one.
            XmlWriterSettings setting = new XmlWriterSettings();
            setting.Indent = true;
            setting.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(path, setting))
            {
                writer.WriteStartElement("SysInfo");

                writer.WriteStartElement("InstallMod");
                writer.WriteValue(InstallMod);
                writer.WriteEndElement();
             

                writer.WriteStartElement("SccmServer");
                writer.WriteString(SccmServer);
                writer.WriteEndElement();

                writer.WriteStartElement("SccmServerPort");
                writer.WriteValue(SccmServerPort);
                writer.WriteEndElement();

                writer.WriteStartElement("UserName");
                writer.WriteString(UserName);
                writer.WriteEndElement();

                writer.WriteStartElement("UserPwd");
                string s = "";
                try
                {
                    s = EncryptUtil.Encode(UserPwd);
                }
                catch (Exception)
                {
                }
                writer.WriteString(s);
                writer.WriteEndElement();

                writer.WriteStartElement("MPServer");
                writer.WriteString(MPServer);
                writer.WriteEndElement();

                writer.WriteStartElement("ISVPGuid");
                writer.WriteString(ISVPGuid);
                writer.WriteEndElement();

                writer.WriteStartElement("AgentGuid");
                writer.WriteString(AgentGuid);
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }
        }

        public void FromXML(string xml)
        {

            // A null or empty string returns early and leaves every property unchanged; any other
            // text must be well-formed XML or LoadXml throws.
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }

            XmlDataDocument xxmlDoc = new XmlDataDocument();
            // With no resolver set, external references such as a DTD are not fetched while
            // parsing.
            xxmlDoc.XmlResolver = null;
            xxmlDoc.LoadXml(xml);

            FromXML(xxmlDoc);
            xxmlDoc = null;
        }


        /// <summary>
        /// Loads only the elements that are present and non-empty; a missing element leaves its
        /// property unchanged. Int32.Parse throws on non-numeric InstallMod or SccmServerPort text.
        /// </summary>
        public void FromXML(XmlDataDocument doc)
        {
            XmlElement ele = doc.DocumentElement;

            // s is reset to null before each element, so text read for one element is never
            // applied to the next property when that element is missing.
            string s = null;


           

            XmlElement child;
            child = ele.SelectSingleNode("InstallMod") as XmlElement;
            if (child != null)
            {
                s = child.InnerText;
            }
            if (!string.IsNullOrEmpty(s))
            {
                // Example: <InstallMod>2</InstallMod> sets InstallMod to 2. Int32.Parse allows
                // surrounding whitespace, but text like "two" throws and stops the load, leaving
                // the properties already read set and the later ones untouched.
                InstallMod = Int32.Parse(s);
            }

            s = null;
            child = ele.SelectSingleNode("SccmServer") as XmlElement;
            if (child != null)
            {
                s = child.InnerText;
            }
            if (!string.IsNullOrEmpty(s))
            {
                SccmServer = s;
            }

            s = null;
            child = ele.SelectSingleNode("SccmServerPort") as XmlElement;
            if (child != null)
            {
                s = child.InnerText;
            }
            if (!string.IsNullOrEmpty(s))
            {
                SccmServerPort = Int32.Parse(s);
            }

            if (!string.IsNullOrEmpty(s))
            {
                SccmServerPort = Int32.Parse(s);
            }

            s = null;
            child = ele.SelectSingleNode("UserName") as XmlElement;
            if (child != null)
            {
                s = child.InnerText;
            }
            if (!string.IsNullOrEmpty(s))
            {
                UserName = s;
            }

            s = null;
            child = ele.SelectSingleNode("UserPwd") as XmlElement;
            if (child != null)
            {
                s = child.InnerText;
            }
            // Only a non-empty element is decoded. If Decode throws, UserPwd becomes an empty
            // string instead of keeping its old value, unlike every other property here.
            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    s = EncryptUtil.Decode(s);
                }
                catch (Exception)
                {
                    s = "";
                }
                UserPwd = s;
            }

            s = null;
            child = ele.SelectSingleNode("MPServer") as XmlElement;
            if (child != null)
            {
                s = child.InnerText;
            }
            if (!string.IsNullOrEmpty(s))
            {
                MPServer = s;
            }

            s = null;
            child = ele.SelectSingleNode("ISVPGuid") as XmlElement;
            if (child != null)
            {
                s = child.InnerText;
            }
            if (!string.IsNullOrEmpty(s))
            {
                ISVPGuid = s;
            }

            s = null;
            child = ele.SelectSingleNode("AgentGuid") as XmlElement;
            if (child != null)
            {
                s = child.InnerText;
            }
            if (!string.IsNullOrEmpty(s))
            {
                AgentGuid = s;
            }

        }

        public void FromFile(string path)
        {
            // A null or empty path returns without touching the properties; a path to a file that
            // does not exist makes Load throw.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            XmlDataDocument xdoc = new XmlDataDocument();
            xdoc.XmlResolver = null;
            xdoc.Load(path);
            FromXML(xdoc);
            xdoc = null;
        }

    }
}
