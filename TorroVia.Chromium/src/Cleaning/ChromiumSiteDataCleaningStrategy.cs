/*
 * Collects Chromium site-data cleanup under CleaningDataType.SiteData in two sub-strategies. A
 * folder strategy clears IndexedDB and the Service Worker cache and script folders in each
 * profile. A table strategy empties the QuotaManager and Origin Bound Certs tables.
 */
using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models.Cleaning;
using AbLog.Commons.Interfaces;
using System.Collections.Generic;
using System.IO;

namespace TorroVia.Chromium.Models.Cleaning
{
    public class ChromiumSiteDataCleaningStrategy : MultiCleaningStrategy
    {
        #region File/ Folder/ CleaningTable Data

        /// <summary>
        /// Path.Combine builds the nested Service Worker paths, and each entry uses the Contents
        /// type.
        /// </summary>
        private static readonly FolderStrategy[] _folderStrategies = {
            new (name: "IndexedDB", FolderStrategyType.Contents),
            new (name: Path.Combine("Service Worker", "CacheStorage"), FolderStrategyType.Contents),
            new (name: Path.Combine("Service Worker", "ScriptCache"), FolderStrategyType.Contents)
        };

        /// <summary>
        /// A null where-clause provider means every row of the table is deleted.
        /// </summary>
        private static readonly CleaningTable[] _cleaningTables = {
            new (file:"QuotaManager", table:"OriginInfoTable",whereClauseProvider: null),
            new (file:@"Origin Bound Certs",table:"channel_id", whereClauseProvider: null)
        };

        #endregion File/ Folder/ CleaningTable Data

        public ChromiumSiteDataCleaningStrategy(ChromiumBrowserBase browser, IAbLog log) : base(browser, CleaningDataType.SiteData, log)
        {
        }

        /// <summary>
        /// The folder strategy is added before the table strategy, and both share this strategy's
        /// data type.
        /// </summary>
        protected override void InitCleaningStrategies(List<ICleaningStrategy> cleaningStrategies)
        {
            cleaningStrategies.Add(new FolderCleaningStrategy(_browser, CleaningDataType, _folderStrategies, _log));
            cleaningStrategies.Add(new TableCleaningStrategy(_browser, CleaningDataType, _cleaningTables, _log));
        }

        // Only cookie entries are ever listed for deletion; these parts have none to list.
        public override IEnumerable<string> GetToBeDeletedEntries(string columnName) => System.Array.Empty<string>();
    }
}
