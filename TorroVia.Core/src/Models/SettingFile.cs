/*
 * Base for one settings file on disk: it caches the file's path, text and encoding, reloads them
 * with LoadContent, and replaces the whole file through WriteNewContentToSettingFile. Writes get
 * an exclusive handle and retry for a while when the file is held open elsewhere. Subclasses
 * supply the format-specific reading and writing of individual settings, presumably on top of
 * Content and the protected write.
 */
using TorroVia.Core.Interfaces;
using AbLog.Commons.Interfaces;
using System.Text;
using System.Collections.Generic;
using TorroVia.Core.Helper;
using System.IO;
using System.Threading;

namespace TorroVia.Core.Models
{
    public abstract class SettingFile : ISettingFile
    {
        public string FullPath { get; set; }
        public string Content { get; set; }
        public Encoding Encoding { get; set; }
        protected readonly IAbLog _log;

        public SettingFile(string fullPath, IAbLog log, FileContent fileContent)
        {
            FullPath = fullPath;
            _log = log;
            // A null fileContent leaves both Content and Encoding null until LoadContent succeeds.
            Content = fileContent?.Content;
            Encoding = fileContent?.Encoding;
        }

        public string LoadContent()
        {
            // If the file is missing, the cached Content is kept and returned unchanged.
            if (File.Exists(FullPath))
            {
                var newContent = FileHelper.LoadFileContent(FullPath, _log);
                // A null result from the loader clears both Content and Encoding.
                Content = newContent?.Content;
                Encoding = newContent?.Encoding;
            }

            return Content;
        }

        protected bool WriteNewContentToSettingFile(string newContent)
        {
            using (var filestream = GetWriteStream(FullPath))
            {
                // Without a handle nothing is written, and Content keeps its old value.
                if (filestream == null)
                    return false;

                // Encoding must be set beforehand, because StreamWriter rejects a null encoding.
                using (var writer = new StreamWriter(filestream, Encoding))
                {
                    writer.Write(newContent);
                    // Content is updated only after the write call returned, so the cache follows
                    // what was written.
                    Content = newContent;
                }
            }
            return true;
        }

        private FileStream GetWriteStream(string path)
        {
            //we need that so many  tries as we might sometimes accidentely opens the file.
            var retries = 10;
            FileStream stream = null;
            do
            {
                try
                {
                    // FileMode.Create truncates an existing file, and FileShare.None keeps others
                    // out while writing.
                    stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (IOException exc)
                {
                    // Only this one HResult is retried, the case the sleep comment describes; any
                    // other IOException is logged and gives null, and exceptions of other types
                    // are not caught here.
                    if (exc.HResult != -2147024864)
                    {
                        _log?.Error(exc);
                        return null;
                    }

                    Thread.Sleep(100); //file is still opened by someone else, try again
                    continue;
                }
                break;
            } while (retries-- > 0);

            if (retries < 0)
            {
                _log?.Error($"Failed to get a write handle to {path}.");
                return null;
            }

            return stream;
        }

        /// <summary>
        /// False for null, empty or whitespace-only content.
        /// </summary>
        public bool ContentLoaded => !string.IsNullOrWhiteSpace(Content);
        public abstract bool WriteBoolSetting(string settingName, bool value);
        public abstract bool ReadBoolSetting(string settingName, bool fallbackValue);
        public abstract int ReadIntSetting(string settingName, int fallbackValue);
        public abstract long ReadLongSetting(string settingName, long fallbackValue);
        public abstract bool WriteIntSetting(string settingName, int value);
        public abstract string ReadStringSetting(string settingName, string fallbackValue);
        public abstract bool WriteStringSetting(string settingName, string value);
        public abstract bool RemoveSetting(string settingName);
        public abstract IEnumerable<string> ReadValuesFromArray(string path, string subPath);
    }
}
