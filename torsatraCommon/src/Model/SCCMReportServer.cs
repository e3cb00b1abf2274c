/*
 * Describes one report server as settable values for XML serialization: service URL, name prefix,
 * server and instance, an OS account and a list of data source names. The account password lives
 * only in its stored form, and OSUserPassword converts it on every get and set. As a result, the
 * field and the XML hold whatever SafeEncode returned, not the value passed to the setter.
 */
using System;
namespace torsatra.Common.Model
{
	[Serializable]
	[System.Xml.Serialization.XmlRootAttribute(IsNullable=true)]
	public class SCCMReportServer
	{
		private string m_reportServiceUrl;
		private string m_reportNamePrefix;
		private string m_serverName;
		private string m_instanceName;
		private string m_osUserName;
		/// <summary>
		/// Null until assigned, because the constructor does not create it, so callers must check
		/// it before adding to it.
		/// </summary>
		private System.Collections.ObjectModel.Collection<string> m_datasources;
		private int m_Report_Port;
		private string m_osUserPassword_Safe;
		public int Report_Port
		{
			get
			{
				return this.m_Report_Port;
			}
			set
			{
				this.m_Report_Port = value;
			}
		}
		public string ReportServiceURL
		{
			get
			{
				return this.m_reportServiceUrl;
			}
			set
			{
				this.m_reportServiceUrl = value;
			}
		}
		public string ReportNamePrefix
		{
			get
			{
				return this.m_reportNamePrefix;
			}
			set
			{
				this.m_reportNamePrefix = value;
			}
		}
		public string ServerName
		{
			get
			{
				return this.m_serverName;
			}
			set
			{
				this.m_serverName = value;
			}
		}
		public string InstanceName
		{
			get
			{
				return this.m_instanceName;
			}
			set
			{
				this.m_instanceName = value;
			}
		}
		public string OSUserName
		{
			get
			{
				return this.m_osUserName;
			}
			set
			{
				this.m_osUserName = value;
			}
		}
		/// <summary>
		/// Ignored by XmlSerializer. Each read calls SafeDecode on the stored form, and no decoded
		/// value is kept between reads.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string OSUserPassword
		{
			get
			{
				return torsatra.Common.Util.EncryptUtil.SafeDecode(this.OSUserPassword_Safe);
			}
			set
			{
				this.OSUserPassword_Safe = torsatra.Common.Util.EncryptUtil.SafeEncode(value);
			}
		}
		/// <summary>
		/// Serialized under the element name OSUserPassword, so the file keeps that name but
		/// carries the encoded text.
		/// </summary>
		[System.Xml.Serialization.XmlElement("OSUserPassword")]
		public string OSUserPassword_Safe
		{
			get
			{
				return this.m_osUserPassword_Safe;
			}
			set
			{
				this.m_osUserPassword_Safe = value;
			}
		}
		public System.Collections.ObjectModel.Collection<string> Datasources
		{
			get
			{
				return this.m_datasources;
			}
			set
			{
				this.m_datasources = value;
			}
		}
		public SCCMReportServer()
		{
		}
	}
}
