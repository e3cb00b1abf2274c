/*
 * Enum of install and uninstall progress states, grouped into verify, install, uninstall-verify
 * and uninstall phases. Values are implicit from NULL = 0, so inserting a member shifts every
 * later value.
 */
namespace torsatra.Common.Model
{
    public enum InstallState
    {
        NULL,

        Invalid,

        Verify_Running,
        Verify_Succeed,
        Verify_Fault,
        Verify_Aborted,

        Install_Running,
        Install_Succeed,
        Install_Fault,
        Install_Stopping,
        Install_Aborted,

        Uninstall_Verify_Running,
        Uninstall_Verify_Succeed,
        Uninstall_Verify_Fault,

        Uninstall_Running,
        Uninstall_Succeed,
        Uninstall_Fault,
        Uninstall_Stopping,
        Uninstall_Aborted
    }
}
