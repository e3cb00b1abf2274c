/*
 * Holds one management point endpoint as plain settable values: host, port, HTTPS flag and several
 * status flags, with no validation or defaults beyond the type defaults (null host, port 0, all
 * flags false). SCCMServer keeps a list of these and picks the one whose Host exactly equals its
 * MPServerIP to report MPPort and MPIsUsingHTTPS.
 */
using System;
namespace torsatra.Common.Model
{
	[Serializable]
	[System.Xml.Serialization.XmlRootAttribute(IsNullable=true)]
	public class MPServer
	{
		private string m_host;
		private uint m_port;
		private bool m_default;
		private bool m_OS_REGISTRY_COLLECTION_SUCCESS;
		private bool m_isNLB;
		private bool m_isHttps;
		public string Host
		{
			get
			{
				return this.m_host;
			}
			set
			{
				this.m_host = value;
			}
		}
		public uint Port
		{
			get
			{
				return this.m_port;
			}
			set
			{
				this.m_port = value;
			}
		}
		public bool IsDefault
		{
			get
			{
				return this.m_default;
			}
			set
			{
				this.m_default = value;
			}
		}
		public bool IsOsRegistryCollectionSuccess
		{
			get
			{
				return this.m_OS_REGISTRY_COLLECTION_SUCCESS;
			}
			set
			{
				this.m_OS_REGISTRY_COLLECTION_SUCCESS = value;
			}
		}
		public bool IsNLB
		{
			get
			{
				return this.m_isNLB;
			}
			set
			{
				this.m_isNLB = value;
			}
		}
		public bool IsHttps
		{
			get
			{
				return this.m_isHttps;
			}
			set
			{
				this.m_isHttps = value;
			}
		}
	}
}
