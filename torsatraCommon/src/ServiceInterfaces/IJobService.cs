using torsatra.Common.DTO.Jober.Security;

namespace torsatra.Common.ServiceInterfaces
{
    /// <summary>
    /// What the Normalize service holds for the console's jobs.
    /// </summary>
    public partial interface IJobService
    {
        /// <summary>
        /// Stores the tracking entry and returns its new id.
        /// </summary>
        int AddTracking(UserTrack track);
    }
}
