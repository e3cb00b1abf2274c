/*
 * Exposes ASMX web methods for licence queries, analyze and user-console activation, user-role
 * management and version info, handing the work to JobBLL, UserRightBLL, LicenseBLL and
 * UserRightService. Every public web method first calls VerifyValidRequest, which rejects the call
 * unless the caller's address or remote host is in an allow-list. That list is rebuilt on each
 * call from loopback names, resolved loopback addresses, the App_Data/UserConsoleIP.temp entry and
 * the configured BI server host. Because of this, the host saved by ActivateUserConsole becomes an
 * allowed caller for later calls. Several user-right methods also require a safekey, and the
 * activation methods read, change and save NormalizeBICfg.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.NConsole.l18N;
using SOLDERALog;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO.Jober.Process;
using torsatra.Common.DTO.Jober.Security;
using torsatra.Common.Util;
using SOLDERA.Web.Tool;
using torsatra.Common.DTO.Jober.UI;
using LicenseLib;
using SOLDERA.Web.Services.Helper;

namespace SOLDERA.Web.NConsole.Services
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class AdminConsoleService : System.Web.Services.WebService
    {
        /// <summary>
        /// Writes a JSONP reply only when jsoncallback is a dotted JavaScript identifier: for
        /// app.cb it writes app.cb({...}) and ends the response, which throws ThreadAbortException.
        /// A missing or non-matching callback writes nothing and returns normally.
        /// </summary>
        private void InvokeJsonResponse(HttpContext httpContext,object serObject)
        {
            string jsonCallback = httpContext.Request["jsoncallback"];
            if (!string.IsNullOrEmpty(jsonCallback) && Regex.IsMatch(jsonCallback, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$"))
            {
                string strJsonResult = jsonCallback + "(" + CommonUtil.JsonSerializer(serObject) + ")";
                httpContext.Response.Write(strJsonResult);
                httpContext.Response.End();
            }
        }

        [WebMethod(Description = "string GetRoles(string username)")]
        public string GetRoles(string username)
        {
            VerifyValidRequest();

            return UserRightBLL.GetRoles(username);
        }

        [WebMethod(Description = "int IsExistLDAPUser(string loginUser, string pwd)")]
        public int IsExistLDAPUser(string loginUser, string pwd)
        {
            VerifyValidRequest();

            return UserRightBLL.IsExistLDAPUser(loginUser, pwd);
        }

        /// <summary>
        /// Queues the LOAD_ANALYZE step for each eligible job. SYNCHRONIZE jobs are skipped. NCM,
        /// NORMALIZE and PURCHASE_ORDER jobs are skipped when their OutputFormat has
        /// CheckedAutoPopuBI equal to 0. Any other job type goes straight to the final check.
        /// </summary>
        [WebMethod(Description = "void BulkAnalyzeLoad()")]
        public void BulkAnalyzeLoad()
        {
            VerifyValidRequest();

            try
            {
                List<BaseJobProcess> lstJobs = JobBLL.FindJobList();
                foreach (var job in lstJobs)
                {
                    if (job.JobType == "SYNCHRONIZE")
                    {
                        continue;
                    }
                    else if (job.JobType == "NCM")
                    {
                        // Each branch deserializes ProcessData into that job kind's process type.
                        // JSON that fails to deserialize throws and ends the loop through the
                        // catch below.
                        var processData = CommonUtil.JsonDeserialize<NCMProcess>(job.ProcessData);
                        if (processData.OutputFormat.CheckedAutoPopuBI == 0)
                            continue;
                    }
                    else if (job.JobType == "NORMALIZE")
                    {
                        var processData = CommonUtil.JsonDeserialize<NormalizeProcess>(job.ProcessData);
                        if (processData.OutputFormat.CheckedAutoPopuBI == 0)
                            continue;
                    }
                    else if (job.JobType == "PURCHASE_ORDER")
                    {
                        var processData = CommonUtil.JsonDeserialize<POProcess>(job.ProcessData);
                        if (processData.OutputFormat.CheckedAutoPopuBI == 0)
                            continue;
                    }

                    // Jobs with CombineTo of 1 or more, or already running, are left alone.
                    if (job.CombineTo < 1 && !JobBLL.IsRunningProcess(job.JobId))
                        JobBLL.RetryProcessByStep(job.JobId, "LOAD_ANALYZE");
                }
            }
            catch (Exception e)
            {
                // The first exception stops the loop, so later jobs are not retried. The caller
                // still gets a normal return, with only a warning logged.
                SOLDERALogger.WEB.Warn("Retry process: " + e.Message); //Ignore error occured in retry
            }
        }       

        /// <summary>
        /// Turns on automatic BI population and sets HasAnalyze from the licence: 1 when it
        /// includes BI, 0 when it only includes the user console. With neither, it throws before
        /// anything is saved.
        /// </summary>
        [WebMethod(Description = "void ActivateAnalyze()")]
        public void ActivateAnalyze()
        {
            VerifyValidRequest();

            NormalizeBICfg biCfg = JobBLL.GetNormalizeBIConfig();
            biCfg.CheckedAutoPopuBI = 1;

            var userKey = SOLDERA.Web.BLL.BLL.JobBLL.GetUserKey();
            var compName = JobBLL.GetCompName();

            var licenserHelper = new LicenserHelper(compName, userKey);
            if (licenserHelper.IsContainBI())
            {
                biCfg.HasAnalyze = 1;
            }
            else if (licenserHelper.IsContainUserConsole())
            {
                biCfg.HasAnalyze = 0;
            }
            else
            {
                throw new Exception(Resource_en.NotUserConsole);
            }

            // SaveNormalizeBIConfig reports failure as a non-empty string, which is turned into an
            // exception here.
            string err = JobBLL.SaveNormalizeBIConfig(biCfg);
            if (!string.IsNullOrEmpty(err))
                throw new Exception(err);
        }

        /// <summary>
        /// Same licence rules as ActivateAnalyze, but it also stores the BI server host, user and
        /// password. The stored host becomes an allowed caller in GetValidRequestList.
        /// </summary>
        [WebMethod(Description = "void ActivateAnalyze(string host, string user, string pwd)")]
        public void ActivateUserConsole(string host, string user, string pwd)
        {
            VerifyValidRequest();

            var httpCtx = HttpContext.Current;
            string hostval = host;
            // With no host given, the caller's REMOTE_HOST is used. A value starting with a colon,
            // such as the IPv6 loopback ::1, is stored as localhost.
            if (string.IsNullOrEmpty(host))
            {
                hostval = httpCtx.Request.ServerVariables["REMOTE_HOST"];
                if (hostval.StartsWith(":"))
                {
                    hostval = "localhost";
                }
            }
            //host,user,pwd
            NormalizeBICfg biCfg = JobBLL.GetNormalizeBIConfig();
            biCfg.BIServerUrl = hostval;
            biCfg.BIUser = user;
            // The password arrives RSA-encoded and is assigned to the config after decoding.
            biCfg.BIPassword = EncryptUtil.SafeRSADecode(pwd);
            biCfg.CheckedAutoPopuBI = 1;

            var userKey = SOLDERA.Web.BLL.BLL.JobBLL.GetUserKey();
            var compName = JobBLL.GetCompName();

            var licenserHelper = new LicenserHelper(compName, userKey);
            if (licenserHelper.IsContainBI())
            {
                biCfg.HasAnalyze = 1;
            }
            else if (licenserHelper.IsContainUserConsole())
            {
                biCfg.HasAnalyze = 0;
            }
            else
            {
                throw new Exception(Resource_en.NotUserConsole);
            }

            string err = JobBLL.SaveNormalizeBIConfig(biCfg);
            if (!string.IsNullOrEmpty(err))
                throw new Exception(err);
        }

        [WebMethod(Description = "void DeActivateAnalyze()")]
        public void DeActivateAnalyze()
        {
            VerifyValidRequest();

            NormalizeBICfg biCfg = JobBLL.GetNormalizeBIConfig();
            // Clears only CheckedAutoPopuBI; HasAnalyze and the BI server settings keep their
            // values.
            biCfg.CheckedAutoPopuBI = 0;
            string err = JobBLL.SaveNormalizeBIConfig(biCfg);
            if (!string.IsNullOrEmpty(err))
                throw new Exception(err);
        }

        /// <summary>
        /// Records an operation under the current session's user name and returns JobBLL's int
        /// result unchanged.
        /// </summary>
        private int AddTracking(string orpType, object data)
        {
            UserSession userSession = new UserSession(System.Web.HttpContext.Current);
            return JobBLL.AddTracking(userSession.UserName, orpType, data);
        }

        /// <summary>
        /// Adds one role to a user's existing rights. The safekey is compared with a constant
        /// string here, not with JobBLL.GetUserKey, and the user or group must pass
        /// CheckUserOrGroup. Either failure throws before anything is written.
        /// </summary>
        [WebMethod(Description = "void AppendUserCredential(string username, string rightname, string safekey)")]
        public void AppendUserCredential(string username, string roldid, string safekey)
        {
            VerifyValidRequest();

            string key = "<SAFE_KEY_PLACEHOLDER>";
            if (!safekey.Equals(key))
            {
                throw new Exception(Resource_en.Safekey_Not_Correct);
            }

            var operateType = "edit";
            bool isExistUser = UserRightBLL.CheckUserOrGroup(username);
            if (!isExistUser)
            {
                throw new Exception(string.Format("The user does not legal: {0}", username));
            } 

            List<UserRights> userrightList = null;
            // 判断是否是修改Perm:1) 用户名存在,2) 数据库中用户的role不为空
            bool isExists = UserRightBLL.IsExistsUserName(username);
            if (isExists == false)
            {
                operateType = "new";
            }
            else
            {
                userrightList = UserRightBLL.FindJsonUserRightByUser(username);
                if (userrightList.Count>0)
                {
                    operateType = "edit";
                }
                else
                {
                    operateType = "new";
                }
            }

            SOLDERALogger.WEB.Info("userrightList not exists: " + (userrightList==null).ToString());

            // When the user name was not found, no list was loaded, so an empty one is created for
            // the new role to be appended to.
            if (userrightList == null)
            {
                userrightList = new List<UserRights>();
            }

            //添加新的role进用户原有role聚合起来的集合里
            UserRights acl = new UserRights();
            acl.MatchName = username;
            acl.RoleId = roldid;
            acl.IsAuth = 1;
            acl.UserType = "User";
            // The whole list, existing rights plus this one, is passed to AppendUserCredential. No
            // duplicate check is made, so a role already present is added again.
            userrightList.Add(acl);

            SOLDERALogger.WEB.Info("userrightList count: " + userrightList.Count.ToString());

            //生成操作记录
            string trackingType = string.Empty;
            if (string.Equals(operateType, "edit", StringComparison.OrdinalIgnoreCase))
            {
                trackingType = "EIDT_USER_ROLE";
            }
            else
            {
                trackingType = "ASSIGN_USER_ROLE";
            }
            // AddTracking is called before the save, so it runs even when the save below returns
            // an error.
            AddTracking(trackingType, String.Format("User/Group:{0},jsonRights:{1}", username, roldid));

            //保存
            string err = UserRightBLL.AppendUserCredential(username, userrightList);
            if (!string.IsNullOrWhiteSpace(err))
                throw new Exception(err);
        }

        /// <summary>
        /// GetLicenseConfig emits these property names unchanged as JSON keys, so renaming one
        /// changes the JSON the client reads.
        /// </summary>
        public class LicenseConfig
        {
            public bool has_normalize { get; set; }
            public bool has_private_catalog { get; set; }
            public bool has_analyze { get; set; }
            public bool is_trial_key { get; set; }
            public string auth_type { get; set; }
        }

        /// <summary>
        /// Returns nothing through SOAP; it writes the JSON itself, for example
        /// {"has_normalize":true,"has_private_catalog":false,"has_analyze":true,"is_trial_key":false,"auth_type":"LDAP"}.
        /// </summary>
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [WebMethod(Description = "LicenseConfig GetLicenseConfig()")]
        public void GetLicenseConfig()
        {
            VerifyValidRequest();

            LicenseInfo licenseInfo = LicenseBLL.GetLicenseInfoByCfg();
            // has_normalize needs an exact, case-insensitive product-name match. The other two
            // flags are substring tests on the Reporting text.
            bool isNormailze = licenseInfo.ProductName.Equals("SOLDERA Normalize",StringComparison.OrdinalIgnoreCase);
            bool isPC = licenseInfo.Reporting.IndexOf("Private Catalog", StringComparison.OrdinalIgnoreCase) > -1;
            bool isAnalyze = licenseInfo.Reporting.IndexOf("SOLDERA Analyze", StringComparison.OrdinalIgnoreCase) > -1;
            bool isTrial = LicenseBLL.IsTrialKey();
            bool isWinAuth = UserRightBLL.IsWindowsAuth();
            
            //Conver to Json
            LicenseConfig licenseConfig = new LicenseConfig();
            licenseConfig.has_normalize = isNormailze;
            licenseConfig.has_private_catalog = isPC;
            licenseConfig.has_analyze = isAnalyze;
            licenseConfig.is_trial_key = isTrial;
            licenseConfig.auth_type = isWinAuth ? "WA" : "LDAP";

            var serializer = new JavaScriptSerializer();
            string json = serializer.Serialize(licenseConfig);

            // Flush sends the JSON, and SuppressContent drops any output the web-service handler
            // would append afterwards. CompleteRequest then ends the pipeline without the thread
            // abort that Response.End causes.
            Context.Response.Write(json);
            Context.Response.Flush();
            Context.Response.SuppressContent = true;
            Context.ApplicationInstance.CompleteRequest();
        }

        [WebMethod(Description = "string GetAuthenticationConfig()")]
        public string GetAuthenticationConfig()
        {
            VerifyValidRequest();

            // Builds the JSON text by hand, giving { "authentication": "WA" } or {
            // "authentication": "LDAP" }.
            StringBuilder sb = new StringBuilder(64);
            sb.Append("{ \"authentication\": \"");
            bool isWinAuth = UserRightBLL.IsWindowsAuth();
            sb.Append(isWinAuth ? "WA" : "LDAP");
            sb.Append("\" }");

            return sb.ToString();
        }

        [WebMethod(Description = "bool HasUserConsole()")]
        public bool HasUserConsole()
        {
            VerifyValidRequest();

            return HasReportInLicenseInfo("User Console");
        }
        [WebMethod(Description = "bool HasPrivateCatalog()")]
        public bool HasPrivateCatalog()
        {
            VerifyValidRequest();

            return HasReportInLicenseInfo("Private Catalog");
        }
        [WebMethod(Description = "bool HasSOLDERAAnalyze()")]
        public bool HasSOLDERAAnalyze()
        {
            VerifyValidRequest();

            return HasReportInLicenseInfo("SOLDERA Analyze");
        }

        [WebMethod(Description = "bool HasNormalize()")]
        public bool HasNormalize()
        {
            VerifyValidRequest();

            LicenseInfo licenseInfo = LicenseBLL.GetLicenseInfoByCfg();
            bool isNormailze = licenseInfo.ProductName.Equals("SOLDERA Normalize", StringComparison.OrdinalIgnoreCase);
            return isNormailze;
        }

        [WebMethod(Description = "string GetGroupsForUser(string username)")]
        public string GetGroupsForUser(string username)
        {
            VerifyValidRequest();

            return CommonUtil.JsonSerializer(UserRightBLL.GetLDAPGroupForUser(username));
        }

        /// <summary>
        /// A case-insensitive substring test, so for example HasUserConsole is true for any
        /// Reporting text containing User Console, wherever it appears.
        /// </summary>
        private bool HasReportInLicenseInfo(string StrReport)
        {
            LicenseInfo licenseInfo = LicenseBLL.GetLicenseInfoByCfg();
            bool blFind = licenseInfo.Reporting.IndexOf(StrReport, StringComparison.OrdinalIgnoreCase) > -1;
            return blFind;
        }

        [WebMethod(Description = "string GetUsersForTechadmin()")]
        public string GetUsersForTechadmin()
        {
            VerifyValidRequest();

            return UserRightBLL.GetUsersForTechadmin();
        }

        [WebMethod(Description = "string GetVersionInfo()")]
        public string GetVersionInfo()
        {
            VerifyValidRequest();

            string tpvStr = JobBLL.GetTechnopediaVersion();
            string normalizeVersionStr = JobBLL.GetNormalizeVersion();
            return CommonUtil.JsonSerializer(new d<string, string>(tpvStr, normalizeVersionStr));
        }

        [WebMethod(Description = "void ResetAnalyzeSync()")]
        public void ResetAnalyzeSync()
        {
            VerifyValidRequest();

            try
            {
                JobBLL.ResetAnalyzeSync();
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error("ResetAnalyzeSync failed.", ex);
                throw;
            }
        }

        [WebMethod(Description = "bool IsTrialKey()")]
        public bool IsTrialKey()
        {
            VerifyValidRequest();

            return LicenseBLL.IsTrialKey();
        }

        /// <summary>
        /// This and the following safekey methods compare against JobBLL.GetUserKey. On a mismatch
        /// they return the Safekey_Not_Correct text as the result instead of throwing, so callers
        /// must tell that message apart from data. CheckUserOrGroup returns false instead.
        /// </summary>
        [WebMethod(Description = "string FindUserRolesList(string safekey)")]
        public string FindUserRolesList(string safekey)
        {
            VerifyValidRequest();

            if (safekey == JobBLL.GetUserKey())
            {
                UserRightService userRightService = new UserRightService();
                return userRightService.FindUserRolesList();
            }
            return Resource_en.Safekey_Not_Correct;
        }

        [WebMethod(Description = "string FindJsonUserRightList(string safekey)")]
        public string FindJsonUserRightList(string safekey)
        {
            VerifyValidRequest();

            if (safekey == JobBLL.GetUserKey())
            {
                UserRightService userRightService = new UserRightService();
                return userRightService.FindJsonUserRightList();
            }
            return Resource_en.Safekey_Not_Correct;
        }
        [WebMethod(Description = "string FindJsonUserRight(string matchName, string safekey)")]
        public string FindJsonUserRight(string matchName, string safekey)
        {
            VerifyValidRequest();

            if (safekey == JobBLL.GetUserKey())
            {
                UserRightService userRightService = new UserRightService();
                return userRightService.FindJsonUserRight(matchName);
            }
            return Resource_en.Safekey_Not_Correct;
        }

        [WebMethod(Description = "void AssignUserRoleByNormalizeCMD(string username, string roles, string safekey)")]
        public string AssignUserRoleByNormalizeCMD(string username, string roles, string usertype, string safekey)
        {
            VerifyValidRequest();

            if (safekey == JobBLL.GetUserKey())
            {
                UserRightService userRightService = new UserRightService();
                return userRightService.AssignUserRoleByNormalizeCMD(username, roles, usertype);
            }
            return Resource_en.Safekey_Not_Correct;
        }

        [WebMethod(Description = "bool CheckUserOrGroup(string matchName, string safekey)")]
        public bool CheckUserOrGroup(string matchName, string safekey)
        {
            VerifyValidRequest();

            if (safekey == JobBLL.GetUserKey())
            {
                UserRightService userRightService = new UserRightService();
                return userRightService.CheckUserOrGroup(matchName);
            }
            return false;
        }

        [WebMethod(Description = "string RemoveUserRightByMatchNames(string matchNames, string safekey)")]
        public string RemoveUserRightByMatchNames(string matchNames, string safekey)
        {
            VerifyValidRequest();

            if (safekey == JobBLL.GetUserKey())
            {
                UserRightService userRightService = new UserRightService();
                return userRightService.RemoveUserRightByMatchNames(matchNames);
            }
            return Resource_en.Safekey_Not_Correct;
        }

        [WebMethod(Description = "void UpdateUserConsoleUrlSetting(string userConsoleUrl)")]
        public void UpdateUserConsoleUrlSetting(string userconsoleUrl)
        {
            VerifyValidRequest();

            try
            {
                JobBLL.UpdateUserConsoleUrlSetting(userconsoleUrl);
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error("The error occurred when the UpdateUserConsoleUrlSetting method is executed: ", ex);
                throw;
            }
        }

        /// <summary>
        /// Ensure the connection comes from the user console server.
        /// </summary>
        private void VerifyValidRequest()
        {
            // Allows the call when the caller's address or remote host appears in the allow-list.
            // Any failure is logged and rethrown as one generic exception, so callers always see
            // the same message. This covers both a missing match and a DNS error while building
            // the list.
            try
            {
                HashSet<string> validRequestList = GetValidRequestList();   // valid request
                HashSet<string> requestList = GetRequestList(); // current request

                // Intersect uses default ordinal string equality, so matching is exact and
                // case-sensitive.
                IEnumerable<string> intersectList = validRequestList.Intersect(requestList);

                int count = intersectList.Count();
                if (count == 0)
                {
                    throw new Exception("No authentication!");
                }
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error("Error occurred when check if the request IP is valid.", ex);
                throw new Exception("Error occurred when check if the request IP is valid.");
            }
        }
        /// <summary>
        /// Collects the allowed caller values: the three loopback names, the resolved loopback
        /// addresses, the UserConsoleIP.temp entry and the configured BI host. It is rebuilt on
        /// every web-method call, so changes to the file or the BI config take effect immediately.
        /// </summary>
        private HashSet<string> GetValidRequestList()
        {
            HashSet<string> validRequestList = new HashSet<string>();
            validRequestList.Add("127.0.0.1");
            validRequestList.Add("localhost");
            validRequestList.Add("::1");

            GetLocalRealIP(ref validRequestList);

            // The file is optional; when it is absent, only the other sources contribute.
            string ipFilePath = Server.MapPath("~/App_Data/UserConsoleIP.temp");
            if (File.Exists(ipFilePath))
            {
                using (StreamReader sr = new StreamReader(ipFilePath, Encoding.UTF8))
                {
                    // The whole file content becomes one entry without trimming. To match, the
                    // file must hold a single address with no trailing line break.
                    string consoleIP = sr.ReadToEnd();
                    if (!string.IsNullOrWhiteSpace(consoleIP))
                    {
                        SOLDERALogger.WEB.DebugFormat("The value in UserConsoleIP.temp is [{0}]. [{1}]", consoleIP, ipFilePath);
                        validRequestList.Add(consoleIP);
                    }
                }
            }

            //The BI_CONFIG_NORMALIZE_BI_SERVER_URL value should be IP:Port, but it may be hostname
            NormalizeBICfg cfg = JobBLL.GetNormalizeBIConfig();
            SOLDERALogger.WEB.DebugFormat("The BI_CONFIG_NORMALIZE_BI_SERVER_URL value is [{0}]", cfg.BIServerUrl);
            if (!string.IsNullOrWhiteSpace(cfg.BIServerUrl))
            {
                string biHost = cfg.BIServerUrl.Trim();
                int colonIndex = biHost.LastIndexOf(':');
                // Strips a port only when the value has exactly one colon after its first
                // character: bihost:8080 becomes bihost. An IPv6 literal with several colons is
                // kept whole.
                if (colonIndex > 0 && biHost.IndexOf(':') == colonIndex)
                    biHost = biHost.Substring(0, colonIndex);
                validRequestList.Add(cfg.BIServerUrl);  // Such as, the address is hostname
                validRequestList.Add(biHost);
                GetIPByHostname(biHost, ref validRequestList); // The IP is from parsing WebService url
            }

            SOLDERALogger.WEB.InfoFormat("The valid request IP: [{0}]", string.Join(",", validRequestList));

            return validRequestList; 
        }

        private void GetIPByHostname(string hostName, ref HashSet<string> validRequestList)
        {
            try
            {
                // An unresolvable host throws SocketException, which is rethrown. It becomes
                // VerifyValidRequest's generic failure, rejecting every call while the configured
                // BI host cannot be resolved.
                IPHostEntry ips = Dns.GetHostEntry(hostName);
                foreach (IPAddress addr in ips.AddressList)
                {
                    validRequestList.Add(addr.ToString());
                }
            }
            catch (SocketException e)
            {
                SOLDERALogger.WEB.Error(string.Format("The IP of the host name cannot be resolved by DNS. [{0}]", hostName), e);
                throw;
            }
        }

        private void GetLocalRealIP(ref HashSet<string> validRequestList)
        {
            // Resolves the loopback literal through DNS and adds whatever addresses come back.
            GetIPByHostname("127.0.0.1", ref validRequestList);
        }

        private HashSet<string> GetRequestList()
        {
            HashSet<string> requestList = new HashSet<string>();

            // When UserHostAddress and REMOTE_HOST are equal, the set keeps one copy. Either one
            // matching the allow-list is enough.
            string userHostAddress = System.Web.HttpContext.Current.Request.UserHostAddress;
            requestList.Add(userHostAddress);

            string remoteHost = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_HOST"];
            requestList.Add(remoteHost);

            SOLDERALogger.WEB.InfoFormat("The request IP is: [{0}]", string.Join(",", requestList));

            return requestList;
        }
    }
}
