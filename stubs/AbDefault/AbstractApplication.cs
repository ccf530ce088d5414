// Stand-in for the maker's application framework (AbDefault): the application base with the
// program-wide logger, language and identity.
using System;
using System.IO;
using System.Windows;
using AbCommons.Models;
using AbLog.Commons.Interfaces;

namespace AbDefault
{
    public abstract class AbstractApplication : Application
    {
        private static IAbLog _log = new FileLog(Path.Combine(Path.GetTempPath(), "AbDefault.log"));

        /// <summary>Never null: a null value keeps the logger already set.</summary>
        public static IAbLog Log
        {
            get => _log;
            set => _log = value ?? _log;
        }

        public static AbLanguage.Language Language { get; set; } = new AbLanguage.Language();

        public static AppInformation AppInformation { get; set; }
    }
}
