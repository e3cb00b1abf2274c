/*
 * Receives a file in numbered chunks under App_Data/Upload. A "cancel" request deletes the partial
 * file. Chunk 0 recreates the file and later chunks append to it, so chunks must arrive in order
 * for the stored file to match the source. Each request answers with a small JSON object reporting
 * success and the stored path, or failure with the exception text.
 */
using System;
using System.IO;
using System.Web;
using SOLDERALog;
using torsatra.Common.Util;
using LitJson;

namespace SOLDERA.Web.NConsole.ashx
{
    public class SliceUploadFile : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            string uploadPath = HttpContext.Current.Server.MapPath("~/App_Data/Upload");
            string type = context.Request["type"];
            string fileName = context.Request["name"];
            // Path.GetFileName keeps only the last segment of the name the client sent, e.g.
            // "a/b/c.zip" becomes "c.zip".
            string filepath = Path.Combine(uploadPath, Path.GetFileName(fileName));
            if ("cancel".Equals(type))
            {
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
                context.Response.Write("{\"success\":true}");
                context.Response.End();
                return;
            }
            // Convert.ToInt32 turns a missing chunk value (null) into 0, so such a request is
            // treated as a first chunk and restarts the file.
            int chunk = Convert.ToInt32(context.Request["chunk"]);
            if (!Directory.Exists(uploadPath))
                Directory.CreateDirectory(uploadPath);
            FileStream fs = null;
            // The request must carry a posted file. This index is read before the try block, so a
            // failure here does not produce the JSON error reply.
            HttpPostedFile file = context.Request.Files[0];
            try
            {
                if (chunk == 0)
                {
                    if (File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }
                    fs = new FileStream(filepath, FileMode.Create);
                }
                else
                {
                    fs = new FileStream(filepath, FileMode.Append);
                }
                Byte[] bytes = null;
                using (BinaryReader br = new BinaryReader(file.InputStream))
                {
                    // The whole chunk is read into memory, sized by its ContentLength.
                    bytes = br.ReadBytes(file.ContentLength);
                }
                fs.Write(bytes, 0, bytes.Length);
                bytes = null;
                fs.Flush();

                {
                    StringWriter sw = new StringWriter();
                    {
                        JsonWriter jw = new JsonWriter(sw);
                        jw.WriteObjectStart();
                        jw.WritePropertyName("success");
                        jw.Write(true);
                        jw.WritePropertyName("status");
                        jw.Write("success");
                        jw.WritePropertyName("filepath");
                        jw.Write(filepath.ToString());
                        jw.WriteObjectEnd();
                        sw.Flush();
                        string sMsg = sw.GetStringBuilder().ToString();
                        context.Response.Write(sMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                context.Response.Write("{\"success\":false,\"status\" : \"failed\",\"msg\":" + CommonUtil.JsonSerializer(ex.ToString()) + "}");
                SOLDERALogger.WEB.Error(GetType(), ex);
            }
            finally
            {
                // The stream is closed on both success and failure, which releases the file so the
                // next chunk can open it for append.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }


        public bool IsReusable
        {
            get { return false; }
        }
    }
}
