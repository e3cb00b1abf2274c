/*
 * Renders the results page for a job or an inventory. ProcessMain turns the last stored result
 * paths into download links and keeps a persistent POWER_PIVOT flag in the console configuration.
 * It picks an Excel template link when the job auto-exports, and fetches BI and SSRS addresses,
 * rewriting loopback hosts for remote viewers. The results go into the page template, which
 * Page_Load then processes and writes to the response.
 */
using SOLDERALog;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Templates;
using SOLDERA.Web.Tool;
using System;
using System.IO;
using System.Web;
using torsatra.Common.Configuration;

namespace SOLDERA.Web.NConsole.Process
{
    /// <summary>
    /// 分析结果界面
    /// </summary>
    public partial class Results : System.Web.UI.Page
    {
        /// <summary>
        /// 页面初始化处理函数
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件对象</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Tools.CacheSetNull(this);
                Template template = null;
                template =
                    TemplateCenter.Instance["PROCESS_RESULT"];

                var templateManager =
                    TemplateManager.FromString(template.FileBody);

                TemplateHelper.InvokeFun(templateManager);

                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                ProcessMain(templateManager);
                string content = templateManager.Process();
                Response.Write(content);
            }
            catch (System.Threading.ThreadAbortException)
            { }
            catch (Exception ex)
            {
                // Other failures are logged and rethrown.
                SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }
        }

        private void ProcessMain(TemplateManager templateManager)
        {
            string jobType = Tools.GetRequestVal<string>(Page, "jobType");

            int jobId = Tools.GetRequestVal<int>(Page, "jobid");

            // A stored result path is split into directory and file name for the download handler.
            // For example, C:\Out\r.xlsx with jobid 5 gives path=C:\Out, filename=r.xlsx, id=5,
            // type=RESULT.
            string lastTaskResult = JobBLL.GetLastTaskResultByJobId(jobId);
            int powerPivot = Tools.GetRequestVal<int>(Page, "POWER_PIVOT");

            if (!string.IsNullOrEmpty(lastTaskResult))
            {
                lastTaskResult = String.Format("../ashx/DowloadFile.ashx?path={0}&filename={1}&id={2}&type={3}",
                    Path.GetDirectoryName(lastTaskResult), Path.GetFileName(lastTaskResult), jobId, "RESULT");
            }

            int invId = Tools.GetRequestVal<int>(Page, "invid");

            // Same link building for the inventory result, using invid as the id.
            string lastTaskResultInv = JobBLL.GetLastTaskResultByInvId(invId);

            if (!string.IsNullOrEmpty(lastTaskResultInv))
            {
                lastTaskResultInv = String.Format("../ashx/DowloadFile.ashx?path={0}&filename={1}&id={2}&type={3}",
                    Path.GetDirectoryName(lastTaskResultInv), Path.GetFileName(lastTaskResultInv), invId, "RESULT");
            }

            string downloadUrl = string.Empty;
            int powerPivotResult = 0;

            // POWER_PIVOT=1 in the query writes 1 into the console configuration and saves it, so
            // later requests read the stored value even without the parameter.
            var itemPersonal = ServiceLocator.Instance.ConfigurationService.GetConsoleNormConfig();

            if (powerPivot == 1)
            {
                itemPersonal.SetData("POWER_PIVOT", 1);
                ServiceLocator.Instance.ConfigurationService.SaveConsoleNormConfig(itemPersonal);
            }

            // The template value is the inverse of the stored flag: stored 0 gives 1, and any
            // other value gives 0. For example, right after a request with POWER_PIVOT=1 the
            // template receives 0.
            int powerPivotDB = itemPersonal.GetValByKey<int>("POWER_PIVOT");

            if (powerPivotDB == 0)
            {
                powerPivotResult = 1;
            }
            else
            {
                powerPivotResult = 0;
            }


            var config = ServiceLocator.Instance.ConfigurationService.GetNormConfig();

            // The job is found by id in the full job list. The Excel link is set only when
            // IsAutoExportExcel accepts that job; otherwise DownloadExcel stays empty.
            var process = JobBLL.FindJobList().Find(i => i.JobId == jobId);
            if (JobBLL.IsAutoExportExcel(process))
            {
                // One database type links the (ORA) PowerPivot workbook; every other type links
                // the (MSS) one.
                if (config.Instance.Normalize.DatabaseType == torsatra.Common.Model.NDBDatabasetype.Oracle)
                {
                    downloadUrl = string.Format("../ashx/DowloadFile.ashx?path={0}&filename={1}&type={2}",
                            "Doc/Template", "Normalize_PowerPivot(ORA).xlsx", "EXCEL");
                }
                else
                {
                    downloadUrl = string.Format("../ashx/DowloadFile.ashx?path={0}&filename={1}&type={2}",
                            "Doc/Template", "Normalize_PowerPivot(MSS).xlsx", "EXCEL");
                }
            }

            string BIUrl = "";

            // The job takes precedence: the inventory BI URL is fetched only when jobId is not
            // positive, and when neither id is positive, BIUrl stays empty.
            if (jobId > 0)
            {
                BIUrl = JobBLL.GetNormalizeBIURLByJobId(jobId);
            }
            else if (invId > 0)
            {
                BIUrl = JobBLL.GetNormalizeBIURLByInvId(invId);
            }

            if (!string.IsNullOrEmpty(BIUrl))
            {
                var regex = new System.Text.RegularExpressions.Regex("(localhost|127.0.0.1)+",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (regex.IsMatch(BIUrl) && !HttpContext.Current.Request.IsLocal)
                    BIUrl = regex.Replace(BIUrl, HttpContext.Current.Request.Url.Host);
            }

            string SSRSUrl = JobBLL.GetNormalizeSSRSURL();

            if (!string.IsNullOrEmpty(SSRSUrl))
            {
                // The SSRS address gets the same loopback-to-request-host rewrite as the BI URL.
                var regex = new System.Text.RegularExpressions.Regex("(localhost|127.0.0.1)+",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (regex.IsMatch(SSRSUrl) && !HttpContext.Current.Request.IsLocal)
                    SSRSUrl = regex.Replace(SSRSUrl, HttpContext.Current.Request.Url.Host);
            }

            templateManager.SetValue("JOBID", Server.HtmlEncode(jobId.ToString()));

            templateManager.SetValue("JOBTYPE", Server.HtmlEncode(jobType));
            templateManager.SetValue("POWER_PIVOT", powerPivotResult);
            templateManager.SetValue("BIUrl", BIUrl);
            templateManager.SetValue("SSRSUrl", SSRSUrl);

            // The inventory result link is used when present; otherwise the job result link, which
            // may be empty.
            templateManager.SetValue("LastTaskResult",
                string.IsNullOrEmpty(lastTaskResultInv) ? lastTaskResult : lastTaskResultInv);

            templateManager.SetValue("DownloadExcel", downloadUrl);
        }
    }
}
