/*
 * Exposes the enable_do_not_track preference as the DoNotTrack boolean setting through
 * BoolSettingBase, passing false as its last value.
 */
using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models;
using AbLog.Commons.Interfaces;

namespace TorroVia.Chromium.Models.Settings
{
    public class ChromiumDoNotTrackSetting : BoolSettingBase
    {
        public ChromiumDoNotTrackSetting(ChromiumBrowserBase browser, IAbLog log, ISetting parentSetting) : base(browser, parentSetting, log, SettingType.DoNotTrack, "enable_do_not_track", false)
        {
        }
    }
}
