using System;
using System.IO;
using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Commons.Interfaces;

namespace AntiLoggerGlobal.Helper
{
    /// <summary>
    /// The program's per-user state: JSON files in the local application data folder, in a folder
    /// named after the company and the program.
    /// </summary>
    public static class StorageHelper
    {
        public static string GetStorageFolder(AppInformation appInfo)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appInfo.CompanyName ?? "", appInfo.AppName ?? "");
        }

        /// <summary>The stored value, or the default of T when there is no file or it can't be read.</summary>
        public static T Load<T>(AppInformation appInfo, string fileName, IAbLog log)
        {
            string path = Path.Combine(GetStorageFolder(appInfo), fileName);
            if (!File.Exists(path))
            {
                return default;
            }
            try
            {
                return SerializationHelper.JsonDeserializeFromFile<T>(path);
            }
            catch (Exception e)
            {
                log?.Error($"Can't read {path}", e);
                return default;
            }
        }

        public static bool Save<T>(AppInformation appInfo, string fileName, T value, IAbLog log)
        {
            string folder = GetStorageFolder(appInfo);
            try
            {
                Directory.CreateDirectory(folder);
                SerializationHelper.JsonSerializeToFile(value, Path.Combine(folder, fileName));
                return true;
            }
            catch (Exception e)
            {
                log?.Error($"Can't write {fileName} in {folder}", e);
                return false;
            }
        }
    }
}
