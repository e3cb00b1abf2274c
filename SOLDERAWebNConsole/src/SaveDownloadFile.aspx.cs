/*
 * Receives a file transfer as a JSON TransferFileInfo in the request and hands it to
 * JobBLL.SaveDownloadFile. Nothing is written to the response body here.
 */
namespace SOLDERA.Web.NConsole
{
    using System;
    using SOLDERA.Web.BLL.BLL;
    using SOLDERA.Web.Tool;
    using SOLDERALog;
    using torsatra.Common.DTO;
    using torsatra.Common.Util;

    public class SaveDownloadFile : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string jsonTransferFileInfo = Tools.GetRequestVal<string>(this.Page, "jsonTransferFileInfo");
                // A missing or empty parameter is logged at debug level, and the request ends
                // without saving.
                if (string.IsNullOrEmpty(jsonTransferFileInfo))
                {
                    SOLDERALogger.WEB.Debug("jsonTransferFileInfo is empty.");
                    return;
                }

                TransferFileInfo objTransferFileInfo = CommonUtil.JsonDeserialize<TransferFileInfo>(jsonTransferFileInfo);
                // When deserialization yields null, only a debug message is logged.
                if (objTransferFileInfo != null)
                {
                    JobBLL.SaveDownloadFile(objTransferFileInfo);

                    objTransferFileInfo.Content = "";
                    objTransferFileInfo.BlockContent = "";
                }
                else
                {
                    SOLDERALogger.WEB.Debug("TransferFileInfo is empty.");
                }
            }
            catch (Exception ex)
            {
                // Save failures are logged and rethrown to the ASP.NET error handling.
                SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }

        }
    }
}
