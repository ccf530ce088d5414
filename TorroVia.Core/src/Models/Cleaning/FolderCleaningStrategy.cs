/*
 * Cleans browser data by emptying or deleting named folders inside every profile of the browser.
 * Each FolderStrategy gives a folder relative to the profile folder and says whether only its
 * contents or the folder itself is removed. DoCleanUp and IsAllCleaned override the base class's
 * hooks and apply these strategies to each profile in turn. The static ClearFolder and
 * IsFolderClean do the work for a single folder and can be called on their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TorroVia.Core.Enums;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;

namespace TorroVia.Core.Models.Cleaning
{
    public class FolderCleaningStrategy : CleaningStrategyBase
    {
        protected readonly FolderStrategy[] _folderStrategies;

        public FolderCleaningStrategy(IBrowser browser, CleaningDataType cleaningDataType, FolderStrategy[] folderStrategies, IAbLog log) : base(browser, cleaningDataType, log)
        {
            _folderStrategies = folderStrategies;
        }

        protected override bool DoCleanUp()
        {
            return CleanUpFolders();
        }

        protected override bool IsAllCleaned()
        {
            return AreFoldersCleaned();
        }

        protected virtual bool CleanUpFolders()
        {
            bool success = true;

            // With no strategies there is nothing to do, so this counts as success;
            // AreFoldersCleaned treats that case the same way.
            if (_folderStrategies == null || _folderStrategies.Length == 0)
            {
                return success;
            }
            
            foreach (IProfile profile in _browser.GetProfiles())
            {
                foreach (FolderStrategy folderStrategy in _folderStrategies)
                {
                    // Every folder is tried; a single failure makes the overall result false.
                    success &= ClearFolder(Path.Combine(profile.FullPath, folderStrategy.FolderName), folderStrategy.FolderStrategyType, _log);
                }
            }

            return success;
        }
        
        protected virtual bool AreFoldersCleaned()
        {
            bool cleaned = true;

            if (_folderStrategies == null || _folderStrategies.Length == 0)
            {
                return cleaned;
            }
           
            foreach (IProfile profile in _browser.GetProfiles())
            {
                foreach (FolderStrategy folderStrategy in _folderStrategies)
                {
                    // Unlike the cleanup, this check stops at the first folder that is not clean.
                    if (!IsFolderClean(Path.Combine(profile.FullPath, folderStrategy.FolderName), folderStrategy.FolderStrategyType))
                    {
                        return false;
                    }
                }
            }

            return cleaned;
        }

        public static bool IsFolderClean(string fullFolderPath, FolderStrategyType folderStrategyType)
        {
            // A folder that does not exist counts as clean under either strategy.
            if (!Directory.Exists(fullFolderPath))
            {
                return true;
            }
            
            switch (folderStrategyType)
            {
                case FolderStrategyType.DeleteFolderContentOnly:
                    // Clean means no files and no subfolders are left directly inside the folder.
                    return Directory.GetFiles(fullFolderPath).Length == 0 && Directory.GetDirectories(fullFolderPath).Length == 0;
                case FolderStrategyType.DeleteFolderAndContent:
                    // The folder itself should be gone, so its mere existence means it is not
                    // clean.
                    return false;
                default:
                    // This is not caught here, so an unknown type reaches the caller of
                    // IsFolderClean.
                    throw new ArgumentOutOfRangeException(nameof(folderStrategyType), "Invalid FolderStrategyType used");
            }
        }
        public static bool ClearFolder(string fullFolderPath, FolderStrategyType folderStrategyType, IAbLog log)
        {
            if (!Directory.Exists(fullFolderPath))
            {
                // Nothing to delete counts as success.
                return true;
            }
            
            try
            {
                switch (folderStrategyType)
                {
                    case FolderStrategyType.DeleteFolderContentOnly:
                        FileHelper.DeleteDirectoryContents(fullFolderPath, true);
                        return true;
                    case FolderStrategyType.DeleteFolderAndContent:
                        // The recursive delete removes the folder together with everything in it.
                        Directory.Delete(fullFolderPath, true);
                        return true;
                    default:
                        // This throw is inside the try, so an unknown type is logged and reported
                        // as false like any other failure.
                        throw new ArgumentOutOfRangeException(nameof(folderStrategyType), "Invalid FolderStrategyType used");
                }
            }
            catch (Exception e)
            {
                log?.Error("Error while clearing folder " + fullFolderPath, e);
                return false;
            }
        }

        public override IEnumerable<string> GetToBeDeletedEntries(string columnName)
        {
            // Folder cleaning has no entries to list, so callers must not ask this strategy for
            // them.
            throw new NotSupportedException();
        }
    }
}
