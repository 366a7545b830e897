/*
 * Checks that ImpersonationContext switches the process identity to "nobody" between Enter and
 * Leave, and leaves it unchanged after a failed sign-in. The static constructor hashes a random
 * password with the system crypt and writes it as the account's shadow entry. It points
 * SIGNIN_SHADOW at that file before any test creates a context.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using ProjectBase.Security;
using Xunit;

namespace Tests.Security
{
    // seteuid changes the identity of the whole process, so these run with no other test alongside.
    [CollectionDefinition("Impersonation", DisableParallelization = true)]
    public class ImpersonationCollection { }

    // The sign-in stand-in (stubs/SignIn) reads the shadow-format file that SIGNIN_SHADOW names:
    // here one holding a fresh password for the account "nobody".
    [Collection("Impersonation")]
    public class ImpersonationTests
    {
        /// <summary>
        /// crypt returns a pointer to a string it owns, so the result is copied into a managed
        /// string straight after the call.
        /// </summary>
        [DllImport("libcrypt.so.1")]
        private static extern IntPtr crypt(string key, string salt);

        private static readonly string Password = Guid.NewGuid().ToString("N");

        static ImpersonationTests()
        {
            var shadow = Path.Combine(Path.GetTempPath(), "shadow-" + Guid.NewGuid().ToString("N"));
            var hash = Marshal.PtrToStringAnsi(crypt(Password, "$6$" + Guid.NewGuid().ToString("N").Substring(0, 16) + "$"));
            File.WriteAllText(shadow, "nobody:" + hash + ":19000:0:99999:7:::\n");
            Environment.SetEnvironmentVariable("SIGNIN_SHADOW", shadow);
        }

        [Fact]
        public void Enter_WithTheAccountPasswordImpersonatesUntilLeave()
        {
            var self = WindowsIdentity.GetCurrent().Name;
            var context = new ImpersonationContext(".", "nobody", Password);
            context.Enter();
            try
            {
                Assert.Equal("nobody", WindowsIdentity.GetCurrent().Name);
            }
            finally
            {
                // Leave sits in finally because the identity change covers the whole process, and
                // a failed assertion must not leave later tests running as "nobody".
                context.Leave();
            }
            Assert.Equal(self, WindowsIdentity.GetCurrent().Name);
        }

        [Fact]
        public void Enter_WithABadPasswordRethrowsTheLogonFailure()
        {
            var self = WindowsIdentity.GetCurrent().Name;
            var context = new ImpersonationContext(".", "nobody", "wrong" + Password);
            // A wrong password makes Logon return false, while Enter throws the sign-in failure as
            // a Win32Exception.
            Assert.False(context.Logon());
            var e = Assert.Throws<Win32Exception>(() => context.Enter());
            Assert.Equal(1326, e.NativeErrorCode);
            Assert.Equal(self, WindowsIdentity.GetCurrent().Name);
            // Leave after a failed Enter must not throw, and the right password still signs in
            // afterwards.
            context.Leave();
            Assert.True(new ImpersonationContext(".", "nobody", Password).Logon());
        }
    }
}
