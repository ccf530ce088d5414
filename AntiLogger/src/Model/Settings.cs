using AbCommons.Models;
using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Helper;

namespace AntiLogger.Model
{
    /// <summary>The user's settings, stored as JSON with the program's per-user state.</summary>
    public class Settings
    {
        private const string _fileName = "settings.json";

        /// <summary>Ask before a threat is blocked.</summary>
        public bool ShowSafetyQuery { get; set; } = true;

        /// <summary>Keep scanning in the tray after the window is closed, and start with Windows.</summary>
        public bool ActivatedBackgroundScanner { get; set; }

        public static Settings Load(AppInformation appInfo, IAbLog log)
        {
            return StorageHelper.Load<Settings>(appInfo, _fileName, log) ?? new Settings();
        }

        public void Save(AppInformation appInfo, IAbLog log)
        {
            StorageHelper.Save(appInfo, _fileName, this, log);
        }
    }
}
