/*
 * Enumerates resource keys for looking up translated strings. Most of the keys come in Title and
 * Description pairs. Every member has an explicit value, so adding or reordering members does not
 * shift the existing numbers.
 */
namespace Intel.DSA.Rules.Models
{
    /// <summary>
    /// string resources keys used in DSAClientCore. 
    /// </summary>
    internal enum TranslationKeys
    {
        /// <summary>
        /// Values 0 to 3 cover firmware update and IMAS messages; no members use 4 to 11, so the
        /// numbering resumes at 12.
        /// </summary>
        FirmwareUpdate = 0, 
        InstallImas = 1,
        InstallImasFirmware = 2,
        LaunchImas = 3,
        /// <summary>
        /// Members 12 to 41 are ordered alphabetically by name, not grouped by feature.
        /// </summary>
        ArcCheckResizableBarErrorDescription = 12,
        ArcCheckResizableBarErrorTitle = 13,
        ArcCompatibilityPassDescription = 14,
        ArcCompatibilityPassTitle = 15,
        ArcNotRunningInUefiModeDescription = 16,
        ArcNotRunningInUefiModeTitle = 17,
        ArcOsNotCompatibleDescription = 18,
        ArcOsNotCompatibleTitle = 19,
        ArcProductInfoLink = 20,
        ArcQuickStartLink = 21,
        ArcResizableBarNotEnabledDescription = 22,
        ArcResizableBarNotEnabledTitle = 23,
        ArcResizableBarNotSupportedDescription = 24,
        ArcResizableBarNotSupportedTitle = 25,
        CheckAmdPlatformDescription = 26,
        CheckAmdPlatformTitle = 27,
        CheckPlatformErrorDescription = 28,
        CheckPlatformErrorTitle = 29,
        GetSupportButtonLabel = 30,
        IntelArcReadyDescription = 31,
        IntelArcReadyTitle = 32,
        LearnMoreButtonLabel = 33,
        PlatformFwOnOdmDescription = 34,
        PlatformFwOnOdmTitle = 35,
        PlatformFwUpdateAvailableDescription = 36,
        PlatformFwUpdateAvailableTitle = 37,
        PlatformFwWithoutReBarDescription = 38,
        PlatformFwWithoutReBarTitle = 39,
        PlatformLegacyDescription = 40,
        PlatformLegacyTitle = 41,
        /// <summary>
        /// Values 42 to 47 hold the graphics OEM install and driver component messages, some with a
        /// support link variant.
        /// </summary>
        GraphicsOemInstallMesssageAgreement = 42,
        GraphicsOemInstallMessageContent = 43,
        GraphicsOemInstallMessageContentWithSupportLink = 44,
        GraphicsOemInstallMessageTitle = 45,
        GraphicsOemDriverComponentMessage = 46,
        GraphicsOemDriverComponentMessageWithSupportLink = 47,
    }
}
