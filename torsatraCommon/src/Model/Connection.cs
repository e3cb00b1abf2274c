/*
 * Holds a typed connection description (type, name, optional impersonation credentials and a
 * case-insensitive dictionary of settings) and converts it to and from XML. ToString(Boolean)
 * writes a Connection element with one Property child per setting, optionally masking passwords;
 * CreateNew rebuilds an instance from such an element, trying RSA decoding on password values and
 * falling back to the raw text. Clone chains the two: it serialises with passwords visible, parses
 * the text and hands the root element to CreateNew, so a clone gets its own Settings dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using torsatra.Common.Util;

namespace torsatra.Common.Model
{
	public class Connection : ICloneable
	{
        private ConnectionType m_Type;
        private String m_Name;
        private String m_connectAsUser;
        private String m_connectAsUserPassword;
        private Boolean m_impersonate;
        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so "Password" and "password" name the same setting;
        /// a dictionary assigned through Settings brings its own comparer instead.
        /// </summary>
        private Dictionary<String, String> m_Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		#region Properties
		public ConnectionType Type
		{
			get
			{
				return m_Type;
			}
			set
			{
				m_Type = value;
			}
		}
		public Boolean Impersonate
		{
			get
			{
				return m_impersonate;
			}
			set
			{
				m_impersonate = value;
			}
		}
		public String ConnectAsUser
		{
			get
			{
				return m_connectAsUser;
			}
			set
			{
				m_connectAsUser = value;
			}
		}
		public String ConnectAsPassword
		{
			get
			{
				return m_connectAsUserPassword;
			}
			set
			{
				m_connectAsUserPassword = value;
			}
		}
		public String Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}
		public Dictionary<String, String> Settings
		{
			get
			{
				return m_Settings;
			}
			set
			{
				m_Settings = value;
			}
		}
		#endregion

		#region Constructor and destructor
		public Connection()
		{
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Builds the same element shape by plain string concatenation without escaping values;
		/// Clone relies on ToString(Boolean) instead.
		/// </summary>
		public override String ToString()
		{
			System.Text.StringBuilder sb = new StringBuilder();

			sb.AppendLine("<Connection Type=\"" + this.Type + "\" Name=\"" + this.Name + "\" Impersonate=\"" + this.Impersonate + "\" User=\"" + this.ConnectAsUser + "\" Password=\"" + this.ConnectAsPassword + "\">");
            foreach (KeyValuePair<string, string> pair in m_Settings)
			{
				sb.AppendLine("  <Property Name=\"" + pair.Key + "\" Value=\"" + pair.Value + "\"/>");
			}
			sb.Append("</Connection>");

			return sb.ToString();
		}

		/// <summary>
		/// Uses ToString(false) so real passwords survive the round trip; masked output would load
		/// asterisks as the password.
		/// </summary>
		public Object Clone()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(this.ToString(false));
			XmlElement ce = doc.DocumentElement;
			return Connection.CreateNew(ce);
		}
		
		#endregion
		#region Static methods
		/// <summary>
		/// String.Concat turns null into an empty string and any other value into its text, e.g.
		/// Impersonate true becomes "True", which Boolean.Parse accepts in CreateNew.
		/// </summary>
		private String XmlEncode(Object bValue)
		{
			String val = String.Concat(bValue);
			val = System.Security.SecurityElement.Escape(val);
			return val;
		}
		/// <summary>
		/// "&amp;amp;" is replaced last so one escaping level is undone at a time: "&amp;amp;lt;"
		/// becomes "&amp;lt;", not "&lt;".
		/// </summary>
		static private String UnescapeXml(String escaped)
		{
			return escaped
				.Replace("&lt;", "<")
				.Replace("&gt;", ">")
				.Replace("&quot;", "\"")
				.Replace("&apos;", "'")
				.Replace("&amp;", "&");
		}
		/// <summary>
		/// With pwdHidden true, the Password attribute and any setting whose key is "password" in
		/// any case are written as eight asterisks, so that output cannot restore the real password
		/// through CreateNew.
		/// </summary>
		public String ToString(Boolean pwdHidden)
		{
			StringBuilder sb = new StringBuilder();
			using (System.IO.StringWriter swr = new System.IO.StringWriter(sb))
			{
				XmlWriterSettings xls = new XmlWriterSettings();
				xls.Indent = true;
				xls.Encoding = new UTF8Encoding(true);
				xls.Indent = true;
				xls.NewLineChars = Environment.NewLine;
				using (XmlWriter xtw = XmlWriter.Create(swr, xls))
				{
					xtw.WriteStartDocument(false);
					xtw.WriteStartElement("Connection");
					xtw.WriteAttributeString("Type", XmlEncode(this.Type));
					xtw.WriteAttributeString("Name", XmlEncode(this.Name));
					xtw.WriteAttributeString("Impersonate", XmlEncode(this.Impersonate));
					xtw.WriteAttributeString("User", XmlEncode(this.ConnectAsUser));
					xtw.WriteAttributeString("Password", pwdHidden ? "********" : XmlEncode(this.ConnectAsPassword));
					foreach (KeyValuePair<String, String> pair in Settings)
					{
						xtw.WriteStartElement("Property");
						xtw.WriteAttributeString("Name", pair.Key);
						String val = pair.Value;
						if (pair.Key.Equals("password", StringComparison.CurrentCultureIgnoreCase))
							if (pwdHidden)
								val = "********";
						
						xtw.WriteAttributeString("Value", XmlEncode(val));
						xtw.WriteEndElement();
					}
					xtw.WriteEndElement();
					xtw.WriteEndDocument();
				}

				//build string instead of Replace string doing for XmlDeclaration left
				string xml = sb.ToString();
				// Reparsing lets the declaration node be removed, so the returned OuterXml begins
				// with the Connection element.
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(xml);
				foreach (XmlNode node in doc)
				{
					if (node.NodeType == XmlNodeType.XmlDeclaration)
						doc.RemoveChild(node);
				}
				return doc.OuterXml;
			}
		}
		/// <summary>
		/// Name and Type are read unconditionally, and Enum.Parse (ignoring case) throws on a
		/// missing or unknown Type; Impersonate, User and Password are applied only when present,
		/// otherwise the defaults stay.
		/// </summary>
		static public Connection CreateNew(XmlElement eConnection)
		{
			Connection c = new Connection();
            {
				c.Name = Connection.UnescapeXml(eConnection.GetAttribute("Name"));
				c.Type = (ConnectionType)Enum.Parse(typeof(ConnectionType), eConnection.GetAttribute("Type"), true);
				if (eConnection.HasAttribute("Impersonate"))
					c.Impersonate = Boolean.Parse(eConnection.GetAttribute("Impersonate"));
				if (eConnection.HasAttribute("User"))
					c.ConnectAsUser = Connection.UnescapeXml(eConnection.GetAttribute("User"));
				if (eConnection.HasAttribute("Password"))
				{
					String userPWD = String.Empty;
					// If RSADecode throws or yields an empty result, the attribute text itself
					// becomes the password, so both encoded and plain stored passwords load.
					try
					{
                        userPWD = torsatra.Common.Util.EncryptUtil.RSADecode(Connection.UnescapeXml(eConnection.GetAttribute("Password")));
					}
					catch
					{
						userPWD = null;
					}
					if (String.IsNullOrEmpty(userPWD))
						c.ConnectAsPassword = Connection.UnescapeXml(eConnection.GetAttribute("Password"));
					else
                        c.ConnectAsPassword = Connection.UnescapeXml(userPWD);
				}

				// Only direct Property children are read; names that repeat, ignoring case, end
				// with the later value through the indexer.
				foreach (XmlElement eProperty in eConnection.SelectNodes("Property"))
				{
                    String propName = Connection.UnescapeXml(eProperty.GetAttribute("Name"));
                    String pwd = String.Empty;

                    // The same decode-or-fallback rule applies to a setting named password in any
                    // case; other values are only unescaped.
                    if (propName.Equals("PASSWORD", StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            pwd = torsatra.Common.Util.EncryptUtil.RSADecode(Connection.UnescapeXml(eProperty.GetAttribute("Value")));
                        }
                        catch
                        {
                            pwd = null;
                        }
                        if (String.IsNullOrEmpty(pwd))
                            pwd = Connection.UnescapeXml(eProperty.GetAttribute("Value"));
                        

                    }
                    else
                        pwd = Connection.UnescapeXml(eProperty.GetAttribute("Value"));

					c.Settings[propName] = pwd;
				}
			}
			return c;
		}
		#endregion
	}
}
