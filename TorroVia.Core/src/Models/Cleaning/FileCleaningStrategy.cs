/*
 * Deletes configured file entries from every browser profile directory and checks whether they are
 * gone. Each entry is a path relative to a base directory. An entry containing * or ? is treated
 * as a wildcard and matched inside its own directory; any other entry is a single file. CleanUp
 * reaches CleanUpFiles through DoCleanUp, and Refresh reaches AreFilesCleaned through
 * IsAllCleaned. The static helpers take an explicit base path, so the browser-level subclass
 * reuses them.
 */
using TorroVia.Core.Enums;
using TorroVia.Core.Helper;
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace TorroVia.Core.Models.Cleaning
{
    public class FileCleaningStrategy : CleaningStrategyBase
    {
        /// <summary>
        /// Protected so that subclasses can apply the same entries to other base paths; null or
        /// empty means there is nothing to clean.
        /// </summary>
        protected string[] _files;

        public FileCleaningStrategy(IBrowser browser, CleaningDataType cleaningDataType, string[] files, IAbLog log) : base(browser, cleaningDataType, log)
        {
            _files = files;
        }

        protected override bool IsAllCleaned()
        {
            return AreFilesCleaned();
        }

        protected override bool DoCleanUp()
        {
            return CleanUpFiles();
        }

        protected virtual bool CleanUpFiles()
        {
            bool all = true;

            if (_files == null || _files.Length == 0)
            {
                return all;
            }

            // Every profile is processed; &= records a failure but keeps going with the remaining
            // profiles.
            foreach (var profile in _browser.GetProfiles())
            {
                all &= CleanupFilesFromBasePath(profile.FullPath, _files, _log);
            }

            return all;
        }

        protected virtual bool AreFilesCleaned()
        {
            if (_files == null || _files.Length == 0)
            {
                return true;
            }

            foreach (var profile in _browser.GetProfiles())
            {
                // Returns false at the first profile that still holds any entry.
                if (!AreFilesCleanedFromBasePath(profile.FullPath, _files))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool CleanupFilesFromBasePath(string basePath, string[] fileEntries, IAbLog log)
        {
             bool all = true;

            // Entries are handled independently, and the result is true only if none of them
            // failed.
            foreach (var fileEntry in fileEntries)
            {
                if (IsWildcardEntry(fileEntry))
                {
                    all &= CleanupWildcardEntry(basePath, fileEntry, log);
                }
                else
                {
                    all &= CleanupSimpleEntry(basePath, fileEntry, log);
                }
            }

            return all;
        }

        protected static bool CleanupWildcardEntry(string basePath, string fileEntry, IAbLog log)
        {
            bool all = true;

            string folderName = Path.Combine(basePath, Path.GetDirectoryName(fileEntry));
            // A missing folder counts as nothing to delete and gives true.
            if (Directory.Exists(folderName))
            {
                var fileNamePattern = Path.GetFileName(fileEntry);

                try
                {
                    // Only an exact "*" empties the whole folder through FileHelper; any other
                    // pattern deletes matching files in the top level only and leaves subfolders
                    // in place.
                    if (fileNamePattern.Equals("*"))
                    {                      
                        log?.Debug($"Deleting contents of {folderName}...");
                        FileHelper.DeleteDirectoryContents(folderName, true);
                    }
                    else
                    {                        
                        log?.Debug($"Enumerating {fileNamePattern} in {folderName}...");
                        foreach (var file in Directory.EnumerateFiles(folderName, fileNamePattern, SearchOption.TopDirectoryOnly))
                        {
                            log?.Debug($"Deleting {file}...");
                            File.Delete(file);
                        }
                    }
                }
                catch (Exception e)
                {
                    log?.Error($"Error while cleaning {Path.Combine(basePath, fileEntry)}", e);
                    all = false;
                }
            }

            return all;
        }

        protected static bool CleanupSimpleEntry(string basePath, string fileEntry, IAbLog log)
        {
            bool all = true;

            var file = Path.Combine(basePath, fileEntry);

            // A file that does not exist counts as cleaned, with no error.
            if (File.Exists(file))
            {
                try
                {
                    log?.Debug($"Deleting {file}...");
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    log?.Error($"Error while cleaning {file}", e);
                    all = false;
                }
            }
            return all;
        }

        public static bool AreFilesCleanedFromBasePath(string basePath, string[] fileEntries)
        {
            if (fileEntries == null || fileEntries.Length == 0)
            {
                return true;
            }

            foreach (var fileEntry in fileEntries)
            {
                if (IsWildcardEntry(fileEntry))
                {
                    if (!IsWildcardEntryCleaned(basePath, fileEntry))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!IsSimpleEntryCleaned(basePath, fileEntry))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected static bool IsWildcardEntryCleaned(string basePath, string fileEntry)
        {
            string folderName = Path.Combine(basePath, Path.GetDirectoryName(fileEntry));
            if (Directory.Exists(folderName))
            {
                var fileNamePattern = Path.GetFileName(fileEntry);

                // A bare "*" is clean only if the folder has no entries at all, subfolders
                // included, while other patterns look only at top-level files.
                if (fileNamePattern.Equals("*"))
                {
                    if (Directory.GetFileSystemEntries(folderName).Any())
                    {
                        return false;
                    }
                }
                else
                {
                    // The check uses the same top-level file match as the deletion, so a cleaned
                    // pattern entry reads back as clean.
                    if (Directory.EnumerateFiles(folderName, fileNamePattern, SearchOption.TopDirectoryOnly).Any())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected static bool IsSimpleEntryCleaned(string basePath, string fileEntry)
        {
            var file = Path.Combine(basePath, fileEntry);
            return !File.Exists(file);
        }

        protected static bool IsWildcardEntry(string fileEntry)
        {
            // Any * or ? anywhere in the entry makes it a wildcard, so "Cache/data_?" counts as a
            // wildcard and "Cookies" does not.
            return Regex.IsMatch(fileEntry, @"[*?]");
        }

        public override IEnumerable<string> GetToBeDeletedEntries(string columnName)
        {
            // File cleaning has no table rows to list, so this always returns an empty sequence.
            return Array.Empty<string>();
        }

    }
}
