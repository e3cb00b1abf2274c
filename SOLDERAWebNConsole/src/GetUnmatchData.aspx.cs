/*
 * Returns one block of a file as JSON. It reads the file path and a JSON UnmatchFileInfo from the
 * request, asks the synchronize service for that block, stores the text in BlockContent and writes
 * the whole object back.
 */
namespace SOLDERA.Web.NConsole
{
    using System;
    using SOLDERA.Web.BLL.BLL;
    using SOLDERA.Web.Tool;
    using SOLDERALog;

    public class GetUnmatchData : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string invPath = Tools.GetRequestVal<string>(this.Page, "path");
                string jsonUnmatch = Tools.GetRequestVal<string>(this.Page, "jsonUnmatch");
                torsatra.Common.DTO.UnmatchFileInfo objUnmatchFileInfo = torsatra.Common.Util.CommonUtil.JsonDeserialize<torsatra.Common.DTO.UnmatchFileInfo>(jsonUnmatch);

                torsatra.Common.ServiceInterfaces.ISynchronizeService service = ServiceLocator.Instance.SynchronizeService;
                // The range end is the start plus the size: for StartBlock 2048 and BlockSize 512,
                // the call gets 2048, 2560 and 512.
                string strBlockContent = service.ReadFile(invPath, objUnmatchFileInfo.StartBlock, objUnmatchFileInfo.StartBlock + objUnmatchFileInfo.BlockSize, objUnmatchFileInfo.BlockSize);
                objUnmatchFileInfo.BlockContent = strBlockContent;
                Response.Write(torsatra.Common.Util.CommonUtil.JsonSerializer(objUnmatchFileInfo));
                Response.Flush();
                Response.End();
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error(ex);
            }
        }
    }
}
