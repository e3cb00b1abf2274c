/*
 * Runs the FTP and SFTP clients against local servers. The constructor writes the transport
 * configuration the clients read, mapping category names to remote folders, before any client is
 * created. The class is its own progress handler and records each event as kind, progress and
 * size, so tests can check the buffer steps and the final event. Each transfer test uploads a
 * generated file, then lists, downloads, compares and deletes it. The login tests check that bad
 * credentials are refused with a message and that later good ones work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torsatra.Common.Util;
using Xunit;

namespace SOLDERA.Tests.Common
{
    /// <summary>
    /// Against the FTP (127.0.0.1:12121) and SFTP (127.0.0.1:12222) servers of tests/servers.sh.
    /// The clients read torsatra.transport.config from the application folder.
    /// </summary>
    public class FileTransferTests : FTPEventHandler
    {
        /// <summary>
        /// Filled by Handle and read by the asserts. xUnit builds a new instance for each test, so
        /// the list starts empty every time.
        /// </summary>
        readonly List<string> events = new List<string>();
        public void Handle(FTPEvent e) { events.Add(e.Event + " " + e.Progress + "/" + e.Size); }
        public void Process(object o) { }

        public FileTransferTests()
        {
            // The FTP Buffer of 1024 sets the upload progress step. Category names match
            // regardless of case: REPORTS finds Reports, and Reports finds the SFTP entry reports.
            // Nested maps to a folder inside the Reports folder.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "torsatra.transport.config"),
                "<configuration><server-configuration>"
                + "<server type=\"FTP\" ip=\"127.0.0.1\" port=\"12121\" mode=\"passive\"><categories><category name=\"Reports\" path=\"upload\"/><category name=\"Nested\" path=\"upload/inner\"/></categories>"
                + "<transport-configuration><property name=\"Buffer\" value=\"1024\"/></transport-configuration></server>"
                + "<server type=\"sftp\" ip=\"127.0.0.1\" port=\"12222\"><categories><category name=\"reports\" path=\"upload\"/></categories></server>"
                + "</server-configuration></configuration>");
        }

        /// <summary>
        /// Writes a run of x ending in end, exactly bytes long, so bytes must be at least 3.
        /// </summary>
        static string Folder(string file = null, int bytes = 0)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            if (file != null) File.WriteAllText(Path.Combine(dir, file), new string('x', bytes - 3) + "end");
            return dir;
        }

        [Fact]
        public void UploadsListsDownloadsAndDeletesOverFtp()
        {
            string name = "report-" + Guid.NewGuid().ToString("N") + ".csv", source = Folder(name, 3000), target = Folder();
            var ftp = new FTPClient();
            ftp.Login("soldera", "soldera123");
            ftp.ConfigureRemotePath("REPORTS");
            ftp.SetHandler(this);
            ftp.Upload(source, name);
            // With a 1024-byte buffer, a 3000-byte upload reports 1024, 2048 and finally 3000.
            Assert.Equal(new[] { "Up 1024/3000", "Up 2048/3000", "Up 3000/3000" }, events);
            Assert.Contains("upload", ftp.GetFolders());
            Assert.Contains(name, ftp.GetFiles());
            Assert.Equal(3000, ftp.GetFileSize(name));

            ftp.Cancel();
            // A Cancel between transfers stops none of the next.
            ftp.Download(target, name);
            Assert.Equal(File.ReadAllText(Path.Combine(source, name)), File.ReadAllText(Path.Combine(target, name)));
            Assert.Equal("Down 3000/3000", events.Last());
            ftp.Delete(name);
            Assert.DoesNotContain(name, ftp.GetFiles());
            // Asking for the size of a deleted file throws.
            Assert.ThrowsAny<Exception>(() => ftp.GetFileSize(name));
        }

        [Fact]
        public void UploadsToTheServerRootAndIntoANestedFolder()
        {
            string name = "report-" + Guid.NewGuid().ToString("N") + ".csv", source = Folder(name, 100);
            // Each pass uses a fresh client. With no category, the upload goes to the server root
            // and the name is looked for with GetFolders.
            foreach (string category in new[] { null, "Reports", "Nested", "Nested" })
            {
                var ftp = new FTPClient();
                ftp.Login("soldera", "soldera123");
                if (category != null) ftp.ConfigureRemotePath(category);
                // The second upload to Nested finds the folder that the first one made.
                ftp.Upload(source, name);
                Assert.Contains(name, category == null ? ftp.GetFolders() : ftp.GetFiles());
            }
        }

        [Fact]
        public void FtpRefusesABadLogin()
        {
            var ftp = new FTPClient();
            ftp.Login("soldera", "wrong");
            // A bad login is reported through the return value with a non-empty message rather
            // than an exception, and a later Login replaces the credentials on the same client.
            Assert.False(ftp.TestWithMessage(out string message));
            Assert.NotEmpty(message);
            ftp.Login("soldera", "soldera123");
            Assert.True(ftp.Test());
        }

        [Fact]
        public void UploadsListsDownloadsAndDeletesOverSftp()
        {
            // 70000 bytes spans many chunks. Only the last event is checked because the SFTP step
            // size is not configured here.
            string name = "report-" + Guid.NewGuid().ToString("N") + ".csv", source = Folder(name, 70000), target = Folder();
            var sftp = new SFTPClient();
            sftp.Login("soldera-sftp", "sftp123");
            sftp.ConfigureRemotePath("Reports");
            // SFTP needs an explicit Connect before directory checks and transfers. Close runs in
            // finally so the session ends even if an assert fails, after which IsRunning is false.
            sftp.Connect();
            try
            {
                Assert.True(sftp.CheckRemoteDirectory());
                sftp.SetHandler(this);
                sftp.Upload(source, name);
                // An SFTP upload ends with a Done event at the full size.
                Assert.Equal("Done 70000/70000", events.Last());
                Assert.Contains(name, sftp.GetFiles());

                sftp.Download(target, name);
                Assert.Equal(File.ReadAllText(Path.Combine(source, name)), File.ReadAllText(Path.Combine(target, name)));
                sftp.Delete(name);
                Assert.DoesNotContain(name, sftp.GetFiles());
            }
            finally
            {
                sftp.Close();
            }
            Assert.False(sftp.IsRunning);
        }

        [Fact]
        public void SftpRefusesABadLogin()
        {
            var sftp = new SFTPClient();
            sftp.Login("soldera-sftp", "wrong");
            Assert.False(sftp.TestWithMessage(out string message));
            Assert.NotEmpty(message);
            sftp.Login("soldera-sftp", "sftp123");
            Assert.True(sftp.Test());
        }
    }
}
