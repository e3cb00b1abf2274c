/*
 * Names the table kinds that Schema's XML Type attribute maps to.
 */
namespace torsatra.Common.DTO
{
    public enum SchemaTableType
    {
        HGN_MASTER,
        WorkFlow,
        WorkFlow_KeyMapping
    }
}
