/*
 * Enum of the rule actions UPDATE, MOVE, DELETE, NONE and Both.
 */
namespace torsatra.Common.DTO.Jober.DataSource
{
    public enum RulesOptions
    {
        UPDATE,
        MOVE,
        DELETE,
        NONE,
        Both
    }
}
