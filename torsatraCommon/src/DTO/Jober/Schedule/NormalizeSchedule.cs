/*
 * Holds the timing settings of a schedule under upper-case JSON keys, and JobSchedule stores it as
 * serialized text in NSchedule. Nearly every field is a string, including dates, times and week
 * values, so any date or time parsing is left to the code that reads the schedule. Only TimeSpan
 * and OnDayNum are integers.
 */
using System;
using Newtonsoft.Json;

namespace torsatra.Common.DTO.Jober.Schedule
{
    [Serializable]
    public class NormalizeSchedule
    {
        [JsonProperty(PropertyName = "TIME_UNIT")]
        public string TimeUnit { get; set; }
        /// <summary>
        /// Inside this class the simple name TimeSpan refers to this property, so code here that
        /// needs System.TimeSpan must qualify it.
        /// </summary>
        [JsonProperty(PropertyName = "TIME_SPAN")]
        public int TimeSpan { get; set; }
        [JsonProperty(PropertyName = "START_DATE")]
        public string StartDate { get; set; }
        [JsonProperty(PropertyName = "START_TIME")]
        public string StartTime { get; set; }
        [JsonProperty(PropertyName = "REC_NUM")]
        public string RecNum { get; set; }

        [JsonProperty(PropertyName = "SCH_TYPE")]
        public string SchType { get; set; }
        [JsonProperty(PropertyName = "CUSTOM_TYPE")]
        public string CustomType { get; set; }
        [JsonProperty(PropertyName = "MONTH_PATTERN")]
        public string MonthPattern { get; set; }
        [JsonProperty(PropertyName = "WEEK_INDEX")]
        public string WeekIndex { get; set; }
        [JsonProperty(PropertyName = "WEEK_DAY")]
        public string WeekDay { get; set; }
        [JsonProperty(PropertyName = "ON_DAY")]
        public int OnDayNum { get; set; }
        [JsonProperty(PropertyName = "WEEK_GROUP")]
        public string WeekGroup { get; set; }

        [JsonProperty(PropertyName = "DESCRIPT")]
        public string Descript { get; set; }

        /// <summary>
        /// The default is a SIMPLE schedule with TimeUnit DAYS and a span of 30, every other text
        /// field empty rather than null, and OnDayNum 0.
        /// </summary>
        public static NormalizeSchedule CreateEmpty()
        {
            return new NormalizeSchedule()
            {
                TimeUnit = "DAYS",
                TimeSpan = 30,
                StartDate = "",
                StartTime = "",
                RecNum = "",
                SchType = "SIMPLE",
                MonthPattern = "",
                WeekIndex = "",
                WeekDay = "",
                WeekGroup = "",
                OnDayNum = 0,
                CustomType = "",
                Descript = "",
            };
        }
    }
}
