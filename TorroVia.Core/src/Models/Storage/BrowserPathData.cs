/*
 * Describes one browser's executable path and profile path, keyed by browser type, as a record for
 * JSON storage.
 */
using TorroVia.Core.Enums;

namespace TorroVia.Core.Models.Storage
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Purpose is Json deserialization")]
    public class BrowserPathData
    {
        public BrowserType BrowserType { get; set; }
        public string ExecutablePath { get; set; }
        public string ProfilePath { get; set; }
    }
}
