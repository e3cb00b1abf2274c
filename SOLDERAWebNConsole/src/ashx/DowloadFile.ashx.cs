/*
 * Serves file downloads after a session check. The query string's type, id and filename pick a
 * source folder and file name. The file is moved into App_Data\Download, streamed to the client as
 * an attachment in 8 KB chunks, and then deleted from that folder. ProcessRequest resolves the
 * source and does the cleanup, while ReadToDownloadFile streams the file and closes the response.
 * For type UNMATCH, JobBLL updates the unmatched-data status only after the file was sent. Errors
 * are logged and rethrown.
 */
using System;
using System.IO;
using System.Web;
using SOLDERA.Web.BLL.BLL;
using SOLDERA.Web.Tool;
using SOLDERALog;
using torsatra.Common.Util;
using torsatra.Common.Const;
using torsatra.Common.Configuration;
using torsatra.Common.Model;

namespace SOLDERA.Web.NConsole.ashx
{
    public class DowloadFile : IHttpHandler
    {
        /// <summary>
        /// Query-string type value that serves a file from the Doc/EULA folder.
        /// </summary>
        private const string SOFT_LICENSE_AGREEMENT = "SOFT_LICENSE_AGREEMENT";
        public void ProcessRequest(HttpContext context)
        {
            // As on the pages, only a session with rights downloads; the redirect ends the request.
            if (!new UserSession(context).IsMatch())
            {
                context.Response.Redirect("~/401.htm");
            }
            try
            {
                // filename is the raw query value; fileName below is the bare name each branch
                // resolves and the one actually looked up and sent.
                string filename = context.Request.QueryString["filename"];

                string type = context.Request.QueryString["type"];
                string id = context.Request.QueryString["id"];
                // dir and fileName stay empty when type matches no case or a lookup finds nothing.
                // Then nothing is moved, downPath becomes the staging folder itself, File.Exists
                // is false, and the client gets the not-found message.
                string dir = "";
                string fileName = "";
                string basedir = context.Server.MapPath("~/");
                switch (type)
                {
                    case "RESULT":
                        {
                            string path = JobBLL.GetLastTaskResultByJobId(CommonUtil.GetObjTranNull<int>(id));
                            // Both lookups use the same id. The path found by invocation id takes
                            // precedence whenever it is non-empty; otherwise the job-id path is
                            // used.
                            string executePath = JobBLL.GetLastTaskResultByInvId(CommonUtil.GetObjTranNull<int>(id));
                            if (string.IsNullOrEmpty(executePath))
                            {
                                dir = Path.GetDirectoryName(path);
                                fileName = Path.GetFileName(path);
                            }
                            else
                            {
                                dir = Path.GetDirectoryName(executePath);
                                fileName = Path.GetFileName(executePath);
                            }
                            break;
                        }
                    case "UNMATCH":
                        {
                            var unmatchFileList = JobBLL.FindUnmatchedDataList(CommonUtil.GetObjTranNull<int>(id));
                            if (unmatchFileList != null && unmatchFileList.Count > 0)
                            {
                                // Matches on the bare file name only, so filename=a.csv selects
                                // the first entry whose FileName ends in a.csv, whatever its
                                // folder.
                                var file = unmatchFileList.Find(i => Path.GetFileName(i.FileName).Equals(filename));
                                if (file != null)
                                {
                                    dir = Path.GetDirectoryName(file.FilePath);
                                    fileName = Path.GetFileName(file.FileName);
                                }
                            }
                            
                            break;
                        }
                    case "EXCEL":
                    {

                        NormConfig normConfig = ServiceLocator.Instance.ConfigurationService.GetNormConfig();
                        var jobList = JobBLL.FindJobList();
                        var job = jobList.Find(i => i.JobId == CommonUtil.GetObjTranNull<int>(id));

                        
                            // Templates are served only when this check passes; otherwise dir
                            // stays empty and the not-found path is taken.
                            if (JobBLL.IsAutoExportExcel(job))
                            {
                                if (normConfig.Instance.Normalize.DatabaseType == NDBDatabasetype.COMMON)
                                {
                                    dir = Path.Combine(basedir, "Doc/Template");
                                    fileName = Path.GetFileName(filename);
                                }
                                else
                                {
                                    dir = Path.Combine(basedir, "Doc/Template");
                                    fileName = Path.GetFileName(filename);
                                }
                            }
                            break;
                        }
                    case SOFT_LICENSE_AGREEMENT:
                        {
                            dir = Path.Combine(basedir, "Doc/EULA");
                            fileName = Path.GetFileName(filename);
                            break;
                        }
                }

                // Runs after the switch and overrides whatever it chose: a request naming the
                // fingerprint executable or config file is served from FILEPATH_BASE for any type.
                if (!string.IsNullOrEmpty(filename))
                {
                    if (filename.Equals(Path.GetFileName(ConstMgr.FingerPrint.FILEPATH_EXE)) ||
                        filename.Equals(Path.GetFileName(ConstMgr.FingerPrint.FILEPATH_CONF)))
                    {
                        dir = ConstMgr.FingerPrint.FILEPATH_BASE;
                        fileName = Path.GetFileName(filename);
                    }
                }

                // Created on demand so the move below has a target folder.
                string tempDir = Path.Combine(basedir, "App_Data\\Download");
                if (!Directory.Exists(tempDir))
                    Directory.CreateDirectory(tempDir);
                if (!string.IsNullOrEmpty(dir))
                {
                    string tempFilename = Path.Combine(dir, fileName);
                    // JobBLL moves the source into the staging folder; downPath assumes it arrives
                    // there under the same fileName.
                    JobBLL.MoveResultFile(tempFilename, tempDir);
                }
                string downPath = Path.Combine(tempDir, fileName);

                if (!File.Exists(downPath))
                {
                    context.Response.Write(string.Format("Could not find file [{0}].", fileName));
                }
                else
                {
                    ReadToDownloadFile(downPath, fileName, context);
                    // The staged copy is removed after sending, so every download needs the source
                    // to be moved in again.
                    if (File.Exists(downPath))
                        File.Delete(downPath);

                    // Passes dir, the original source folder, not the staging folder.
                    if (type == ("UNMATCH"))
                    {
                        JobBLL.HandleUnmatchedDataStatus(dir, fileName);
                    }
                }
                context.Response.End();
            }
            catch (Exception ex)
            {
                SOLDERALogger.DEFAULT.Error(GetType(), ex);
                throw;
            }
        }

        public void ReadToDownloadFile(string downFilePath, string fileName, HttpContext context)
        {
            Stream iStream = null;

            try
            {
                iStream = new System.IO.FileStream(downFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                // With buffering off, each Flush below sends its chunk at once instead of holding
                // the whole file in server memory.
                context.Response.Buffer = false;
                context.Response.ContentType = "application/octet-stream";
                // The name is URL-encoded as UTF-8 so non-ASCII names fit in the header; for
                // example, a space becomes +.
                context.Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName, System.Text.Encoding.UTF8));

                long dataLengthToRead = iStream.Length;
                //文件长度
                context.Response.AddHeader("Content-Length", iStream.Length.ToString());

                // Trace: a 20000-byte file reads 8192, then 8192, then 3616 bytes, leaving 0. If
                // the client disconnects, setting -1 ends the loop without reading the rest.
                while (dataLengthToRead > 0)
                {
                    if (context.Response.IsClientConnected == true)
                    {
                        //buffer为8K
                        int bufferSize = 8192;
                        byte[] buffer = new byte[bufferSize];
                        // Read may return fewer bytes than requested, so only lengthRead bytes are
                        // written and subtracted.
                        int lengthRead = iStream.Read(buffer, 0, bufferSize);

                        context.Response.OutputStream.Write(buffer, 0, lengthRead);
                        context.Response.Flush();

                        dataLengthToRead = dataLengthToRead - lengthRead;
                    }
                    else
                    {
                        dataLengthToRead = -1;
                    }
                }

            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(GetType(), ex);
                throw;
            }
            finally
            {
                // The finally block releases the file handle and closes the response even when a
                // write throws, so the delete in ProcessRequest can reach an unlocked file.
                if (iStream != null)
                {
                    iStream.Close();
                    iStream.Dispose();
                    iStream = null;
                }

                context.Response.Close();
            }

        }

        /// <summary>
        /// Returns false, so ASP.NET builds a new handler for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
