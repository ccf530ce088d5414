/*
 * Reads and writes single settings in a JSON settings file through JsonHelper, while the base
 * SettingFile supplies the path, the content loaded at construction, LoadContent and the
 * write-back. Every scalar read returns the caller's fallback when the path is blank, the key
 * yields no value or an error occurs, logging the error. Bool and int writes rebuild the JSON from
 * the current content and hand it to the base class; removing a setting and writing a string throw
 * NotSupportedException.
 */
using TorroVia.Core.Helper;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;

namespace TorroVia.Core.Models
{
    public class JsonSettingFile : SettingFile
    {
        public JsonSettingFile(string fullPath, IAbLog log)
            : base(fullPath, log, FileHelper.LoadFileContent(fullPath, log))
        {
        }
        public override bool ReadBoolSetting(string settingName, bool fallbackValue)
        {
            if (string.IsNullOrWhiteSpace(FullPath))
            {
                return fallbackValue;
            }

            try
            {
                // A result without a value leads to the fallback, so a missing setting and one
                // equal to the fallback look the same to the caller.
                var val = JsonHelper.GetValuefromJson<bool>(LoadContent(), settingName);
                return val.HasValue ? val.Value : fallbackValue;
            }
            catch (Exception ex)
            {
                _log.Error($"Error while reading bool setting value {settingName}", ex);
                return fallbackValue;
            }
        }
        public override int ReadIntSetting(string settingName, int fallbackValue)
        {
            if (string.IsNullOrWhiteSpace(FullPath))
            {
                return fallbackValue;
            }

            try
            {
                var val = JsonHelper.GetValuefromJson<int>(LoadContent(), settingName);
                return val.HasValue ? val.Value : fallbackValue;
            }
            catch (Exception ex)
            {
                _log.Error($"Error while reading int setting value {settingName}", ex);
                return fallbackValue;
            }
        }
        public override long ReadLongSetting(string settingName, long fallbackValue)
        {
            if (string.IsNullOrWhiteSpace(FullPath))
            {
                return fallbackValue;
            }

            try
            {
                var val = JsonHelper.GetValuefromJson<long>(LoadContent(), settingName);
                return val.HasValue ? val.Value : fallbackValue;
            }
            catch (Exception ex)
            {
                _log.Error($"Error while reading long setting value {settingName}", ex);
                return fallbackValue;
            }
        }
        public override string ReadStringSetting(string settingName, string fallbackValue)
        {
            if (string.IsNullOrWhiteSpace(FullPath))
            {
                return fallbackValue;
            }

            try
            {
                string val = JsonHelper.GetStringValuefromJson(LoadContent(), settingName);
                return val ?? fallbackValue;

            }
            catch (Exception ex)
            {
                _log.Error($"Error while reading string setting value {settingName}", ex);
                return fallbackValue;
            }
        }
        /// <summary>
        /// Unlike the scalar reads, this returns null, not an empty sequence, when the path is
        /// blank or reading fails.
        /// </summary>
        public override IEnumerable<string> ReadValuesFromArray(string path, string subPath)
        {
            if (string.IsNullOrWhiteSpace(FullPath))
            {
                return null;
            }

            try
            {
                return JsonHelper.GetValuesFromArray(LoadContent(), path, subPath);

            }
            catch (Exception ex)
            {
                _log.Error($"Error while reading values from array for {path} and {subPath}", ex);
                return null;
            }
        }

        /// <summary>
        /// Throws instead of returning false, so callers must not call it on this type.
        /// </summary>
        public override bool RemoveSetting(string settingName)
        {
            throw new NotSupportedException();
        }

        public override bool WriteBoolSetting(string settingName, bool value)
        {
            if (string.IsNullOrWhiteSpace(FullPath))
            {
                return false;
            }
            try
            {
                // The new JSON is built from LoadContent's result with only this setting changed;
                // the method returns whatever WriteNewContentToSettingFile reports.
                string newContent = JsonHelper.SetValueInJson(LoadContent(), settingName, value);
                return WriteNewContentToSettingFile(newContent);
            }
            catch (Exception ex)
            {
                _log?.Error("Error while setting bool value", ex);
                return false;
            }
        }
        public override bool WriteIntSetting(string settingName, int value)
        {
            if (string.IsNullOrWhiteSpace(FullPath))
            {
                return false;
            }
            try
            {
                string newContent = JsonHelper.SetValueInJson(LoadContent(), settingName, value);
                return WriteNewContentToSettingFile(newContent);
            }
            catch (Exception ex)
            {
                _log?.Error("Error while setting int value", ex);
                return false;
            }
        }
        /// <summary>
        /// String writes throw as well; only bool and int settings can be written here.
        /// </summary>
        public override bool WriteStringSetting(string settingName, string value)
        {
            throw new NotSupportedException();
        }
    }
}
