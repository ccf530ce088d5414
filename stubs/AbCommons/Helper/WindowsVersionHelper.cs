// Stand-in for the maker's commons library (AbCommons): the running Windows version.
using System;

namespace AbCommons.Helper
{
    /// <summary>Windows versions, oldest first, so that they can be compared.</summary>
    public enum WindowsVersion
    {
        Unknown,
        Windows_7,
        Windows_8,
        Windows10,
        Windows_11
    }

    public static class WindowsVersionHelper
    {
        public static WindowsVersion Version
        {
            get
            {
                if (!OperatingSystem.IsWindows())
                {
                    return WindowsVersion.Unknown;
                }
                var version = Environment.OSVersion.Version;
                if (version.Major >= 10)
                {
                    // Windows 11 keeps the major version 10 and starts at build 22000.
                    return version.Build >= 22000 ? WindowsVersion.Windows_11 : WindowsVersion.Windows10;
                }
                if (version.Major == 6 && version.Minor >= 2)
                {
                    return WindowsVersion.Windows_8;
                }
                return version.Major == 6 && version.Minor == 1 ? WindowsVersion.Windows_7 : WindowsVersion.Unknown;
            }
        }
    }
}
