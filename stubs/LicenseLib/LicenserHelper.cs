// Stand-in for the licence library's LicenserHelper. The real library is not available, so this
// one always refuses: no licence is ever valid, trial, or includes any module.
namespace LicenseLib
{
    public class LicenserHelper
    {
        /// <summary>The refusal that IsLicenseOK returns (callers treat any non-empty text as "not OK").</summary>
        public const string Refusal = "No valid license: the license library is not available.";

        /// <summary>The company and key are accepted and not checked: there is nothing to check them against.</summary>
        public LicenserHelper(string compName, string userKey)
        {
        }

        /// <summary>Empty means licensed; this always returns the refusal message.</summary>
        public string IsLicenseOK()
        {
            return Refusal;
        }

        public bool IsTrialLicensed()
        {
            return false;
        }

        public bool IsOnlyContainsNCM()
        {
            return false;
        }

        public bool IsContainBI()
        {
            return false;
        }

        public bool IsContainUserConsole()
        {
            return false;
        }

        public bool IsConstrinSSRS()
        {
            return false;
        }

        /// <summary>No licensed product.</summary>
        public string ProductName
        {
            get { return ""; }
        }
    }
}
