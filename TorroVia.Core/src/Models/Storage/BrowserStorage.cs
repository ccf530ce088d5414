/*
 * Root object of the stored browser path list; the constructor sets Data to an empty list so it is
 * not null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TorroVia.Core.Models.Storage
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Purpose is Json deserialization")]
    public class BrowserStorage
    {
        public BrowserStorage()
        {
            Data = new List<BrowserPathData>();
        }

        public List<BrowserPathData> Data { get; set; }
    }
}
