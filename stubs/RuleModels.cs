// Stand-in for the host application, not part of the plug-in: the models that the host and its rule sets exchange.
using System;
using System.Collections.Generic;
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Rules.Enums;

namespace Intel.DSA.CommonCore.Rules.Models
{
    public class DeviceDriverConfigurationPair
    {
        public Device Device { get; set; }
        public SoftwareConfiguration Configuration { get; set; }
        public SoftwareConfigurationComponent MatchedComponent { get; set; }
        public Driver MostRecentNonMicrosoftDriver { get; set; }
        public bool IsBlocked { get; set; }
    }

    public class OemSupportContactInfo
    {
        public string Name { get; set; }
        public Uri OemUri { get; set; }
    }

    public class MutableDeviceComponent
    {
        /// <summary>The user-facing category, such as "Graphics" or "Storage".</summary>
        public string Category { get; set; }
        public string Name { get; set; }
        public string SystemInventoryDeviceId { get; set; }
        public bool IsIntelDevice { get; set; }
        /// <summary>The id of the update for this component; 0 when there is none.</summary>
        public int UpdateId { get; set; }
        public UpdateStatus UpdateStatus { get; set; }
        public bool ShowMessage { get; set; }
        public string Message { get; set; }
        public List<MutableComponentAttribute> Attributes { get; } = new List<MutableComponentAttribute>();
    }

    public class MutableComponentAttribute
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string ResourceKey { get; set; }
    }

    public class Message
    {
        public MessageIds Id { get; set; }
        public MessageCategories Category { get; set; }
        public MessageTypes Type { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ButtonText { get; set; }
        public string ButtonLink { get; set; }
        public MessageMappingTypes AppliesToType { get; set; }
        public List<string> AppliesToIds { get; } = new List<string>();
    }

    public class Notification
    {
        public MessageIds TriggeredByMessageId { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string PrimaryButtonText { get; set; }
        public string PrimaryButtonLink { get; set; }
    }

    /// <summary>A drive that the service's detection lists.</summary>
    public class DetectedSsd
    {
        public string DeviceName { get; set; }
        public string DeviceNameDisplay { get; set; }
        public string DevicePath { get; set; }
        public string InstalledFirmwareVersion { get; set; }
        public string SerialNumber { get; set; }
    }

    /// <summary>An entry of rst-config.json's IntelChipsets; the rule sets read none of its fields.</summary>
    public class ChipsetConfig { }

    // Types that the hooks' signatures name but whose members no rule set reads.
    public class MutableDevice { }

    public class SystemInventory { }

    public class Application { }

    public class SystemComponent { }
}

namespace Intel.DSA.CommonCore.Rules.Models.Ssd
{
    public class DetectedIntelSsd { }
}

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    public class ResizableBarMessageException : Exception
    {
        public ResizableBarMessageException(string message)
            : base(message)
        {
        }
    }
}
