/*
 * All behaviour comes from BoolSettingBase; this class only fixes the setting type, the
 * Preferences key and the default value.
 */
using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models;
using AbLog.Commons.Interfaces;

namespace TorroVia.Chromium.Models.Settings
{
    /// <summary>
    /// Maps AutoFillPaymentInfo to the Preferences key autofill.credit_card_enabled, defaulting to
    /// true.
    /// </summary>
    public class ChromiumAutoFillPaymentInfoSetting : BoolSettingBase
    {
        /// <summary>
        /// Takes a ChromiumBrowserBase, unlike the payment check setting, which accepts any
        /// IBrowser.
        /// </summary>
        public ChromiumAutoFillPaymentInfoSetting(ChromiumBrowserBase browser, IAbLog log, ISetting parentSetting) : base(browser, parentSetting, log, SettingType.AutoFillPaymentInfo, "autofill.credit_card_enabled", true)
        {
        }
    }
}
