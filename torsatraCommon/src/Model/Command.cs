/*
 * Describes a named command with a path, a console flag and a string-to-string parameter
 * dictionary for serialisation.
 */
using System.Security.Permissions;
using torsatra.Common.Configuration;

namespace torsatra.Common.Model
{
	#region Command

	public class Command
	{
		private string cName;
		private string cPath;
		private bool _isUserConsole;
		private SerializableDictionary<string, string> cParameters;

		public string Name
		{
			get { return cName;}
			set { cName = value;}
		}
		public string Path
		{
			get { return cPath;}
			set { cPath = value;}
		}

		public bool IsUserConsole
		{
			get { return _isUserConsole;}
			set { _isUserConsole = value;}
		}
		public SerializableDictionary<string, string> Parameters
		{ 
			get 
			{
				// Created on first read, so Parameters never returns null, even after being set to
				// null.
				if (cParameters==null)
					cParameters = new SerializableDictionary<string, string>(); 
				return cParameters;
			}
			set { cParameters = value;}
		}
	}
	#endregion
}
