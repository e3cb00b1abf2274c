using System;
using LicenseLib;
using torsatra.Common.DTO.Jober.Security;
using torsatra.Common.Model;
using torsatra.Common.Util;

namespace SOLDERA.Web.BLL.BLL
{
    /// <summary>
    /// The console's job logic: it builds and checks what the pages and services send, and asks
    /// the Normalize service for what the service holds.
    /// </summary>
    public static partial class JobBLL
    {
        #region Identity and licence

        public static string GetCompName()
        {
            return ServiceLocator.Instance.ConfigurationService.GetCompName();
        }

        public static string GetUserKey()
        {
            return ServiceLocator.Instance.ConfigurationService.GetUserKey();
        }

        /// <summary>
        /// The product name of the registered licence; "Normalize" while none names it.
        /// </summary>
        public static string GetNormalizeProductName()
        {
            string name = new LicenserHelper(GetCompName(), GetUserKey()).ProductName;
            return string.IsNullOrEmpty(name) ? "Normalize" : name;
        }

        public static string GetAnalyzeProductName()
        {
            return "Analyze";
        }

        #endregion

        #region Versions and settings

        public static string GetTechnopediaVersion()
        {
            return ServiceLocator.Instance.ConfigurationService.GetTechnopediaVersion();
        }

        public static string GetNormalizeVersion()
        {
            return ServiceLocator.Instance.ConfigurationService.GetNormalizeVersion();
        }

        public static DataItem GetConsoleNormConfig()
        {
            return ServiceLocator.Instance.ConfigurationService.GetConsoleNormConfig();
        }

        #endregion

        #region Tracking

        /// <summary>
        /// Records what the user did (oprType: a ConstMgr.UserTrack type); data goes as it is when
        /// it is text, else as JSON. Returns the entry's id.
        /// </summary>
        public static int AddTracking(string userName, string oprType, object data)
        {
            UserTrack track = new UserTrack
            {
                LoginName = userName,
                OprType = oprType,
                OprData = data == null ? null : (data as string ?? CommonUtil.JsonSerializer(data)),
                CreateTime = DateTime.Now
            };
            return ServiceLocator.Instance.JobService.AddTracking(track);
        }

        #endregion
    }
}
