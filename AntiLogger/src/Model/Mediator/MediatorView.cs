namespace AntiLogger.Model.Mediator
{
    /// <summary>The pages the main window can show.</summary>
    public enum MediatorView
    {
        Threatlist,
        Blocklist,
        Ignorelist,
        FAQ,
        ThreatItem,
        Settings
    }
}
