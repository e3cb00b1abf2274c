/*
 * Moves files to and from an FTP server through FtpWebRequest, using settings from an XML
 * transport config and credentials from Login. LoadConfiguration fills the host, port, buffer
 * size, resume flag and mode, and builds ftpURI. ConfigureRemotePath then appends a remote folder
 * to ftpURI, and Upload, Download, Delete, Rename and GetFileSize address files under that URI.
 * The listing methods build their own URIs from ftpServerIP. Every operation creates its own
 * request, so Connect and Close only flip IsRunning. Upload and Download copy in buffLength
 * chunks, report progress to the optional handler and stop between chunks once Cancel sets the
 * canceled flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using torsatra.Common.Util;
using System.IO;

namespace torsatra.Common.Util
{
    public class FTPClient : FTP
    {
        /// <summary>
        /// Holds the configured host, with ":port" appended when a port is configured; for host
        /// "srv" and port "2121" it becomes "srv:2121".
        /// </summary>
        private String ftpServerIP;
        /// <summary>
        /// Folder path that ConfigureRemotePath looked up from a category name; null or empty means
        /// no remote folder is in use.
        /// </summary>
        private String ftpRemotePath;
        private String ftpUserID;
        private String ftpPassword;
        private String ftpURI;
        private String ftpServerPort;
        private FTPEventHandler handler;
        /// <summary>
        /// Chunk size for the Upload and Download buffers; the reader returns 2048 when the config
        /// has no buffer property.
        /// </summary>
        private int buffLength;
        /// <summary>
        /// Passive data connections by default; LoadConfiguration may switch to active.
        /// </summary>
        private Boolean passive = true;

        /// <summary>
        /// Taken from the config's resumable property; it turns on restart offsets in Upload and
        /// Download.
        /// </summary>
        private Boolean resumable;

        /// <summary>
        /// Set true by Connect and Download and cleared only by Close; the transfer methods never
        /// check it.
        /// </summary>
        private Boolean isRunning;
        public Boolean IsRunning
        {
            get { return isRunning; }
            set { isRunning = value; }
        }

        /// <summary>
        /// Upload and Download clear this at their start and test it before each chunk.
        /// </summary>
        private Boolean canceled;
        public Boolean Canceled
        {
            get { return canceled; }
            set { canceled = value; }
        }

        /// <summary>
        /// Each instance owns its reader, which keeps the server element chosen by
        /// LoadConfiguration.
        /// </summary>
        private ConfigurationReader reader = new FTPConfigurationReader();

        /// <summary>
        /// Looks for torsatra.transport.config first in the Conf folder of the base directory's
        /// parent, then in the base directory itself. With base directory "app\bin\", the first
        /// path is "app\Conf\torsatra.transport.config". If neither file exists nothing is loaded,
        /// and LoadConfiguration must be called before any request.
        /// </summary>
        public FTPClient()
        {
            string basePath = System.IO.Directory.GetParent(System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory)).FullName;
            string path = basePath + "\\Conf\\" + "torsatra.transport.config";
            if (File.Exists(path))
            {
                LoadConfiguration(path);
            }
            else if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + "torsatra.transport.config"))
            {
                LoadConfiguration(AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + "torsatra.transport.config");
            }
        }

        /// <summary>
        /// Reports whether a root listing succeeds with the current host and credentials; any
        /// exception, including a refused login or an unloaded config, yields false.
        /// </summary>
        public Boolean Test()
        {
            try
            {
                GetFolders();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same check as Test, but it hands back the exception message; the message is empty on
        /// success.
        /// </summary>
        public Boolean TestWithMessage(out String message)
        {
            try
            {
                GetFolders();
                message = "";
                return true;
            }
            catch (Exception e)
            {
                message = e.Message;
                return false;
            }
        }

        public void SetHandler(FTPEventHandler handler)
        {
            this.handler = handler;
        }

        public FTPEventHandler GetHandler()
        {
            return handler;
        }

        /// <summary>
        /// True when the remote folder (at any depth) can be listed; a listing the server refuses
        /// means it is missing.
        /// </summary>
        private Boolean CheckRemotePath()
        {
            try
            {
                GetFiles();
                return true;
            }
            catch (WebException)
            {
                // Only a WebException maps to false; any other exception thrown by GetFiles
                // reaches the caller.
                return false;
            }
        }

        public void ConfigureRemotePath(String remotePath)
        {
            ftpRemotePath = reader.GetRemotePath(remotePath);
            if (string.IsNullOrEmpty(ftpRemotePath))
            {
                return;
            }
            ftpURI += ftpRemotePath + "/";
        }

        /// <summary>
        /// Only stores the credentials; every request builds its NetworkCredential from them, so
        /// nothing contacts the server here.
        /// </summary>
        public void Login(String username, String password)
        {
            ftpUserID = username;
            ftpPassword = password;
        }

        /// <summary>
        /// Read and IdentifyServer must run before the getters, since they all read the server
        /// element of type "ftp" that IdentifyServer picks.
        /// </summary>
        public void LoadConfiguration(String filePath)
        {
            reader.Read(filePath);
            reader.IdentifyServer("ftp");

            ftpServerIP = reader.GetServerIP();
            ftpServerPort = reader.GetServerPort();
            buffLength = reader.GetBuffer();
            resumable = reader.CheckResumable();
            // The mode match ignores case; a mode that is neither word keeps the current passive
            // value.
            if (reader.GetMode().ToLower().Equals("passive"))
            {
                passive = true;
            }
            else if (reader.GetMode().ToLower().Equals("active"))
            {
                passive = false;
            }

            // A missing port attribute reads as empty, so the URI then carries no port and the
            // scheme's default port applies.
            if (string.IsNullOrEmpty(ftpServerPort))
            {
                ftpURI = "ftp://" + ftpServerIP + "/";
            }
            else
            {
                // The listings build their URIs from ftpServerIP, so it carries the port too.
                ftpServerIP += ":" + ftpServerPort;
                ftpURI = "ftp://" + ftpServerIP + "/";
            }
        }

        /// <summary>
        /// Uploads filePath\filename into the configured remote folder, creating that folder first
        /// when it can't be listed. A Cancel stops only a transfer already running.
        /// </summary>
        public void Upload(String filePath, String filename)
        {
                canceled = false;
                // The local path is joined with a backslash, and only the file's name goes into
                // the remote URI.
                FileInfo fileInf = new FileInfo(filePath + "\\" + filename);
                string uri = ftpURI + fileInf.Name;


                // Without a remote folder the file goes to the server root, which is not made.
                if (!string.IsNullOrEmpty(ftpRemotePath) && !CheckRemotePath())
                {
                    CreateDirectory();
                }

                FtpWebRequest reqFTP;
                Int64 fileOffset = 0;

                // With resume on, the remote file's current size becomes the start offset; if the
                // size request fails, for example because the file is not on the server yet, the
                // upload starts at 0.
                if (resumable)
                {
                    try
                    {
                        fileOffset = GetFileSize(filename);
                    }
                    catch
                    {
                        fileOffset = 0;
                    }
                }


                // Create FtpWebRequest object 
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(uri));

                // By default KeepAlive is true, where the control connection is 
                // not closed after a command is executed.
                // Set KeepAlive to false
                reqFTP.Proxy = null;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                reqFTP.KeepAlive = false;
                reqFTP.Method = WebRequestMethods.Ftp.UploadFile;
                reqFTP.UseBinary = true;
                reqFTP.UsePassive = passive;
                reqFTP.ContentLength = fileInf.Length;

                
                if (resumable)
                {
                    // Asks the server to continue the remote file at fileOffset; the local stream
                    // is moved to the same offset below, so the two stay aligned.
                    reqFTP.ContentOffset = fileOffset;
                }

                byte[] buff = new byte[buffLength];
                int contentLen;
                FileStream fs = null;
                Stream strm = null;

                try
                {
                    fs = fileInf.OpenRead();
                    // Skips the bytes the server already holds. Example: a 10000-byte file with
                    // 4096 bytes on the server and buffLength 2048 sends 2048, 2048 and 1808
                    // bytes, and reports progress of 6144, 8192 and 10000.
                    fs.Position = fileOffset;

                    strm = reqFTP.GetRequestStream();
                    contentLen = fs.Read(buff, 0, buffLength);


                    // Both loops copy in the same way; the first also raises a progress event
                    // after each chunk it writes.
                    if (handler != null)
                    {
                        // One event object is reused and updated for every chunk, so a handler
                        // that keeps the reference sees later values.
                        FTPEvent e = new FTPEvent();
                        // Progress starts at the resume offset, so it counts bytes of the whole
                        // file, not just those sent in this call.
                        int progress = (int)fileOffset;
                        while (contentLen != 0)
                        {
                            // Checked before each write, so a cancel takes effect after the chunk
                            // already read. The loop then falls through to the normal close with
                            // no exception, so callers can tell only from Canceled.
                            if (canceled)
                            {
                                break;
                            }
                            strm.Write(buff, 0, contentLen);
                            progress += contentLen;
                            contentLen = fs.Read(buff, 0, buffLength);

                            //Do Event
                            e.Name = filename;
                            e.Offset = progress;
                            e.Progress = progress;
                            e.Size = fileInf.Length;
                            e.Event = "Up";
                            handler.Handle(e);
                        }
                    }
                    else
                    {
                        while (contentLen != 0)
                        {
                            if (canceled)
                            {
                                break;
                            }
                            strm.Write(buff, 0, contentLen);
                            contentLen = fs.Read(buff, 0, buffLength);
                        }
                    }

                    strm.Close();
                    fs.Close();
                }
                catch (Exception e)
                {
                    // Closes whichever streams were opened, then rethrows so the caller still sees
                    // the failure.
                    if (strm != null)
                    {
                        strm.Close();
                    }

                    if (fs != null)
                    {
                        fs.Close();
                    }
                    throw e;
                }
            
        }

        /// <summary>
        /// Fetches ftpURI + fileName into filePath\fileName. With resume on and the local file
        /// present it appends from the local length; otherwise it creates or truncates the file.
        /// </summary>
        public void Download(String filePath, String fileName)
        {
            canceled = false;
            //filePath = <<The full path where the file is to be created.>>, 
            //fileName = <<Name of the file to be created(Need not be the name of the file on FTP server).>> 
            long remoteFileLength;
            Int64 fileOffset = 0;

            try
            {
                // The remote size is used only as Size in progress events; if the size request
                // fails, the events report 0.
                remoteFileLength = GetFileSize(fileName);
            }
            catch
            {
                remoteFileLength = 0;
            }

            FileStream outputStream = null;
            FtpWebResponse response = null;
            Stream ftpStream = null;

            // The local file is opened before the request, so a failed request still leaves it
            // created, or truncated when resume is off.
            try
            {
                //check the resume
                if (resumable)
                {
                    // The resume offset is the local length: with 3000 bytes on disk the server is
                    // asked to start at byte 3000, and the new bytes are appended.
                    if (File.Exists(filePath + "\\" + fileName))
                    {
                        outputStream = new FileStream(filePath + "\\" + fileName, FileMode.Append);
                        FileInfo file = new FileInfo(filePath + "\\" + fileName);
                        fileOffset = file.Length;
                    }
                    else
                    {
                        outputStream = new FileStream(filePath + "\\" + fileName, FileMode.Create);
                    }
                }
                else
                {
                    outputStream = new FileStream(filePath + "\\" + fileName, FileMode.Create);
                }

                //get file content
                FtpWebRequest reqFTP;

                // Create FtpWebRequest object from the Uri provided 
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(ftpURI + fileName));
                reqFTP.Proxy = null;

                // Set the Method property of the request to Download.
                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
                reqFTP.UseBinary = true;
                reqFTP.UsePassive = passive;

                // Set the FTP Login Credential on the request.
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);

                if (resumable)
                {
                    reqFTP.ContentOffset = fileOffset;
                }

                // Marked running before the response arrives; nothing in this method sets it back,
                // only Close does.
                IsRunning = true;

                // Read the content of the file from the response and write it to a file.
                response = (FtpWebResponse)reqFTP.GetResponse();
                ftpStream = response.GetResponseStream();

                // Define buffer and buffer length
                Int32 bufferSize = buffLength;
                byte[] buffer = new byte[bufferSize];

                // Read from response and write to file 
                Int32 readCount = ftpStream.Read(buffer, 0, bufferSize);

                if (handler != null)
                {
                    FTPEvent e = new FTPEvent();
                    // Progress counts from the local offset: with 3000 bytes resumed and a
                    // 2048-byte first chunk, the first event reports 5048 against Size
                    // remoteFileLength.
                    int progress = (int)fileOffset;

                    while (readCount > 0)
                    {
                        // Checked before each write; a cancel keeps the partial file on disk and
                        // returns normally after the streams close.
                        if (canceled)
                        {
                            break;
                        }
                        progress += readCount;
                        outputStream.Write(buffer, 0, readCount);
                        readCount = ftpStream.Read(buffer, 0, bufferSize);
                        //Do Event
                        e.Name = fileName;
                        e.Offset = progress;
                        e.Progress = progress;
                        e.Size = remoteFileLength;
                        e.Event = "Down";
                        handler.Handle(e);
                    }
                }
                else
                {
                    while (readCount > 0)
                    {
                        if (canceled)
                        {
                            break;
                        }
                        outputStream.Write(buffer, 0, readCount);
                        readCount = ftpStream.Read(buffer, 0, bufferSize);
                    }
                }

                ftpStream.Close();
                outputStream.Close();
                response.Close();
            }
            catch (Exception e)
            {
                // Closes whatever was opened and rethrows the caught exception.
                if (ftpStream != null)
                {
                    ftpStream.Close();
                }

                if (response != null)
                {
                    response.Close();
                }

                if (outputStream != null)
                {
                    outputStream.Close();
                }

                throw e;
            }
        }

        /// <summary>
        /// Deletes ftpURI + fileName, reading the response body to its end before the reader,
        /// stream and response are closed.
        /// </summary>
        public void Delete(String fileName)
        {
            StreamReader sr = null;
            Stream strm = null;
            FtpWebResponse response = null;

            try
            {
                string uri = ftpURI + fileName;

                // Get the object used to communicate with the server.
                FtpWebRequest reqFTP;
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(uri));
                reqFTP.Proxy = null;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                reqFTP.KeepAlive = false;
                reqFTP.Method = WebRequestMethods.Ftp.DeleteFile;

                response = (FtpWebResponse)reqFTP.GetResponse();
                strm = response.GetResponseStream();
                sr = new StreamReader(strm);
                sr.ReadToEnd();
                sr.Close();
                strm.Close();
                response.Close();
            }
            catch (Exception e)
            {
                if (sr != null)
                {
                    sr.Close();
                }

                if (strm != null)
                {
                    strm.Close();
                }

                if (response != null)
                {
                    response.Close();
                }

                throw e;
            }
        }

        /// <summary>
        /// Sends MKD for ftpURI itself, which after ConfigureRemotePath names the remote folder;
        /// Upload calls it only when that folder cannot be listed.
        /// </summary>
        public void CreateDirectory()
        {
            FtpWebResponse response = null;

            try
            {
                string uri = ftpURI;

                // Create FtpWebRequest object  
                FtpWebRequest reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(uri));
                reqFTP.Proxy = null;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                reqFTP.KeepAlive = false;
                reqFTP.Method = WebRequestMethods.Ftp.MakeDirectory;
                response = (FtpWebResponse)reqFTP.GetResponse();
                response.Close();
            }
            catch (Exception e)
            {
                if (response != null)
                {
                    response.Close();
                }

                throw e;
            }

        }

        /// <summary>
        /// Returns the size the server reports for ftpURI + filename, taken from
        /// response.ContentLength. Failures propagate; Upload and Download turn them into 0.
        /// </summary>
        public long GetFileSize(String filename)
        {
            long fileSize = 0;
            FtpWebResponse response = null;
            Stream strm = null;

            try
            {
                FtpWebRequest reqFTP;

                // Create FtpWebRequest object 
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(ftpURI + filename));
                reqFTP.Proxy = null;
                reqFTP.Method = WebRequestMethods.Ftp.GetFileSize;
                reqFTP.UseBinary = true;
                reqFTP.UsePassive = passive;
                reqFTP.KeepAlive = false;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);

                response = (FtpWebResponse)reqFTP.GetResponse();
                strm = response.GetResponseStream();

                fileSize = response.ContentLength;

                strm.Close();
                response.Close();
            }
            catch (Exception e)
            {
                if (strm != null)
                {
                    strm.Close();
                }

                if (response != null)
                {
                    response.Close();
                }

                throw e;
            }

            return fileSize;
        }

        /// <summary>
        /// Renames ftpURI + currentFilename to newFilename exactly as given.
        /// </summary>
        public void Rename(String currentFilename, String newFilename)
        {
            FtpWebRequest reqFTP;

            FtpWebResponse response = null;
            Stream strm = null;

            try
            {
                // Create FtpWebRequest object
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(ftpURI + currentFilename));
                reqFTP.Proxy = null;
                reqFTP.Method = WebRequestMethods.Ftp.Rename;
                reqFTP.RenameTo = newFilename;
                reqFTP.UseBinary = true;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);

                response = (FtpWebResponse)reqFTP.GetResponse();

                strm = response.GetResponseStream();

                strm.Close();
                response.Close();
            }
            catch (Exception e)
            {
                if (strm != null)
                {
                    strm.Close();
                }

                if (response != null)
                {
                    response.Close();
                }

                throw e;
            }
        }

        /// <summary>
        /// Lists the server root, ignoring the remote folder. Also used by Test to prove
        /// the login works.
        /// </summary>
        public String[] GetFolders()
        {
            WebResponse response = null;
            StreamReader reader = null;

            try
            {

                StringBuilder result = new StringBuilder();

                FtpWebRequest reqFTP;

                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + "/"));
                reqFTP.Proxy = null;
                reqFTP.UsePassive = passive;
                reqFTP.KeepAlive = false;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                reqFTP.Method = WebRequestMethods.Ftp.ListDirectory;
                response = reqFTP.GetResponse();

                reader = new StreamReader(response.GetResponseStream());
                String line = reader.ReadLine();

                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                // to remove the trailing '\n'
                int pos = result.ToString().LastIndexOf("\n");
                // Only a newline after position 0 is removed. Lines "a" and "b" give "a\nb\n",
                // which is trimmed to "a\nb" and split into two entries; an empty listing splits
                // into a single empty string.
                if (0 < pos)
                {
                    result.Remove(pos, 1);
                }

                reader.Close();
                response.Close();

                return result.ToString().Split('\n');
            }
            catch (Exception e)
            {
                if (reader != null)
                {
                    reader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }

                throw e;
            }
        }

        /// <summary>
        /// Same as GetFolders, but it asks for the detailed root listing, so each entry is a raw
        /// line in the server's own format rather than a bare name.
        /// </summary>
        public String[] GetFilesDetails()
        {
            StreamReader reader = null;
            WebResponse response = null;

            try
            {
                StringBuilder result = new StringBuilder();

                FtpWebRequest reqFTP;

                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + "/"));
                reqFTP.Proxy = null;
                reqFTP.UsePassive = passive;
                reqFTP.KeepAlive = false;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                reqFTP.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                response = reqFTP.GetResponse();

                reader = new StreamReader(response.GetResponseStream());
                string line = reader.ReadLine();

                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                // to remove the trailing '\n'
                int pos = result.ToString().LastIndexOf("\n");
                if (0 < pos)
                {
                    result.Remove(pos, 1);
                }

                reader.Close();
                response.Close();

                return result.ToString().Split('\n');

            }
            catch (Exception e)
            {
                if (reader != null)
                {
                    reader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }

                throw e;
            }
        }

        /// <summary>
        /// Lists the configured remote folder.
        /// </summary>
        public String[] GetFiles()
        {
            WebResponse response = null;
            StreamReader reader = null;
            try
            {

                StringBuilder result = new StringBuilder();

                FtpWebRequest reqFTP;

                // Built from ftpServerIP and ftpRemotePath, not from ftpURI.
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + "/" + ftpRemotePath + "/"));
                reqFTP.Proxy = null;
                reqFTP.UsePassive = passive;
                reqFTP.KeepAlive = false;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                reqFTP.Method = WebRequestMethods.Ftp.ListDirectory;
                response = reqFTP.GetResponse();

                reader = new StreamReader(response.GetResponseStream());
                String line = reader.ReadLine();

                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                // to remove the trailing '\n'
                int pos = result.ToString().LastIndexOf("\n");
                if (0 < pos)
                {
                    result.Remove(pos, 1);
                }

                reader.Close();
                response.Close();


                return result.ToString().Split('\n');
            }
            catch (Exception e)
            {
                if (reader != null)
                {
                    reader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
                throw e;
            }
        }

        public String[] GetFiles(String ftpRemotePath)
        {
            WebResponse response = null;
            StreamReader reader = null;
            try
            {

                StringBuilder result = new StringBuilder();

                FtpWebRequest reqFTP;
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + ftpServerIP + "/" + ((ftpRemotePath == "root") ? "" : ftpRemotePath + "/")));
                reqFTP.Proxy = null;
                reqFTP.UsePassive = passive;
                reqFTP.KeepAlive = false;
                reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
                reqFTP.Method = WebRequestMethods.Ftp.ListDirectory;
                response = reqFTP.GetResponse();

                reader = new StreamReader(response.GetResponseStream());
                String line = reader.ReadLine();

                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }
                // to remove the trailing '\n'
                int pos = result.ToString().LastIndexOf("\n");
                if (0 < pos)
                {
                    result.Remove(pos, 1);
                }

                reader.Close();
                response.Close();



                return result.ToString().Split('\n');
            }
            catch (Exception e)
            {
                if (reader != null)
                {
                    reader.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
                throw e;
            }
        }

        /// <summary>
        /// Opens nothing, since every request connects on its own; this only marks the client
        /// running.
        /// </summary>
        public void Connect()
        {
            IsRunning = true;
        }

        /// <summary>
        /// Only clears IsRunning; there is no lasting connection to close.
        /// </summary>
        public void Close()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Only checked between chunks in Upload and Download, so a transfer stops after its
        /// current chunk. The next Upload or Download clears the flag.
        /// </summary>
        public void Cancel()
        {
            Canceled = true;
        }

        /// <summary>
        /// Reflects only Connect, Close and Download calls, not the server's state.
        /// </summary>
        public Boolean RemoteRunning()
        {
            return IsRunning;
        }
    }
}
