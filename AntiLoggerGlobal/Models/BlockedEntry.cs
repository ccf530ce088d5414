using System;

namespace AntiLoggerGlobal.Models
{
    /// <summary>A blocked finding: when it was blocked and the name its file was renamed to.</summary>
    public class BlockedEntry : ThreatEntry
    {
        public BlockedEntry()
        {
        }

        /// <summary>Copies every field of the entry, and the block data too when it is already a BlockedEntry.</summary>
        public BlockedEntry(ThreatEntry entry)
        {
            Type = entry.Type;
            Name = entry.Name;
            Path = entry.Path;
            Origin = entry.Origin;
            Description = entry.Description;
            Recommendation = entry.Recommendation;
            BrowserType = entry.BrowserType;
            Classification = entry.Classification;
            DbInfos = entry.DbInfos;
            DbInfoSet = entry.DbInfoSet;
            Process = entry.Process;
            Status = entry.Status;
            if (entry is BlockedEntry blocked)
            {
                BlockDate = blocked.BlockDate;
                BlockedFilename = blocked.BlockedFilename;
            }
        }

        public DateTime BlockDate { get; set; }

        public string BlockedFilename { get; set; }
    }
}
