using System;

namespace WelraLor.Enum
{
    /// <summary>Weeks of a month.</summary>
    [Flags]
    public enum MonthWeek
    {
        /// <summary>
        /// Last is a separate bit from Fourth. All is 31.
        /// </summary>
        None = 0,
        First = 1,
        Second = 2,
        Third = 4,
        Fourth = 8,
        Last = 16,
        All = First | Second | Third | Fourth | Last
    }
}
