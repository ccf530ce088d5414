namespace TorroVia.Core.Helper
{
    public static class StringHelper
    {
        /// <summary>The last length characters, or the whole string when it is shorter.</summary>
        public static string Right(string s, int length)
        {
            return s.Length <= length ? s : s.Substring(s.Length - length);
        }

        /// <summary>The index of the n-th occurrence of c counted from the end, or -1.</summary>
        public static int LastIndexOfNth(string s, char c, int n)
        {
            int index = s.Length;
            for (int i = 0; i < n; i++)
            {
                index = index == 0 ? -1 : s.LastIndexOf(c, index - 1);
                if (index < 0)
                {
                    return -1;
                }
            }
            return index;
        }
    }
}
