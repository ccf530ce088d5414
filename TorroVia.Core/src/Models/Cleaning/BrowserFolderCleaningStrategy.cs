/*
 * Clears a set of folders that sit below one browser directory instead of below each profile. Each
 * FolderStrategy gives a folder name, which is resolved against _browserPath, and a strategy type
 * that is passed on to the base class's ClearFolder and IsFolderClean.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;
using System.IO;

namespace TorroVia.Core.Models.Cleaning
{
    public class BrowserFolderCleaningStrategy : FolderCleaningStrategy
    {
        private string _browserPath;

        public BrowserFolderCleaningStrategy(IBrowser browser, CleaningDataType cleaningDataType, FolderStrategy[] folderStrategies, string browserPath, IAbLog log) : base(browser, cleaningDataType, folderStrategies, log)
        {
            _browserPath = browserPath;
        }

        protected override bool CleanUpFolders()
        {
            bool all = true;

            // With no folder strategies configured, both cleanup and the check report success.
            if (_folderStrategies == null || _folderStrategies.Length == 0)
            {
                return all;
            }

            foreach (var folderStrategy in _folderStrategies)
            {
                // Every folder is tried; a single failure makes the overall result false.
                all &= ClearFolder(Path.Combine(_browserPath, folderStrategy.FolderName), folderStrategy.FolderStrategyType, _log);
            }

            return all;
        }

        protected override bool AreFoldersCleaned()
        {
            bool all = true;

            if (_folderStrategies == null || _folderStrategies.Length == 0)
            {
                return all;
            }

            foreach (var folderStrategy in _folderStrategies)
            {
                // The check returns false at the first folder that is not clean, and it skips the
                // remaining folders.
                if (!IsFolderClean(Path.Combine(_browserPath, folderStrategy.FolderName), folderStrategy.FolderStrategyType))
                {
                    return false;
                }
            }

            return all;
        }
    }
}
