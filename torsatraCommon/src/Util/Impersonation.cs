using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Runs the current thread as another Windows account until disposed (Windows only: LogonUser
    /// in advapi32).
    /// </summary>
    public class Impersonation : IDisposable
    {
        private WindowsImpersonationContext _context;
        /// <summary>
        /// IntPtr.Zero means no handle is owned; Dispose relies on this to decide whether to close
        /// it.
        /// </summary>
        private IntPtr _token = IntPtr.Zero;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, ref IntPtr token);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        public void Impersonate(string user, string password)
        {
            string domain, shortName;
            bool isLocal;
            StringUtil.ParseLogonUser(user, out domain, out shortName, out isLocal);
            // LOGON32_LOGON_NEW_CREDENTIALS (9) with the WinNT50 provider (3)
            if (!LogonUser(shortName, isLocal ? "." : domain, password, 9, 3, ref _token))
            {
                // SetLastError = true on the import is what makes this value come from LogonUser
                // rather than from a later call.
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
            // With this logon type the local identity stays the same; the given credentials are
            // used only for outgoing network connections. The impersonation lasts on the current
            // thread until Dispose calls Undo.
            _context = new WindowsIdentity(_token).Impersonate();
        }

        public void Dispose()
        {
            // Undo runs before the token is closed, so the thread stops using the identity before
            // its handle goes away. The fields are reset, so a second Dispose does nothing.
            if (_context != null)
            {
                _context.Undo();
                _context = null;
            }
            if (_token != IntPtr.Zero)
            {
                CloseHandle(_token);
                _token = IntPtr.Zero;
            }
        }
    }
}
