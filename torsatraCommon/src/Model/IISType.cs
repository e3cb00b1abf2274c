/*
 * Enum that tells IIS apart from IISEXPRESS.
 */
namespace torsatra.Common.Model
{
    public enum IISType
    {
        IIS,
        IISEXPRESS
    }
}
