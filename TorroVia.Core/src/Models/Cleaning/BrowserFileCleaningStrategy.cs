/*
 * Applies file cleaning to one fixed browser-level directory instead of to each profile directory.
 * It reuses the base class's static helpers with _browserFilesPath as the base path, so wildcard
 * and single-file entries behave as they do per profile.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;

namespace TorroVia.Core.Models.Cleaning
{
    public class BrowserFileCleaningStrategy : FileCleaningStrategy
    {
        private readonly string _browserFilesPath;

        public BrowserFileCleaningStrategy(IBrowser browser, CleaningDataType cleaningDataType, string[] files, string browserFilesPath, IAbLog log) : base(browser, cleaningDataType, files, log)
        {
            _browserFilesPath = browserFilesPath;
        }

        protected override bool CleanUpFiles()
        {
            var all = true;

            // A null or empty entry list counts as both cleaned and successfully cleaned.
            if (_files == null || _files.Length == 0)
            {
                return all;
            }

            all &= CleanupFilesFromBasePath(_browserFilesPath, _files, _log);

            return all;
        }

        protected override bool AreFilesCleaned()
        {
            if (_files == null || _files.Length == 0)
            {
                return true;
            }

            // Checking stops at the first entry that is still present under the browser directory.
            if (!AreFilesCleanedFromBasePath(_browserFilesPath, _files))
            {
                return false;
            }

            return true;
        }
    }
}
