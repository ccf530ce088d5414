using System;
using System.Collections.Generic;

namespace AntiLogger.Helper
{
    /// <summary>The hints shown while a scan runs.</summary>
    public class HintHelper
    {
        private readonly List<string> _hints;
        private readonly Random _random = new Random();

        public HintHelper(List<string> hints)
        {
            _hints = hints;
        }

        /// <summary>Shuffles the list in place.</summary>
        public void Fisher_Yates_Shuffle(List<string> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = _random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>One of the hints at random, or null when there are none.</summary>
        public string GetRandomHint()
        {
            return _hints.Count == 0 ? null : _hints[_random.Next(_hints.Count)];
        }
    }
}
