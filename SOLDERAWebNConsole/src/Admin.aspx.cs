/*
 * Builds and writes the admin console page from the MAIN template, with the CONSOLE template
 * spliced into its include placeholder. The "type" query value picks the path: three section names
 * hand the request to another page through Server.Transfer, and any other value runs ProcessMain,
 * which fills the template with session, license and configuration flags. ProcessMain also builds
 * one InventoryBlock per top-level, non-synchronize job and a separate block for the synchronize
 * (catalog) job. Each block collects its sources, schedule text, recent flow log, statistics and
 * download or report links. The helper methods turn each job's JSON ProcessData into a display
 * name, a one-time flag or a short source description.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using torsatra.Common.Configuration;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.DataSource;
using torsatra.Common.DTO.Jober.Flow;
using torsatra.Common.DTO.Jober.Normalize;
using torsatra.Common.DTO.Jober.Process;
using torsatra.Common.DTO.Jober.Schedule;
using torsatra.Common.Model;
using torsatra.Common.Util;

using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.NConsole.l18N;
using SOLDERA.Web.Templates;
using SOLDERA.Web.Tool;
using SOLDERALog;
using LicenseLib;
using System.IO;

namespace SOLDERA.Web.NConsole
{
    public partial class Admin : Page
    {
        /// <summary>
        /// The template is built first and handed to ProcessMain, and only then is the output
        /// rendered, so each value ProcessMain sets is present when Process() runs.
        /// ThreadAbortException is swallowed because Server.Transfer and Response.Redirect end the
        /// request by throwing it. Any other exception is logged and rethrown.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Clears caching for this response through the shared helper before any output is
                // produced.
                Tools.CacheSetNull(this);
                Template template = null;
                template = TemplateCenter.Instance["MAIN"];
                var noteTemplate = TemplateCenter.Instance["CONSOLE"];
                // The CONSOLE body replaces every "#IncludeTemplate#" marker in the MAIN body. The
                // result is one combined template string, which is parsed on the next line.
                string file = template.FileBody.Replace("#IncludeTemplate#", noteTemplate.FileBody);

                TemplateManager templateManager = TemplateManager.FromString(file);
                // Registers the shared template functions before the page-specific values and
                // functions are added below.
                TemplateHelper.InvokeFun(templateManager);
                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                // Lists the section names the template can show. Any other "type" value, null
                // included, falls back to the first entry.
                string[] cmpt = { "processes", "catalog", "security", "activity", "preferences" };
                string type = Tools.GetRequestVal<string>(this.Page, "type");
                string redirectUrl = GetRedirectUrl(type);

                // For example, type=catalog shows the catalog block, while type=xyz or a missing
                // type shows "processes".
                templateManager.SetValue("ShowBlock", cmpt.Contains(type) ? type : cmpt[0]);

                // A non-empty URL means the section lives on another page. Only "security",
                // "activity" and "preferences" produce one, so "processes" and "catalog" fall
                // through to ProcessMain.
                if (!string.IsNullOrEmpty(redirectUrl))
                {
                    string action = Tools.GetRequestVal<string>(this.Page, "action");
                    string tab = Tools.GetRequestVal<string>(this.Page, "tab");
                    string key = Tools.GetRequestVal<string>(this.Page, "key");
                    // Passes the four request values on in the query string. A null value
                    // concatenates as empty, e.g. "?type=security&action=&tab=&key=". Passing true
                    // keeps the form and query collections. The transfer ends the request, so the
                    // lines after this if/else are not reached on this path.
                    Server.Transfer(redirectUrl + "?type=" + type + "&action=" + action + "&tab=" + tab + "&key=" + key, true);
                }
                else
                {
                    // Runs only when no transfer happened. It may redirect unauthorised users,
                    // which also ends the request through ThreadAbortException.
                    ProcessMain(templateManager);
                }

                // Renders the template with every value set above. The result is written raw to
                // the response.
                string content = templateManager.Process();

                Response.Write(content);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Logs with the page type as context and rethrows with the original stack, so
                // ASP.NET error handling still applies.
                SOLDERALogger.WEB.Error(GetType(), ex);
                throw;
            }
        }

        /// <summary>
        /// Maps a section name to a relative page path. Any other value, including null, returns an
        /// empty string, which Page_Load reads as "render here".
        /// </summary>
        private string GetRedirectUrl(string type)
        {
            string url = "";
            switch (type)
            {
                case "security":
                    url = "./Security/Security.aspx";
                    break;
                case "activity":
                    url = "./Monitor/NormalizeLog.aspx";
                    break;
                case "preferences":
                    url = "./Settings/Preferences.aspx";
                    break;
                default:
                    url = "";
                    break;
            }
            return url;
        }

        /// <summary>
        /// Fills the template for the processes and catalog views. It checks the session first,
        /// then sets flags for license, tier statistics and update checks. It then loads the job,
        /// schedule, successful-task and activity lists once and reuses them for every block. A
        /// SYNCHRONIZE job must exist, because the catalog section reads its fields without a null
        /// check.
        /// </summary>
        private void ProcessMain(TemplateManager templateManager)
        {
            UserSession userSession = new UserSession(HttpContext.Current);
            // A session that fails IsMatch is logged as a LOGIN tracking entry and redirected to
            // 401.htm. With the default endResponse, Redirect throws ThreadAbortException, so the
            // rest of this method does not run.
            if (!userSession.IsMatch())
            {
                JobBLL.AddTracking(userSession.UserName, "LOGIN", Resource_en.NoAuth);
                Response.Redirect("401.htm");
            }

            // Written as the lowercase text "true" or "false" so the template can use it directly
            // as a script boolean.
            templateManager.SetValue("IsFormLogin", (HttpContext.Current.User.Identity is FormsIdentity).ToString().ToLower());

            templateManager.SetValue("userSession", userSession);
            templateManager.SetValue("NormalizeReadOnly", userSession.IsNormalizeReadOnly() ? "true" : "false");

            string userkey = JobBLL.GetUserKey();
            string compname = JobBLL.GetCompName();
            bool IsTrialLicensed = false;
            LicenserHelper licenserHelper = new LicenserHelper(compname, userkey);
            // The trial flag is read only when IsLicenseOK returns null or empty. Any other result
            // leaves IsTrial false.
            if (string.IsNullOrEmpty(licenserHelper.IsLicenseOK()))
            {
                IsTrialLicensed = licenserHelper.IsTrialLicensed();
            }

            // Sets IsTPC when the licensed product name contains a fixed marker, compared without
            // regard to case. Otherwise IsTPC is false.
            if (licenserHelper.ProductName.IndexOf("Technopedia", StringComparison.OrdinalIgnoreCase) > -1)
            {
                templateManager.SetValue("IsTPC", true);
            }
            else
            {
                templateManager.SetValue("IsTPC", false);
            }
            bool hasTierOne = false;
            bool hasTierTwo = false;
            var normConfigEntity = ServiceLocator.Instance.ConfigurationService.GetNormConfig();
            // The two statistics keywords in the normalize configuration each switch on one tier
            // flag independently, so both, either or neither may be true.
            if (normConfigEntity.Instance.StatsKeywordAddremove)
            {
                hasTierOne = true;
            }
            if (normConfigEntity.Instance.StatsKeywordExec)
            {
                hasTierTwo = true;
            }
            templateManager.SetValue("HasTierOne", hasTierOne);
            templateManager.SetValue("HasTierTwo", hasTierTwo);
            templateManager.SetValue("IsTrial", IsTrialLicensed);

            bool checkUpdateSet = JobBLL.CheckUpdateSet();
            templateManager.SetValue("CheckUpdateSetStatus", checkUpdateSet);

            templateManager.SetValue("CorporationYear", DateTime.Now.Year);

            // These functions can be called by name from inside the template. Each one reads its
            // input from args[0].
            templateManager.Functions.Add("GetFPMode", GetFPMode);
            templateManager.Functions.Add("NoHTML", NoHTML);


            // Each list is loaded once here. The per-block loops below search these lists in
            // memory instead of querying again for each job.
            var jobProcessList = JobBLL.FindJobList();
            var jobScheduleList = JobBLL.FindJobScheduleList();
            var jobTaskList = JobBLL.FindJobSuccTaskList();
            // The activity list arrives as JSON and becomes a DataTable. Each row needs JOB_ID and
            // ID columns for the flow-log lookup below.
            var jsonActivitys = CommonUtil.JsonDeserialize<DataTable>(JobBLL.FindJsonActivityList());

            //Start Process block
            var scheduleProcess = jobProcessList.FindAll(i => (i.CombineTo <= 0 && i.JobType != "SYNCHRONIZE"));
            // Only jobs with CombineTo <= 0 get a block; jobs merged into another job show up as
            // that job's sources instead. The null check guards the filtered list, not
            // jobProcessList, which is used directly.
            List<InventoryBlock> blocks = new List<InventoryBlock>();
            if (scheduleProcess != null)
            {
                foreach (var jobProcess in scheduleProcess)
                {
                    var jobCombines = JobBLL.FindJobCombineList(jobProcess.JobId);
                    InventoryBlock block = new InventoryBlock();
                    block.JobId = jobProcess.JobId;
                    block.JobName = jobProcess.JobName;
                    block.JobType = jobProcess.JobType;
                    block.InventoryName = GetInventoryName(jobProcess);

                    block.ProcessData = jobProcess.ProcessData;
                    List<InventorySource> sourceList = new List<InventorySource>();
                    InventorySource parentSource = new InventorySource();
                    parentSource.SourceId = jobProcess.JobId;
                    parentSource.IsParentSource = 1;
                    // The job itself is listed as the parent source. Its priority comes from the
                    // job's own entry in its combine list, so that entry has to exist.
                    parentSource.Prioirty = jobCombines.Find(m => m.CombineJobId == jobProcess.JobId).CombineIndex;
                    parentSource.SourceName = jobProcess.JobName;
                    parentSource.SourceType = jobProcess.JobType;
                    parentSource.SourceDesc = GetSourceDesc(jobProcess);
                    sourceList.Add(parentSource);
                    List<InventorySource> dmSource = new List<InventorySource>();
                    // Scans the full job list for children whose CombineTo points at this job. A
                    // DATA_MASHUP child is held apart so that it is never mixed into the priority
                    // ordering.
                    foreach (var combineProcess in jobProcessList)
                    {
                        if (combineProcess.CombineTo == jobProcess.JobId)
                        {
                            InventorySource childSource = new InventorySource();
                            childSource.SourceId = combineProcess.JobId;
                            childSource.IsParentSource = 0;
                            childSource.Prioirty = jobCombines.Find(m => m.CombineJobId == combineProcess.JobId).CombineIndex;
                            childSource.SourceName = combineProcess.JobName;
                            childSource.SourceType = combineProcess.JobType;
                            childSource.SourceDesc = GetSourceDesc(combineProcess);
                            if (combineProcess.JobType == "DATA_MASHUP")
                            {
                                dmSource.Add(childSource);
                            }
                            else
                            {
                                sourceList.Add(childSource);
                            }
                        }
                    }
                    // Sorts the parent and non-mashup children by ascending priority. Mashup
                    // sources are appended afterwards, in job-list order. For example, priorities
                    // 2, 0 and 1 plus one mashup give 0, 1, 2, mashup.
                    sourceList.Sort((a, b) => { return a.Prioirty.CompareTo(b.Prioirty); });
                    block.sourceList = new List<InventorySource>();
                    block.sourceList.AddRange(sourceList);
                    block.sourceList.AddRange(dmSource);

                    // True only for a zip-based NORMALIZE or PURCHASE_ORDER job with its flag set,
                    // or for any FINGER_PRINT job; see IsOneTimeNormalize.
                    block.IsOneTimeNorm = IsOneTimeNormalize(jobProcess);
                    var jobSchedule = jobScheduleList.Find(n => n.SchId == jobProcess.SchId);
                    var normSch = CommonUtil.JsonDeserialize<NormalizeSchedule>(jobSchedule.NSchedule);

                    // This is the base time for the simple-schedule estimate. A disabled or
                    // advanced schedule keeps the current time.
                    DateTime schTime = DateTime.Now;
                    if (jobSchedule.IsEnable == 0)
                    {
                        block.ScheduleType = SchType.NotSchedule.ToString();
                    }
                    else
                    {
                        if (jobSchedule.SchType == "SIMPLE")
                        {
                            block.ScheduleType = SchType.SimpleSchedule.ToString();
                            // The later of the last run and the last edit is used as the base. For
                            // example, last run 09:00 and updated 10:30 gives a base of 10:30.
                            schTime = jobSchedule.LastRunTime > jobSchedule.UpdateTime ? jobSchedule.LastRunTime : jobSchedule.UpdateTime;

                        }
                        else
                        {
                            block.ScheduleType = SchType.AdvancedSchedule.ToString();
                        }
                    }

                    block.TimeSpan = normSch.TimeSpan;
                    block.TimeUnit = normSch.TimeUnit;
                    // Both the simple and the advanced descriptions are always filled, so the
                    // template can switch views without reloading. The UTC-then-local round trip
                    // yields local server time whatever the stored DateTime kind is. "g" is the
                    // culture's short date plus short time.
                    block.SimpleSchDesc = "Next scheduled time: " + JobBLL.GetNextRunTimeSimple(normSch, schTime).ToUniversalTime().ToLocalTime().ToString("g");
                    block.AdSchDesc = JobBLL.GetAdvScheduleDesc(CommonUtil.JsonDeserialize<NormalizeSchedule>(jobSchedule.NSchedule));
                    block.JsonSchedule = CommonUtil.JsonSerializer(jobSchedule);
                    // The real next run comes from the whole schedule entity, so it covers
                    // disabled and advanced schedules as well.
                    block.NextScheduleTime = JobBLL.GetNextRunTime(jobSchedule).ToUniversalTime().ToLocalTime().ToString("g");


                    List<FlowLog> flows = new List<FlowLog>();
                    // Only the first activity row for this job is used; its ID selects the
                    // flow-log list. With no matching row, the block shows no activity.
                    foreach (DataRow activity in jsonActivitys.Rows)
                    {
                        if (Convert.ToInt32(activity["JOB_ID"]) == jobProcess.JobId)
                        {
                            flows = JobBLL.FindFlowLogList(activity["ID"].ToString());
                            break;
                        }
                    }

                    List<Activity> activitys = new List<Activity>();
                    SOLDERALogger.WEB.Debug("Log Number: "+flows.Count.ToString());
                    // Logs longer than 160 entries are shortened to the first 150, a blue marker
                    // row, then the last 10. For example, 200 entries give indices 0–149, the
                    // marker and 190–199, which is 161 rows.
                    if (flows.Count > 160)
                    {
                        int num = 10;
                        // 160 minus the 10 tail rows leaves 150 head rows, so the shortened list
                        // plus its marker stays at 161 rows.
                        int end = 160 - num;
                        for (int i = 0; i < end; i++)
                        {

                            FlowLog flow = flows[i];
                            Activity activity = new Activity();
                            activity.Time = flow.CreateTime.ToUniversalTime().ToLocalTime().ToString("yyyy-MM-dd H:mm:ss");
                            activity.Message = flow.LogInfo;
                            activitys.Add(activity);
                        }
                        Activity activitym = new Activity();
                        activitym.Time = "<font color='blue'>......</font>";
                        activitym.Message = "<font color='blue'>The log is too long to display here. Please go to \"activity monitor\" to see full log. </font>";
                        activitys.Add(activitym);
                        // Starts the tail loop at Count minus 10, so it covers exactly the last 10
                        // entries.
                        for (int i = flows.Count - num; i < flows.Count; i++)
                        {
                            FlowLog flow = flows[i];
                            Activity Activity = new Activity();
                            Activity.Time = flow.CreateTime.ToUniversalTime().ToLocalTime().ToString("yyyy-MM-dd H:mm:ss");
                            Activity.Message = flow.LogInfo;
                            activitys.Add(Activity);
                        }
                    }
                    else
                    {
                        foreach (FlowLog flow in flows)
                        {
                            Activity Activity = new Activity();
                            Activity.Time = flow.CreateTime.ToUniversalTime().ToLocalTime().ToString("yyyy-MM-dd H:mm:ss");
                            Activity.Message = flow.LogInfo;
                            activitys.Add(Activity);
                        }
                    }

                    // The last-info text is wrapped in bold red markup only when the job status is
                    // ERROR and at least one flow entry exists. Otherwise it is passed through
                    // unchanged.
                    if (flows.Count > 0 && jobProcess.Status == "ERROR")
                    {
                        block.LastInfo = "<font color='red' style='font-weight: bold;'>" + jobProcess.LastInfo + "</font>";
                    }
                    else
                    {
                        block.LastInfo = jobProcess.LastInfo;
                    }
                    block.activitys = activitys;

                    // Only jobs with a successful task get statistics. Without one, ExtractionTime
                    // is an empty string and the other statistics fields are left unset.
                    JobTask jobTask = jobTaskList.Find(n => n.JobId == jobProcess.JobId);
                    if (jobTask != null)
                    {
                        Extraction ectsData = new Extraction();
                        NormProcess normData = new NormProcess();
                        Statistics staticData = new Statistics();
                        // Get the statistics from file, then populate the data in block.
                        string statsDisplayData = JobBLL.ReadStatisticsFile(jobTask.InventoryId);
                        // The statistics file is JSON for a DataItem whose EXTRACTION, NORMPROCESS
                        // and STATS keys each hold another JSON string. If it deserialises to
                        // null, the three default objects above stay in place.
                        DataItem jobData = CommonUtil.JsonDeserialize<DataItem>(statsDisplayData);
                        if (jobData != null)
                        {
                            ectsData = CommonUtil.JsonDeserialize<Extraction>(jobData.GetValByKey<string>("EXTRACTION"));
                            normData = CommonUtil.JsonDeserialize<NormProcess>(jobData.GetValByKey<string>("NORMPROCESS"));
                            staticData = CommonUtil.JsonDeserialize<Statistics>(jobData.GetValByKey<string>("STATS"));
                        }

                        block.InvId = jobTask.InventoryId;
                        // The three phase times are added in milliseconds: extraction,
                        // normalization and publish.
                        int totalTime = ectsData.ExtractTime + normData.NormalizationTime + staticData.PublishTime;

                        // For example, 125500 ms gives 125500 / 60000 = 2 minutes and (125500 %
                        // 60000) / 1000 = 5 seconds, so the text is "2 Minutes, 5 Seconds".
                        // Leftover milliseconds are dropped.
                        block.ExtractionTime = string.Format("{0} Minutes, {1} Seconds", totalTime / 60000, (totalTime % 60000) / 1000);
                        block.InputData = normData.InputData.ToString("N0");
                        block.OutputData = normData.OutputData.ToString("N0");
                        block.MfgRatio = staticData.MfgRatio;
                        block.SwRatio = staticData.SwRatio;
                        block.HwRatio = staticData.HwRatio;
                        block.DistManufacturer = staticData.DistManufacturer.ToString("N0");
                        block.DistSoftware = staticData.DistSoftware.ToString("N0");
                        block.DistHardware = staticData.DistHardware.ToString("N0");
                        block.SoftCove = staticData.SoftwareCoverage;
                        block.Tier1Cove = staticData.Tier1Coverage;
                        block.Tier2Cove = staticData.Tier2Coverage;

                        block.CreateTime = jobTask.CreateTime;
                    }
                    else
                    {
                        block.ExtractionTime = "";
                    }


                    // Links are built only when the job has last-info text; otherwise all four
                    // link fields are set to empty strings.
                    if (!string.IsNullOrEmpty(jobProcess.LastInfo))
                    {
                        string analyzeUrl = string.Empty;
                        string ssrsAddress = string.Empty;
                        string downCsv = string.Empty;
                        string taskresult = JobBLL.GetLastTaskResultByJobId(jobProcess.JobId);
                        if (!string.IsNullOrEmpty(taskresult))
                        {
                            // The stored result path is split into directory and file name for the
                            // download handler. The job id and a RESULT type are added, e.g.
                            // "C:\out\r.csv" becomes path=C:\out&filename=r.csv.
                            taskresult = string.Format("./ashx/DowloadFile.ashx?path={0}&filename={1}&id={2}&type={3}", Path.GetDirectoryName(taskresult), Path.GetFileName(taskresult), jobProcess.JobId, "RESULT");
                        }
                        string downExcel = string.Empty;

                        var normConfig = ServiceLocator.Instance.ConfigurationService.GetNormConfig();
                        if (jobTask != null)
                        {
                            // Offers one of two fixed workbook templates, chosen by the configured
                            // normalize database type.
                            if (JobBLL.IsAutoExportExcel(jobProcess))
                            {
                                if (normConfig.Instance.Normalize.DatabaseType == NDBDatabasetype.Oracle)
                                {
                                    downExcel = string.Format("./ashx/DowloadFile.ashx?path={0}&filename={1}&type={2}", "Doc/Template", "Normalize_PowerPivot(ORA).xlsx", "EXCEL");
                                }
                                else
                                {
                                    downExcel = string.Format("./ashx/DowloadFile.ashx?path={0}&filename={1}&type={2}", "Doc/Template", "Normalize_PowerPivot(MSS).xlsx", "EXCEL");
                                }
                            }

                            // The report server address is read only when a successful task
                            // exists, so jobs that have never succeeded get no report link.
                            ssrsAddress = JobBLL.GetNormalizeSSRSURL();
                            if (!string.IsNullOrEmpty(ssrsAddress))
                            {
                                Regex regex = new Regex("(localhost|127.0.0.1)+", RegexOptions.IgnoreCase);
                                if (regex.IsMatch(ssrsAddress) && !HttpContext.Current.Request.IsLocal)
                                {
                                    ssrsAddress = regex.Replace(ssrsAddress, HttpContext.Current.Request.Url.Host);
                                }
                            }
                        }
                        // The analyze link is offered only for jobs in FINISH status. It gets the
                        // same loopback-to-request-host rewrite as the report address.
                        if (jobProcess.Status == "FINISH")
                        {
                            analyzeUrl = JobBLL.GetNormalizeBIURLByJobId(jobProcess.JobId);
                            if (!string.IsNullOrEmpty(analyzeUrl))
                            {
                                Regex regex = new Regex("(localhost|127.0.0.1)+", RegexOptions.IgnoreCase);
                                if (regex.IsMatch(analyzeUrl) && !HttpContext.Current.Request.IsLocal)
                                {
                                    analyzeUrl = regex.Replace(analyzeUrl, HttpContext.Current.Request.Url.Host);
                                }
                            }
                        }
                        block.AnalyzeUrl = analyzeUrl;
                        block.SSRSUrl = ssrsAddress;
                        block.DownCsv = taskresult;
                        block.DownExcel = downExcel;
                    }
                    else
                    {
                        block.AnalyzeUrl = string.Empty;
                        block.SSRSUrl = string.Empty;
                        block.DownCsv = string.Empty;
                        block.DownExcel = string.Empty;
                    }



                    blocks.Add(block);
                }

                templateManager.SetValue("InvBlocks", blocks);
            }
            //End Process block
            //Start Catalog block
            BaseJobProcess catalogProcess = jobProcessList.Find(i => i.JobType == "SYNCHRONIZE");
            // Builds the catalog block from the synchronize job. Unlike the process blocks, it
            // copies Status and uses the job name as its inventory name.
            InventoryBlock cBlock = new InventoryBlock();
            cBlock.JobId = catalogProcess.JobId;
            cBlock.JobName = catalogProcess.JobName;
            cBlock.JobType = catalogProcess.JobType;
            cBlock.InventoryName = catalogProcess.JobName;
            cBlock.Status = catalogProcess.Status;
            cBlock.IsOneTimeNorm = IsOneTimeNormalize(catalogProcess);

            // Follows the same schedule rules as the process blocks: disabled means NotSchedule,
            // SIMPLE uses the later of last run and update time, and anything else is advanced.
            var jobSchedule1 = jobScheduleList.Find(n => n.SchId == catalogProcess.SchId);
            var normSch1 = CommonUtil.JsonDeserialize<NormalizeSchedule>(jobSchedule1.NSchedule);
            DateTime schTime1 = DateTime.Now;
            if (jobSchedule1.IsEnable == 0)
            {
                cBlock.ScheduleType = SchType.NotSchedule.ToString();
            }
            else
            {
                if (jobSchedule1.SchType == "SIMPLE")
                {
                    cBlock.ScheduleType = SchType.SimpleSchedule.ToString();
                    schTime1 = jobSchedule1.LastRunTime > jobSchedule1.UpdateTime ? jobSchedule1.LastRunTime : jobSchedule1.UpdateTime;
                }
                else
                {
                    cBlock.ScheduleType = SchType.AdvancedSchedule.ToString();
                }
            }

            cBlock.TimeSpan = normSch1.TimeSpan;
            cBlock.TimeUnit = normSch1.TimeUnit;
            cBlock.SimpleSchDesc = "Next scheduled time: " + JobBLL.GetNextRunTimeSimple(normSch1, schTime1).ToUniversalTime().ToLocalTime().ToString("g");
            cBlock.AdSchDesc = JobBLL.GetAdvScheduleDesc(CommonUtil.JsonDeserialize<NormalizeSchedule>(jobSchedule1.NSchedule));
            cBlock.JsonSchedule = CommonUtil.JsonSerializer(jobSchedule1);
            cBlock.NextScheduleTime = JobBLL.GetNextRunTime(jobSchedule1).ToUniversalTime().ToLocalTime().ToString("g");


            List<FlowLog> flows1 = new List<FlowLog>();
            foreach (DataRow activity in jsonActivitys.Rows)
            {
                if (Convert.ToInt32(activity["JOB_ID"]) == catalogProcess.JobId)
                {
                    flows1 = JobBLL.FindFlowLogList(activity["ID"].ToString());
                    break;
                }
            }

            List<Activity> activitys1 = new List<Activity>();
            // Every catalog flow entry is listed; the 160-entry shortening used for process blocks
            // does not apply here.
            foreach (FlowLog flow in flows1)
            {
                Activity activity = new Activity();
                activity.Time = flow.CreateTime.ToUniversalTime().ToLocalTime().ToString("yyyy-MM-dd H:mm:ss");
                activity.Message = flow.LogInfo;
                activitys1.Add(activity);
            }

            // The same red-bold rule as for process blocks, but tested on the Status copied into
            // cBlock.
            if (flows1.Count > 0 && cBlock.Status == "ERROR")
            {
                cBlock.LastInfo = "<font color='red' style='font-weight: bold;'>" + catalogProcess.LastInfo + "</font>";
            }
            else
            {
                cBlock.LastInfo = catalogProcess.LastInfo;
            }
            cBlock.activitys = activitys1;

            templateManager.SetValue("cataBlock", cBlock);
            // End Catalog block

            DataItem consoleNormCfg = ServiceLocator.Instance.ConfigurationService.GetConsoleNormConfig();
            // The POWER_PIVOT setting is passed to the template as an integer read from the
            // console normalize configuration.
            int powerPivot = consoleNormCfg.GetValByKey<int>("POWER_PIVOT");
            templateManager.SetValue("PowerPivot", powerPivot);
        }

        /// <summary>
        /// The schedule state names that are written into each block's ScheduleType as strings.
        /// </summary>
        private enum SchType
        {
            NotSchedule,
            SimpleSchedule,
            AdvancedSchedule
        }

        /// <summary>
        /// Template function that reads args[0] as FingerPrintProcess JSON and returns its
        /// distribution mode as text.
        /// </summary>
        public static string GetFPMode(object[] args)
        {
            FingerPrintProcess item = CommonUtil.JsonDeserialize<FingerPrintProcess>(args[0].ToString());
            return item.DistributionMode.ToString();
        }

        /// <summary>
        /// Template function that HTML-encodes args[0] for safe display in the page.
        /// </summary>
        public static string NoHTML(object[] args)
        {
            return HttpUtility.HtmlEncode(args[0].ToString());
        }

        /// <summary>
        /// Reads the inventory name from the JSON ProcessData of NCM, NORMALIZE and PURCHASE_ORDER
        /// jobs. FINGER_PRINT uses the job name, and any other type gives an empty string.
        /// </summary>
        private string GetInventoryName(BaseJobProcess jobProcess)
        {
            string invName = string.Empty;
            switch (jobProcess.JobType)
            {
                case "NCM":
                    NCMProcess ncmProcess = CommonUtil.JsonDeserialize<NCMProcess>(jobProcess.ProcessData);
                    invName = ncmProcess.Inventory.InventoryName;
                    break;
                case "NORMALIZE":
                    NormalizeProcess normProcess = CommonUtil.JsonDeserialize<NormalizeProcess>(jobProcess.ProcessData);
                    invName = normProcess.Inventory.InventoryName;
                    break;
                case "PURCHASE_ORDER":
                    POProcess PProcess = CommonUtil.JsonDeserialize<POProcess>(jobProcess.ProcessData);
                    invName = PProcess.Inventory.InventoryName;
                    break;
                case "FINGER_PRINT":
                    invName = jobProcess.JobName;
                    break;
                default:
                    break;
            }
            return invName;
        }

        /// <summary>
        /// Only a zip-file data source carries a one-time flag; any non-zero value counts as true.
        /// NCM, non-zip sources and unlisted types give false, and FINGER_PRINT always gives true.
        /// </summary>
        private bool IsOneTimeNormalize(BaseJobProcess jobProcess)
        {
            bool result = false;
            switch (jobProcess.JobType)
            {
                case "NCM":
                    result = false;
                    break;
                case "NORMALIZE":
                    NormalizeProcess normProcess = CommonUtil.JsonDeserialize<NormalizeProcess>(jobProcess.ProcessData);
                    ZipFileSource normZipFileSrc = normProcess.DataSource as ZipFileSource;
                    if (normZipFileSrc != null)
                    {
                        result = normZipFileSrc.OneTimeNormalize != 0 ? true : false;
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                case "PURCHASE_ORDER":
                    POProcess poProess = CommonUtil.JsonDeserialize<POProcess>(jobProcess.ProcessData);
                    ZipFileSource ZipFileSource = poProess.DataSource as ZipFileSource;
                    if (ZipFileSource != null)
                    {
                        result = ZipFileSource.OneTimeNormalize != 0 ? true : false;
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                case "FINGER_PRINT":
                    result = true;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Deserialises ProcessData by job type and sends its data source to GetSourceDescByType.
        /// FINGER_PRINT is the exception: it formats its configured server name directly. Unlisted
        /// types give an empty string.
        /// </summary>
        private string GetSourceDesc(BaseJobProcess jobProcess)
        {
            string desc = string.Empty;
            switch (jobProcess.JobType)
            {
                case "NCM":
                    NCMProcess ncmProcess = CommonUtil.JsonDeserialize<NCMProcess>(jobProcess.ProcessData);
                    BaseDataSource ncmsource = ncmProcess.DataSource;
                    desc = GetSourceDescByType(ncmsource);
                    break;
                case "NORMALIZE":
                    NormalizeProcess normProcess = CommonUtil.JsonDeserialize<NormalizeProcess>(jobProcess.ProcessData);
                    BaseDataSource normSource = normProcess.DataSource as BaseDataSource;
                    desc = GetSourceDescByType(normSource);
                    break;
                case "PURCHASE_ORDER":
                    POProcess poProcess = CommonUtil.JsonDeserialize<POProcess>(jobProcess.ProcessData);
                    BaseDataSource poSource = poProcess.DataSource as BaseDataSource;
                    desc = GetSourceDescByType(poSource);
                    break;
                case "DATA_MASHUP":
                    DataMashUpProcess dmProcess = CommonUtil.JsonDeserialize<DataMashUpProcess>(jobProcess.ProcessData);
                    BaseDataSource baseSource = new BaseDataSource();
                    // A mashup stores its file and database sources in separate properties, so its
                    // DataSourceType picks which one is described.
                    if (dmProcess.DataSourceType == "FILE" || dmProcess.DataSourceType == "ZIP")
                    {
                        baseSource = dmProcess.FileSource;
                    }
                    else
                    {
                        baseSource = dmProcess.DBDataSource as BaseDataSource;
                    }
                    desc = GetSourceDescByType(baseSource);
                    break;
                case "FINGER_PRINT":
                    FingerPrintProcess fpProcess = CommonUtil.JsonDeserialize<FingerPrintProcess>(jobProcess.ProcessData);
                    desc = string.Format("SCCM: {0}", fpProcess.FingerprintConfig.ServerName);
                    break;
                default:
                    break;
            }
            return desc;
        }

        /// <summary>
        /// Turns a data source into a short label, usually a type prefix plus server name or URL.
        /// Long file paths are shortened around their first and last folders, and Athena gives a
        /// fixed label. An unlisted DataBaseType throws NotImplementedException, which reaches
        /// Page_Load's catch and is logged and rethrown.
        /// </summary>
        private string GetSourceDescByType(BaseDataSource baseDataSource)
        {
            string desc = string.Empty;
            switch (baseDataSource.DataBaseType)
            {
                case "DB2":
                    DataSourceDB2 db2 = baseDataSource as DataSourceDB2;
                    desc = string.Format("DB2_{0}", db2.ServerName.ToString());
                    break;
                case "MsSqlServer":
                    DataSourceMSSQL sqlServer = baseDataSource as DataSourceMSSQL;
                    desc = string.Format("MSSQL_{0}", sqlServer.ServerName.ToString());
                    break;
                case "MySQL":
                    DataSourceMySQL mySql = baseDataSource as DataSourceMySQL;
                    desc = string.Format("MySQL_{0}", mySql.ServerName.ToString());
                    break;
                case "Oracle":
                    DataSourceOracle orc = baseDataSource as DataSourceOracle;
                    desc = string.Format("Oracle_{0}", orc.ServerName.ToString());
                    break;
                case "Postgres":
                    DataSourcePostgress pst = baseDataSource as DataSourcePostgress;
                    desc = string.Format("PostgreSQL_{0}", pst.ServerName.ToString());
                    break;
                case "Sybase":
                    DataSourceSyBase sybase = baseDataSource as DataSourceSyBase;
                    desc = string.Format("Sybase_{0}", sybase.ServerName.ToString());
                    break;
                // FILE and ZIP share one branch. Path-shortening failures are logged and give an
                // empty label rather than stopping the page.
                case "FILE":
                case "ZIP":
                    ZipFileSource file = baseDataSource as ZipFileSource;
                    try
                    {
                        int one = 0;
                        int two = 0;
                        // A zero flag means a recurring job that reads from NetworkPath; otherwise
                        // the ZipFilePath of the one-time upload is shown.
                        if (file.OneTimeNormalize == 0)
                        {
                            desc = string.Format(file.NetworkPath);
                            one = desc.LastIndexOf("\\");
                            // Starting the search at index 5 skips a leading "\\" and a short
                            // server name. For example, in
                            // "\\srv01\data\imports\weekly\inventory_export.zip" it finds index 7.
                            two = desc.IndexOf("\\", 5);
                        }
                        else
                        {
                            desc = string.Format(file.ZipFilePath);
                            one = desc.LastIndexOf("\\");
                            // Starting at index 3 skips a drive prefix such as "C:\". For example,
                            // in "C:\data\imports\weekly\archive\inventory_export.zip" it finds
                            // the backslash after "data".
                            two = desc.IndexOf("\\", 3);
                        }
                        // Only paths over 40 characters are shortened, keeping everything up to
                        // the second folder separator and everything from the last one. The two
                        // examples above become "\\srv01\ ... \inventory_export.zip" and "C:\data\
                        // ... \inventory_export.zip".
                        if (desc.Length > 40 && one > 0 && two > 0)
                        {
                            desc = desc.Substring(0, two + 1) + " ... " + desc.Substring(one);
                        }
                    }
                    catch (Exception ex)
                    {
                        SOLDERALogger.WEB.Error(ex);
                        desc = "";
                    }
                    break;
                case "API":
                    DataSourceAPI api = baseDataSource as DataSourceAPI;
                    desc = string.Format("API_{0}", api.Url.ToString());
                    break;
                case "CASPERAPI":
                    APISourceCasper apicasper = baseDataSource as APISourceCasper;
                    desc = string.Format("API_{0}", apicasper.ApiInUri.ToString());
                    break;
                case "ILMTAPI":
                    APISourceILMT ilmt = baseDataSource as APISourceILMT;
                    desc = string.Format("API_{0}", ilmt.Url.ToString());
                    break;
                case "XSF":
                    XSFFileSource xfile = baseDataSource as XSFFileSource;
                    try
                    {
                        // The input folder gets the same shortening as zip paths, with the
                        // separator search starting at index 3.
                        desc = string.Format("{0}", xfile.InFolder);
                        int one = desc.LastIndexOf("\\");
                        int two = desc.IndexOf("\\", 3);
                        if (desc.Length > 40 && one > 0 && two > 0)
                        {
                            desc = desc.Substring(0, two + 1) + " ... " + desc.Substring(one);
                        }
                    }
                    catch (Exception ex)
                    {
                        SOLDERALogger.WEB.Error(ex);
                        desc = "";
                    }
                    break;
                case "Athena":
                    desc = "AWS";
                    break;
                default:
                    // Any data-source type not listed above stops the page render instead of
                    // showing a blank label.
                    throw new NotImplementedException();
            }
            return desc;
        }
    }
}
