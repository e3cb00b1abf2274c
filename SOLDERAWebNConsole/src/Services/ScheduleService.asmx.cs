/*
 * Serves job schedule reads, edits and next-run calculations as web methods built on JobBLL and
 * the Schedule singleton. Edits follow the same sequence as the other services: a read-only
 * session stops the call, a tracking record is written under the session's user name, and then
 * JobBLL applies the change. The run-time and description methods deserialize a JobSchedule from
 * JSON. The simple and advanced description methods also parse its NSchedule field, a nested JSON
 * string, into a NormalizeSchedule.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.ComponentModel;
using SOLDERA.Web.BLL;
using SOLDERA.Web.BLL.BLL;
using torsatra.Common.Util;
using torsatra.Common.DTO.Jober.Schedule;
using SOLDERA.Web.Tool;
using System.Web.Script.Services;
using torsatra.Common.Model;
using static torsatra.Common.Const.ConstMgr;
using System.Text.RegularExpressions;

namespace SOLDERA.Web.NConsole.Services
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class ScheduleService : System.Web.Services.WebService
    {
        /// <summary>
        /// Writes JSONP and ends the response when jsoncallback is a dotted identifier chain;
        /// otherwise it does nothing.
        /// </summary>
        private void InvokeJsonResponse(HttpContext httpContext, object serObject)
        {
            string jsonpcb = httpContext.Request["jsoncallback"];
            if (!string.IsNullOrEmpty(jsonpcb) && Regex.IsMatch(jsonpcb, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$"))
            {
                string jsonp = jsonpcb + "(" + CommonUtil.JsonSerializer(serObject) + ")";
                httpContext.Response.ContentType = "application/javascript";
                httpContext.Response.Write(jsonp);
                httpContext.Response.End();
            }
        }
        
        private bool IsNormalizeReadOnly()
        {
            var r = false;
            UserSession userSession = new UserSession(HttpContext.Current);
            if (userSession.IsMatch())
            {
                r = userSession.IsNormalizeReadOnly();
            }

            return r;
        }

        [WebMethod(Description = "return const item list.")]
        public DataItem GetScheduleConstItems(string asKey)
        {
            // Returns the DataItem object itself rather than a JSON string, so SOAP and script
            // callers get the framework's own serialization of it.
            var item = Schedule.Instance.GetConstKeyByAsKey(asKey);
            InvokeJsonResponse(System.Web.HttpContext.Current, item);
            return item;
        }

        [WebMethod(Description = "JobSchedule GetJobSchedule(int schId)")]
        public string GetJobSchedule(int schId)
        {
            return CommonUtil.JsonSerializer(JobBLL.GetJobSchedule(schId));
        }

        [WebMethod(Description = "List<JobSchedule> FindJobScheduleList()")]
        public string FindJobScheduleList()
        {
            string json =CommonUtil.JsonSerializer(JobBLL.FindJobScheduleList());
            InvokeJsonResponse(System.Web.HttpContext.Current, json);
            return json;
        }

        [WebMethod(Description = "void UpdateSchedule(JobSchedule jobSchedule)")]
        public void UpdateSchedule(string jobSchedule)
        {
            // Read-only sessions return silently, with no tracking and no update.
            if (IsNormalizeReadOnly()) { return; }

            // The raw JSON is tracked before it is parsed, so a request whose JSON fails to
            // deserialize still leaves a tracking entry.
            AddTracking("SCHEDULE_PROCESS", jobSchedule);
            var objUserStore = CommonUtil.JsonDeserialize<JobSchedule>(jobSchedule);
            JobBLL.UpdateSchedule(objUserStore);
            InvokeJsonResponse(System.Web.HttpContext.Current, "");
        }

        [WebMethod(Description = "void EnableSchedule(int schId, bool isEnable)")]
        public void EnableSchedule(int schId, bool isEnable)
        {
            if (IsNormalizeReadOnly()) { return; }

            // The flag only chooses the tracking label; the same schId and flag are then passed on
            // to JobBLL.
            if (isEnable)
            {
                AddTracking("ENABLE_SCHEDULE", schId);
            }
            else
            {
                AddTracking("DISABLE_SCHEDULE", schId);
            }

            JobBLL.EnableSchedule(schId, isEnable);
        }

        [WebMethod(Description = "string GetNextRunTime(string jsonJobSchedule)")]
        public string GetNextRunTime(string jsonJobSchedule)
        {
            var jobSchedule = CommonUtil.JsonDeserialize<JobSchedule>(jsonJobSchedule);
            DateTime runTime = JobBLL.GetNextRunTime(jobSchedule);
            // Converting to UTC and back yields server local time. A Local or Unspecified value
            // round-trips to itself, while a Utc value is shifted to local time. The g format is
            // the current culture's short date followed by its short time.
            DateTime runTimeUtc = runTime.ToUniversalTime();
            return runTimeUtc.ToLocalTime().ToString("g");
        }

        [WebMethod(Description = "string GetSimpleScheduleDesc(string jsonJobSchedule)")]
        public string GetSimpleScheduleDesc(string jsonJobSchedule)
        {
            var jobSchedule = CommonUtil.JsonDeserialize<JobSchedule>(jsonJobSchedule);

            DateTime submitTime = DateTime.Now;
            // The base time is the later of LastRunTime and UpdateTime, and a tie picks
            // UpdateTime. For example, a schedule last run at 08:00 and edited at 09:30 is
            // measured from 09:30.
            submitTime = jobSchedule.LastRunTime > jobSchedule.UpdateTime ? jobSchedule.LastRunTime : jobSchedule.UpdateTime;
            DateTime runTime = JobBLL.GetNextRunTimeSimple(CommonUtil.JsonDeserialize<NormalizeSchedule>(jobSchedule.NSchedule), submitTime);
            DateTime runTimeUtc = runTime.ToUniversalTime();
            // The same UTC-then-local conversion as GetNextRunTime, but here the text carries a
            // fixed English prefix.
            return  "Next scheduled time: " + runTimeUtc.ToLocalTime().ToString("g");

        }

        [WebMethod(Description = "string GetAdvScheduleDesc(string jsonJobSchedule)")]
        public string GetAdvScheduleDesc(string jsonJobSchedule)        
        {
            var jobSchedule = CommonUtil.JsonDeserialize<JobSchedule>(jsonJobSchedule);
            // NSchedule is a JSON string held inside the schedule JSON, so it is parsed a second
            // time; the description text itself comes from JobBLL.
            return JobBLL.GetAdvScheduleDesc(CommonUtil.JsonDeserialize<NormalizeSchedule>(jobSchedule.NSchedule));

        }

        private int AddTracking(string orpType, object data)
        {
            UserSession userSession = new UserSession(HttpContext.Current);
            return JobBLL.AddTracking(userSession.UserName, orpType, data);
        }        
    }
}
