// Stand-in for the host application, not part of the plug-in: the host's enums that the rule sets use.
namespace Intel.DSA.CommonCore.Rules.Enums
{
    public enum ComponentCategory { Audio, Display, Storage, SsdFirmware }

    public enum DetectionType { Undefined, Msi }

    public enum UpdateStatus { Unknown, UpToDate, Update }

    public enum PreExpandMessageType { None, Warning }
}

namespace Intel.DSA.CommonCore.Enums
{
    /// <summary>The message ids of arc-detect-output.json, carried there as these numbers.</summary>
    public enum MessageIds
    {
        ArcOsNotCompatible = 1,
        ArcResizableBarNotSupported,
        ArcResizableBarNotEnabled,
        ArcCheckResizableBarError,
        ArcNotRunningInUefiMode,
        ArcPlatformCompatible,
        DedicatedGraphicsCheckPlatformCompatibility,
        ArcPlatformIsAmd,
        ArcPlatformFirmwareUpdateAvailable,
        ArcPlatformFirmwareWithoutReBar,
        ArcPlatformFirmwareOnOdm,
        ArcPlatformLegacy,
        ArcPlatformPassed,
    }

    public enum MessageCategories { OperatingSystem = 1, Platform }

    public enum MessageTypes { Success = 1, Error, ErrorWithAction }

    public enum MessageMappingTypes { SystemComponent = 1 }
}

namespace Intel.DSA.Common.Rules.Enums
{
    public enum UserLanguage { English, French, German, Japanese }
}
