/*
 * Contract for an FTP client that holds an event handler, loads configuration, logs in, connects,
 * closes and cancels. Through it callers can upload, download, delete, rename, size and list
 * remote files and folders, and test the connection.
 */
using System;

namespace torsatra.Common.Util
{
	public interface FTP
	{
		void SetHandler(FTPEventHandler handler);
		FTPEventHandler GetHandler();

		void Login(String username, String password);

		void LoadConfiguration(String filePath);

		void ConfigureRemotePath(String remotePath);

		void Upload(String filePath, String filename);

		void Download(String path, String filename);

		void Delete(String fileName);

		long GetFileSize(String fileName);

		void Rename(String oldName, String newName);	

		String[] GetFolders();

		String[] GetFilesDetails();

		String[] GetFiles();

		bool Test();

		/// <summary>
		/// Returns a bool and also hands back text through the out parameter.
		/// </summary>
		bool TestWithMessage(out string message);
		void Connect();
		void Close();
		void Cancel();

        bool RemoteRunning();

	}
}
