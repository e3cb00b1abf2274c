/*
 * Enum of application authentication kinds, with Null as the default value.
 */
namespace torsatra.Common.Model
{
	public enum ApplicationAuth
	{
		Null,
		LDAP,
		WA,
		AD,
		IWA,
		CERT
	}
}
