/*
 * Tests running, cancelling, scheduling and the statistics and result pages through the services
 * and pages of a signed-in Site. Call keeps the status and unwraps an XML answer only on success,
 * so refusals keep their raw message; Ok also asserts success. NewProcess gives each test a fresh
 * normalize process, and Schedule wraps a rule as JSON text inside a schedule record. Some tests
 * read or write the service's data folder directly: StoredStatus reads JobProcess.json, and the
 * statistics and result tests place files there for random inventory ids.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SOLDERA.Tests.Console
{
    /// <summary>
    /// Runs, schedules, activity and statistics (CommonService, ScheduleService, Process/Stats, Process/Rpt).
    /// </summary>
    public class RunTests
    {
        /// <summary>
        /// A custom weekly rule: REC_NUM 2 means every second week, WEEK_GROUP 1,5 lists the days,
        /// and the tests expect Monday and Friday in its description.
        /// </summary>
        private const string Weekly = "{\"TIME_UNIT\":\"DAYS\",\"TIME_SPAN\":30,\"START_DATE\":\"2030-01-01\",\"START_TIME\":\"08:30\",\"REC_NUM\":\"2\",\"SCH_TYPE\":\"CUSTOM\",\"CUSTOM_TYPE\":\"SCH_WEEKLY\",\"WEEK_GROUP\":\"1,5\"}";

        /// <summary>The answer of an ASMX method called by HTTP POST: its status and the text of its result.</summary>
        private static Tuple<HttpStatusCode, string> Call(Site site, string service, string method, params string[] form)
        {
            var response = site.Post("Services/" + service + ".asmx/" + method, form);
            string body = Site.Text(response);
            // Only a successful XML answer is unwrapped. An error body is returned as sent, so
            // tests can search it for the message.
            if (response.StatusCode == HttpStatusCode.OK && body.StartsWith("<?xml"))
            {
                body = XDocument.Parse(body).Root.Value;
            }
            return Tuple.Create(response.StatusCode, body);
        }

        private static string Ok(Site site, string service, string method, params string[] form)
        {
            var answer = Call(site, service, method, form);
            Assert.True(answer.Item1 == HttpStatusCode.OK, method + ": " + answer.Item2);
            return answer.Item2;
        }

        /// <summary>A new normalize process made through NormalizeService.asmx; its id (also its schedule's).</summary>
        private static int NewProcess(Site site)
        {
            JObject process = JObject.Parse(Ok(site, "NormalizeService", "CreateNewNormalizeProcess"));
            process["JOB_NAME"] = "Run " + Guid.NewGuid().ToString("N").Substring(0, 8);
            return int.Parse(Ok(site, "NormalizeService", "AddNormalizeProcess", "jsonString", process.ToString()));
        }

        /// <summary>
        /// The process file is read directly rather than through a service. First throws when the
        /// id is missing.
        /// </summary>
        private static string StoredStatus(int jobId)
        {
            return (string)JArray.Parse(Site.ServiceFile("JobProcess.json")).First(p => (int)p["JOB_ID"] == jobId)["STATUS"];
        }

        /// <summary>
        /// The rule becomes a string field inside the schedule, so it is serialized twice. The
        /// default last-run and update times are the text of DateTime.MinValue.
        /// </summary>
        private static string Schedule(int schId, string type, string rule, string lastRun = "0001-01-01T00:00:00", string update = "0001-01-01T00:00:00")
        {
            return JsonConvert.SerializeObject(new { SCH_ID = schId, IS_ENABLE = 1, SCH_TYPE = type, SCH_JSON_DATA = rule, LAST_RUN_TIME = lastRun, UPDATE_TIME = update });
        }

        [Fact]
        public void ARunRequestIsRecordedAndCancelled()
        {
            using (Site site = new Site().SignIn())
            {
                int jobId = NewProcess(site);
                // A started run answers with a positive run id.
                Assert.True(int.Parse(Ok(site, "CommonService", "AddRunProcessIMD", "jobId", jobId.ToString())) > 0);
                Assert.Equal("RUNNING", StoredStatus(jobId));
                // A process that still runs is not started twice.
                Assert.Equal("0", Ok(site, "CommonService", "AddRunProcessIMD", "jobId", jobId.ToString()));

                // The cancel answers 1 when a run was cancelled.
                Assert.Equal("1", Ok(site, "CommonService", "CancelProcessIMD", "jobId", jobId.ToString()));
                Assert.Equal("CANCEL", StoredStatus(jobId));
                // Nothing left to cancel.
                Assert.Equal("0", Ok(site, "CommonService", "CancelProcessIMD", "jobId", jobId.ToString()));
            }
        }

        [Fact]
        public void TheActivityListShowsTheRunWithItsLog()
        {
            using (Site site = new Site().SignIn())
            {
                int jobId = NewProcess(site);
                int runId = int.Parse(Ok(site, "CommonService", "AddRunProcessIMD", "jobId", jobId.ToString()));
                Ok(site, "CommonService", "CancelProcessIMD", "jobId", jobId.ToString());

                // The run is found by comparing ids as strings among the latest 20 activities.
                JToken run = JArray.Parse(Ok(site, "CommonService", "FindJsonActivityList", "limit", "20"))
                    .First(r => (string)r["ID"] == runId.ToString());
                Assert.Equal(jobId.ToString(), (string)run["JOB_ID"]);
                Assert.Equal("CANCEL", (string)run["STATUS"]);
                // The cancelled run is listed with the step the test expects, "Check License".
                Assert.Equal("Check License", (string)run["STEP_NAME"]);

                // The flow log is read for the run id and holds only the two messages, in order.
                var log = JArray.Parse(Ok(site, "CommonService", "FindJsonFlowLog", "nodeId", runId.ToString())).Select(l => (string)l["log"]);
                Assert.Equal(new[] { "Run requested.", "Run cancelled by request." }, log);
            }
        }

        [Fact]
        public void TheHomePageListsTheProcessesWithTheirSchedules()
        {
            using (Site site = new Site().SignIn())
            {
                // A catalog process is added so the home page shows its catalog block.
                Ok(site, "CommonService", "AddCatalogProcess");
                int first = NewProcess(site), second = NewProcess(site);
                // Only the second process gets a schedule; both processes must still be listed.
                Ok(site, "ScheduleService", "UpdateSchedule", "jobSchedule", Schedule(second, "CUSTOM", Weekly));

                string html = Site.Text(site.Get("Admin.aspx"));
                Assert.Contains("id=\"block-" + first + "\"", html);
                Assert.Contains("id=\"block-" + second + "\"", html);
                // A CUSTOM schedule is shown as AdvancedSchedule, with the description made from
                // its rule.
                Assert.Contains("<span class=\"schType\">AdvancedSchedule</span>", html);
                Assert.Contains("Every 2 weeks on Monday, Friday at 08:30, starting 2030-01-01", html);
                Assert.Contains("id=\"catalog\"", html);
            }
        }

        [Theory]
        // Every 2 weeks from the week of Tuesday 2030-01-01: Monday 12-31 is before the start, Friday comes first.
        [InlineData("\"START_DATE\":\"2030-01-01\",\"CUSTOM_TYPE\":\"SCH_WEEKLY\",\"REC_NUM\":\"2\",\"WEEK_GROUP\":\"1,5\"", "2030-01-04 08:30", "Every 2 weeks on Monday, Friday at 08:30, starting 2030-01-01")]
        // Monday 01-07 is in week 1, which a schedule of every 2 weeks skips.
        [InlineData("\"START_DATE\":\"2030-01-01\",\"CUSTOM_TYPE\":\"SCH_WEEKLY\",\"REC_NUM\":\"2\",\"WEEK_GROUP\":\"1\"", "2030-01-14 08:30", "Every 2 weeks on Monday at 08:30, starting 2030-01-01")]
        [InlineData("\"START_DATE\":\"2030-01-01\",\"CUSTOM_TYPE\":\"SCH_MONTHLY\",\"MONTH_PATTERN\":\"WEEKDAY\",\"WEEK_INDEX\":\"2\",\"WEEK_DAY\":\"2\"", "2030-01-08 08:30", "On the Second Tuesday of every month at 08:30, starting 2030-01-01")]
        [InlineData("\"START_DATE\":\"2030-01-01\",\"CUSTOM_TYPE\":\"SCH_MONTHLY\",\"MONTH_PATTERN\":\"WEEKDAY\",\"WEEK_INDEX\":\"-1\",\"WEEK_DAY\":\"5\"", "2030-01-25 08:30", "On the Last Friday of every month at 08:30, starting 2030-01-01")]
        // Day 31 of a shorter month is its last day.
        [InlineData("\"START_DATE\":\"2030-02-01\",\"CUSTOM_TYPE\":\"SCH_MONTHLY\",\"REC_NUM\":\"3\",\"MONTH_PATTERN\":\"ONDAY\",\"ON_DAY\":31", "2030-02-28 08:30", "On day 31 of every 3 months at 08:30, starting 2030-02-01")]
        public void ACustomScheduleGivesItsNextRunTimeAndDescription(string fields, string next, string description)
        {
            // The shared fields give every case the 08:30 start time, and each case adds its own
            // start date and pattern.
            string rule = "{\"TIME_UNIT\":\"DAYS\",\"TIME_SPAN\":30,\"START_TIME\":\"08:30\",\"SCH_TYPE\":\"CUSTOM\"," + fields + "}";
            using (Site site = new Site().SignIn())
            {
                // Schedule id 1 is used without making a process; only the computed time and
                // description are checked.
                string schedule = Schedule(1, "CUSTOM", rule);
                string time = Ok(site, "ScheduleService", "GetNextRunTime", "jsonJobSchedule", schedule);
                // Both times are parsed with the invariant culture, so the text format of the
                // answer doesn't matter, only the moment.
                Assert.Equal(DateTime.Parse(next, CultureInfo.InvariantCulture), DateTime.Parse(time, CultureInfo.InvariantCulture));
                Assert.Equal(description, Ok(site, "ScheduleService", "GetAdvScheduleDesc", "jsonJobSchedule", schedule));
            }
        }

        [Theory]
        // From the later of last run and change; not before the start.
        [InlineData("HOURS", 6, "", "2030-01-01T10:00:00", "2029-12-01T00:00:00", "2030-01-01 16:00")]
        [InlineData("MONTHS", 1, "", "2029-11-01T00:00:00", "2030-01-31T09:00:00", "2030-02-28 09:00")]
        [InlineData("DAYS", 1, "2031-05-05", "2030-01-01T10:00:00", "2029-12-01T00:00:00", "2031-05-05 00:00")]
        public void ASimpleScheduleCountsFromItsLastRunOrChange(string unit, int span, string start, string lastRun, string update, string next)
        {
            // A simple rule with an empty START_DATE has no start limit. With a 10:00 last run
            // later than the change, 6 hours gives 16:00 the same day.
            string rule = JsonConvert.SerializeObject(new { TIME_UNIT = unit, TIME_SPAN = span, START_DATE = start, SCH_TYPE = "SIMPLE" });
            using (Site site = new Site().SignIn())
            {
                // In the MONTHS case the change at 09:00 on a month's 31st is later than the last
                // run. One month on falls in a 28-day month, so its last day at 09:00 is expected.
                // In the DAYS case the start date lies after one day from the last run, so the
                // start at 00:00 wins.
                string text = Ok(site, "ScheduleService", "GetSimpleScheduleDesc", "jsonJobSchedule", Schedule(1, "SIMPLE", rule, lastRun, update));
                Assert.StartsWith("Next scheduled time: ", text);
                // 21 is the length of "Next scheduled time: ", so the rest is the time.
                Assert.Equal(DateTime.Parse(next, CultureInfo.InvariantCulture), DateTime.Parse(text.Substring(21), CultureInfo.InvariantCulture));
            }
        }

        [Theory]
        [InlineData("{\"TIME_UNIT\":\"DAYS\",\"TIME_SPAN\":30,\"START_DATE\":\"2030-01-01\",\"SCH_TYPE\":\"CUSTOM\",\"CUSTOM_TYPE\":\"SCH_WEEKLY\",\"WEEK_GROUP\":\"\"}", "A weekly schedule needs at least one week day.")]
        [InlineData("{\"TIME_UNIT\":\"DAYS\",\"TIME_SPAN\":30,\"SCH_TYPE\":\"CUSTOM\",\"CUSTOM_TYPE\":\"SCH_WEEKLY\",\"WEEK_GROUP\":\"1\"}", "A custom schedule needs a start date.")]
        [InlineData("{\"TIME_UNIT\":\"DAYS\",\"TIME_SPAN\":30,\"START_DATE\":\"2030-01-01\",\"SCH_TYPE\":\"CUSTOM\",\"CUSTOM_TYPE\":\"SCH_MONTHLY\",\"MONTH_PATTERN\":\"ONDAY\",\"ON_DAY\":32}", "The day of the month must be from 1 to 31.")]
        [InlineData("{\"TIME_UNIT\":\"YEARS\",\"TIME_SPAN\":1,\"SCH_TYPE\":\"SIMPLE\"}", "Unknown time unit [YEARS].")]
        public void AnInvalidScheduleIsRefusedAndNotStored(string rule, string message)
        {
            using (Site site = new Site().SignIn())
            {
                int schId = NewProcess(site);
                // The type is CUSTOM when the rule names it, and SIMPLE otherwise.
                string type = rule.Contains("CUSTOM") ? "CUSTOM" : "SIMPLE";
                var answer = Call(site, "ScheduleService", "UpdateSchedule", "jobSchedule", Schedule(schId, type, rule));
                // A refused schedule answers with status 500, and the message is in its body.
                // GetNextRunTime gives the same message for the same rule.
                Assert.Equal(HttpStatusCode.InternalServerError, answer.Item1);
                Assert.Contains(message, answer.Item2);
                Assert.Contains(message, Call(site, "ScheduleService", "GetNextRunTime", "jsonJobSchedule", Schedule(schId, type, rule)).Item2);

                // The process's schedule still has the values the test expects for a new one,
                // SIMPLE and disabled, so the refused update stored nothing.
                JObject stored = JObject.Parse(Ok(site, "ScheduleService", "GetJobSchedule", "schId", schId.ToString()));
                Assert.Equal("SIMPLE", (string)stored["SCH_TYPE"]);
                Assert.Equal(0, (int)stored["IS_ENABLE"]);
            }
        }

        [Fact]
        public void AScheduleIsStoredEnabledAndListed()
        {
            using (Site site = new Site().SignIn())
            {
                int schId = NewProcess(site);
                // A stored schedule answers with nothing.
                Assert.Equal("", Ok(site, "ScheduleService", "UpdateSchedule", "jobSchedule", Schedule(schId, "CUSTOM", Weekly)));
                JObject stored = JObject.Parse(Ok(site, "ScheduleService", "GetJobSchedule", "schId", schId.ToString()));
                Assert.Equal("CUSTOM", (string)stored["SCH_TYPE"]);
                Assert.Equal(1, (int)stored["IS_ENABLE"]);
                // The service adds a DESCRIPT field to the rule JSON it stores, holding the
                // description text.
                Assert.Equal("Every 2 weeks on Monday, Friday at 08:30, starting 2030-01-01",
                    (string)JObject.Parse((string)stored["SCH_JSON_DATA"])["DESCRIPT"]);

                // isEnable "false" disables the schedule, which the list then shows as IS_ENABLE
                // 0.
                Ok(site, "ScheduleService", "EnableSchedule", "schId", schId.ToString(), "isEnable", "false");
                JToken listed = JArray.Parse(Ok(site, "ScheduleService", "FindJobScheduleList")).First(s => (int)s["SCH_ID"] == schId);
                Assert.Equal(0, (int)listed["IS_ENABLE"]);
                // The constant items for WEEK_DAY include the day names.
                Assert.Contains("Monday", Ok(site, "ScheduleService", "GetScheduleConstItems", "asKey", "WEEK_DAY"));
            }
        }

        [Fact]
        public void StatsAndRptShowTheStatisticsFileOfAnInventory()
        {
            // A random six-digit id, from 100000 up to 899999, keeps the planted file apart from
            // other inventories.
            int invId = new Random().Next(100000, 900000);
            // Each entry's value is JSON text made by Item, as the engine writes it.
            var file = new JArray(
                Item("EXTRACTION", new { ExtractTime = 125500, SourceNumber = 2, SourceList = "SCCM, CSV" }),
                Item("NORMPROCESS", new { NormalizationTime = 61000, InputData = 1234567, OutputData = 1200000 }),
                Item("STATS", new { ExtractTime = 3000, SoftwareCoverage = 87, UniqueHostNode = 12, MfgRatio = "95%" }),
                Item("MFGRPT", new[] { new { ROOT = "Manufacturers", MFG = "Microsoft", PRODUCT = "Office" }, new { ROOT = "Manufacturers", MFG = "Adobe", PRODUCT = "Reader" } }));
            string dir = Path.Combine(Site.ServiceData, "Statistics");
            Directory.CreateDirectory(dir);
            // The file is written before signing in, so the page reads it on the first request.
            File.WriteAllText(Path.Combine(dir, invId + ".json"), file.ToString());

            using (Site site = new Site().SignIn())
            {
                string stats = Site.Text(site.Get("Process/Stats.aspx?invId=" + invId));
                // An ExtractTime of 125500 appears as 2 Minutes, 5 Seconds, and the InputData
                // 1234567 appears with thousands separators.
                Assert.Contains("2 Minutes, 5 Seconds", stats);
                Assert.Contains("1,234,567", stats);
                Assert.Contains("SCCM, CSV", stats);
                // SoftwareCoverage 87 appears with a percent sign.
                Assert.Contains("87%", stats);

                // type=mfg selects the manufacturer report built from the MFGRPT rows.
                string rpt = Site.Text(site.Get("Process/Rpt.aspx?type=mfg&invId=" + invId));
                Assert.Contains("<h1>Manufacturer</h1>", rpt);
                Assert.Contains("Microsoft", rpt);
                Assert.Contains("Reader", rpt);

                // The next id has no statistics file, and the page says so.
                Assert.Contains("No statistics", Site.Text(site.Get("Process/Stats.aspx?invId=" + (invId + 1))));
            }
        }

        [Fact]
        public void AResultFileOfAnInventoryDownloads()
        {
            int invId = new Random().Next(100000, 900000);
            // Result files sit in a folder named after the inventory id under Results.
            string dir = Path.Combine(Site.ServiceData, "Results", invId.ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Result_" + invId + ".csv"), "HOST,SOFTWARE\nPC1,Office\n");

            using (Site site = new Site().SignIn())
            {
                // The link is written as it appears in the page's HTML, with encoded ampersands.
                // It is decoded before being requested.
                string link = "ashx/DowloadFile.ashx?path=" + dir + "&amp;filename=Result_" + invId + ".csv&amp;id=" + invId + "&amp;type=RESULT";
                Assert.Contains("../" + link, Site.Text(site.Get("Process/Results.aspx?invid=" + invId)));

                var response = site.Get(WebUtility.HtmlDecode(link));
                // The file is sent as a download with its content unchanged.
                Assert.Equal("application/octet-stream", response.Content.Headers.ContentType.MediaType);
                Assert.Equal("HOST,SOFTWARE\nPC1,Office\n", Site.Text(response));
                // The engine's file stays, so it downloads again.
                Assert.True(File.Exists(Path.Combine(dir, "Result_" + invId + ".csv")));
            }
            using (Site bob = new Site().SignIn("bob", "bob123"))
            {
                // A user without rights is sent to 401.htm, as on the pages.
                Assert.EndsWith("/401.htm", bob.Get("ashx/DowloadFile.ashx?type=RESULT&id=" + invId).Headers.Location.ToString());
            }
        }

        /// <summary>One entry of a statistics file as the engine writes it: the value is JSON text.</summary>
        private static JObject Item(string key, object value)
        {
            return new JObject(new JProperty("Key", key), new JProperty("Value", JsonConvert.SerializeObject(value)));
        }
    }
}
