/*
 * Holds software metering settings as short on/off flags paired with day, time and count values,
 * bound to upper-case JSON keys. GetMetaData copies them into a DataItem under a second set of
 * names, and CreateEmpty gives all zeroes and an empty type string.
 */
using torsatra.Common.Model;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class MeteringCfg
    {
        [JsonProperty(PropertyName = "ID")]
        public int Id { get; set; }

        #region Installed Date
        /// <summary>
        /// The flags are shorts, so both the JSON and the metadata carry numbers rather than
        /// booleans.
        /// </summary>
        [JsonProperty(PropertyName = "USE_INSTALLED_DATA")]
        public short UseInstalledDate { get; set; }

        [JsonProperty(PropertyName = "INSTALL_DATE_DAY")]
        public int InstallDateDay { get; set; }
        #endregion

        #region Recently Ran
        [JsonProperty(PropertyName = "USE_RECENTLY_RUN")]
        public short UseRecentlyRun { get; set; }

        [JsonProperty(PropertyName = "RECENTLY_USE_DAY")]
        public int RecentlyUseDay { get; set; }
        #endregion

        #region Software Metering
        [JsonProperty(PropertyName = "USE_SOFTWARE_DATA")]
        public short UseSoftwareData { get; set; }

        [JsonProperty(PropertyName = "SOFTWARE_DATA_TYPE")]
        public string SoftwareDataType { get; set; }
        #endregion

        #region Minimum time used
        /// <summary>
        /// TimeMin, TimeMonth, CountTime and CountMonth have no flag of their own and are copied to
        /// the metadata under the same names as their JSON keys.
        /// </summary>
        [JsonProperty(PropertyName = "TIME_MIN")]
        public int TimeMin { get; set; }
        #endregion

        #region Month Time used
        [JsonProperty(PropertyName = "TIME_MONTH")]
        public int TimeMonth { get; set; }
        #endregion

        #region Usage count
        [JsonProperty(PropertyName = "COUNT_TIME")]
        public int CountTime { get; set; }

        [JsonProperty(PropertyName = "COUNT_MONTH")]
        public int CountMonth { get; set; }
        #endregion

        /// <summary>
        /// An Empty Configuration Value
        /// </summary>
        /// <returns></returns>
        public static MeteringCfg CreateEmpty()
        {
            return new MeteringCfg()
            {
                Id = 0,

                UseInstalledDate = 0,
                InstallDateDay = 0,

                UseRecentlyRun = 0,
                RecentlyUseDay = 0,

                UseSoftwareData = 0,
                SoftwareDataType = "",

                TimeMin = 0,

                TimeMonth = 0,

                CountTime = 0,

                CountMonth = 0
            };
        }


        /// <summary>
        /// The metadata keys differ from the JSON keys. For example, InstallDateDay is
        /// INSTALL_DATE_DAY in JSON but INSTALLED_DAYS here, and UseSoftwareData becomes
        /// USE_SOFTWARE_METERING, so renaming one side does not rename the other. Id is not copied.
        /// </summary>
        public DataItem GetMetaData(){
            DataItem metaData = new DataItem();

            metaData.SetData("USE_INSTALLED_DATE", UseInstalledDate);
            metaData.SetData("INSTALLED_DAYS", InstallDateDay);
            metaData.SetData("USE_RECENTLY_RUN", UseRecentlyRun);
            metaData.SetData("RECENTLY_USE_DAYS", RecentlyUseDay);
            metaData.SetData("USE_SOFTWARE_METERING", UseSoftwareData);
            metaData.SetData("SOFTWARE_METERING_TYPE", SoftwareDataType);
            metaData.SetData("TIME_MIN", TimeMin);
            metaData.SetData("TIME_MONTH", TimeMonth);
            metaData.SetData("COUNT_TIME", CountTime);
            metaData.SetData("COUNT_MONTH", CountMonth);
            return metaData;
        }
    }
}
