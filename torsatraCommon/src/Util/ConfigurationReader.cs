/*
 * Contract that reads a configuration file and then supplies server address, port, mode, remote
 * paths, buffer size and the resumable flag.
 */
using System;
namespace torsatra.Common.Util
{
	public interface ConfigurationReader
	{
		void Read(string filePath);

		String GetServerIP();
		String GetServerPort();
		String GetMode();

		void IdentifyServer(String type);

		String GetRemotePath(String category);

		int GetBuffer();

		bool CheckResumable();

	}
}
