/*
 * Exposes payments.can_make_payment_enabled as the PaymentInfoCheck boolean setting, passing true
 * last. Unlike the sibling settings, it accepts any IBrowser.
 */
using TorroVia.Chromium.Models;
using TorroVia.Core.Enums;
using TorroVia.Core.Interfaces;
using TorroVia.Core.Models;
using AbLog.Commons.Interfaces;

namespace TorroVia.Chromium.Models.Settings
{
    public class ChromiumPaymentInfoCheckSetting : BoolSettingBase
    {
        public ChromiumPaymentInfoCheckSetting(IBrowser browser, IAbLog log, ISetting parentSetting) : base(browser, parentSetting, log, SettingType.PaymentInfoCheck, "payments.can_make_payment_enabled", true)
        {
        }
    }
}
