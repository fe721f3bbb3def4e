// Stand-in for the host application, not part of the plug-in: the client core's scan and update models.
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DSA.CommonCore.Rules.Enums;

namespace DSAClientCore.Models
{
    public class Device
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public List<string> HardwareIds { get; set; } = new List<string>();

        /// <summary>The hardware ids without their enumerator ("HDAUDIO\", "PCI\"), so that ids of one
        /// function under different buses compare alike.</summary>
        public IEnumerable<string> HardwareIdsForComparison => HardwareIds.Select(id => id.Substring(id.IndexOf('\\') + 1));

        /// <summary>The drivers installed for this device.</summary>
        public List<Driver> Drivers { get; set; } = new List<Driver>();
    }

    public record Driver
    {
        public string Description { get; set; }
        /// <summary>The driver's provider.</summary>
        public string Manufacturer { get; set; }
        public Version Version { get; set; }
        public DateTime ReleaseDate { get; set; }
        public bool? IsOemCustomizedNoDetect { get; set; }
    }

    public class SoftwareConfiguration
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public DateTime DisplayReleaseDate { get; set; }
        public List<SoftwareConfigurationComponent> Components { get; set; } = new List<SoftwareConfigurationComponent>();
    }

    public class SoftwareConfigurationComponent
    {
        public ComponentCategory Category { get; set; }
        public DetectionType DetectionType { get; set; }
        public List<string> DetectionValues { get; set; } = new List<string>();
        /// <summary>See MaskController: "1.1.0" keeps the first two fields; null keeps every field.</summary>
        public string VersionComparisonMask { get; set; }
        public string VersionDisplayMask { get; set; }
    }

    public class MutableUpdate
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayVersion { get; set; }
        public string Version { get; set; }
        public string ReleaseDate { get; set; }
        public string HardwareId { get; set; }
        public ComponentCategory ComponentCategory { get; set; }
        public bool IsBlocked { get; set; }
        public PreExpandMessageType ShowMessagePreExpand { get; set; }
        public string PreExpandMessageTitle { get; set; }
        public string PreExpandMessageContent { get; set; }
        public string InstallOptInLabel { get; set; }
        public string TelemetryInstalledVersion { get; set; }
        public string TelemetryInstalledDate { get; set; }
        public List<string> TelemetryAdditionalMatching { get; } = new List<string>();
        public List<string> AssociatedIdentifiers { get; } = new List<string>();

        public static MutableUpdate CreateDriverUpdate(SoftwareConfiguration configuration, string displayVersion, string version, string releaseDate,
            bool isBlocked, string hardwareId, ComponentCategory userFacingComponentCategory)
        {
            return new MutableUpdate
            {
                Id = configuration.Id,
                Name = configuration.Name,
                DisplayVersion = displayVersion,
                Version = version,
                ReleaseDate = releaseDate,
                IsBlocked = isBlocked,
                HardwareId = hardwareId,
                ComponentCategory = userFacingComponentCategory,
            };
        }
    }

    public class UpdateInstall
    {
        public UpdateInstall(MutableUpdate update)
        {
            Update = update;
        }

        public MutableUpdate Update { get; }
    }

    public class SystemInventoryNode
    {
        public string ResourceKey { get; set; }
        public string Value { get; set; }
        public List<SystemInventoryNode> Children { get; set; } = new List<SystemInventoryNode>();
    }
}
