using torsatra.Common.Configuration;
using torsatra.Common.Model;

namespace torsatra.Common.ServiceInterfaces
{
    /// <summary>
    /// The Normalize service's configuration: the norm configuration, the console's own settings,
    /// the registered company and key, and the versions it runs.
    /// </summary>
    public partial interface IConfigurationService
    {
        NormConfig GetNormConfig();

        DataItem GetConsoleNormConfig();

        void SaveConsoleNormConfig(DataItem config);

        string GetCompName();

        string GetUserKey();

        string GetNormalizeVersion();

        string GetTechnopediaVersion();
    }
}
