/*
 * Describes a fingerprint job of type NCM. It holds tool and fingerprint keys, a configuration
 * path and FingerprintCfg, shared credentials, package and distribution point details,
 * advertisement and collection settings, a schedule made of int selectors, and error state. There
 * is no logic beyond the constructor; every value comes from JSON or from callers setting
 * properties. Fields absent from the JSON keep their language defaults: null for strings, lists
 * and dictionaries, 0 for ints, and DateTime.MinValue for the two dates.
 */
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace torsatra.Common.DTO.Jober.Process
{
    [Serializable]
    public class FingerPrintProcess : BaseJobProcess {
        /// <summary>
        /// JobType is set to NCM before any JSON is read, so a payload without JOB_TYPE still
        /// yields an NCM job.
        /// </summary>
        public FingerPrintProcess() {
            this.JobType = "NCM";
        }
        [JsonProperty(PropertyName = "FP_TOOL_KEY")]
        public string FPToolKey { get; set; }
        [JsonProperty(PropertyName = "FINGERPRINT_KEY")]
        public string FingerprintKey { get; set; }
        [JsonProperty(PropertyName = "FINGERPRINT_CONFIGURATION_PATH")]
        public string FingerprintConfigurationPath { get; set; }
        /// <summary>
        /// Yes/no states such as IsDeployed and IsMOFUpdated are stored as ints rather than bools.
        /// </summary>
        [JsonProperty(PropertyName = "IS_DEPLOYED")]
        public int IsDeployed { get; set; }
        [JsonProperty(PropertyName = "IS_MOF_UPDATED")]
        public int IsMOFUpdated { get; set; }
        [JsonProperty(PropertyName = "FINGERPRINT_CONFIG")]
        [Encrypt]
        public FingerprintCfg FingerprintConfig { get; set; }
        /// <summary>
        /// 共用的帳號
        /// </summary>
        [JsonProperty(PropertyName = "CREDENTIAL_LIST")]
        public List<Credential> CredentialList { get; set; }

        [JsonProperty(PropertyName = "DISTRIBUTION_MODE")]
        public int DistributionMode { get; set; }
        [JsonProperty(PropertyName = "PACKAGE_ID")]
        public string PackageID { get; set; }
        [JsonProperty(PropertyName = "PACKAGE_NAME")]
        public string PackageName { get; set; }
        [JsonProperty(PropertyName = "PACKAGE_VERSION")]
        public string PackageVersion { get; set; }
        [JsonProperty(PropertyName = "PACKAGE_PATH")]
        public string PackagePath { get; set; }

        /// <summary>
        /// Three string-keyed dictionaries hold distribution points: the full set, an old set and a
        /// new set. Each is null when its key is absent from the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "DISTRIBUTION_POINT_ALL_LIST")]
        public Dictionary<string, SCCMDistributionPoint> DistributionPointAllList { get; set; }
        [JsonProperty(PropertyName = "DISTRIBUTION_POINT_OLD_LIST")]
        public Dictionary<string, SCCMDistributionPoint> DistributionPointOldList { get; set; }
        [JsonProperty(PropertyName = "DISTRIBUTION_POINT_NEW_LIST")]
        public Dictionary<string, SCCMDistributionPoint> DistributionPointNewList { get; set; }

        [JsonProperty(PropertyName = "ADVERTISEMENT_ID")]
        public string AdvertisementID { get; set; }
        [JsonProperty(PropertyName = "ADVERTISEMENT_NAME")]
        public string AdvertisementName { get; set; }
        [JsonProperty(PropertyName = "ADVERTISEMENT_INCLUDE_SUB")]
        public int AdvertisementIncludeSubCollection { get; set; }
        [JsonProperty(PropertyName = "ADVERTISEMENT_COLLECTION_ID")]
        public string AdvertisementCollectionID { get; set; }
        /// <summary>
        /// String-to-string map; it is null unless supplied.
        /// </summary>
        [JsonProperty(PropertyName = "ADVERTISEMENT_COLLECTION_LIST")]
        public Dictionary<string, string> AdvertisementCollectionList { get; set; }
        /// <summary>
        /// Both dates are plain DateTime, not nullable, so an absent START_DATE_TIME or
        /// END_DATE_TIME reads as DateTime.MinValue. NoExpire is a separate int.
        /// </summary>
        [JsonProperty(PropertyName = "START_DATE_TIME")]
        public DateTime StartDateTime { get; set; }
        [JsonProperty(PropertyName = "END_DATE_TIME")]
        public DateTime EndDateTime { get; set; }
        [JsonProperty(PropertyName = "NO_EXPIRE")]
        public int NoExpire { get; set; }
        /// <summary>
        /// The schedule is held as plain ints from RECURRENCE_PATTERN through NUMBER_OF_CUSTOM;
        /// nothing in this class checks their ranges or how they combine.
        /// </summary>
        [JsonProperty(PropertyName = "RECURRENCE_PATTERN")]
        public int RecurrencePattern { get; set; }
        [JsonProperty(PropertyName = "AS_SOON_AS_POSSIBLE")]
        public int AsSoonAsPossible { get; set; }
        [JsonProperty(PropertyName = "NUMBER_OF_WEEK")]
        public int NumberOfWeek { get; set; }
        [JsonProperty(PropertyName = "WEEK_DAY")]
        public int WeekDay { get; set; }
        [JsonProperty(PropertyName = "NUMBER_OF_MONTH")]
        public int NumberOfMonth { get; set; }
        [JsonProperty(PropertyName = "MONTHLY_SELECTION")]
        public int MonthlySelection { get; set; }
        [JsonProperty(PropertyName = "DAY_OF_MONTH")]
        public int DayOfMonth { get; set; }
        [JsonProperty(PropertyName = "NUMBER_OF_WEEKDAY")]
        public int NumberOfWeekDay { get; set; }
        [JsonProperty(PropertyName = "DAY_OF_WEEKDAY")]
        public int DayOfWeekDay { get; set; }
        [JsonProperty(PropertyName = "CUSTOM_SELECTION")]
        public int CustomSelection { get; set; }
        [JsonProperty(PropertyName = "NUMBER_OF_CUSTOM")]
        public int NumberOfCustom { get; set; }
        /// <summary>
        /// HasError is an int and ErrorMessage a string; this class sets neither.
        /// </summary>
        [JsonProperty(PropertyName = "HAS_ERROR")]
        public int HasError { get; set; }
        [JsonProperty(PropertyName = "ERROR_MESSAGE")]
        public string ErrorMessage { get; set; }
    }
}
