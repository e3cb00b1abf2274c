/*
 * Saves one uploaded file into App_Data/Upload. It accepts either a multipart form post or a raw
 * request body whose file name comes from the qqfile parameter. Both paths delete an existing file
 * of the same name first and reply with the same JSON shape: success with the saved path, or
 * failure with the exception text, which is also logged.
 */
using System;
using System.Web;
using System.IO;
using SOLDERALog;
using torsatra.Common.Util;
using LitJson;

namespace SOLDERA.Web.NConsole.ashx
{
    public class UploadFile : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {

            context.Response.ContentType = "text/plain";

            HttpFileCollection uploads = context.Request.Files;
            string uploadFullName = "";
            string uploadFileName = "";
            uploadFullName = HttpContext.Current.Server.MapPath("~/App_Data/Upload");
            if (!Directory.Exists(uploadFullName))
                Directory.CreateDirectory(uploadFullName);

            // The multipart branch is taken when the request has posted files; only the first one
            // is saved and any others are ignored.
            if (uploads != null && uploads.Count > 0)//For upload input 
            {
                try
                {
                    // Path.GetFileName drops any directory part the client put in the file name.
                    uploadFileName = Path.GetFileName(uploads[0].FileName);
                    // Folder and name are joined with a backslash, so the path uses Windows
                    // separators.
                    uploadFullName = uploadFullName + "\\" + uploadFileName;
                    if (File.Exists(uploadFullName))
                    {
                        File.Delete(uploadFullName);
                    }
                    uploads[0].SaveAs(uploadFullName);

                    StringWriter sw = new StringWriter();
                    JsonWriter jw = new JsonWriter(sw);
                    jw.WriteObjectStart();
                    jw.WritePropertyName("success");
                    jw.Write(true);
                    jw.WritePropertyName("status");
                    jw.Write("success");
                    jw.WritePropertyName("filepath");
                    jw.Write(uploadFullName.ToString());
                    jw.WriteObjectEnd();
                    sw.Flush();
                    string sMsg=sw.GetStringBuilder().ToString();
                    context.Response.Write(sMsg);
                }
                catch (Exception ex)
                {
                    // ex.ToString() goes through the JSON serializer, so quotes and line breaks in
                    // the message are escaped and the reply stays valid JSON.
                    context.Response.Write("{\"success\":false,\"status\" : \"failed\",\"msg\":" + CommonUtil.JsonSerializer(ex.ToString()) + "}");
                    SOLDERALogger.WEB.Error(GetType(), ex);
                }
            }
            else
            {
                try
                {
                    // In the raw-body branch the request InputStream is copied in reads of at most
                    // 4096 bytes until Read returns 0.
                    Int32 bufferLen = 1024 * 4;
                    Int32 actualLen = 0;
                    byte[] buffer = new byte[bufferLen];
                    //获得文件名
                    uploadFileName = context.Request["qqfile"];
                    // As in the multipart branch, only the last segment of the name is kept.
                    uploadFileName = Path.GetFileName(uploadFileName);
                    uploadFullName = uploadFullName + "\\" + uploadFileName;
                    //如果存在也删除
                    if (File.Exists(uploadFullName))
                    {
                        File.Delete(uploadFullName);
                    }

                    //把流文件写到服务器
                    using (FileStream writeStream = new FileStream(uploadFullName, FileMode.Create))
                    {
                        // The loop writes before it checks the length, so its last pass writes
                        // zero bytes. For example, a 10000-byte body gives reads of 4096, 4096,
                        // 1808 and then 0.
                        do
                        {
                            actualLen = context.Request.InputStream.Read(buffer, 0, bufferLen);
                            writeStream.Write(buffer, 0, actualLen);
                        }
                        while (actualLen > 0);
                    }

                    StringWriter sw = new StringWriter();
                    {

                        JsonWriter jw = new JsonWriter(sw);
                        jw.WriteObjectStart();
                        jw.WritePropertyName("success");
                        jw.Write(true);
                        jw.WritePropertyName("status");
                        jw.Write("success");
                        jw.WritePropertyName("filepath");
                        jw.Write(uploadFullName.ToString());
                        jw.WriteObjectEnd();
                        sw.Flush();
                        string sMsg= sw.GetStringBuilder().ToString();
                        context.Response.Write(sMsg);
                    }
                }
                catch (Exception ex)
                {
                    // Errors on this path produce the same failure JSON and log entry as the
                    // multipart branch.
                    context.Response.Write("{\"success\":false,\"status\" : \"failed\",\"msg\":" + CommonUtil.JsonSerializer(ex.ToString()) + "}");
                    SOLDERALogger.WEB.Error(GetType(), ex);
                }
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
