/*
 * Pairs an integer SchemaID with an ActionType string. The parameterless constructor leaves them
 * at 0 and null, and the two-argument constructor assigns both through the properties.
 */
namespace torsatra.Common.DTO
{
    public class TaskAction
    {
        private int m_SchemaID;

        public int SchemaID
        {
            get { return m_SchemaID; }
            set { m_SchemaID = value; }
        }

        private string m_ActionType;

        public string ActionType
        {
            get { return m_ActionType; }
            set { m_ActionType = value; }
        }

        public TaskAction() { }

        public TaskAction(int schemaID, string actionType)
        {
            SchemaID = schemaID;
            ActionType = actionType;
        }
    }
}
