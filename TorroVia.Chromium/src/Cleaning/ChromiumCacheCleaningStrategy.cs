/*
 * Collects Chromium cache cleanup under CleaningDataType.Cache as four sub-strategies. Two of them
 * clear journal files and the contents of cache folders inside each profile. The other two clear
 * journal and crash-metric files and the shader and system-profile cache folders under the
 * browser's profiles root.
 */
using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models.Cleaning;
using AbLog.Commons.Interfaces;
using System.Collections.Generic;

namespace TorroVia.Chromium.Models.Cleaning
{
    public class ChromiumCacheCleaningStrategy : MultiCleaningStrategy
    {
        #region File/ Folder Data

        /// <summary>
        /// This wildcard pattern is matched inside each profile folder.
        /// </summary>
        private static readonly string[] _profileFiles = { "*-journal" };

        /// <summary>
        /// These paths are relative to the browser's ProfilesPath, not to a profile, because the
        /// Browser* strategies below receive that root.
        /// </summary>
        private static readonly string[] _browserFiles = { @"System Profile\*-journal", "CrashpadMetrics.*" };

        /// <summary>
        /// Each entry names a folder inside a profile and is handled with the Contents type.
        /// </summary>
        private static readonly FolderStrategy[] _profileFolders = {
            new (name: "Cache", type: FolderStrategyType.Contents),
            new (name: "File System", type: FolderStrategyType.Contents),
            new (name: "GPUCache", type: FolderStrategyType.Contents),
            new (name: "Media Cache", type: FolderStrategyType.Contents),
            new (name: "Service Worker", type: FolderStrategyType.Contents),
            new (name: "Storage", type: FolderStrategyType.Contents),
            new (name: "Thumbnails", type: FolderStrategyType.Contents)
        };

        /// <summary>
        /// These paths are resolved against ProfilesPath through BrowserFolderCleaningStrategy.
        /// </summary>
        private static readonly FolderStrategy[] _browserFolders = {
            new (name: @"ShaderCache\GPUCache", type: FolderStrategyType.Contents),
            new (@"System Profile\Cache", FolderStrategyType.Contents)
        };

        #endregion File/ Folder Data

        public ChromiumCacheCleaningStrategy(ChromiumBrowserBase browser, IAbLog log) : base(browser, CleaningDataType.Cache, log)
        {
        }

        protected override void InitCleaningStrategies(List<ICleaningStrategy> cleaningStrategies)
        {
            cleaningStrategies.Add(new FileCleaningStrategy(_browser, CleaningDataType, _profileFiles, _log));
            cleaningStrategies.Add(new FolderCleaningStrategy(_browser, CleaningDataType, _profileFolders, _log));
            // The profile-level and browser-level strategies share the Cache data type, and the
            // lists above set what each one touches.
            cleaningStrategies.Add(new BrowserFileCleaningStrategy(_browser, CleaningDataType, _browserFiles, _browser.ProfilesPath, _log));
            cleaningStrategies.Add(new BrowserFolderCleaningStrategy(_browser, CleaningDataType, _browserFolders, _browser.ProfilesPath, _log));
        }

        // Only cookie entries are ever listed for deletion; these parts have none to list.
        public override IEnumerable<string> GetToBeDeletedEntries(string columnName) => System.Array.Empty<string>();
    }
}
