using System;
using System.Collections.Generic;
using LicenseLib;
using torsatra.Common.Const;
using torsatra.Common.DTO.Jober.UI;
using torsatra.Common.Model;

namespace SOLDERA.Web.BLL.BLL
{
    /// <summary>
    /// The registered licence: the company and activation key the Normalize service keeps, read
    /// through the licence library (LicenserHelper), which decides what they allow.
    /// </summary>
    public static class LicenseBLL
    {
        /// <summary>LicenseInfo.Type of a company and key that the licence library refuses.</summary>
        public const int LICENSE_TYPE_NONE = 0;
        /// <summary>LicenseInfo.Type of a valid trial key.</summary>
        public const int LICENSE_TYPE_TRIAL = 1;
        /// <summary>LicenseInfo.Type of a valid key.</summary>
        public const int LICENSE_TYPE_TERM = 2;

        public const string REPORTING_ANALYZE = "SOLDERA Analyze";
        public const string REPORTING_USER_CONSOLE = "User Console";
        public const string REPORTING_SSRS = "SSRS";

        private static LicenserHelper Helper()
        {
            return new LicenserHelper(JobBLL.GetCompName(), JobBLL.GetUserKey());
        }

        /// <summary>
        /// Each process type (ConstMgr.JobProcess.AS_JOB_TYPE) with whether the licence allows
        /// it: none while the licence is refused; only NCM (and the catalog synchronization) for a
        /// licence that holds NCM alone.
        /// </summary>
        public static DataItem GetProcessType()
        {
            LicenserHelper helper = Helper();
            bool licensed = string.IsNullOrEmpty(helper.IsLicenseOK());
            bool onlyNCM = licensed && helper.IsOnlyContainsNCM();
            DataItem types = new DataItem();
            foreach (string type in ConstMgr.JobProcess.Instance.GetConstKeyByAsKey(ConstMgr.JobProcess.AS_JOB_TYPE).DataKeyToArray())
            {
                bool allowed = licensed && (!onlyNCM || type == ConstMgr.JobProcess.JOB_TYPE_NCM || type == ConstMgr.JobProcess.JOB_TYPE_SYNCHRONIZE);
                types.SetData(type, allowed);
            }
            return types;
        }

        /// <summary>
        /// The registered company and key with what the licence library says of them:
        /// LicenseCheckMsg is its refusal ("" when valid), Reporting the modules it includes
        /// (comma separated), Type LICENSE_TYPE_*.
        /// </summary>
        public static LicenseInfo GetLicenseInfoByCfg()
        {
            LicenserHelper helper = Helper();
            string refusal = helper.IsLicenseOK() ?? "";
            bool licensed = refusal.Length == 0;
            return new LicenseInfo
            {
                CompanyName = JobBLL.GetCompName(),
                ActivationKey = JobBLL.GetUserKey(),
                ProductName = helper.ProductName ?? "",
                Type = !licensed ? LICENSE_TYPE_NONE : helper.IsTrialLicensed() ? LICENSE_TYPE_TRIAL : LICENSE_TYPE_TERM,
                Reporting = string.Join(", ", GetReportings(helper)),
                StartDate = "",
                EndDate = "",
                LicenseCheckMsg = refusal,
                FeatureList = new List<LicenseInfo.Features>()
            };
        }

        /// <summary>
        /// Stores the company and key (both required, trimmed by the caller) and answers the licence
        /// information they now give; nothing is stored when one is empty, and the answer's
        /// LicenseCheckMsg says so.
        /// </summary>
        public static LicenseInfo RegisterLicense(string company, string activateKey)
        {
            if (string.IsNullOrWhiteSpace(company) || string.IsNullOrWhiteSpace(activateKey))
            {
                LicenseInfo info = GetLicenseInfoByCfg();
                info.LicenseCheckMsg = "The company name and the activation key are both required.";
                return info;
            }
            ServiceLocator.Instance.ConfigurationService.SaveLicense(company.Trim(), activateKey.Trim());
            return GetLicenseInfoByCfg();
        }

        /// <summary>
        /// True when the registered key is a valid trial key.
        /// </summary>
        public static bool IsTrialKey()
        {
            LicenserHelper helper = Helper();
            return string.IsNullOrEmpty(helper.IsLicenseOK()) && helper.IsTrialLicensed();
        }

        /// <summary>
        /// The reporting modules the licence includes (none while it is refused).
        /// </summary>
        public static List<string> GetReportings()
        {
            return GetReportings(Helper());
        }

        private static List<string> GetReportings(LicenserHelper helper)
        {
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(helper.IsLicenseOK()))
            {
                return list;
            }
            if (helper.IsContainBI())
            {
                list.Add(REPORTING_ANALYZE);
            }
            if (helper.IsContainUserConsole())
            {
                list.Add(REPORTING_USER_CONSOLE);
            }
            if (helper.IsConstrinSSRS())
            {
                list.Add(REPORTING_SSRS);
            }
            return list;
        }

        /// <summary>
        /// True when the new company or key differs from the old one (surrounding blanks ignored).
        /// </summary>
        public static bool CheckLicenseChanged(string oldCompany, string oldKey, string newCompany, string newKey)
        {
            return !string.Equals((oldCompany ?? "").Trim(), (newCompany ?? "").Trim(), StringComparison.Ordinal)
                || !string.Equals((oldKey ?? "").Trim(), (newKey ?? "").Trim(), StringComparison.Ordinal);
        }
    }
}
