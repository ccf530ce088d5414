using TorroVia.Core.Interfaces;

namespace TorroVia.Chromium.Interfaces
{
    /// <summary>
    /// Gives the browser-wide Local State file, which holds the profile list.
    /// </summary>
    public interface ILocalStateProvider
    {
        ISettingFile GetLocalStateFile();
    }
}
