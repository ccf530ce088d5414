/*
 * Exposes the credentials_enable_service preference as the SavePasswords boolean setting through
 * BoolSettingBase, passing true as its last value.
 */
using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models;
using AbLog.Commons.Interfaces;

namespace TorroVia.Chromium.Models.Settings
{
    public class ChromiumSavePasswordsSetting : BoolSettingBase
    {
        public ChromiumSavePasswordsSetting(ChromiumBrowserBase browser, IAbLog log, ISetting parentSetting) : base(browser, parentSetting, log, SettingType.SavePasswords, "credentials_enable_service", true)
        {
        }
    }
}
