/*
 * Names each setting an ISetting can represent. PossibleValuesHelper gives ReferrerHeader,
 * TrackingProtection, TrackingContent, TrackingPrevention and Cookies their own state enums and
 * every other member BoolEnum, matching the five that IsBoolSetting treats as non-boolean.
 */
namespace TorroVia.Core.Enums;

public enum SettingType
{
    DoNotTrack,
    AntiPhishing,
    SendCrashReport,
    SpellingCheck,
    SavePasswords,
    SubmitWrongUrls,
    AutoFillAddresses,
    AutoFillPaymentInfo,
    SendBrowsingDataToGoogle,
    SendUrl,
    DomCookies,
    ReferrerHeader,
    SendTelemetryData,
    AutoFillLogins,
    TrackingProtection,
    BlockDangerousDownloads,
    WarnAboutSoftware,
    Cookies,
    TrackingContent,
    Cryptominers,
    Fingerprinters,
    SmartScreen,
    TrackingPrevention,
    PaymentInfoCheck,
    SessionStoreInterval,
    DisplayPromotionalNotifications,
    PrefetchNewsImages,
    AdTopics,
    AdMeasurement,
    SiteSuggested,
    HistoryThumbnails
}
