/*
 * Holds IIS deployment settings for the web site and its API application as settable values: site,
 * path, alias, app pool, port, IIS type and install state. Defaults are an empty site name and
 * asset-api for both the API alias and the API app pool. LastSuccessIISConfig is excluded from
 * XML, so it lasts only as long as the object does.
 */
using System;
namespace torsatra.Common.Model
{
	[Serializable]
	public class WebServer
	{
		private string m_IISWEBSITE = "";
		public string IISWEBSITE
		{
			get
			{
				return this.m_IISWEBSITE;
			}
			set
			{
				this.m_IISWEBSITE = value;
			}
		}
		public string PhysicalPath
		{
			get;
			set;
		}
		public string AliasName
		{
			get;
			set;
		}
		public string AppPoolName
		{
			get;
			set;
		}
		private IISType m_IISType;
		public IISType IISType
		{
			get
			{
				return this.m_IISType;
			}
			set
			{
				this.m_IISType = value;
			}
		}
		/// <summary>
		/// Serves only as the starting value. Any assigned value, including null, replaces it.
		/// </summary>
		private string m_TAPIAlisaName = "asset-api";
		public string TAPIAlisaName
		{
			get
			{
				return this.m_TAPIAlisaName;
			}
			set
			{
				this.m_TAPIAlisaName = value;
			}
		}
		private string m_TAPIAppPoolName = "asset-api";
		public string TAPIAppPoolName
		{
			get
			{
				return this.m_TAPIAppPoolName;
			}
			set
			{
				this.m_TAPIAppPoolName = value;
			}
		}
		private bool m_IsNativeIIS;
		public bool IsNativeIIS
		{
			get
			{
				return this.m_IsNativeIIS;
			}
			set
			{
				this.m_IsNativeIIS = value;
			}
		}
		/// <summary>
		/// Backs IISPort and starts at 0 until set.
		/// </summary>
		private int m_Port;
		public int IISPort
		{
			get
			{
				return this.m_Port;
			}
			set
			{
				this.m_Port = value;
			}
		}
		[System.Xml.Serialization.XmlIgnore]
		public string LastSuccessIISConfig
		{
			get;
			set;
		}
		private InstallState state;
		public InstallState State
		{
			get
			{
				return this.state;
			}
			set
			{
				this.state = value;
			}
		}
	}
}
