/*
 * Renders the PROCESS_STATS page for one inventory id, with extraction, normalization and
 * publishing figures. ProcessMain reads a statistics file through JobBLL and parses it as a
 * DataItem whose EXTRACTION, NORMPROCESS and STATS entries each hold another JSON string. Those
 * strings are deserialised into three DTOs. Their times, counts, ratios and node/line graphs are
 * copied into the template, and graph lists are serialised back to JSON, or to "[]" when null. The
 * trial state and two tier flags from the normalize configuration are also added. Any error inside
 * ProcessMain is logged and swallowed, so the page still renders with whatever values were set
 * before the failure.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using torsatra.Common.Util;
using SOLDERA.Web.BLL;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Templates;
using torsatra.Common.Configuration;

namespace SOLDERA.Web.NConsole.Process
{
    public class Stats : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                SOLDERA.Web.Tool.Tools.CacheSetNull(this.Page);
                SOLDERA.Web.Templates.Template template = null;
                #region Read Template
                template = SOLDERA.Web.Templates.TemplateCenter.Instance["PROCESS_STATS"];
                #endregion
                SOLDERA.Web.Templates.TemplateManager templateManager = SOLDERA.Web.Templates.TemplateManager.FromString(template.FileBody);
                SOLDERA.Web.Templates.TemplateHelper.InvokeFun(templateManager);

                #region Public Page Object
                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", SOLDERA.Web.Tool.WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", SOLDERA.Web.BLL.BLL.JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", SOLDERA.Web.BLL.BLL.JobBLL.GetAnalyzeProductName());
                #endregion

                ProcessMain(templateManager);

                string htm = templateManager.Process();
                Response.Write(htm);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                SOLDERALog.SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }
        }

        private void ProcessMain(SOLDERA.Web.Templates.TemplateManager templateManager)
        {
            var invId = SOLDERA.Web.Tool.Tools.GetRequestVal<int>(this.Page, "invId");
            // The value is an int, so its encoded string is just its digits.
            templateManager.SetValue("InvId", Server.HtmlEncode(invId.ToString()));

            try
            {
                string CompName = ServiceLocator.Instance.ConfigurationService.GetCompName();
                string UserKey = ServiceLocator.Instance.ConfigurationService.GetUserKey();
                bool limit_trial = false;

                LicenseLib.LicenserHelper lice = new LicenseLib.LicenserHelper(CompName, UserKey);
                // An empty result from IsLicenseOK counts as valid, and only then is the trial
                // flag read; otherwise IsTrial stays false.
                if (string.IsNullOrEmpty(lice.IsLicenseOK()))
                {
                    limit_trial = lice.IsTrialLicensed();
                }

                templateManager.SetValue("IsTrial", limit_trial);

                torsatra.Common.DTO.Jober.Process.Extraction ext = null;
                torsatra.Common.DTO.Jober.Process.NormProcess norm = null;
                torsatra.Common.DTO.Jober.Process.Statistics sts = null;

                string data = SOLDERA.Web.BLL.BLL.JobBLL.ReadStatisticsFile(invId);
                // The file is a JSON object whose three entries are JSON strings themselves, so
                // parsing takes two steps.
                torsatra.Common.Model.DataItem jsonObj = torsatra.Common.Util.CommonUtil.JsonDeserialize<torsatra.Common.Model.DataItem>(data);
                // If the file parses to null, all three DTOs stay null, and the first use of ext
                // below throws. The catch at the end logs that, and every later value stays unset.
                if (jsonObj != null)
                {
                    ext = torsatra.Common.Util.CommonUtil.JsonDeserialize<torsatra.Common.DTO.Jober.Process.Extraction>(jsonObj.GetValByKey<string>("EXTRACTION"));
                    norm = torsatra.Common.Util.CommonUtil.JsonDeserialize<torsatra.Common.DTO.Jober.Process.NormProcess>(jsonObj.GetValByKey<string>("NORMPROCESS"));
                    sts = torsatra.Common.Util.CommonUtil.JsonDeserialize<torsatra.Common.DTO.Jober.Process.Statistics>(jsonObj.GetValByKey<string>("STATS"));
                }

                #region Extraction

                templateManager.SetValue("Extraction", ext);

                // For whole-number milliseconds, 125000 gives 125000/1000/60 = 2 and
                // 125000/1000%60 = 5, which is "2 Minutes, 5 Seconds"; leftover milliseconds are
                // dropped.
                string ExtractTime = string.Format("{0} Minutes, {1} Seconds", ext.ExtractTime / 1000 / 60, ext.ExtractTime / 1000 % 60);
                templateManager.SetValue("ExtractTime", ExtractTime);
                templateManager.SetValue("SourceNum", ext.SourceNumber);
                templateManager.SetValue("SourceList", ext.SourceStr);

                // Graph data reaches the template as JSON text, and a null list becomes an empty
                // array so the page always gets valid JSON.
                if (ext.Nodes != null)
                    templateManager.SetValue("Nodes", CommonUtil.JsonSerializer(ext.Nodes));
                else
                    templateManager.SetValue("Nodes", "[]");

                if (ext.Lines != null)
                    templateManager.SetValue("Lines", CommonUtil.JsonSerializer(ext.Lines));
                else
                    templateManager.SetValue("Lines", "[]");
                #endregion

                #region Normalize
                // Same minutes-and-seconds split as the extraction time, applied to normalization
                // time.
                string NormTime = string.Format("{0} Minutes, {1} Seconds", norm.NormalizationTime / 1000 / 60, norm.NormalizationTime / 1000 % 60);
                templateManager.SetValue("NormTime", NormTime);
                // N0 adds group separators and no decimals: 1234567 becomes "1,234,567" under an
                // en-US culture.
                templateManager.SetValue("InputData", norm.InputData.ToString("N0"));
                templateManager.SetValue("OutputData", norm.OutputData.ToString("N0"));

                if (norm.Nodes != null)
                    templateManager.SetValue("NormNodes", CommonUtil.JsonSerializer(norm.Nodes));
                else
                    templateManager.SetValue("NormNodes", "[]");

                if (norm.Lines != null)
                    templateManager.SetValue("NormLines", CommonUtil.JsonSerializer(norm.Lines));
                else
                    templateManager.SetValue("NormLines", "[]");
                #endregion

                #region Statistics

                // Publish time is split into minutes and seconds in the same way.
                string PublishTime = string.Format("{0} Minutes, {1} Seconds", sts.PublishTime / 1000 / 60, sts.PublishTime / 1000 % 60);
                templateManager.SetValue("PublishTime", PublishTime);
                templateManager.SetValue("SoftCove", sts.SoftwareCoverage);
                templateManager.SetValue("Tier1Cove", sts.Tier1Coverage);
                templateManager.SetValue("Tier2Cove", sts.Tier2Coverage);

                templateManager.SetValue("DistManu", sts.DistManufacturer.ToString("N0"));
                templateManager.SetValue("DistSoft", sts.DistSoftware.ToString("N0"));
                templateManager.SetValue("DistHard", sts.DistHardware.ToString("N0"));
                templateManager.SetValue("MfgRatio", sts.MfgRatio);
                templateManager.SetValue("SwRatio", sts.SwRatio);
                templateManager.SetValue("HwRatio", sts.HwRatio);

                bool tierOne = false;
                bool tierTwo = false;

                // The tier flags copy two normalize settings: StatsKeywordAddremove sets
                // HasTierOne and StatsKeywordExec sets HasTierTwo.
                NormConfig normconfig = ServiceLocator.Instance.ConfigurationService.GetNormConfig();
                if (normconfig.Instance.StatsKeywordAddremove)
                {
                    tierOne = true;
                }
                if (normconfig.Instance.StatsKeywordExec)
                {
                    tierTwo = true;
                }

                templateManager.SetValue("HasTierOne", tierOne);
                templateManager.SetValue("HasTierTwo", tierTwo);
                #endregion
            }
            catch(Exception ex)
            {
                // Logged to the DEFAULT logger and not rethrown, so Page_Load still processes and
                // writes the page.
                SOLDERALog.SOLDERALogger.DEFAULT.Error(ex);
            }
        }
    }
}
