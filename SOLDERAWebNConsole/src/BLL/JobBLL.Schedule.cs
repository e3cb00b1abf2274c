using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using torsatra.Common.Const;
using torsatra.Common.DTO.Jober.Schedule;
using torsatra.Common.Util;

namespace SOLDERA.Web.BLL.BLL
{
    /// <summary>
    /// The processes' schedules: the service stores them; their rules, next run times and
    /// descriptions are worked out here.
    /// A simple schedule runs every TIME_SPAN TIME_UNITs (HOURS, DAYS, WEEKS, MONTHS), counted from
    /// the later of its last run and its last change, not before its START_DATE/START_TIME.
    /// A custom schedule starts on START_DATE at START_TIME and runs every REC_NUM (1 when empty)
    /// weeks on the WEEK_GROUP days ("0" Sunday to "6" Saturday, comma separated), or every REC_NUM
    /// months on day ON_DAY (the month's last day when it is shorter), on its LASTDAY, or on the
    /// WEEK_INDEX ("1" to "4", "-1" last) WEEK_DAY of the month.
    /// </summary>
    public static partial class JobBLL
    {
        private static readonly string[] DateFormats = { "yyyy-MM-dd", "yyyy/MM/dd", "M/d/yyyy" };
        private static readonly string[] TimeFormats = { "H:mm", "HH:mm", "H:mm:ss", "HH:mm:ss" };

        #region Stored schedules

        /// <summary>
        /// The stored schedule, or null.
        /// </summary>
        public static JobSchedule GetJobSchedule(int schId)
        {
            return ServiceLocator.Instance.JobService.GetJobSchedule(schId);
        }

        public static List<JobSchedule> FindJobScheduleList()
        {
            return ServiceLocator.Instance.JobService.FindJobScheduleList();
        }

        /// <summary>
        /// Checks the schedule (ArgumentException naming the fault when it is not valid), writes its
        /// description into the rule, and stores it with the update time now.
        /// </summary>
        public static void UpdateSchedule(JobSchedule jobSchedule)
        {
            NormalizeSchedule rule = CheckSchedule(jobSchedule);
            rule.SchType = jobSchedule.SchType;
            rule.Descript = GetAdvScheduleDesc(rule);
            jobSchedule.NSchedule = CommonUtil.JsonSerializer(rule);
            jobSchedule.IsEnable = jobSchedule.IsEnable != 0 ? ConstMgr.Schedule.ENABLE_SCH_Y : ConstMgr.Schedule.ENABLE_SCH_N;
            jobSchedule.UpdateTime = DateTime.Now;
            ServiceLocator.Instance.JobService.UpdateSchedule(jobSchedule);
        }

        /// <summary>
        /// Turns the schedule on or off; a simple schedule counts its next run from now on.
        /// </summary>
        public static void EnableSchedule(int schId, bool isEnable)
        {
            ServiceLocator.Instance.JobService.EnableSchedule(schId, isEnable);
        }

        #endregion

        #region Next run times

        /// <summary>
        /// When the schedule runs next: a simple one counted from its last run or change (the later),
        /// a custom one the first of its times after now (and after its last run). Throws
        /// ArgumentException for a schedule that is not valid.
        /// </summary>
        public static DateTime GetNextRunTime(JobSchedule jobSchedule)
        {
            NormalizeSchedule rule = CheckSchedule(jobSchedule);
            if (jobSchedule.SchType == ConstMgr.Schedule.SCH_TYPE_SIMPLE)
            {
                DateTime from = jobSchedule.LastRunTime > jobSchedule.UpdateTime ? jobSchedule.LastRunTime : jobSchedule.UpdateTime;
                return GetNextRunTimeSimple(rule, from == DateTime.MinValue ? DateTime.Now : from);
            }
            DateTime after = jobSchedule.LastRunTime > DateTime.Now ? jobSchedule.LastRunTime : DateTime.Now;
            return GetNextRunTimeCustom(rule, after);
        }

        /// <summary>
        /// TIME_SPAN TIME_UNITs after the given time, or the rule's start when that is later.
        /// </summary>
        public static DateTime GetNextRunTimeSimple(NormalizeSchedule normSchedule, DateTime from)
        {
            CheckSimpleRule(normSchedule);
            DateTime next;
            switch (normSchedule.TimeUnit)
            {
                case ConstMgr.Schedule.TIME_UNIT_HOURS:
                    next = from.AddHours(normSchedule.TimeSpan);
                    break;
                case ConstMgr.Schedule.TIME_UNIT_WEEKS:
                    next = from.AddDays(7 * normSchedule.TimeSpan);
                    break;
                case ConstMgr.Schedule.TIME_UNIT_MONTHS:
                    next = from.AddMonths(normSchedule.TimeSpan);
                    break;
                default:
                    next = from.AddDays(normSchedule.TimeSpan);
                    break;
            }
            DateTime? start = GetStart(normSchedule);
            return start.HasValue && start.Value > next ? start.Value : next;
        }

        /// <summary>
        /// The first time of a (checked) custom rule that is later than after and not before its start.
        /// </summary>
        private static DateTime GetNextRunTimeCustom(NormalizeSchedule rule, DateTime after)
        {
            DateTime start = GetStart(rule).Value;
            int every = GetRecurrence(rule);
            DateTime first = (after > start ? after : start).Date;
            if (rule.CustomType == ConstMgr.Schedule.CUSTOM_TYPE_WEEKLY)
            {
                List<DayOfWeek> days = GetWeekGroup(rule).Select(d => (DayOfWeek)int.Parse(d)).ToList();
                DateTime startWeek = start.Date.AddDays(-(int)start.DayOfWeek);
                for (int i = 0; i <= 7 * (every + 1); i++)
                {
                    DateTime day = first.AddDays(i);
                    DateTime time = day + start.TimeOfDay;
                    int week = (day.AddDays(-(int)day.DayOfWeek) - startWeek).Days / 7;
                    if (time > after && time >= start && week % every == 0 && days.Contains(day.DayOfWeek))
                    {
                        return time;
                    }
                }
            }
            else
            {
                DateTime startMonth = new DateTime(start.Year, start.Month, 1);
                DateTime month = new DateTime(first.Year, first.Month, 1);
                for (int i = 0; i <= 2 * (every + 1); i++, month = month.AddMonths(1))
                {
                    int months = (month.Year - startMonth.Year) * 12 + month.Month - startMonth.Month;
                    DateTime time = month.AddDays(GetDayOfMonth(rule, month) - 1) + start.TimeOfDay;
                    if (months % every == 0 && time > after && time >= start)
                    {
                        return time;
                    }
                }
            }
            throw new ArgumentException("The schedule never runs.");
        }

        /// <summary>
        /// The day of the given month that a monthly rule runs on.
        /// </summary>
        private static int GetDayOfMonth(NormalizeSchedule rule, DateTime month)
        {
            int lastDay = DateTime.DaysInMonth(month.Year, month.Month);
            switch (rule.MonthPattern)
            {
                case ConstMgr.Schedule.MONTH_PATTERN_ONDAY:
                    return Math.Min(rule.OnDayNum, lastDay);
                case ConstMgr.Schedule.MONTH_PATTERN_LASTDAY:
                    return lastDay;
                default:
                    int weekDay = int.Parse(rule.WeekDay);
                    if (rule.WeekIndex == ConstMgr.Schedule.WEEK_INDEX_LAST)
                    {
                        int last = (int)new DateTime(month.Year, month.Month, lastDay).DayOfWeek;
                        return lastDay - (last - weekDay + 7) % 7;
                    }
                    int firstDay = 1 + (weekDay - (int)month.DayOfWeek + 7) % 7;
                    return firstDay + 7 * (int.Parse(rule.WeekIndex) - 1);
            }
        }

        #endregion

        #region Descriptions

        /// <summary>
        /// The schedule in words, e.g. "Every 2 weeks on Monday, Friday at 08:30, starting 2030-01-01"
        /// or "Every 30 days". Never throws: fields that are not valid are shown as they are.
        /// </summary>
        public static string GetAdvScheduleDesc(NormalizeSchedule normSchedule)
        {
            if (normSchedule == null)
            {
                return "";
            }
            string starting = string.IsNullOrEmpty(normSchedule.StartDate) ? ""
                : ", starting " + (normSchedule.StartDate + " " + normSchedule.StartTime).Trim();
            if (normSchedule.SchType != ConstMgr.Schedule.SCH_TYPE_CUSTOM)
            {
                return string.Format("Every {0} {1}{2}", normSchedule.TimeSpan, (normSchedule.TimeUnit ?? "").ToLowerInvariant(), starting);
            }
            string pattern = GetMonthAndWeekDescription(normSchedule);
            if (pattern.Length > 0)
            {
                pattern = char.ToUpperInvariant(pattern[0]) + pattern.Substring(1);
            }
            string at = string.IsNullOrEmpty(normSchedule.StartTime) ? "" : " at " + normSchedule.StartTime;
            string from = string.IsNullOrEmpty(normSchedule.StartDate) ? "" : ", starting " + normSchedule.StartDate;
            return pattern + at + from;
        }

        /// <summary>
        /// The week or month pattern of a custom schedule, e.g. "every 2 weeks on Monday, Friday",
        /// "on day 15 of every month", "on the last day of every 3 months", "on the Second Tuesday of
        /// every month"; "" for other schedules.
        /// </summary>
        public static string GetMonthAndWeekDescription(NormalizeSchedule normSchedule)
        {
            if (normSchedule == null)
            {
                return "";
            }
            ConstMgr.Schedule labels = ConstMgr.Schedule.Instance;
            int every = CommonUtil.GetObjTranNull<int>(normSchedule.RecNum);
            every = every < 1 ? 1 : every;
            switch (normSchedule.CustomType)
            {
                case ConstMgr.Schedule.CUSTOM_TYPE_WEEKLY:
                    string days = string.Join(", ", GetWeekGroup(normSchedule).Select(d => labels.ValueOfKey(ConstMgr.Schedule.AS_WEEK_DAY, d)));
                    return (every == 1 ? "every week" : "every " + every + " weeks") + " on " + days;
                case ConstMgr.Schedule.CUSTOM_TYPE_MONTHLY:
                    string months = every == 1 ? "every month" : "every " + every + " months";
                    switch (normSchedule.MonthPattern)
                    {
                        case ConstMgr.Schedule.MONTH_PATTERN_ONDAY:
                            return "on day " + normSchedule.OnDayNum + " of " + months;
                        case ConstMgr.Schedule.MONTH_PATTERN_LASTDAY:
                            return "on the last day of " + months;
                        default:
                            return string.Format("on the {0} {1} of {2}", labels.ValueOfKey(ConstMgr.Schedule.AS_WEEK_INDEX, normSchedule.WeekIndex),
                                labels.ValueOfKey(ConstMgr.Schedule.AS_WEEK_DAY, normSchedule.WeekDay), months);
                    }
                default:
                    return "";
            }
        }

        #endregion

        #region Checks

        /// <summary>
        /// The schedule's rule, when the schedule is valid; else ArgumentException naming the fault.
        /// </summary>
        private static NormalizeSchedule CheckSchedule(JobSchedule jobSchedule)
        {
            if (jobSchedule == null)
            {
                throw new ArgumentNullException("jobSchedule");
            }
            if (jobSchedule.SchType != ConstMgr.Schedule.SCH_TYPE_SIMPLE && jobSchedule.SchType != ConstMgr.Schedule.SCH_TYPE_CUSTOM)
            {
                throw new ArgumentException(string.Format("Unknown schedule type [{0}].", jobSchedule.SchType));
            }
            NormalizeSchedule rule;
            try
            {
                rule = CommonUtil.JsonDeserialize<NormalizeSchedule>(jobSchedule.NSchedule);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                throw new ArgumentException("The schedule's rule is not valid JSON.");
            }
            if (rule == null)
            {
                throw new ArgumentException("The schedule has no rule.");
            }
            if (!string.IsNullOrEmpty(rule.SchType) && rule.SchType != jobSchedule.SchType)
            {
                throw new ArgumentException(string.Format("The schedule type [{0}] differs from its rule's type [{1}].", jobSchedule.SchType, rule.SchType));
            }
            // Every rule keeps valid simple fields: the console shows the simple next time of each.
            CheckSimpleRule(rule);
            if (jobSchedule.SchType == ConstMgr.Schedule.SCH_TYPE_CUSTOM)
            {
                CheckCustomRule(rule);
            }
            return rule;
        }

        private static void CheckSimpleRule(NormalizeSchedule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("normSchedule");
            }
            string[] units = { ConstMgr.Schedule.TIME_UNIT_HOURS, ConstMgr.Schedule.TIME_UNIT_DAYS, ConstMgr.Schedule.TIME_UNIT_WEEKS, ConstMgr.Schedule.TIME_UNIT_MONTHS };
            if (!units.Contains(rule.TimeUnit))
            {
                throw new ArgumentException(string.Format("Unknown time unit [{0}].", rule.TimeUnit));
            }
            if (rule.TimeSpan < 1)
            {
                throw new ArgumentException("The time span must be at least 1.");
            }
            GetStart(rule);
        }

        private static void CheckCustomRule(NormalizeSchedule rule)
        {
            if (string.IsNullOrEmpty(rule.StartDate))
            {
                throw new ArgumentException("A custom schedule needs a start date.");
            }
            GetRecurrence(rule);
            switch (rule.CustomType)
            {
                case ConstMgr.Schedule.CUSTOM_TYPE_WEEKLY:
                    if (GetWeekGroup(rule).Count == 0)
                    {
                        throw new ArgumentException("A weekly schedule needs at least one week day.");
                    }
                    GetWeekGroup(rule).ForEach(CheckWeekDay);
                    break;
                case ConstMgr.Schedule.CUSTOM_TYPE_MONTHLY:
                    switch (rule.MonthPattern)
                    {
                        case ConstMgr.Schedule.MONTH_PATTERN_ONDAY:
                            if (rule.OnDayNum < 1 || rule.OnDayNum > 31)
                            {
                                throw new ArgumentException("The day of the month must be from 1 to 31.");
                            }
                            break;
                        case ConstMgr.Schedule.MONTH_PATTERN_LASTDAY:
                            break;
                        case ConstMgr.Schedule.MONTH_PATTERN_WEEKDAY:
                            if (!ConstMgr.Schedule.Instance.MaskKeysByAsKey(ConstMgr.Schedule.AS_WEEK_INDEX).Contains(rule.WeekIndex))
                            {
                                throw new ArgumentException(string.Format("Unknown week of the month [{0}].", rule.WeekIndex));
                            }
                            CheckWeekDay(rule.WeekDay);
                            break;
                        default:
                            throw new ArgumentException(string.Format("Unknown month pattern [{0}].", rule.MonthPattern));
                    }
                    break;
                default:
                    throw new ArgumentException(string.Format("Unknown custom schedule type [{0}].", rule.CustomType));
            }
        }

        private static void CheckWeekDay(string day)
        {
            if (!ConstMgr.Schedule.Instance.MaskKeysByAsKey(ConstMgr.Schedule.AS_WEEK_DAY).Contains(day))
            {
                throw new ArgumentException(string.Format("Unknown week day [{0}].", day));
            }
        }

        /// <summary>
        /// START_DATE at START_TIME (midnight when it has none); null without a start date.
        /// </summary>
        private static DateTime? GetStart(NormalizeSchedule rule)
        {
            DateTime date;
            DateTime time = DateTime.MinValue;
            if (!string.IsNullOrEmpty(rule.StartTime)
                && !DateTime.TryParseExact(rule.StartTime.Trim(), TimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out time))
            {
                throw new ArgumentException(string.Format("The start time [{0}] is not a time (HH:mm).", rule.StartTime));
            }
            if (string.IsNullOrEmpty(rule.StartDate))
            {
                return null;
            }
            if (!DateTime.TryParseExact(rule.StartDate.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                throw new ArgumentException(string.Format("The start date [{0}] is not a date (yyyy-MM-dd).", rule.StartDate));
            }
            return date.Date + time.TimeOfDay;
        }

        /// <summary>
        /// REC_NUM: every how many weeks or months a custom schedule runs (1 to 99; 1 when empty).
        /// </summary>
        private static int GetRecurrence(NormalizeSchedule rule)
        {
            int every;
            if (string.IsNullOrEmpty(rule.RecNum))
            {
                return 1;
            }
            if (!int.TryParse(rule.RecNum.Trim(), out every) || every < 1 || every > 99)
            {
                throw new ArgumentException(string.Format("The recurrence [{0}] must be a whole number from 1 to 99.", rule.RecNum));
            }
            return every;
        }

        private static List<string> GetWeekGroup(NormalizeSchedule rule)
        {
            return (rule.WeekGroup ?? "").Split(',').Select(d => d.Trim()).Where(d => d.Length > 0).Distinct().ToList();
        }

        #endregion
    }
}
