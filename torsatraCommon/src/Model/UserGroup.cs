/*
 * Creates and queries local Windows users and groups on a host through the WinNT directory
 * provider, and adds local or domain users to local groups. Every constructor calls Init, which
 * splits the current process identity into domain and user. Init then opens a machine entry and,
 * when a domain is known, a domain entry, using either the current credentials or a given username
 * and password. The other methods work against these two entries. Most first check names with
 * HasLocalUserGroupEntry or HasRemoteUserGroupEntry and quietly skip missing or existing names.
 * Directory call failures are rethrown as plain Exception with the inner message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Reflection;
using System.Security.Principal;
namespace torsatra.Common.Model
{
	public class UserGroup
	{
		/// <summary>
		/// Empty unless the current identity name contains a backslash; Init fills this and
		/// CurrentDomain.
		/// </summary>
		public string CurrentUsername
		{
			get
			{
				return this.pCurrentUsername;
			}
		}
		public string CurrentDomain
		{
			get
			{
				return this.pCurrentDomain;
			}
		}
		private string pHost = "localhost";
		public string Host
		{
			get
			{
				return this.pHost;
			}
			set
			{
				this.pHost = value;
			}
		}
		private string pUsername = string.Empty;
		public string Username
		{
			get
			{
				return this.pUsername;
			}
			set
			{
				this.pUsername = value;
			}
		}
		private string pPassword = string.Empty;
		public string Password
		{
			get
			{
				return this.pPassword;
			}
			set
			{
				this.pPassword = value;
			}
		}
		/// <summary>
		/// Only stored here. Init takes its own isWinAuth argument and does not read this property.
		/// </summary>
		private bool pIsWinAuth = true;
		public bool IsWindowsAuthentication
		{
			get
			{
				return this.pIsWinAuth;
			}
			set
			{
				this.pIsWinAuth = value;
			}
		}
		private string pCurrentUsername = string.Empty;
		private string pCurrentDomain = string.Empty;
		/// <summary>
		/// Opened by Init, and every method below uses them. pDomainEntry stays null when Init
		/// found no domain part in the current identity.
		/// </summary>
		private DirectoryEntry pMachineEntry;
		private DirectoryEntry pDomainEntry;
		public UserGroup()
		{
			this.Init("localhost", string.Empty, string.Empty, true);
		}
		public UserGroup(string host)
		{
			this.pHost = host;
			this.Init(this.pHost, string.Empty, string.Empty, true);
		}
		/// <summary>
		/// Passes isWinAuth false, so both directory entries bind with the given username and
		/// password.
		/// </summary>
		public UserGroup(string host, string username, string password)
		{
			this.pHost = host;
			this.pUsername = username;
			this.pPassword = password;
			this.Init(this.pHost, this.pUsername, this.pPassword, false);
		}
		/// <summary>
		/// Example: a current identity of CORP\svc gives domain CORP and user svc. A name without a
		/// backslash leaves both at their empty initial values, and then no domain entry is opened
		/// on either branch.
		/// </summary>
		public void Init(string host, string username, string password, bool isWinAuth)
		{
			string name = WindowsIdentity.GetCurrent().Name;
			if (name.Contains("\\"))
			{
				string[] array = name.Split(new char[]
				{
					Convert.ToChar("\\")
				});
				this.pCurrentDomain = array[0];
				this.pCurrentUsername = array[1];
			}
			// With Windows auth both entries bind as the current process account. Otherwise the
			// given username and password are passed to each entry.
			if (isWinAuth)
			{
				this.Host = host;
				this.pMachineEntry = new DirectoryEntry(string.Format("WinNT://{0},computer", host));
				if (!string.IsNullOrEmpty(this.pCurrentDomain))
				{
					this.pDomainEntry = new DirectoryEntry(string.Format("WinNT://{0}", this.pCurrentDomain));
					return;
				}
			}
			else
			{
				this.pMachineEntry = new DirectoryEntry(string.Format("WinNT://{0},computer", host), username, password);
				if (!string.IsNullOrEmpty(this.pCurrentDomain))
				{
					this.pDomainEntry = new DirectoryEntry(string.Format("WinNT://{0}", this.pCurrentDomain), username, password);
				}
			}
		}
		public void Close()
		{
			this.pMachineEntry.Close();
		}
		/// <summary>
		/// Does nothing when any local user or group already has this name, compared ignoring case.
		/// The new group is saved only by CommitChanges, after its description has been put.
		/// </summary>
		public void CreateGroup(string groupName, string groupDescription)
		{
			if (!this.HasLocalUserGroupEntry(groupName))
			{
				DirectoryEntry directoryEntry = this.pMachineEntry.Children.Add(groupName, "group");
				try
				{
					directoryEntry.Invoke("Put", new object[]
					{
						"Description",
						groupDescription
					});
					directoryEntry.CommitChanges();
				}
				catch (TargetInvocationException ex)
				{
					// Invoke wraps directory errors in TargetInvocationException. Only the inner
					// message is kept, so the original exception type and stack trace are lost.
					throw new Exception(ex.InnerException.Message);
				}
			}
		}
		/// <summary>
		/// Skips quietly if the name already exists as a user or a group. The password and the
		/// UserFlags value are both set before the single CommitChanges that saves the account.
		/// </summary>
		public void CreateUser(string userName, string userPassword, string userDescription)
		{
			if (!this.HasLocalUserGroupEntry(userName))
			{
				try
				{
					DirectoryEntry directoryEntry = this.pMachineEntry.Children.Add(userName, "user");
					directoryEntry.Invoke("SetPassword", new object[]
					{
						userPassword
					});
					directoryEntry.Invoke("Put", new object[]
					{
						"UserFlags",
						65536
					});
					directoryEntry.CommitChanges();
				}
				catch (TargetInvocationException ex)
				{
					throw new Exception(ex.InnerException.Message);
				}
			}
		}
		/// <summary>
		/// Returns without error when either the user or the group is missing, so callers cannot
		/// tell from the call whether the user was added.
		/// </summary>
		public void AddLocalUserToLocalGroup(string userName, string groupName)
		{
			if (!this.HasLocalUserGroupEntry(userName) || !this.HasLocalUserGroupEntry(groupName))
			{
				return;
			}
			string text = string.Format(CultureInfo.CurrentUICulture, "WinNT://{0}/{1},user", new object[]
			{
				this.pHost,
				userName
			});
			DirectoryEntry directoryEntry = this.pMachineEntry.Children.Find(groupName, "group");
			try
			{
				directoryEntry.Invoke("Add", new object[]
				{
					text
				});
				directoryEntry.CommitChanges();
			}
			catch (TargetInvocationException ex)
			{
				throw new Exception(ex.InnerException.Message);
			}
		}
		/// <summary>
		/// Looks the user up under the domain entry, so it needs the domain that Init found, while
		/// the group must exist locally. The user's full WinNT path is passed to the group's Add.
		/// </summary>
		public void AddRemoteUserToLocalGroup(string userName, string groupName)
		{
			if (!this.HasRemoteUserGroupEntry(userName) || !this.HasLocalUserGroupEntry(groupName))
			{
				return;
			}
			DirectoryEntry directoryEntry = this.pDomainEntry.Children.Find(userName, "user");
			DirectoryEntry directoryEntry2 = this.pMachineEntry.Children.Find(groupName, "group");
			try
			{
				directoryEntry2.Invoke("Add", new object[]
				{
					directoryEntry.Path.ToString()
				});
				directoryEntry2.CommitChanges();
			}
			catch (TargetInvocationException ex)
			{
				throw new Exception(ex.InnerException.Message);
			}
		}
		/// <summary>
		/// Returns member names only, with no domain or path, or an empty list when the group is
		/// not found. Each member object is wrapped in a DirectoryEntry only to read its Name.
		/// </summary>
		public List<string> GetUserList(string groupName)
		{
			List<string> list = new List<string>();
			if (this.HasLocalUserGroupEntry(groupName))
			{
				DirectoryEntry directoryEntry = this.pMachineEntry.Children.Find(groupName, "group");
				object obj = directoryEntry.Invoke("members", null);
				foreach (object current in ((IEnumerable)obj))
				{
					DirectoryEntry directoryEntry2 = new DirectoryEntry(current);
					list.Add(directoryEntry2.Name);
				}
			}
			return list;
		}
		/// <summary>
		/// Works like GetUserList in the other direction: it returns the names of the groups the
		/// local user belongs to, read through the user's Groups method. The list is empty when the
		/// user is not found.
		/// </summary>
		public List<string> GetGroupList(string userName)
		{
			List<string> list = new List<string>();
			if (this.HasLocalUserGroupEntry(userName))
			{
				DirectoryEntry directoryEntry = this.pMachineEntry.Children.Find(userName, "user");
				object obj = directoryEntry.Invoke("Groups", null);
				foreach (object current in ((IEnumerable)obj))
				{
					DirectoryEntry directoryEntry2 = new DirectoryEntry(current);
					list.Add(directoryEntry2.Name);
				}
			}
			return list;
		}
		/// <summary>
		/// Walks every child of the machine entry, users and groups alike, and returns true on the
		/// first name that matches under a current-culture, case-insensitive comparison. The scan
		/// is linear in the number of local entries, and the methods above run it once or twice per
		/// call.
		/// </summary>
		public bool HasLocalUserGroupEntry(string entryName)
		{
			DirectoryEntries children = this.pMachineEntry.Children;
			foreach (DirectoryEntry directoryEntry in children)
			{
				if (string.Equals(entryName, directoryEntry.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Runs the same scan over the domain entry's children. pDomainEntry is null when Init
		/// found no domain.
		/// </summary>
		public bool HasRemoteUserGroupEntry(string entryName)
		{
			DirectoryEntries children = this.pDomainEntry.Children;
			foreach (DirectoryEntry directoryEntry in children)
			{
				if (string.Equals(entryName, directoryEntry.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
	}
}
