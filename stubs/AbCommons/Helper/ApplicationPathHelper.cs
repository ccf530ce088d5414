// Stand-in for the maker's commons library (AbCommons): where the program's files are.
using System;

namespace AbCommons.Helper
{
    public static class ApplicationPathHelper
    {
        /// <summary>The folder the program runs from, which holds its Assets and resources.db.</summary>
        public static string GetApplicationPath()
        {
            return AppContext.BaseDirectory;
        }
    }
}
