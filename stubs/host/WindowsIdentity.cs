/*
 * Stand-in for Windows user identity (System.Security.Principal), compiled only off Windows: the
 * current user of this machine, who holds the Administrators group SID when the process is privileged
 * (root).
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace System.Security.Principal
{
    public sealed class WindowsIdentity : IDisposable
    {
        private WindowsIdentity(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static WindowsIdentity GetCurrent() => new WindowsIdentity(Environment.UserName);

        public void Dispose()
        {
        }
    }

    public sealed class WindowsPrincipal
    {
        private readonly WindowsIdentity _identity;

        public WindowsPrincipal(WindowsIdentity identity)
        {
            _identity = identity;
        }

        public IEnumerable<Claim> UserClaims
        {
            get
            {
                yield return new Claim(ClaimTypes.Name, _identity.Name);
                if (Environment.IsPrivilegedProcess)
                {
                    yield return new Claim(ClaimTypes.GroupSid, "S-1-5-32-544");
                }
            }
        }
    }
}
