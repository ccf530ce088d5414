/*
 * Exposes the autofill.profile_enabled preference as the AutoFillAddresses boolean setting through
 * BoolSettingBase, passing true as its last value.
 */
using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models;
using AbLog.Commons.Interfaces;

namespace TorroVia.Chromium.Models.Settings
{
    public class ChromiumAutoFillAddressesSetting : BoolSettingBase
    {
        public ChromiumAutoFillAddressesSetting(ChromiumBrowserBase browser, IAbLog log, ISetting parentSetting) : base(browser, parentSetting, log, SettingType.AutoFillAddresses, "autofill.profile_enabled", true)
        {
        }
    }
}
