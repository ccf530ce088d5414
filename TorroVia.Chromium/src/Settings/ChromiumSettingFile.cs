/*
 * A JsonSettingFile type for Chromium code that only passes its path and log to the base.
 */
using AbLog.Commons.Interfaces;
using TorroVia.Core.Models;

namespace TorroVia.Chromium.Models.Settings
{
    public class ChromiumSettingFile : JsonSettingFile
    {
       
        public ChromiumSettingFile(string fullPath, IAbLog log) : base(fullPath, log)
        {
        }
    }
}
