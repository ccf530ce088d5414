using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using AntiLoggerGlobal.Enums;

namespace AntiLoggerGlobal.Models
{
    /// <summary>One row of the threat database's processes table.</summary>
    public class DbServiceInfo
    {
        public string Name { get; set; }
        public string DescriptionName { get; set; }
        public string Origin { get; set; }
        public string DefaultPath { get; set; }
        /// <summary>"none", "low", "medium" or "high".</summary>
        public string Classification { get; set; }
    }

    /// <summary>The process names that are never reported, and when they were downloaded.</summary>
    public class Whitelist
    {
        public DateTime LastUpdate { get; set; }
        public List<string> Entries { get; set; } = new List<string>();
    }

    /// <summary>One problem of a certificate chain and how dangerous it is.</summary>
    public class CertificateGap
    {
        public X509ChainStatusFlags StatusFlag { get; set; }
        public string Message { get; set; }
        public ThreatClassification Potential { get; set; }
    }

    /// <summary>A process that keeps restarting, and how often it was blacklisted for it.</summary>
    public class ProcessViolationEntry
    {
        public string ProcessName { get; set; }
        public int BlacklistingCount { get; set; }
        public bool IsReported { get; set; }
    }

    public class BackgroundScanConfiguration
    {
        public Whitelist Whitelist { get; set; }
        public TimeSpan ScanInterval { get; set; }
        public bool IncludeLoggers { get; set; }
        public bool IncludeClipboard { get; set; }
        public bool IncludeCertificates { get; set; }
    }
}
