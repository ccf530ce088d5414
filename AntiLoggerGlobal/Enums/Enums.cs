namespace AntiLoggerGlobal.Enums
{
    /// <summary>
    /// How dangerous a finding is. The parts of the program name the same five levels
    /// differently, so the other names are aliases of one value each.
    /// </summary>
    public enum ThreatClassification
    {
        Undefined = 0,
        Unknown = Undefined,
        NoThreat = 1,
        Default = NoThreat,
        None = NoThreat,
        Harmless = 2,
        Safe = Harmless,
        Good = Harmless,
        Low = Harmless,
        Dangerous = 3,
        Block = Dangerous,
        MediumThreat = Dangerous,
        Medium = Dangerous,
        Critical = 4,
        Terminate = Critical,
        HighThreat = Critical,
        High = Critical
    }

    /// <summary>What the user did with a finding; the upper-case names are the same values.</summary>
    public enum ThreatStatus
    {
        Default = 0,
        New = Default,
        Ignored = 1,
        IGNORE = Ignored,
        Blocked = 2,
        BLOCK = Blocked,
        /// <summary>A placeholder row that says a list has no entry of its type.</summary>
        NoExtensionPresent = 3
    }

    public enum ThreatType
    {
        KeyLogger,
        Extension
    }

    public enum ServiceType
    {
        ProcessScan,
        BrowserExtension
    }
}
