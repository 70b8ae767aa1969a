using System;
using System.Security.Principal;

namespace BrilaLix.renviNo.Common
{
    public static class Utils
    {
        public static bool IsOSWinXP()
        {
            OperatingSystem os = Environment.OSVersion;
            // Windows XP is NT 5.1. Version 5.2 does not match.
            return os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor == 1;
        }

        public static bool IsAdministrator()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // Under UAC, an administrator's non-elevated token reports false.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
