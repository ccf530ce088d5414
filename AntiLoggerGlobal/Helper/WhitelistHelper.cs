using System.Collections.Generic;
using System.IO;
using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using AntiLoggerGlobal.Models;

namespace AntiLoggerGlobal.Helper
{
    public static class WhitelistHelper
    {
        private const string _fileName = "whitelist.json";

        /// <summary>System processes that are never scanned, in the form WMI names them.</summary>
        public static readonly HashSet<string> InternalProcessWhitelist = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            "System", "Idle", "Registry", "smss.exe", "csrss.exe", "wininit.exe", "winlogon.exe", "services.exe",
            "lsass.exe", "lsaiso.exe", "svchost.exe", "fontdrvhost.exe", "dwm.exe", "explorer.exe", "sihost.exe",
            "taskhostw.exe", "ctfmon.exe", "conhost.exe", "dllhost.exe", "RuntimeBroker.exe", "SearchHost.exe",
            "StartMenuExperienceHost.exe", "ShellExperienceHost.exe", "TextInputHost.exe", "MsMpEng.exe",
            "NisSrv.exe", "SecurityHealthService.exe", "spoolsv.exe", "audiodg.exe", "WmiPrvSE.exe", "Memory Compression"
        };

        /// <summary>
        /// The whitelist saved on this machine, or null when there is none. A file that can't be
        /// read as a whitelist throws.
        /// </summary>
        public static Whitelist LoadLocalWhitelist(AppInformation appInfo, IAbLog log)
        {
            string path = Path.Combine(StorageHelper.GetStorageFolder(appInfo), _fileName);
            if (!File.Exists(path))
            {
                log?.Info("No local whitelist found.");
                return null;
            }
            return SerializationHelper.JsonDeserializeFromFile<Whitelist>(path);
        }

        public static bool SaveLocalWhitelist(Whitelist whitelist, AppInformation appInfo, IAbLog log)
        {
            return StorageHelper.Save(appInfo, _fileName, whitelist, log);
        }
    }
}
