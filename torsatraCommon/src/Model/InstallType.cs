/*
 * Enum of install kinds; Validate is the first member and the default value.
 */
namespace torsatra.Common.Model
{
    public enum InstallType
    {
		Validate,
        New,
        Same,
        Upgrade,
        Uninstall,
        PublishDb,
        Update
    }
}
