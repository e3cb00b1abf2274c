/*
 * Contract that receives FTP events through Handle and arbitrary objects through Process.
 */
using System;

namespace torsatra.Common.Util
{
	public interface FTPEventHandler
	{
		void Handle(FTPEvent e);

		void Process(Object o);
	}
}
