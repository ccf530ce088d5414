/*
 * Declares a plain enumeration of 62 named tokens in the mediator namespace, holding no logic and
 * giving no member an explicit value.
 */
namespace AntiLogger.Model.Mediator
{
    /// <summary>
    /// Values are implicit ints assigned in declaration order, so inserting, removing or reordering
    /// a member renumbers every member after it; anything that stores or compares the numbers
    /// rather than the names would then see different tokens.
    /// </summary>
    public enum MediatorToken
    {
        /// <summary>
        /// As the first member ShowApp gets 0, which is also what default(MediatorToken) yields.
        /// </summary>
        ShowApp,
        ChangeView,
        ChangeToLastView,
        ExpandNotificationBar,
        MinimizeNotificationBar,
        ExpandNotificationBarControl,
        MinimizeNotificationBarControl,
        EnqueueNotification,
        TakeNotification,
        RemoveNotification,
        RemoveAllNotifications,
        UnmarkNotification,
        MarkNotification,
        AddNotification,
        UpdateNotification,
        SetWindowsTaskbarProgress,
        SetTaskbarState,
        FlashTaskbar,
        UnflashTaskbar,
        ResetWindowsTaskbarProgress,
        SlideItemIn,
        SlideListOut,
        FetchDownTitlePanel,
        ResetTitlePanel,
        NormalizeEntryAnimation,
        UpdateThreatCount,
        UpdateBlockCount,
        UpdateIgnoreCount,
        UpdateAllCounts,
        HandleOperationInformationText,
        ShowSafetyQuery,
        CloseSafetyQuery,
        AnimateListItemRemoval,
        UpdateBlockButton,
        SlideToNormalInSettings,
        ShowExternalInformationBalloon,
        ShowExternalThreatsBalloon,
        SyncListToTray,
        ReceiveThreat,
        AddProcessFromTrace,
        RemoveProcessFromTrace,
        ReceiveProcess,
        ShowExtendedNotification,
        CloseExtendedNotification,
        ShowDeleteAllNotificationsPopup,
        CloseDeleteAllNotificationsPopup,
        ActivateBackgroundScan,
        StartTrayApp,
        StopTrayApp,
        NormalizeFAQView,
        StopLoadingAnimation,
        CancelScan,
        CancelBackgroundScan,
        ShowExternalTrialScreen,
        ShowExternalThreatsBalloonAfterTrialScreen,
        UpdateNotificationCounter,
        RestartTray,
        UpdateLists,
        StopTracing,
        StartTracing,
        StartInitialFreeThreatsAnimation,
        /// <summary>
        /// AddEmptyThreat is last at 61; appending new members after it leaves existing values
        /// unchanged.
        /// </summary>
        AddEmptyThreat
    }
}
