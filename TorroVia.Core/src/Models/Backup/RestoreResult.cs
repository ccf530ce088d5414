namespace TorroVia.Core.Models.Backup
{
    /// <summary>
    /// The results of a Restore.
    /// </summary>
    public enum RestoreResult
    {
        Successful,
        Failed,
        /// <summary>
        /// Distinct from Failed so a wrong backup password can be reported separately.
        /// </summary>
        BadPassword
    }
}
