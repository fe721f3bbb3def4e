/*
 * Implements the graphics rule set as a set of hooks that the rules engine calls at fixed points
 * during driver detection. Each hook returns true when this rule set has taken over the decision
 * and false when the engine's default logic should apply. The out values carry the rule set's
 * answer. Most decisions apply only to Display-category components. Some also cover Audio: HDAUDIO
 * devices are skipped when a matching INTELAUDIO device exists, and DISPLAY-enumerated camera
 * devices are skipped. Graphics updates can be marked not updatable on non-Intel systems, and
 * non-Intel graphics updates are blocked when an Intel graphics update is present. On non-Intel
 * systems, warning messages about OEM-customized drivers are attached to updates and to device
 * components. Initialize must run before the hooks that read translations.
 */
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Interfaces;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.Rules.Controllers;
using Intel.DSA.Rules.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Intel.DSA.Rules.RuleSets
{
    /// <summary>
    /// Order is fixed at 0 and Name doubles as the device component category string this rule set
    /// matches.
    /// </summary>
    public class Graphics : IRuleSet, IRuleEvents
    {
        #region Members
        /// <summary>
        /// Stays null until Initialize runs; AfterUpdateCreation and AfterDeviceComponentCreation
        /// read translations through it.
        /// </summary>
        private ConfigurationController _configurationController;
        /// <summary>
        /// Used both as the rule set Name and as the exact, case-sensitive string compared with a
        /// device component's Category.
        /// </summary>
        private const string GRAPHICS_DEVICE_COMPONENT_CATEGORY = "Graphics";
        #endregion

        #region Properties

        /// <inheritdoc/>
        public int Order { get => 0; }

        /// <inheritdoc/>
        public string Name { get => GRAPHICS_DEVICE_COMPONENT_CATEGORY; }

        /// <inheritdoc/>            
        public ILogging Logging { get; set; }

        /// <inheritdoc/>
        public ITelemetry Telemetry { get; set; }

        /// <inheritdoc/>        
        public ILocalization Localization { get; set; }

        /// <inheritdoc/>
        public Dictionary<string, string> Translations { get; set; }

        /// <inheritdoc/>
        public Dictionary<string, byte[]> ConfigurationFiles { get; set; }

        /// <inheritdoc/>	
        public IRegistry Registry {get; set;}	
        #endregion

        #region Methods   
        /// <inheritdoc/>
        public void Initialize()
        {
            // Captures the Translations and ConfigurationFiles references held at this moment;
            // assigning new dictionaries to those properties afterwards does not reach this
            // controller.
            _configurationController = new ConfigurationController(Translations, ConfigurationFiles);
        }

        /// <inheritdoc/>        
        public bool AfterDeviceScan(List<MutableDevice> devices)
        {
            // We don't modify anything with this event, so we always return false.
            return false;
        }

        /// <inheritdoc/>
        public bool AfterFindMatchingDriverConfiguration(Device matchedDevice, IReadOnlyCollection<Device> devices, SoftwareConfiguration matchedSoftwareConfiguration, SoftwareConfigurationComponent matchedComponent, out bool skipDevice)
        {
            // Initialize skipDevice to false
            skipDevice = false;

            // Audio devices are handled here even though this is the graphics rule set; true is
            // returned for every Audio match whether or not the device is skipped.
            if (matchedComponent.Category == ComponentCategory.Audio)
            {
                // Example: an HDAUDIO\ device whose last comparison hardware id is a prefix of a
                // hardware id of an INTELAUDIO\ device is skipped, so only the INTELAUDIO device
                // is matched.
                if (IsHdAudioDevice(matchedDevice) && DoesComputerHaveIntelAudioDevicesMatchingDevice(matchedDevice, devices))
                {
                    Logging.TraceInformation($"{Name} ruleset: Skipped {matchedSoftwareConfiguration.Id}:{matchedSoftwareConfiguration.Name} for {matchedDevice.DeviceId} because HDAUDIO device not supported when matching INTELAUDIO devices are present", GetType(), nameof(AfterFindMatchingDriverConfiguration));
                    skipDevice = true;
                }
                // Returning true means this rule set made the decision; skipDevice stays false if
                // the condition above did not hold.
                return true;
            }
            else if (matchedComponent.Category == ComponentCategory.Display)
            {
                // DISPLAY-enumerated devices whose hardware ids are all VIDEO\ ids are treated as
                // cameras and are not offered graphics drivers.
                if (IsCameraDevice(matchedDevice))
                {
                    Logging.TraceInformation($"{Name} ruleset: Skipped {matchedSoftwareConfiguration.Id}:{matchedSoftwareConfiguration.Name} for {matchedDevice.DeviceId} because DISPLAY (Camera) device not supported for graphics drivers", GetType(), nameof(AfterFindMatchingDriverConfiguration));
                    skipDevice = true;
                }
                return true;
            }
            // Any other category falls back to default matching, with skipDevice left false.
            return false;
        }

        /// <inheritdoc/>
        public bool AfterGetMostRecentDriver(Device device, out Driver mostRecentDriver)
        {

            // We don't modify the driver often, so we will return false by default
            mostRecentDriver = null;
            // Null plus false leaves the engine's own most-recent-driver choice unchanged.
            return false;
        }

        /// <inheritdoc/>
        public bool NeedToGetOemCustomized(SoftwareConfigurationComponent matchedComponent, out bool getOemCustomized)
        {
            // Only Graphics needs to know if OEM customized
            if (matchedComponent.Category == ComponentCategory.Display)
            {              
                // Asks the engine to determine OEM customization for Display components;
                // NeedsOemMessaging depends on that value being set.
                getOemCustomized = true;
                return true;
            }
            // Default to false for all other cases
            getOemCustomized = false;
            // Other categories answer false and leave the decision to the engine.
            return false;
        }

        /// <inheritdoc/>
        public bool DeviceAnyApplicableSoftwareOverride(List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, bool isIntelSystem, bool isGraphicsDch, out bool anyApplicableSoftware)
        {
            // Overrides only when the list is non-empty and every pair is a Display component that
            // IsUpdatableGraphics rejects. Example: two pairs, both Display and not updatable,
            // gives 2 == 2, so the override applies. One Audio pair among them gives 1 != 2, so
            // default logic runs instead.
            if (matchedDriverConfigPairs.Count > 0 && matchedDriverConfigPairs.Count == matchedDriverConfigPairs.Count(p => p.MatchedComponent.Category == ComponentCategory.Display && !IsUpdatableGraphics(p, isIntelSystem, isGraphicsDch)))
            {
                // All found driver configuration pairs are graphics driver updates and are not updatable
                anyApplicableSoftware = false;

                // Only the first pair is named in the log even when several were checked.
                Logging.TraceInformation($"{Name} ruleset: Overrode AnyApplicableSoftware for {matchedDriverConfigPairs[0].Configuration.Id}:{matchedDriverConfigPairs[0].Configuration.Name}", GetType(), nameof(DeviceAnyApplicableSoftwareOverride));
                return true;
            }
            // Default to false for all other cases
            anyApplicableSoftware = false;
            // The out value is false here too; the false return value is what tells the engine to
            // ignore it and use its own result.
            return false;
        }

        /// <inheritdoc/>
        public bool AfterIsDriverUpdate(DeviceDriverConfigurationPair matchedDriverConfigPair, bool isIntelSystem, bool isGraphicsDch, out bool isUpdate)
        {
            // Default value is false unless we find a graphics driver to update
            isUpdate = false;

            // Only Graphics is not updatable (only on non-Intel systems)
            if (matchedDriverConfigPair.MatchedComponent.Category == ComponentCategory.Display)
            {

                // Only the not-updatable case is decided here; updatable graphics continue to the
                // engine's normal update check.
                if (!IsUpdatableGraphics(matchedDriverConfigPair, isIntelSystem, isGraphicsDch))
                {

                    Logging.TraceInformation($"Skipping {matchedDriverConfigPair.Configuration.Id} as update. Graphics driver not updatable.", GetType(), nameof(AfterIsDriverUpdate));
                    // Forces "not an update" so the engine does not offer this graphics driver.
                    isUpdate = false;
                }
                else
                {
                    // Continue to default logic
                    return false;
                }
                // True makes the engine use isUpdate = false instead of its own check.
                return true;
            }
            // Default to false for all other cases
            return false;
        }

        /// <inheritdoc/>
        public bool AfterUpdateCreation(MutableUpdate update, DeviceDriverConfigurationPair matchedDriverConfigPair, bool isIntelSystem, bool isGraphicsDch, OemSupportContactInfo oemSupportContactInfo)
        {

            // Only Display components get OEM messaging and telemetry tags; the method returns
            // true for every Display pair, including the early exits.
            if (matchedDriverConfigPair.MatchedComponent.Category == ComponentCategory.Display)
            {
                try
                {
                    // Without an installed non-Microsoft driver there is nothing to judge for OEM
                    // customization, so the update is left as built and no telemetry tags are
                    // added.
                    if (matchedDriverConfigPair.MostRecentNonMicrosoftDriver == null)
                    {
                        Logging.TraceInformation($"{update.Id}: No Intel driver installed. Graphics OEM messaging not applicable for this update {update.Name}.", GetType(), nameof(AfterUpdateCreation));
                        return true;
                    }

                    // Can throw IsOemCustomizedNotSetException on a non-Intel system when the
                    // installed driver's OEM flag was never determined; that case is caught below.
                    if (NeedsOemMessaging(isIntelSystem, matchedDriverConfigPair.MostRecentNonMicrosoftDriver))
                    {
                        // Shows a warning before the update details expand, with an opt-in label
                        // that the user must agree to before installing.
                        update.ShowMessagePreExpand = PreExpandMessageType.Warning;
                        update.PreExpandMessageTitle = _configurationController.GetTranslationValue(Models.TranslationKeys.GraphicsOemInstallMessageTitle);
                        update.InstallOptInLabel = _configurationController.GetTranslationValue(Models.TranslationKeys.GraphicsOemInstallMesssageAgreement);

                        // Without support contact information, the plain message text is used
                        // instead of the template with a link.
                        if (oemSupportContactInfo == null)
                        {
                            update.PreExpandMessageContent = _configurationController.GetTranslationValue(Models.TranslationKeys.GraphicsOemInstallMessageContent);
                        }
                        else
                        {
                            update.PreExpandMessageContent = _configurationController.GetTranslationValue(Models.TranslationKeys.GraphicsOemInstallMessageContentWithSupportLink);
                            // Fills the {name} and {link} placeholders of the translated template
                            // from the OEM support contact info.
                            update.PreExpandMessageContent = update.PreExpandMessageContent.Replace("{name}", oemSupportContactInfo.Name);
                            update.PreExpandMessageContent = update.PreExpandMessageContent.Replace("{link}", oemSupportContactInfo.OemUri.ToString());
                        }

                        Logging.TraceInformation($"{update.Id}: Graphics OEM messaging turned on.", GetType(), nameof(AfterUpdateCreation));
                    }
                    else
                    {
                        Logging.TraceInformation($"{update.Id}: Graphics OEM messaging not turned on.", GetType(), nameof(AfterUpdateCreation));
                    }
                }
                catch (IsOemCustomizedNotSetException)
                {
                    Logging.TraceWarning($"{update.Id}: IsOemCustomized must be set for valid results. Graphics OEM messaging cannot be configured for this update {update.Name}.", GetType(), nameof(AfterUpdateCreation));
                }

                // Telemetry tags are added only when a non-Microsoft driver is installed; this
                // check runs again because the try block can be left early by the exception.
                if (matchedDriverConfigPair.MostRecentNonMicrosoftDriver != null)
                {
                    if (matchedDriverConfigPair.MostRecentNonMicrosoftDriver.IsOemCustomizedNoDetect.HasValue && matchedDriverConfigPair.MostRecentNonMicrosoftDriver.IsOemCustomizedNoDetect.Value)
                    {
                        // A driver flagged as OEM customized adds the "4ID" telemetry tag; a null
                        // flag adds nothing.
                        update.TelemetryAdditionalMatching.Add("4ID");
                    }
                    if (isGraphicsDch)
                    {
                        // DCH graphics systems add the "DCH" telemetry tag.
                        update.TelemetryAdditionalMatching.Add("DCH");
                    }
                }

                // True marks the update as handled by this rule set.
                return true;
            }

            // Default value is false unless we find a graphics driver to update
            return false;
        }

        /// <inheritdoc/>
        public bool AfterGetDriverUpdates(List<MutableUpdate> updates, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs)
        {

            // Block non-Intel driver updates if Intel graphic driver updates need to install first
            var graphicsUpdates = updates.Where(u => u.ComponentCategory == ComponentCategory.Display).ToList();

            // Only updates whose category is Display are considered; other updates are never
            // blocked here.
            if (graphicsUpdates.Count == 0)
            {
                // No driver updates for graphics, default logic will settle
                return false;
            }
            else if (graphicsUpdates.Count == 1 || graphicsUpdates.All(gu => !gu.Name.Contains("Intel")))
            {
                // Only one graphic update or all graphics updates are non-Intel, no need to block any updates
                return true;
            }
            else
            {
                // "Intel" is matched with an ordinal, case-sensitive Contains on the update name.
                // Example: updates "Intel Graphics" and "Vendor Graphics" leave only "Vendor
                // Graphics" to block.
                var updatesToBlock = graphicsUpdates.Where(gu => !gu.Name.Contains("Intel")).ToList();

                // Reached when every graphics update name contains "Intel"; there are at least two
                // of them and nothing needs blocking.
                if (updatesToBlock.Count == 0)
                {
                    // No updates to block
                    return true;
                }
                else
                {

                    // For each graphic update to block, set the update boolean and the device driver config pair boolean to true (to avoid telemetry).
                    foreach (var graphicsUpdate in updatesToBlock)
                    {
                        // Looks the update up again in the full list by Id; with duplicate Ids
                        // only the first one found is flagged.
                        updates.Find(u => u.Id == graphicsUpdate.Id).IsBlocked = true;

                        // All matched pairs whose configuration Id equals the blocked update's Id
                        // are flagged, so they are also excluded from telemetry.
                        foreach (var pairUpdate in matchedDriverConfigPairs.Where(pu => pu.Configuration.Id == graphicsUpdate.Id))
                        {
                            pairUpdate.IsBlocked = true;
                        }

                        Logging.TraceInformation($"{graphicsUpdate.Id}: Blocked update because an Intel graphics update needs to run first", GetType(), nameof(AfterGetDriverUpdates));
                    }
                    return true;
                }
            }
        }

        /// <inheritdoc/>
        public bool AfterDeviceComponentCreation(MutableDeviceComponent deviceComponent, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, bool isIntelSystem, bool isGraphicsDch, OemSupportContactInfo oemSupportContactInfo)
        {

            // Exact, case-sensitive comparison with "Graphics"; any other component category
            // leaves the default result in place.
            if (deviceComponent.Category == GRAPHICS_DEVICE_COMPONENT_CATEGORY)
            {
                DeviceDriverConfigurationPair pair;

                // An UpdateId of 0 means no update is linked to this component, so no message can
                // be chosen.
                if (deviceComponent.UpdateId == 0)
                {
                    Logging.TraceInformation($"No associated update for device component {deviceComponent.SystemInventoryDeviceId}. Graphics OEM messaging cannot be configured.", GetType(), nameof(AfterDeviceComponentCreation));
                    return true;
                }
                else if (matchedDriverConfigPairs == null || matchedDriverConfigPairs.Count == 0)
                {
                    Logging.TraceWarning($"{deviceComponent.UpdateId}: No matched driver config pairs. Graphics OEM messaging cannot be configured for this device component {deviceComponent.SystemInventoryDeviceId}.", GetType(), nameof(AfterDeviceComponentCreation));
                    return true;
                }
                else
                {
                    // The device id is compared case-insensitively, and the configuration Id must
                    // equal the component's UpdateId.
                    pair = matchedDriverConfigPairs.Find(p => p.Device.DeviceId.Equals(deviceComponent.SystemInventoryDeviceId, StringComparison.OrdinalIgnoreCase) && p.Configuration.Id == deviceComponent.UpdateId);

                    if (pair == null)
                    {
                        Logging.TraceWarning($"{deviceComponent.UpdateId}: No matched driver config pair found. Graphics OEM messaging cannot be configured for this device component {deviceComponent.SystemInventoryDeviceId}.", GetType(), nameof(AfterDeviceComponentCreation));
                        return true;
                    }

                    if (pair.MostRecentNonMicrosoftDriver == null)
                    {
                        Logging.TraceInformation($"{deviceComponent.UpdateId}: No Intel driver installed. Graphics OEM messaging not applicable for this device component {deviceComponent.SystemInventoryDeviceId}.", GetType(), nameof(AfterDeviceComponentCreation));
                        return true;
                    }

                    // Same message rules as in AfterUpdateCreation, but they are applied to the
                    // device component's ShowMessage and Message fields.
                    try
                    {
                        if (NeedsOemMessaging(isIntelSystem, pair.MostRecentNonMicrosoftDriver))
                        {
                            deviceComponent.ShowMessage = true;

                            if (oemSupportContactInfo == null)
                            {
                                deviceComponent.Message = _configurationController.GetTranslationValue(Models.TranslationKeys.GraphicsOemDriverComponentMessage);
                            }
                            else
                            {
                                deviceComponent.Message = _configurationController.GetTranslationValue(Models.TranslationKeys.GraphicsOemDriverComponentMessageWithSupportLink);
                                deviceComponent.Message = deviceComponent.Message.Replace("{name}", oemSupportContactInfo.Name);
                                deviceComponent.Message = deviceComponent.Message.Replace("{link}", oemSupportContactInfo.OemUri.ToString());
                            }

                            Logging.TraceInformation($"{deviceComponent.UpdateId}: Graphics OEM messaging turned on.", GetType(), nameof(AfterDeviceComponentCreation));
                        }
                        else
                        {
                            Logging.TraceInformation($"{deviceComponent.UpdateId}: Graphics OEM messaging not turned on.", GetType(), nameof(AfterDeviceComponentCreation));
                        }
                    }
                    catch (IsOemCustomizedNotSetException)
                    {
                        Logging.TraceWarning($"{deviceComponent.UpdateId}: IsOemCustomized must be set for valid results. Graphics OEM messaging cannot be configured for this device component {deviceComponent.SystemInventoryDeviceId}.", GetType(), nameof(AfterDeviceComponentCreation));
                    }

                    // Every path through the Graphics category returns true, including those where
                    // no message was set.
                    return true;
                }
            }

            // Components outside the Graphics category are left to default handling.
            return false;
        }

        /// <inheritdoc/>
        public bool AfterGetDeviceComponents(List<MutableDeviceComponent> deviceComponents)
        {
            // We don't modify the device components, so we always return false
            return false;
        }

        /// <inheritdoc/>
        public bool CustomUpdateDetermination(Common.Rules.Enums.UserLanguage userLanguage, SystemInventory systemInventory, ReadOnlyCollection<Device> devices, ReadOnlyCollection<Device> storageDevices, ReadOnlyCollection<SoftwareConfiguration> customConfigurations, string operatingSystemId, out List<Application> customDetectionApplicationsForTelemetrySnapshot, out List<UpdateInstall> customDetectionUpdates, out List<SystemComponent> customDetectionProgramComponents, out bool anyApplicableSoftwareFromCustomDetection, out Dictionary<string, string> logFiles)
        {
            // Not used and not implemented.
            customDetectionApplicationsForTelemetrySnapshot = null;
            // Custom detection is not provided by this rule set, so every out value is null or
            // false.
            customDetectionUpdates = null;
            customDetectionProgramComponents = null;
            anyApplicableSoftwareFromCustomDetection = false;
            logFiles = null;
            // False tells the engine to run its normal detection.
            return false;
        }

        /// <inheritdoc/>
        public bool GetMessages(string manufacturerName, string manufacturerUri, out List<Message> messages)
        {
            // There are currently no outstanding messages
            messages = null;
            // Null plus false means this rule set contributes no messages.
            return false;
        }
        /// <inheritdoc/>		
        public bool GetNotifications(List<Message> messages, out List<Notification> notifications)
        {
            // Rule set not fully implemented yet.
            notifications = null;
            // Null plus false means this rule set contributes no notifications.
            return false;
        }

        /// <inheritdoc/>
        public void AddConfigurationFile(string key, byte[] content)
        {
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Checks run in order: an Intel system, no installed non-Microsoft driver, or a DCH
        /// graphics driver each make the update allowed. Only otherwise does the OEM flag decide,
        /// and an OEM-customized driver blocks the update. Reaching the last branch requires
        /// IsOemCustomizedNoDetect to have a value, because reading Value of an empty nullable
        /// throws InvalidOperationException.
        /// </summary>
        internal static bool IsUpdatableGraphics(DeviceDriverConfigurationPair deviceDriverConfigurationPair, bool isIntelSystem, bool isGraphicsDch)
        {
            if (isIntelSystem)
            {
                return true;
            }
            else if (deviceDriverConfigurationPair.MostRecentNonMicrosoftDriver == null)
            {
                return true;
            }
            else if (isGraphicsDch)
            {
                return true;
            }
            else
            {
                return !deviceDriverConfigurationPair.MostRecentNonMicrosoftDriver.IsOemCustomizedNoDetect.Value;
            }

        }

        internal static bool IsHdAudioDevice(Device device)
        {
            // Case-insensitive prefix test on the device instance id.
            return device.DeviceId.StartsWith(@"HDAUDIO\", StringComparison.OrdinalIgnoreCase);
        }

        internal static bool DoesComputerHaveIntelAudioDevicesMatchingDevice(Device device, IReadOnlyCollection<Device> devices)
        {
            // Uses only the last entry of the device's comparison hardware ids as a prefix; Last()
            // throws if that list is empty. Example: a last id of "HDAUDIO\FUNC_01&VEN_X" matches
            // any device that has a comparison id starting with that text.
            var matchingDevices = devices.Where(d => d.HardwareIdsForComparison.Any(hId => hId.StartsWith(device.HardwareIdsForComparison.Last(), StringComparison.OrdinalIgnoreCase)));

            // Among the devices found above, at least one must be enumerated under INTELAUDIO\.
            return matchingDevices.Any(d => d.DeviceId.StartsWith(@"INTELAUDIO\", StringComparison.OrdinalIgnoreCase));
        }

        internal static bool IsCameraDevice(Device device)
        {
            // All() returns true for an empty HardwareIds list, so a DISPLAY\ device with no
            // hardware ids also counts as a camera.
            return device.DeviceId.StartsWith(@"DISPLAY\", StringComparison.OrdinalIgnoreCase) && device.HardwareIds.All(hid => hid.StartsWith(@"VIDEO\", StringComparison.OrdinalIgnoreCase));
        }


        /// <summary>
        /// Private signal thrown by NeedsOemMessaging and caught by the two hooks that build OEM
        /// messages; it never leaves this class.
        /// </summary>
        private class IsOemCustomizedNotSetException : Exception
        {
            public IsOemCustomizedNotSetException() { }
        }

        /// <summary>
        /// Decides whether OEM warnings are needed: never on Intel systems, otherwise exactly when
        /// the installed driver is flagged as OEM customized.
        /// </summary>
        internal bool NeedsOemMessaging(bool isIntelSystem, Driver mostRecentNonMicrosoftDriver)
        {
            if (isIntelSystem)
            {
                // Don't need OEM messaging when an Intel system has an Intel driver installed
                return false;
            }

            // An undetermined OEM flag cannot be treated as false, so the method throws instead of
            // guessing.
            if (!mostRecentNonMicrosoftDriver.IsOemCustomizedNoDetect.HasValue)
            {
                throw new IsOemCustomizedNotSetException();
            }

            return mostRecentNonMicrosoftDriver.IsOemCustomizedNoDetect.Value;
        }
        #endregion
    }
}
