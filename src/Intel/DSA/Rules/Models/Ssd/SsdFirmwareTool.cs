using System;
using System.Collections.Generic;
using System.Linq;
using Intel.DSA.Rules.Models;

namespace Intel.DSA.Rules.Models.Ssd {
    /// <summary>
    /// SSD firmware detection data model
    /// </summary>
    internal class SsdFirmwareTool {
        /// <summary>
        /// Name of the SSD Toolbox to display on the UI
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Resource ID for name to display on the UI
        /// </summary>
        public string NameResourceId { get; set; }
        /// Unique ID from INF for this installed program
        public Guid Guid { get; set; }
        /// <summary>
        /// Supported OS List
        /// </summary>
        public List<SsdFirmwareToolOs> SupportedOses { get; }
        /// <summary>
        /// Specific reason to show message if tool is not present
        /// </summary>
        public AdditionalUpdateMessage ToolNotPresentMsgId { get; set; }
        /// <summary>
        /// Specific reason to show message if Firmware Update is available
        /// </summary>
        public AdditionalUpdateMessage FirmwareUpdateAvailableMsgId { get; set; }
        /// <summary>
        /// Launch Message Id
        /// </summary>
        public LaunchMessage LaunchMessageId {get;set;}
        
        /// <summary>
        /// SupportedOses is get-only. It is created here so that callers can add to it and never
        /// see null.
        /// </summary>
        public SsdFirmwareTool() {
            this.SupportedOses = new List<SsdFirmwareToolOs>();
        }

        /// <summary>
        /// Check if current OS is supported for the SSD Toolbox according to INF section
        /// </summary>
        /// <param name="operatingSystemId"></param>
        /// <returns></returns>
        public bool IsSupported(string operatingSystemId) {
            // The match is exact and case-sensitive. A null id matches only an entry whose DsaId
            // is also null, and an empty list supports no OS.
            return this.SupportedOses.Any(os => (operatingSystemId == os.DsaId));
        }
    }

    /// <summary>
    /// OS model representing what in the INF file should map to the DSA names
    /// </summary>
    internal class SsdFirmwareToolOs {
        public string DsaId { get; set; }
    }

    internal class DetectedSsdFirmwareTool : SsdFirmwareTool {
        /// <summary>
        /// Ssd tool Version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Copies the base tool field by field and adds the detected version. Fresh OS objects are
        /// made, so later edits to one tool's OS list do not change the other.
        /// </summary>
        public DetectedSsdFirmwareTool(SsdFirmwareTool firmwareTool, string version) {
            this.Name = firmwareTool.Name;
            this.NameResourceId = firmwareTool.NameResourceId;
            this.Guid = firmwareTool.Guid;
            this.ToolNotPresentMsgId = firmwareTool.ToolNotPresentMsgId;
            this.FirmwareUpdateAvailableMsgId = firmwareTool.FirmwareUpdateAvailableMsgId;
            this.LaunchMessageId = firmwareTool.LaunchMessageId;
            foreach (SsdFirmwareToolOs os in firmwareTool.SupportedOses) {
                SsdFirmwareToolOs osDetected = new SsdFirmwareToolOs();
                osDetected.DsaId = os.DsaId;
                this.SupportedOses.Add(osDetected);
            }
            this.Version = version;
        }
    }
}
