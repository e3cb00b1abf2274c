/*
 * Enum that tells plain LDAP apart from ActiveDirectory.
 */
namespace torsatra.Common.Model
{
    public enum LDAPType
    {
        LDAP,
        ActiveDirectory
    }
}
