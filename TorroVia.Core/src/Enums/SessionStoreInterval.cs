namespace TorroVia.Core.Enums;

public enum SessionStoreInterval
{
    /// <summary>
    /// Values are milliseconds; 15000 is 15 seconds.
    /// </summary>
    Default = 15000,
    /// <summary>
    /// 30 Minutes
    /// </summary>
    Long = 1800000,
}
