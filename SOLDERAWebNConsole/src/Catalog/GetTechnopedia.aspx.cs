/*
 * Prepares a page whose template receives upload and download settings together with a packed
 * request description. After the common template setup, ProcessMain reads one console
 * configuration item and takes flags, block sizes and URL patterns from it. It also collects
 * license, version and local file data and builds a request object, which is serialized to JSON,
 * compressed and Base64-encoded into the template. FormatTechnopediaUrl fills the protocol and
 * port into each URL pattern. Non-abort errors are logged and rethrown.
 */
using System;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Tool;
using SOLDERA.Web.Templates;
using torsatra.Common.Configuration;
using torsatra.Common.Const;
using torsatra.Common.DTO;
using torsatra.Common.Util;
using System.Collections.Generic;
using SOLDERALog;
using System.Text;
using System.Web;
using torsatra.Common.Model;

namespace SOLDERA.Web.NConsole.Catalog
{
    public class GetTechnopedia : System.Web.UI.Page
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {            
            try
            {
                Tools.CacheSetNull(this);
                Template template = null;
                
                template = TemplateCenter.Instance["CATALOG_TECHNOPEDIA"];
                TemplateManager templateManager = TemplateManager.FromString(template.FileBody);
                TemplateHelper.InvokeFun(templateManager);
                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                ProcessMain(templateManager);
                string str = templateManager.Process();
                Response.Write(str);              
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw ex;
            }  
        }
        
        private void ProcessMain(TemplateManager templateManager)
        {
            // jobId is read as a string and HTML-encoded before it reaches the template.
            string jobID = Tools.GetRequestVal<string>(this.Page, "jobId");
            templateManager.SetValue("jobId", Server.HtmlEncode(jobID));
            bool isTrial = JobBLL.IsTrialLicense();
            templateManager.SetValue("IsTrial", isTrial.ToString().ToLower());
            string fileId = "";
            DataItem configItem = JobBLL.GetConsoleNormConfig();
            bool isUpdateCatalog = configItem.GetValByKey<bool>("IS_UPDATE_CATALOG");
            bool isUpdateSoftwareOn = configItem.GetValByKey<bool>("IS_UPDATE_SOFTWARE_ON");
            // Both flags go to the template as the lowercase strings "true" or "false", not as
            // bools.
            templateManager.SetValue("isUpdateCatalog", isUpdateCatalog ? "true" : "false");
            templateManager.SetValue("isUpdateSoftwareOn", isUpdateSoftwareOn ? "true" : "false");
            templateManager.SetValue("autoSendUnmatch", configItem.GetStrValueByKey("AUTO_SEND_UNMATCH"));
            templateManager.SetValue("autoDeleteUnmatch", configItem.GetStrValueByKey("AUTO_DELETE_UNMATCH"));
            string unmatchFiles = JobBLL.GetUnmatchFiles("UNMATCH");
            templateManager.SetValue("unmatchFiles", unmatchFiles);
            templateManager.SetValue("technopediaUpload_web", FormatTechnopediaUrl(configItem, configItem.GetStrValueByKey("UNMATCH_WEB")));
            templateManager.SetValue("technopediaTest_web", FormatTechnopediaUrl(configItem, configItem.GetStrValueByKey("TECHNOPEDIA_TEST")));
            // The upload start block is always 0 on page load.
            templateManager.SetValue("unmatchStartBlock", 0);
            string unmatchBlockSize = configItem.GetValByKey<string>("UPLOAD_BLOCK_SIZE");
            // An empty UPLOAD_BLOCK_SIZE falls back to 2048000; any other string is passed through
            // as it is.
            templateManager.SetValue("unmatchBlockSize", unmatchBlockSize == "" ? "2048000" : unmatchBlockSize);
            List<DataItem> technopediaList = JobBLL.GetTechnopediaData();
            // lastFileId is the first entry's PKG_ID. It is "-1" when the list is empty or when
            // that id is null or empty.
            if (technopediaList.Count > 0)
            {
                fileId = string.IsNullOrEmpty(technopediaList[0].GetStrValueByKey("PKG_ID")) ? "-1" : technopediaList[0].GetStrValueByKey("PKG_ID");
            }
            else {
                fileId = "-1";
            }
            List<File_Info> fileinfos = JobBLL.GetLocalFileInfos();
            string version = JobBLL.GetCatalogVersion();
            string compName = JobBLL.GetCompName();
            string key = JobBLL.GetUserKey();
            // Trim removes surrounding whitespace and Replace removes inner CRLF pairs, e.g. "
            // 1.2\r\n3 " becomes "1.23".
            string uversion = JobBLL.GetNormalizeVersion().Trim().Replace("\r\n", "");
            List<string> files = JobBLL.GetExistingFilesMd5Code();
            templateManager.SetValue("lastFileId", fileId);
            templateManager.SetValue("FILE_INFOS", CommonUtil.JsonSerializer(fileinfos));
            templateManager.SetValue("normalizeVersion", version);
            templateManager.SetValue("companyName", compName);
            templateManager.SetValue("userKey", key);
            templateManager.SetValue("UVERSION", uversion);
            templateManager.SetValue("EXISTING_FILES", CommonUtil.JsonSerializer(files));
            templateManager.SetValue("technopediaWeb", FormatTechnopediaUrl(configItem, configItem.GetStrValueByKey("TECHNOPEDIA_WEB")));
            string catalogBlock = configItem.GetValByKey<string>("DOWNLOAD_BLOCK_SIZE");
            templateManager.SetValue("catalogBlock", catalogBlock == "" ? "2048000" : catalogBlock);
           
            // Group types are added in a fixed order, the fingerprint group first and then the
            // catalog group. With both flags off the list is empty.
            List<GrouptType> types = new List<GrouptType>();
            SOLDERALogger.WEB.Info("isUpdateSoftOn" + (isUpdateSoftwareOn ? "true" : "false"));
            SOLDERALogger.WEB.Info("isUpdateCatalog" + (isUpdateCatalog ? "true" : "false"));
            if (isUpdateSoftwareOn)
            {
                types.Add(GrouptType.SIGN_FINGERPRINT);
            }
            if (isUpdateCatalog)
            {
                types.Add(GrouptType.CATALOG);
            }
            RequestFileInfo requestFileInfo = new RequestFileInfo();
            requestFileInfo.Version = version;
            requestFileInfo.License = key;
            requestFileInfo.CompanyID = compName;
            // An empty DOWNLOAD_BLOCK_SIZE gives 2048000; otherwise the same key is read again as
            // a long.
            requestFileInfo.BlockSize = configItem.GetValByKey<string>("DOWNLOAD_BLOCK_SIZE") == "" ? 2048000 : configItem.GetValByKey<long>("DOWNLOAD_BLOCK_SIZE");
            requestFileInfo.LastFileID = fileId;
            requestFileInfo.RequiredGroupTypes = types;
            // Only an exact "4.1" sends the full local file info list. Any other value, including
            // an empty one, sends the trimmed version and the MD5 list instead, so only one of the
            // two sets is filled.
            if (configItem.GetValByKey<string>("SYNC_REQUEST_MODEL") == ("4.1"))
            { //4.1
                requestFileInfo.Files = fileinfos;
            }
            else
            {//>= 4.2
                requestFileInfo.UVersion = uversion;
                requestFileInfo.ExistingFiles = files;
            }
            // The JSON is encoded with Encoding.Default, the system ANSI code page, then
            // compressed and Base64-encoded so it can sit in the template as text.
            byte[] base64Bytes = Encoding.Default.GetBytes(CommonUtil.JsonSerializer(requestFileInfo));
            byte[] zipBytes = ZipUtil.Compress(base64Bytes);
            templateManager.SetValue("Requestinfo", Convert.ToBase64String(zipBytes));
            // In the logged copy every occurrence of the user key is masked. An empty key is
            // skipped because string.Replace throws ArgumentException for an empty oldValue.
            string loggedRequestInfo = CommonUtil.JsonSerializer(requestFileInfo);
            if (!string.IsNullOrEmpty(key))
            {
                loggedRequestInfo = loggedRequestInfo.Replace(key, "******");
            }
            SOLDERALogger.WEB.Info("Requestinfo: " + loggedRequestInfo);
            SOLDERALogger.WEB.Info("Requestinfo: " + loggedRequestInfo);
            SOLDERALogger.WEB.Info("Requestinfo Compress length: " + zipBytes.Length);
        }

        private string FormatTechnopediaUrl(DataItem configItem, string url)
        {
            string protocalType = "";
            string port = "";
            if (configItem.GetStrValueByKey("USE_SSL").Equals("HTTP"))
            {
                protocalType = "http";
                port = configItem.GetStrValueByKey("HTTP_PORT");
                port = string.IsNullOrEmpty(port) ? "80" : port;
            }
            else
            {
                protocalType = "https";
                port = configItem.GetStrValueByKey("SSL_PORT");
                port = string.IsNullOrEmpty(port) ? "443" : port;
            }
            return string.Format(url, protocalType, port);
        }
    }
}
