/*
 * Named states that a piece of work can be in, from None through Succeed.
 */
namespace torsatra.Common.Component
{
    public enum WorkState
	{
        None,
        Ready,
        Running,
        Fault,
        Ignored,
        Succeed
	}
}
