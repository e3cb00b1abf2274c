/*
 * Offers the same operations over SFTP through the Tamir.SharpSsh Sftp session. The session, host,
 * port, credentials and remote folder are static, so every SFTPClient instance shares them. Login
 * replaces the one session and Connect opens it; later calls on any instance then use it. The
 * order is LoadConfiguration (the constructor runs it when the config file exists), then Login,
 * then Connect, then transfers. Upload, Download and GetFiles do nothing unless the session is
 * connected. Progress comes from the session's OnTransferProgress event and is passed on to the
 * handler.
 */
using Tamir.SharpSsh;  // SSH network library
using Tamir.SharpSsh.jsch;
using System.Collections;
using System.IO;
using System.Threading;
using System;


namespace torsatra.Common.Util
{
    public class SFTPClient : FTP
    {
        /// <summary>
        /// Static, so a ConfigureRemotePath or LoadConfiguration on one instance changes the
        /// folder, host and port for every instance.
        /// </summary>
        private static String remotePath;
        private static String ip;
        private static String username;
        private static String password;
        /// <summary>
        /// Per-instance copy of the host, which Login uses to create the session.
        /// </summary>
        private String uri;
        private static int port;

        private FTPEventHandler handler;
        private Boolean resume;
        /// <summary>
        /// The single shared session; null until the first Login.
        /// </summary>
        static Sftp sftp = null;

        private Boolean isRunning;
        public Boolean IsRunning
        {
            get { return isRunning; }
            set { isRunning = value; }
        }

        private Boolean canceled;
        public Boolean Canceled
        {
            get { return canceled; }
            set { canceled = value; }
        }

        private ConfigurationReader reader = new FTPConfigurationReader();

        /// <summary>
        /// Same config lookup as FTPClient, but LoadConfiguration picks the server of type "sftp".
        /// </summary>
        public SFTPClient()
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
        /// Lists "/" and looks for an entry equal to remotePath, so only a single top-level name
        /// can match: "in" can, "a/b" never does. Returns false when not connected. Any failure is
        /// rethrown inside a new Exception carrying the FtpRootDirNotFound message.
        /// </summary>
        public Boolean CheckRemoteDirectory()
        {
            try
            {
                if (sftp.Connected)
                {
                    ArrayList result = sftp.GetFileList(@"/");
                    for (int i = 0; i < result.Count; i++)
                    {
                        if (remotePath.Equals(result[i].ToString()))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                throw new Exception(torsatra.Common.I18N.Resource.FtpRootDirNotFound, e);
            }
        }

        /// <summary>
        /// Looks up the category's path; an unknown category sets remotePath to null, and the
        /// operations then skip the folder prefix.
        /// </summary>
        public void ConfigureRemotePath(String Path)
        {
            remotePath = reader.GetRemotePath(Path);
        }

        /// <summary>
        /// Builds an absolute path, either "/" + fileName or "/" + remotePath + "/" + fileName, and
        /// does not check the connection first.
        /// </summary>
        public void Delete(String fileName)
        {
            if (string.IsNullOrEmpty(remotePath))
            {
                sftp.Delete(@"/" + fileName);
            }
            else
            {
                sftp.Delete(@"/" + remotePath + @"/" + fileName);
            }
        }

        /// <summary>
        /// Does nothing unless connected. With resume on and the local file present it uses RESUME;
        /// otherwise it uses OVERWRITE. Without remotePath the remote name is passed without the
        /// leading "/" that the other branches add.
        /// </summary>
        public void Download(String filePath, String fileName)
        {
            try
            {
                if (sftp.Connected)
                {
                    if (handler != null)
                    {
                        // Removes this instance's earlier subscription first, so repeated transfers
                        // on the static session raise each progress event once.
                        sftp.OnTransferProgress -= ProcessProgess;
                        sftp.OnTransferProgress += ProcessProgess;
                    }

                    if (resume)
                    {
                        if (File.Exists(filePath + "\\" + fileName))
                        {
                            if (string.IsNullOrEmpty(remotePath))
                            {
                                sftp.Get(fileName, filePath + "\\" + fileName, ChannelSftp.RESUME);
                            }
                            else
                            {
                                sftp.Get(@"/" + remotePath + @"/" + fileName, filePath + "\\" + fileName, ChannelSftp.RESUME);
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(remotePath))
                            {
                                sftp.Get(fileName, filePath + "\\" + fileName, ChannelSftp.OVERWRITE);
                            }
                            else
                            {
                                sftp.Get(@"/" + remotePath + @"/" + fileName, filePath + "\\" + fileName, ChannelSftp.OVERWRITE);
                            }
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(remotePath))
                        {
                            sftp.Get(fileName, filePath + "\\" + fileName, ChannelSftp.OVERWRITE);
                        }
                        else
                        {
                            sftp.Get(@"/" + remotePath + @"/" + fileName, filePath + "\\" + fileName, ChannelSftp.OVERWRITE);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }


        }

        /// <summary>
        /// Lists "/" + remotePath and returns each entry's string form; returns null when not
        /// connected.
        /// </summary>
        public String[] GetFiles()
        {

            try
            {
                if (sftp.Connected)
                {
                    ArrayList result = sftp.GetFileList(@"/" + remotePath);
                    String[] filesList = new String[result.Count];
                    for (int i = 0; i < result.Count; i++)
                    {
                        filesList[i] = result[i].ToString();
                    }
                    return filesList;
                }
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public String[] GetFilesDetails()
        {
            return null;
        }

        public long GetFileSize(String fileName)
        {
            return 0;
        }

        public String[] GetFolders()
        {
            return null;
        }

        public FTPEventHandler GetHandler()
        {
            return handler;
        }

        public bool GetResume()
        {
            return false;
        }

        /// <summary>
        /// Reads host, port and resume from the "sftp" server. The port attribute is required,
        /// since an empty or non-numeric value makes int.Parse throw.
        /// </summary>
        public void LoadConfiguration(String filePath)
        {
            reader.Read(filePath);
            reader.IdentifyServer("sftp");
            ip = reader.GetServerIP();
            uri = ip;
            port = int.Parse(reader.GetServerPort());
            resume = reader.CheckResumable();
        }

        /// <summary>
        /// Closes any connected session first, then creates a new one that is not yet connected;
        /// Connect must follow before any transfer.
        /// </summary>
        public void Login(String user, String pwd)
        {
            Close();
            sftp = new Sftp(uri, user, pwd);
            username = user;
            password = pwd;
        }

        public void Rename(String oldName, String newName)
        {
        }

        public void SetHandler(FTPEventHandler handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Overrides the resume setting read from the config.
        /// </summary>
        public void SetResume(Boolean resume)
        {
            this.resume = resume;
        }

        /// <summary>
        /// Needs Login first, because Connect throws while there is no session; the session is
        /// closed again whether or not connecting worked.
        /// </summary>
        public Boolean Test()
        {
            try
            {
                Connect();
                Close();
                return true;
            }
            catch
            {
                Close();
                return false;
            }
        }

        /// <summary>
        /// Same as Test, but returns the failure message, which is empty on success.
        /// </summary>
        public Boolean TestWithMessage(out String message)
        {
            try
            {
                Connect();
                Close();
                message = "";
                return true;
            }
            catch (Exception e)
            {
                Close();
                message = e.Message;
                return false;
            }
        }

        /// <summary>
        /// A new event is made for each callback, so Progress equals transferredBytes and Offset
        /// stays 0; Name is dst and Event is msg as passed in.
        /// </summary>
        private void ProcessProgess(string src, string dst, int transferredBytes, int totalBytes, string msg)
        {
            FTPEvent e = new FTPEvent();

            e.Name = dst;
            e.Progress += transferredBytes;
            e.Size = totalBytes;
            e.Event = msg;

            if (handler != null)
            {
                handler.Handle(e);
            }
        }


        /// <summary>
        /// Does nothing unless connected. Creates "/" + remotePath when CheckRemoteDirectory cannot
        /// find it, then uploads, resuming only when resume is on and a file of the same name is
        /// already listed.
        /// </summary>
        public void Upload(String filePath, String fileName)
        {
            try
            {

                if (sftp.Connected)
                {
                    if (!string.IsNullOrEmpty(remotePath) && !CheckRemoteDirectory())
                    {
                        if (sftp.Connected)
                        {
                            sftp.Mkdir(@"/" + remotePath);
                        }

                    }

                    if (handler != null)
                    {
                        sftp.OnTransferProgress -= ProcessProgess;
                        sftp.OnTransferProgress += ProcessProgess;
                    }


                    if (resume)
                    {
                        // Without remotePath the file is looked for in the "." listing and sent
                        // under a relative name; otherwise GetFiles lists the remote folder. Names
                        // must match exactly.
                        ICollection files = string.IsNullOrEmpty(remotePath) ? (ICollection)sftp.GetFileList(".") : GetFiles();
                        Boolean exist = false;

                        foreach (Object file in files)
                        {
                            if (file.ToString().Equals(fileName))
                            {
                                exist = true;
                            }
                        }

                        if (exist)
                        {
                            if (string.IsNullOrEmpty(remotePath))
                            {
                                sftp.Put(filePath + "\\" + fileName, fileName, ChannelSftp.RESUME);
                            }
                            else
                            {
                                sftp.Put(filePath + "\\" + fileName, @"/" + remotePath + @"/" + fileName, ChannelSftp.RESUME);
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(remotePath))
                            {
                                sftp.Put(filePath + "\\" + fileName, fileName);
                            }
                            else
                            {
                                sftp.Put(filePath + "\\" + fileName, @"/" + remotePath + @"/" + fileName);
                            }
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(remotePath))
                        {
                            sftp.Put(filePath + "\\" + fileName, fileName);
                        }
                        else
                        {
                            sftp.Put(filePath + "\\" + fileName, @"/" + remotePath + @"/" + fileName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }


        }


        /// <summary>
        /// Throws if Login has not run. It connects only a session that is not already connected,
        /// and sets IsRunning only in that case.
        /// </summary>
        public void Connect()
        {
            if (sftp == null)
            {
                throw new Exception("Please login first.");
            }

            if (!sftp.Connected)
            {
                try
                {
                    turn(true);
                }
                catch (JSchException e)
                {
                    throw e;
                }
                IsRunning = true;
            }
        }

        /// <summary>
        /// Disconnects only when a session exists and is connected, but always clears IsRunning.
        /// </summary>
        public void Close()
        {
            if (sftp != null && sftp.Connected)
            {
                turn(false);
            }
            IsRunning = false;
        }

        /// <summary>
        /// Locks on the shared session object, so connects and closes from different instances or
        /// threads run one at a time; finally releases the lock even when the call throws.
        /// </summary>
        private void turn(Boolean on)
        {
            try
            {
                Monitor.Enter(sftp);

                if (on)
                {
                    sftp.Connect(port);
                }
                else
                {
                    sftp.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {

                Monitor.Exit(sftp);

            }
        }

        /// <summary>
        /// Passes the cancel to the shared session, so it reaches whichever instance is using it.
        /// </summary>
        public void Cancel()
        {
            sftp.Cancel();
        }

        /// <summary>
        /// Reflects this instance's Connect and Close calls, not the shared session's state.
        /// </summary>
        public Boolean RemoteRunning()
        {
            return IsRunning;
        }

    }
}
