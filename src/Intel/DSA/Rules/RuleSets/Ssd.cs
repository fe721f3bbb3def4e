/*
 * Implements a rule set named "Ssd" in which each bool-returning hook returns false after setting
 * any out parameters to false, null or empty collections. Initialize builds the version detector
 * and a translation lookup from properties that must already be set. The nested classes model
 * configuration matches in layers: a component pair holds a configuration and its matched
 * component, a program pair adds an installed version, a firmware-tool pair adds a GUID and
 * message, and a firmware pair adds a detected drive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Interfaces;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.CommonCore.Rules.Models.Ssd;
using Intel.DSA.Common;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.Rules.Controllers;
using Intel.DSA.Rules.Models;
using Intel.DSA.Rules.Models.Rst;
using Intel.DSA.Rules.Models.Ssd;
using DSAClientCore.Interfaces;
using DSAClientCore.Models;

namespace Intel.DSA.Rules.RuleSets {
    public class Ssd : IRuleSet, IRuleEvents {
        public const string STORAGE_CATEGORY = "Storage";

        public int Order => 1;

        public string Name => "Ssd";

        public Dictionary<string, string> Translations { get; set; }

        public Dictionary<string, byte[]> ConfigurationFiles { get; set; }

        /// <summary>
        /// Built in Initialize with Translations and a null configuration dictionary, so only
        /// translation lookups can yield values; a GetConfigurationValue call hits the null
        /// dictionary, the controller catches the exception and returns null.
        /// </summary>
        private Intel.DSA.Rules.Controllers.ConfigurationController _translationController;
        public ILogging Logging { get; set; }
        public ITelemetry Telemetry { get; set; }
        public ILocalization Localization { get; set; }
        public IRegistry Registry { get; set; }

        #region IRuleSet 
        /// <summary>
        /// Reads Logging, Registry and Translations at call time, so they must be assigned first;
        /// the controller keeps the reference it was given, so a Translations dictionary assigned
        /// later is not seen. If Translations is null, GetTranslationValue catches the resulting
        /// exception and returns null.
        /// </summary>
        public void Initialize() {
            this.VersionDetection = new CommonCore.Controllers.Computer.VersionDetectionController(this.Logging, this.Registry);
            this._translationController = new Intel.DSA.Rules.Controllers.ConfigurationController(this.Translations, null);
        }

        #region Detection
        public bool AfterDeviceScan(List<MutableDevice> devices) {
            return false;
        }

        public bool AfterFindMatchingDriverConfiguration(Device matchedDevice, IReadOnlyCollection<Device> devices, SoftwareConfiguration matchedConfiguration, SoftwareConfigurationComponent matchedComponent,
                                                          out bool skipDevice) {
            skipDevice = false;
            return false;
        }

        /// <summary>
        /// mostRecentDriver comes back null together with false, so callers must not dereference
        /// it.
        /// </summary>
        public bool AfterGetMostRecentDriver(Device device, out Driver mostRecentDriver) {
            mostRecentDriver = null;
            return false;
        }

        public bool NeedToGetOemCustomized(SoftwareConfigurationComponent matchedComponent, out bool getOemCustomized) {
            getOemCustomized = false;
            return false;
        }

        public bool DeviceAnyApplicableSoftwareOverride(List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, bool isIntelSystem, bool isGraphicsDch, out bool anyApplicableSoftware) {
            anyApplicableSoftware = false;
            return false;
        }

        public bool AfterIsDriverUpdate(DeviceDriverConfigurationPair matchedDriverConfigPair, bool isIntelSystem, bool isGraphicsDch, out bool isUpdate) {
            isUpdate = false;
            return false;
        }
        #endregion

        #region Update
        public bool AfterUpdateCreation(MutableUpdate update, DeviceDriverConfigurationPair matchedDriverConfigPair, bool isIntelSystem, bool isGraphicsDch, OemSupportContactInfo oemSupportContactInfo) {
            return false;
        }

        public bool AfterGetDriverUpdates(List<MutableUpdate> updates, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs) {
            return false;
        }
        #endregion

        #region DeviceComponent
        public bool AfterDeviceComponentCreation(MutableDeviceComponent deviceComponent, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, bool isIntelSystem, bool isGraphicsDch,
                                                  OemSupportContactInfo oemSupportContactInfo) {
            return false;
        }

        public bool AfterGetDeviceComponents(List<MutableDeviceComponent> deviceComponents) {
            return false;
        }
        #endregion

        #region Custom
        /// <summary>
        /// Every out collection is allocated empty rather than left null, so a caller can enumerate
        /// or merge them directly; anyApplicableSoftware is false and no argument is read,
        /// including operatingSystemId and the device lists.
        /// </summary>
        public bool CustomUpdateDetermination(UserLanguage userLanguage, SystemInventory systemInventory, ReadOnlyCollection<Device> devices, ReadOnlyCollection<Device> storageDevices,
                                               ReadOnlyCollection<SoftwareConfiguration> customConfigurations, string operatingSystemId,
                                               out List<Application> allApplicationsForTelemetrySnapshot, out List<UpdateInstall> updates, out List<SystemComponent> customDetectionProgramComponents,
                                               out bool anyApplicableSoftware, out Dictionary<string, string> logFiles) {
            allApplicationsForTelemetrySnapshot = new List<Application>();
            updates = new List<UpdateInstall>();
            customDetectionProgramComponents = new List<SystemComponent>();
            anyApplicableSoftware = false;
            logFiles = new Dictionary<string, string>();
            return false;
        }
        #endregion

        #region Messages and Notifications
        /// <summary>
        /// Unlike CustomUpdateDetermination, messages is set to null rather than an empty list, so
        /// callers must null-check it before use.
        /// </summary>
        public bool GetMessages(string manufacturerName, string manufacturerUri, out List<Message> messages) {
            messages = null;
            return false;
        }

        /// <summary>
        /// notifications is likewise null, and the incoming messages list is not read.
        /// </summary>
        public bool GetNotifications(List<Message> messages, out List<Intel.DSA.CommonCore.Rules.Models.Notification> notifications) {
            notifications = null;
            return false;
        }
        #endregion
        #endregion

        /// <summary>
        /// The content is discarded; ConfigurationFiles is not filled from here.
        /// </summary>
        public void AddConfigurationFile(string key, byte[] content) {
            // Not needed
        }

        #region Detection
        private SsdUpdateDetectionData SsdImasUpdateDetectionData { get; set; }
        /// <summary>
        /// Set by Initialize to a VersionDetectionController built from Logging and Registry; it is
        /// null until Initialize runs.
        /// </summary>
        internal IVersionDetection VersionDetection { get; set; }

        private class SsdFirmwareToolConfigurationPair : ProgramConfigurationPair {
            /// <summary>
            /// GUID for OEM SSD Toolbox.
            /// </summary>
            internal Guid Guid { get; }

            internal string AdditionalUpdateMessage { get; }

            /// <summary>
            /// Forwards installedVersion, programConfiguration and matchedComponent up the chain
            /// before storing its own two values; all of them are get-only, so a pair is fixed once
            /// built apart from the IsAnUpdate and IsBlocked flags.
            /// </summary>
            internal SsdFirmwareToolConfigurationPair(Guid guid, string message, string installedVersion, SoftwareConfiguration programConfiguration, SoftwareConfigurationComponent matchedComponent)
                : base(installedVersion, programConfiguration, matchedComponent) {
                this.Guid = guid;
                this.AdditionalUpdateMessage = message;
            }
        }

        private class ProgramConfigurationPair : ComponentConfigurationPair {
            internal string InstalledVersion { get; }

            internal ProgramConfigurationPair(string installedVersion, SoftwareConfiguration programConfiguration, SoftwareConfigurationComponent matchedComponent)
                : base(programConfiguration, matchedComponent) {
                this.InstalledVersion = installedVersion;
            }
        }

        /// <summary>
        /// A plain mutable holder: only ProgramComponents is allocated by the constructor, so
        /// ToolUpdate, FirmwareUpdates and ConfigurationPairs start null and SupportedDriveDetected
        /// starts false until something fills them.
        /// </summary>
        internal class SsdUpdateDetectionData {
            internal bool SupportedDriveDetected;
            internal UpdateInstall ToolUpdate;
            internal List<UpdateInstall> FirmwareUpdates;
            internal List<SystemComponent> ProgramComponents;
            internal List<SsdFirmwareConfigurationPair> ConfigurationPairs;

            public SsdUpdateDetectionData() {
                this.ProgramComponents = new List<SystemComponent>();
            }
        }

        internal class SsdFirmwareConfigurationPair : ComponentConfigurationPair {
            internal DetectedIntelSsd DetectedIntelSsd { get; }

            internal SoftwareConfiguration SsdFirmwareConfiguration { get; }

            internal SsdFirmwareConfigurationPair(DetectedIntelSsd detectedIntelSsd, SoftwareConfiguration ssdFirmwareConfiguration, SoftwareConfigurationComponent matchedComponent)
                : base(ssdFirmwareConfiguration, matchedComponent) {
                this.DetectedIntelSsd = detectedIntelSsd;
                // The same configuration object also goes to the base, so Configuration and
                // SsdFirmwareConfiguration refer to one instance.
                this.SsdFirmwareConfiguration = ssdFirmwareConfiguration;
            }
        }

        /// <summary>
        /// Base of all the pair types here; its configuration and component are fixed at
        /// construction, while IsAnUpdate and IsBlocked are settable flags that start false.
        /// </summary>
        internal class ComponentConfigurationPair {
            internal SoftwareConfiguration Configuration { get; }

            internal SoftwareConfigurationComponent MatchedComponent { get; }

            internal bool IsAnUpdate { get; set; }

            internal bool IsBlocked { get; set; }

            internal ComponentConfigurationPair(SoftwareConfiguration configuration, SoftwareConfigurationComponent matchedComponent) {
                this.Configuration = configuration;
                this.MatchedComponent = matchedComponent;
            }
        }
        #endregion
    }  // END of class Ssd
}
