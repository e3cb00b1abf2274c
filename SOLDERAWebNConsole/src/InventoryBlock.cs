/*
 * Plain data holders with public auto-properties and no logic. InventoryBlock gathers one job's
 * schedule, status, activity, statistics and link fields, InventorySource describes one of its
 * sources, and Activity is one timed message. The classes never create their lists, so sourceList
 * and activitys stay null until a caller assigns them.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SOLDERA.Web.NConsole
{
    public class InventoryBlock
    {
        public int JobId { get; set; }
        public string JobName { get; set; }
        public string JobType { get; set; }
        public string InventoryName { get; set; }
        public string Status { get; set; }
        public string ProcessData { get; set; }
        /// <summary>
        /// Null unless assigned; code reading it has to allow for that.
        /// </summary>
        public List<InventorySource> sourceList { get; set; }
        public bool IsOneTimeNorm { get; set; }
        public string NextScheduleTime { get; set; }
        public string ScheduleType { get; set; }
        public int TimeSpan { get; set; }
        public string TimeUnit { get; set; }
        public string SimpleSchDesc { get; set; }
        public string AdSchDesc { get; set; }
        public string JsonSchedule { get; set; }
        public string LastInfo { get; set; }
        /// <summary>
        /// Same as sourceList: no list exists until one is assigned.
        /// </summary>
        public List<Activity> activitys { get; set; }
        public int InvId { get; set; }
        public string ExtractionTime { get; set; }
        public string InputData { get; set; }
        public string OutputData { get; set; }
        public string MfgRatio { get; set; }
        public string SwRatio { get; set; }
        public string HwRatio { get; set; }
        public string DistManufacturer { get; set; }
        public string DistSoftware { get; set; }
        public string DistHardware { get; set; }
        /// <summary>
        /// The coverage values are whole numbers, while the ratios above are kept as text.
        /// </summary>
        public int SoftCove { get; set; }
        public int Tier1Cove { get; set; }
        public int Tier2Cove { get; set; }
        public DateTime CreateTime { get; set; }
        public string AnalyzeUrl { get; set; }
        public string SSRSUrl { get; set; }
        public string DownCsv { get; set; }
        public string DownExcel { get; set; }
    }

    public class InventorySource
    {
        public int SourceId { get; set; }
        /// <summary>
        /// Stored as an int, so it can hold more than two values.
        /// </summary>
        public int IsParentSource { get; set; }
        public int Prioirty { get; set; }
        public string SourceName { get; set; }
        public string SourceType { get; set; }
        public string SourceDesc { get; set; }
    }

    public class Activity
    {
        /// <summary>
        /// Time is kept as text, so nothing here orders or parses activities by time.
        /// </summary>
        public string Time { get; set; }
        public string Message { get; set; }
    }
}
