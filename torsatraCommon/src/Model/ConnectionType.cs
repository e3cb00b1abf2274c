/*
 * Enum of connection kinds, with Null first and therefore the default value.
 */
namespace torsatra.Common.Model
{
    public enum ConnectionType
    {
        Null,
        Oracle,
        MsSqlServer,
		MySQL,
		Sybase,
		DB2,
		Postgres,
		CSV,
		Athena
    }
}
