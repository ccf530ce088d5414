// Stand-in for the maker's commons library (AbCommons): whether the program runs elevated.
using System;
using System.Security.Principal;

namespace AbCommons.Helper
{
    public static class ApplicationContextHelper
    {
        public static bool IsAdministrator()
        {
            if (!OperatingSystem.IsWindows())
            {
                return false;
            }
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
