/*
 * Groups the security configuration: LDAP settings, role mapping, the publish database connection,
 * database type and a service account. The three object properties start with new instances, so
 * they are non-null unless explicitly set to null. ServicePassword decodes ServicePasswordSafe on
 * each read and encodes on each write. Only the Safe form is serialized, under the element name
 * ServicePassword.
 */
using System;
namespace torsatra.Common.Model
{
	[System.Serializable]
	public class SecuritySetting
	{
		private LDAPConfig m_ldpConfig = new LDAPConfig();
		private RoleMapping m_RoleMapping = new RoleMapping();
		private DBConnectionBase publish_DBConnection = new DBConnectionBase();
		public NDBDatabasetype Databasetype
		{
			get;
			set;
		}
		public LDAPConfig LDAP
		{
			get
			{
				return this.m_ldpConfig;
			}
			set
			{
				this.m_ldpConfig = value;
			}
		}
		public RoleMapping RoleMapping
		{
			get
			{
				return this.m_RoleMapping;
			}
			set
			{
				this.m_RoleMapping = value;
			}
		}
		public DBConnectionBase Publish_DBConnection
		{
			get
			{
				return this.publish_DBConnection;
			}
			set
			{
				this.publish_DBConnection = value;
			}
		}
		public string ServiceUserName
		{
			get;
			set;
		}
		public string ServiceUserRole
		{
			get;
			set;
		}
		[System.Xml.Serialization.XmlIgnore]
		public string ServicePassword
		{
			get
			{
				return torsatra.Common.Util.EncryptUtil.SafeDecode(this.ServicePasswordSafe);
			}
			set
			{
				this.ServicePasswordSafe = torsatra.Common.Util.EncryptUtil.SafeEncode(value);
			}
		}
		[System.Xml.Serialization.XmlElement("ServicePassword")]
		public string ServicePasswordSafe
		{
			get;
			set;
		}
	}
}
