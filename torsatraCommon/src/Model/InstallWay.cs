/*
 * Enum of the three install actions NEW, UPGRADE and DELETE.
 */
namespace torsatra.Common.Model
{
    public enum InstallWay
    {
        NEW,
        UPGRADE,
        DELETE
    }
}
