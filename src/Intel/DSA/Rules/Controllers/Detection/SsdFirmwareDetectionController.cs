using DSAClientCore.Interfaces;
using DSAClientCore.Models;
using Intel.DSA.Rules.Models.Ssd;
using Intel.DSA.CommonCore.Rules.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.Rules.Controllers.Detection
{
    /// <summary>
    /// Detects SSD firmware tools and picks the matching tool and update message
    /// </summary>
    internal class SsdFirmwareDetectionController
    {
        /// <summary>
        /// <see cref="ISsdFirmwareConfiguration"/>
        /// </summary>
        public ISsdFirmwareConfiguration SsdFirmwareAdditionalConfiguration { private get; set; }
        public IVersionDetection VersionDetection { private get; set; }
        public ILogging Logging
        {
            private get;
            set;
        }

        public ITelemetry Telemetry { private get; set; }
        public const string SYSTEM_INVENTORY_DEVICE_PATH_RES_KEY = "DevicePath";
        public const string SYSTEM_INVENTORY_PNP_DEVICE_ID_RES_KEY = "PNPDeviceID";
        private const string SSDTOOLBOX = "SSDToolbox";
        /// <summary>
        /// Selects SSD firmware configuration from custom configurations 
        /// </summary>
        /// <param name="customConfigurations">configurations to select from</param>
        /// <returns>SSD SoftwareConfiguration</returns>
        public SoftwareConfiguration SelectSsdFirmware(IList<SoftwareConfiguration> customConfigurations)
        {
            if (customConfigurations is null)
                return null;
            // Only the first matching configuration is used; any later SSD firmware configurations
            // are ignored.
            return customConfigurations.FirstOrDefault(c => IsSsdFirmware(c));
        }

        /// <summary>
        /// Detect SSD firmware tools present on the system
        /// </summary>
        /// <returns>List of detected SSD firmware tools</returns>
        public List<DetectedSsdFirmwareTool> DetectFirmwareTools()
        {
            // All three dependencies are set through properties, so they are checked here before
            // any detection runs.
            if (SsdFirmwareAdditionalConfiguration == null)
                throw new Exception("SsdFirmwareAdditionalConfiguration not configured");
            if (VersionDetection == null)
                throw new Exception("VersionDetection not configured");
            if (Logging == null)
                throw new Exception("Logging not configured");

            var detectedFirmwareTools = new List<DetectedSsdFirmwareTool>();
            var firmwareTools = SsdFirmwareAdditionalConfiguration.GetFirmwareTools();

            // Counted but never read; the returned list alone carries the result.
            var foundPrograms = 0;
            foreach (var firmwareTool in firmwareTools)
            {
                var version = DetectProgram(firmwareTool);
                if (version != null)
                    foundPrograms++;

                // Tools that are not installed are still added, with a null version, so callers
                // can tell "known but absent" from "unknown".
                detectedFirmwareTools.Add(new DetectedSsdFirmwareTool(firmwareTool, version));
            }
            return detectedFirmwareTools;
        }

        /// <summary>
        /// Pick tool matching operating system
        /// </summary>
        /// <param name="detectedFirmwareTools">list of detected tools</param>
        /// <param name="operatingSystemId">operating system to match</param>
        /// <returns>matched SSD firmware tool</returns>
        public DetectedSsdFirmwareTool PickSsdFirmwareTool(List<DetectedSsdFirmwareTool> detectedFirmwareTools, string operatingSystemId, bool hasSupportedDrive)
        {
            if (detectedFirmwareTools is null || detectedFirmwareTools.Count == 0)
                return null;

            // The first tool listing the given OS id wins, so list order in the tool configuration
            // decides ties between tools.
            var chosenTool = detectedFirmwareTools.FirstOrDefault(tool => tool.SupportedOses.Any(o => operatingSystemId == o.DsaId)); 

            if (chosenTool is null)
                return null;

            // A tool that is not installed is still returned when a supported drive exists, so the
            // caller can offer to install it; without a supported drive only an installed tool is
            // useful.
            if (!hasSupportedDrive && chosenTool.Version == null)
                return null;

            return chosenTool;
        }

        /// <summary>
        /// Picks the update message to show (present/available/not present)
        /// </summary>
        /// <param name="detectedFirmwareTool">tool to match</param>
        /// <param name="hasFirmwareUpdate">is update available</param>
        /// <param name="translations">translations dictionary</param>
        /// <returns></returns>
        public string PickUpdateMessage(DetectedSsdFirmwareTool detectedFirmwareTool, bool hasFirmwareUpdate, Dictionary<string, string> translations)
        {
            if (detectedFirmwareTool == null)
                throw new ArgumentNullException(nameof(detectedFirmwareTool));

            // Only translations are passed in, since this lookup needs no configuration files.
            var configurationController = new ConfigurationController(translations, null);

            // An available update takes priority over a missing tool; an installed tool with no
            // update gets no message, shown as null.
            if (hasFirmwareUpdate)
                return configurationController.GetTranslationValue(detectedFirmwareTool.FirmwareUpdateAvailableMsgId.ToString());
            else if (!hasFirmwareUpdate && detectedFirmwareTool.Version == null)
                return configurationController.GetTranslationValue(detectedFirmwareTool.ToolNotPresentMsgId.ToString());
            else
                return null;
        }

        /// <summary>
        /// Find SCSI device by matching IOCTL device path determined in RST detect with the device path stored in
        /// last store inventory in RVF_SCSI_DEVICE resource value. Return a device on a match.
        /// </summary>
        /// <param name="devicePath">Device path (ex: "\\.\PhyisicalDrive5") from RST detect</param>
        /// <param name="scsiDevices">List of SCSI devices</param>
        /// <param name="storageNodes">List of storage nodes from System inventory</param>
        /// <returns></returns>
        private static Device FindScsiDevice(string devicePath,
            IReadOnlyCollection<Device> scsiDevices, IReadOnlyCollection<SystemInventoryNode> storageNodes)
        {
            foreach (var node in storageNodes)
            {
                // Device paths are compared without regard to case, so "\\.\PHYSICALDRIVE5" and
                // "\\.\PhysicalDrive5" match.
                var devicePathMatches = node.Children.Any(n => n.ResourceKey == SYSTEM_INVENTORY_DEVICE_PATH_RES_KEY &&
                                                               n.Value.Equals(devicePath, StringComparison.OrdinalIgnoreCase));
                if (devicePathMatches)
                {
                    // Only the first storage node whose path matches is used; if it has no PNP id,
                    // the lookup below finds nothing and null is returned, and later nodes are not
                    // tried.
                    var storageNodeDeviceId = node.Children.FirstOrDefault(n => n.ResourceKey == SYSTEM_INVENTORY_PNP_DEVICE_ID_RES_KEY)?.Value;
                    return scsiDevices.FirstOrDefault(d => d.DeviceId.Equals(storageNodeDeviceId, StringComparison.OrdinalIgnoreCase));
                }
            }
            return null;
        }

        /// <summary>
        /// Checks if configuration is an SSD Firmware configuration
        /// </summary>
        /// <param name="configuration">configuration to check</param>
        /// <returns>true if is SSD firmware config</returns>
        private bool IsSsdFirmware(SoftwareConfiguration configuration)
            => configuration.Components.Count == 1 &&
               configuration.Components[0].Category == ComponentCategory.SsdFirmware &&
               configuration.Components[0].DetectionType == DetectionType.Undefined &&
               IsDetectionValueMatch(configuration.Components[0].DetectionValues.FirstOrDefault());

        /// <summary>
        /// Checks if SSD firmware Component Detection Value is supported 
        /// </summary>
        /// <param name="detectionValue">Detection Value</param>
        /// <returns></returns>
        private bool IsDetectionValueMatch(string detectionValue)
        {
            // Matching ignores case, and only the exact values "SSDToolbox" and "SSDToolbox IMAS"
            // are accepted.
            if (String.IsNullOrEmpty(detectionValue))
                return false;
            if (detectionValue.Equals(SSDTOOLBOX, StringComparison.OrdinalIgnoreCase))
                return true;
            if (detectionValue.Equals(SSDTOOLBOX + " IMAS", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Detect SSD firmware tool (Wraps VersionDetection class) 
        /// </summary>
        /// <param name="ssdFirmwareTool">tool to detect</param>
        /// <returns>tool version if tool is present</returns>
        private string DetectProgram(SsdFirmwareTool ssdFirmwareTool)
        { 
            // Tools are found by their MSI product code, so a tool installed by any other means
            // counts as not present.
            var version = VersionDetection.GetVersion(DetectionType.Msi, ssdFirmwareTool.Guid.ToString()); 
            if (version is null)
            {
                Logging.TraceInformation("Custom SSD Firmware: " + ssdFirmwareTool.Name + " not installed", GetType(), nameof(DetectProgram));
                return null;
            }
            else
            {
                Logging.TraceInformation("Custom SSD Firmware: Found " + ssdFirmwareTool.Name + " with version " + version, GetType(), nameof(DetectProgram));
                return version;
            }
        }
    }
}
