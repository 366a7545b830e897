/*
 * Logs on as another Windows account through the Win32 LogonUser call and impersonates the
 * resulting token on the current thread until Leave undoes it. Enter must come before Leave. Both
 * check whether an impersonation is active, so repeated calls do nothing. Logon only obtains a
 * token, without impersonating.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;
using ProjectBase.Tools.Logging;

namespace ProjectBase.Security
{
    public class ImpersonationContext
    {
        protected bool IsInContext => _context != null;
        private const int Logon32ProviderDefault = 0;
        /// <summary>
        /// LOGON32_LOGON_INTERACTIVE and LOGON32_PROVIDER_DEFAULT, the values LogonUser takes for
        /// an ordinary interactive logon.
        /// </summary>
        private const int Logon32LogonInteractive = 2;
        private readonly string _domain;
        private readonly string _password;
        private readonly string _username;
        /// <summary>
        /// Only the second constructor sets this, and Enter logs a failure only when it is present.
        /// </summary>
        private readonly Logger _logger;

        private IntPtr _token;
        private WindowsImpersonationContext _context;

        /// <summary>
        /// SetLastError lets Enter read the system error code with Marshal.GetLastWin32Error after
        /// a failed logon.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        public ImpersonationContext(string domain, string username, string password)
        {
            _domain = domain;
            _username = username;
            _password = password;
        }

        public ImpersonationContext(Logger logger, string domain, string username, string password)
        {
            _domain = domain;
            _username = username;
            _password = password;
            _logger = logger;
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public bool Logon()
        {
            _token = IntPtr.Zero;
            var result = LogonUser(_username, _domain, _password, Logon32LogonInteractive, Logon32ProviderDefault,
                ref _token);
            // Bad credentials return false instead of throwing.
            return result;
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void Enter()
        {
            if (IsInContext) return;
            _token = IntPtr.Zero;
            try
            {
                _token = IntPtr.Zero;
                var logonSuccessfull = LogonUser(_username, _domain, _password, Logon32LogonInteractive,
                    Logon32ProviderDefault, ref _token);
                // A failed logon becomes a Win32Exception carrying the system error code, which
                // the catch logs and then rethrows unchanged.
                if (!logonSuccessfull)
                {
                    var error = Marshal.GetLastWin32Error();
                    throw new Win32Exception(error);
                }

                var wi = new WindowsIdentity(_token);
                // Storing the undo context is what makes IsInContext true, so any failure before
                // this line leaves the object outside a context.
                _context = wi.Impersonate();
            }
            catch (Exception ex)
            {
                _logger?.LogError("Error in impersonation context: " + ex.Message);
                throw;
            }
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void Leave()
        {
            if (!IsInContext) return;
            // Undo restores the thread's previous identity before the token is closed.
            _context.Undo();

            if (_token != IntPtr.Zero)
                CloseHandle(_token);
            // Clearing the context lets a later Enter log on again.
            _context = null;
        }
    }
}
