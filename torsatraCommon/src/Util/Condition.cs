/*
 * Enum of five condition kinds, visible only inside this assembly.
 */
namespace torsatra.Common.Util
{
    internal enum Condition
    {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
