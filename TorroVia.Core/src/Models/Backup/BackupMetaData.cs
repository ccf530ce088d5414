/*
 * Describes a whole backup: its entries, when it was made, whether it has a password, whether it
 * ran automatically, the archive path and the version of each browser involved. The factory asks
 * each browser for its version and leaves the entries empty and ArchivePath unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;

namespace TorroVia.Core.Models.Backup
{
    public static class BackupMetaDataFactory
    {
        public static BackupMetaData Create(DateTime dateTime, bool hasPassword, List<IBrowser> browsers, bool isAutomatic)
        {
            Dictionary<BrowserType, string> browserVersions = new Dictionary<BrowserType, string>();

            foreach (IBrowser browser in browsers)
            {
                // Dictionary.Add throws if two browsers share a BrowserType.
                browserVersions.Add(browser.BrowserType, browser.GetVersion());
            }
            
            return new BackupMetaData(){TimeStamp = dateTime, HasPassword = hasPassword, BrowserVersions = browserVersions, IsAutomatic = isAutomatic};
        }
    }
    public class BackupMetaData
    {
        public List<BackupEntry> BackupEntries { get; set; }
        public DateTime TimeStamp { get; set; }
        public string ArchivePath { get; set; }
        public bool IsAutomatic { get; set; }
        public bool HasPassword { get; set; }
        public Dictionary<BrowserType, string> BrowserVersions { get; set; }
        public BackupMetaData()
        {
            BackupEntries = new List<BackupEntry>();
        }
        
        public IEnumerable<BackupDataType> GetBackupDataTypes(BrowserType browserType)
        {
            // Each data type is given once, even if several entries for that browser carry it.
            return BackupEntries.Where(be => be.BrowserType == browserType).Select(be => be.BackupDataInfo.BackupDataType).Distinct();
        }
    }
}
