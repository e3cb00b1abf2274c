/*
 * Enum of the three authentication kinds offered for an API data source.
 */
namespace torsatra.Common.DTO.Jober.DataSource
{
    public enum APIAuthTypeOptions
    {
        USERNAME_PASSWORD,
        API_KEY,
        AD_INTEGRATION
    }
}
