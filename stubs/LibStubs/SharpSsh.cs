// Stand-in for the Tamir.SharpSsh library (not served by any registry here): the members that
// torsatra.Common's Util/SFTPClient.cs calls, handing the work on to SSH.NET's SftpClient.
using System;
using System.Collections;
using System.IO;
using Renci.SshNet;
using Tamir.SharpSsh.jsch;

namespace Tamir.SharpSsh
{
    public delegate void FileTransferEvent(string src, string dst, int transferredBytes, int totalBytes, string message);

    public class Sftp
    {
        private readonly string _host;
        private readonly string _user;
        private readonly string _password;
        private SftpClient _client;
        private bool _cancel;

        public event FileTransferEvent OnTransferProgress;

        public Sftp(string sftpHost, string user, string password)
        {
            _host = sftpHost;
            _user = user;
            _password = password;
        }

        public bool Connected { get { return _client != null && _client.IsConnected; } }

        public void Connect(int port)
        {
            try
            {
                _client = new SftpClient(_host, port, _user, _password);
                _client.Connect();
            }
            catch (Exception e)
            {
                throw new JSchException(e.Message, e);
            }
        }

        public void Close()
        {
            if (_client != null)
            {
                _client.Disconnect();
                _client.Dispose();
                _client = null;
            }
        }

        public void Cancel() { _cancel = true; }

        public ArrayList GetFileList(string path)
        {
            ArrayList list = new ArrayList();
            foreach (var file in _client.ListDirectory(path))
            {
                if (file.Name != "." && file.Name != "..") list.Add(file.Name);
            }
            return list;
        }

        public void Delete(string path) { _client.DeleteFile(path); }

        public void Mkdir(string path) { _client.CreateDirectory(path); }

        public void Get(string fromFilePath, string toFilePath, int mode)
        {
            _cancel = false;
            long size = _client.GetAttributes(fromFilePath).Size;
            bool resume = mode == ChannelSftp.RESUME && File.Exists(toFilePath);
            using (var remote = _client.OpenRead(fromFilePath))
            using (var local = new FileStream(toFilePath, resume ? FileMode.Append : FileMode.Create))
            {
                if (resume) remote.Seek(local.Length, SeekOrigin.Begin);
                Copy(remote, local, fromFilePath, toFilePath, size);
            }
        }

        public void Put(string fromFilePath, string toFilePath) { Put(fromFilePath, toFilePath, ChannelSftp.OVERWRITE); }

        public void Put(string fromFilePath, string toFilePath, int mode)
        {
            _cancel = false;
            long size = new FileInfo(fromFilePath).Length;
            bool resume = mode == ChannelSftp.RESUME && _client.Exists(toFilePath);
            using (var local = File.OpenRead(fromFilePath))
            using (var remote = resume ? _client.Open(toFilePath, FileMode.Append) : _client.Create(toFilePath))
            {
                if (resume) local.Seek(remote.Length, SeekOrigin.Begin);
                Copy(local, remote, fromFilePath, toFilePath, size);
            }
        }

        private void Copy(Stream from, Stream to, string src, string dst, long size)
        {
            byte[] buffer = new byte[32768];
            int read;
            long done = from.Position;
            while (!_cancel && (read = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                to.Write(buffer, 0, read);
                done += read;
                OnTransferProgress?.Invoke(src, dst, (int)done, (int)size, _cancel ? "Canceled" : (done >= size ? "Done" : "Transferring"));
            }
        }
    }
}

namespace Tamir.SharpSsh.jsch
{
    public class ChannelSftp
    {
        public const int OVERWRITE = 0;
        public const int RESUME = 1;
    }

    public class JSchException : Exception
    {
        public JSchException(string message, Exception inner) : base(message, inner) { }
    }
}
