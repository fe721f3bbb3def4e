/*
 * Runs a custom storage-driver detection and puts its result into the device component list.
 * CustomUpdateDetermination parses the configuration from ConfigurationFiles and asks
 * RstDetectionController for an update and a matching device. It then stores that match and the
 * user language in fields. AfterGetDeviceComponents, called later, reads those fields: it updates
 * the matching component or builds a new "Storage" component with translated attribute names. That
 * hook does nothing unless CustomUpdateDetermination ran first. The remaining hooks, including
 * messages and notifications, return false with no changes.
 */
using DSAClientCore;
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Interfaces;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.Rules.Controllers.Configuration;
using Intel.DSA.Rules.Controllers.Detection;
using Intel.DSA.Rules.Interfaces;
using Intel.DSA.Rules.Models.Rst;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Intel.DSA.Rules.RuleSets
{
    public class Rst : IRuleSet, IRuleEvents
    {
		/// <summary>
		/// Shared state between the two active hooks. Overwritten by each CustomUpdateDetermination
		/// call; AfterGetDeviceComponents returns early while it is null.
		/// </summary>
		private RstMatch _rstMatch = null;

		/// <summary>
		/// The language passed to the last CustomUpdateDetermination call, applied again in
		/// AfterGetDeviceComponents.
		/// </summary>
		private UserLanguage _userLanguage;

		#region IRuleSet Properties

		/// <summary>
		/// Position value for this rule set; Rebar in the same namespace returns 2.
		/// </summary>
		public int Order => 3;

		public string Name => "RST";

		public Dictionary<string, string> Translations { get; set; }

		public Dictionary<string, byte[]> ConfigurationFiles { get; set; }

		public ILogging Logging { get; set; }

		public ITelemetry Telemetry { get; set; }

		public ILocalization Localization { get; set;  }

		public IRegistry Registry { get; set; }

		#endregion IRuleSet Properties

		#region IRuleSet Methods

		/// <summary>
		/// Nothing to prepare here, because the configuration and detection controllers are created
		/// inside CustomUpdateDetermination on each call.
		/// </summary>
		public void Initialize()
		{
		}
		#endregion IRuleSet Methods

		#region IRuleEvents Methods

		/// <inheritdoc />
		public bool AfterDeviceScan(List<MutableDevice> devices)
		{
			// No RST customizations to devices before scan.

			return false;
		}

		/// <inheritdoc />
		public bool AfterFindMatchingDriverConfiguration(
			Device matchedDevice,
			IReadOnlyCollection<Device> devices,
			SoftwareConfiguration matchedConfiguration,
			SoftwareConfigurationComponent matchedComponent,
			out bool skipDevice)
		{
			// Intent is - skipDevice - True: Skip device; False: continue;
			// Return true if any message for skipDevice value. By default false;
			skipDevice = false;

			// No RST customizations before component creation.

			return false;
		}

		/// <inheritdoc />
		public bool AfterGetMostRecentDriver(Device device, out Driver mostRecentDriver)
		{
			mostRecentDriver = null;

			// No RST customizations to drivers.

			return false;
		}

		/// <inheritdoc />
		public bool NeedToGetOemCustomized(SoftwareConfigurationComponent matchedComponent,
											out bool getOemCustomized)
		{
			getOemCustomized = false;

			// No RST customizations to components.

			return false;
		}

		/// <inheritdoc />
		public bool DeviceAnyApplicableSoftwareOverride(List<DeviceDriverConfigurationPair> matchedDriverConfigPairs,
												bool isIntelSystem,
												bool isGraphicsDch,
												out bool anyApplicableSoftware)
		{
			anyApplicableSoftware = false;

			// No RST customizations to DeviceAnyApplicableSoftware.

			return false;
		}

		/// <inheritdoc />
		public bool AfterIsDriverUpdate(DeviceDriverConfigurationPair matchedDriverConfigPair,
												bool isIntelSystem,
												bool isGraphicsDch,
												out bool isUpdate)
		{
			isUpdate = false;

			// No RST customizations to drivers.

			return false;
		}

		/// <inheritdoc />
		public bool AfterUpdateCreation(MutableUpdate update,
										DeviceDriverConfigurationPair matchedDriverConfigPair,
										bool isIntelSystem,
										bool isGraphicsDch,
										OemSupportContactInfo oemSupportContactInfo)
		{
			// No RST customizations to drivers.

			return false;
		}

		/// <inheritdoc />
		public bool AfterGetDriverUpdates(List<MutableUpdate> updates,
												List<DeviceDriverConfigurationPair> matchedDriverConfigPairs)
		{
			// No RST customizations to driver updates.

			return false;
		}

		/// <inheritdoc />
		public bool AfterDeviceComponentCreation(MutableDeviceComponent deviceComponent,
													List<DeviceDriverConfigurationPair> matchedDriverConfigPairs,
													bool isIntelSystem,
													bool isGraphicsDch,
													OemSupportContactInfo oemSupportContactInfo)
		{
			// No RST customizations to components.

			return false;
		}

		/// <inheritdoc />
		public bool AfterGetDeviceComponents(List<MutableDeviceComponent> deviceComponents)
		{
			// With no stored match there is nothing to add or update, so the component list is
			// left as it is.
			if (_rstMatch == null)
			{
				// Do not want to override the results.
				return false;
			}

			// Takes the first component whose id equals the match id, ignoring case, so "ABC"
			// matches "abc". The null-conditional skips null entries in the list.
			MutableDeviceComponent rstComponent = deviceComponents.Find(dc => string.Equals(dc?.SystemInventoryDeviceId, _rstMatch?.DeviceId, StringComparison.OrdinalIgnoreCase));
			Localization.SetThreadCulture(_userLanguage);

			// This can be null if the translations file is missing or unreadable. Each attribute
			// name that it lacks then falls back to its English default.
			var systemGatherTranslations = GetSystemGatherTranslations();
			// A new component is created only when no existing component has the match's device
			// id.
			if (rstComponent == null)
			{
				rstComponent = new MutableDeviceComponent()
				{
					// UpdateId and UpdateStatus are component properties
					Category = "Storage",
					Name = _rstMatch.DeviceName,
					SystemInventoryDeviceId = _rstMatch.DeviceId,
					IsIntelDevice = _rstMatch.IsIntelDevice,
				};

				// An UpdateId of 0 means no update was found. In that case the status becomes
				// Unknown and the component's UpdateId is left at its default.
				if (_rstMatch.UpdateId == 0)
				{
					// No updates.
					rstComponent.UpdateStatus = UpdateStatus.Unknown;
				}
				else
				{
					rstComponent.UpdateId = _rstMatch.UpdateId;
					// Applies when UpdateId is non-zero: IsUpdate true gives Update, and false
					// gives UpToDate.
					rstComponent.UpdateStatus = _rstMatch.IsUpdate ? UpdateStatus.Update : UpdateStatus.UpToDate;
				}

				// The attribute Name is the translated label, falling back to a fixed English
				// label when the dictionary is null or lacks the key. ResourceKey keeps the
				// untranslated key. For example, a missing "PNPDeviceID" entry yields the name
				// "Device Id".
				rstComponent.Attributes.Add(new MutableComponentAttribute()
				{
					// Attributes are component details, show device and driver details.
					Category = "DeviceDetails",
					Name = systemGatherTranslations?.GetValueOrDefault("Manufacturer") ?? "Manufacturer",
					Value = _rstMatch.DeviceManufacturer,
					ResourceKey = "Manufacturer",
				});
				rstComponent.Attributes.Add(new MutableComponentAttribute()
				{
					Category = "DeviceDetails",
					Name = systemGatherTranslations?.GetValueOrDefault("PNPDeviceID") ?? "Device Id",
					Value = _rstMatch.DeviceId,
					ResourceKey = "PNPDeviceID",
				});
				rstComponent.Attributes.Add(new MutableComponentAttribute()
				{
					Category = "DriverDetails",
					Name = systemGatherTranslations?.GetValueOrDefault("DriverProviderName") ?? "Provider",
					Value = _rstMatch.DriverProvider,
					ResourceKey = "DriverProviderName",
				});
				rstComponent.Attributes.Add(new MutableComponentAttribute()
				{
					Category = "DriverDetails",
					Name = systemGatherTranslations?.GetValueOrDefault("DriverName") ?? "Name",
					Value = _rstMatch.DriverName,
					ResourceKey = "DriverName",
				});
				rstComponent.Attributes.Add(new MutableComponentAttribute()
				{
					Category = "DriverDetails",
					Name = systemGatherTranslations?.GetValueOrDefault("DriverVersion") ?? "Version",
					Value = _rstMatch.DriverVersion,
					ResourceKey = "DriverVersion",
				});
				rstComponent.Attributes.Add(new MutableComponentAttribute()
				{
					Category = "DriverDetails",
					Name = systemGatherTranslations?.GetValueOrDefault("DriverDate") ?? "Date",
					Value = _rstMatch.DriverDate,
					ResourceKey = "DriverDate",
				});

				// Appended at the end of the caller's list; the true return below reports the
				// change.
				deviceComponents.Add(rstComponent);
			}
			else
			{
				// For an existing component, only these three fields are overwritten. UpdateId is
				// copied even when it is 0, and in that case the status becomes UpToDate, unlike
				// the Unknown set in the new-component branch.
				rstComponent.UpdateId = _rstMatch.UpdateId;
				rstComponent.IsIntelDevice = _rstMatch.IsIntelDevice;
				rstComponent.UpdateStatus = _rstMatch.IsUpdate ? UpdateStatus.Update : UpdateStatus.UpToDate;
			}

			return true;
		}

		/// <inheritdoc />
		public bool CustomUpdateDetermination(UserLanguage userLanguage,
											SystemInventory systemInventory,
											System.Collections.ObjectModel.ReadOnlyCollection<Device> devices,
											System.Collections.ObjectModel.ReadOnlyCollection<Device> storageDevices,
											System.Collections.ObjectModel.ReadOnlyCollection<SoftwareConfiguration> customConfigurations,
											string operatingSystemId,
											out List<Application> customDetectionApplicationsForTelemetrySnapshot,
											out List<UpdateInstall> customDetectionUpdates,
											out List<SystemComponent> customDetectionProgramComponents,
											out bool anyApplicableSoftwareFromCustomDetection,
											out Dictionary<string, string> logFiles)
		{
			// Guarantee returned values are set.
			customDetectionApplicationsForTelemetrySnapshot = null;
			// The out values that this detection never fills are set to null.
			customDetectionProgramComponents = null;
			logFiles = null;

			// The configuration is parsed from ConfigurationFiles again on every call.
			IRstConfigurationSource configSource = new RstConfigurationSourceController(ConfigurationFiles, Logging);
			RstConfig rstConfig = configSource.GetRstConfig();
			RstDetectionController detectionControl = new RstDetectionController(rstConfig, userLanguage, Localization, Logging, Telemetry);

			RstMatch rstMatch;
			// Returns the update, or null when there is none, and supplies the matched device
			// through rstMatch.
			var rstUpdate = detectionControl.GetUpdate(devices, customConfigurations, out rstMatch);

			// Either a one-element list or null, and the applicable-software flag is true exactly
			// when an update exists.
			customDetectionUpdates = rstUpdate != null ? new List<UpdateInstall> { rstUpdate } : null;
			anyApplicableSoftwareFromCustomDetection = rstUpdate != null;
			// Stored for AfterGetDeviceComponents, replacing any match from an earlier call.
			_rstMatch = rstMatch;
			_userLanguage = userLanguage;
			
			// Returns true even when no update was found.
			return true;
		}

		/// <inheritdoc />
		public bool GetMessages(string manufacturerName, string manufacturerUri, out List<Message> messages)
		{
			// No RST customizations to messages.

			// Rebar handles all.

			messages = null;

			// Returns false with a null list; Rebar supplies the messages.
			return false;
		}

		/// <inheritdoc />
		public bool GetNotifications(List<Message> messages, out List<Notification> notifications)
		{
			// No RST customizations to notifications.
			notifications = null;

			// Returns false with a null list.
			return false;
		}

		/// <inheritdoc />
		public void AddConfigurationFile(string key, byte[] content)
		{
			// No RST customizations for configuration file actions.
		}

		/// <summary>
		/// Reads the system gather translations. Not worth having a whole controller for this file.
		/// </summary>
		/// <returns>Dictionary of translations, null on error.</returns>
		private Dictionary<string, string> GetSystemGatherTranslations()
		{
			try
			{
				// A missing key, a null ConfigurationFiles, or invalid JSON throws inside this
				// try, and every such case returns null.
				var content = ConfigurationFiles["system-gather-translations.json"];
				using (MemoryStream memInputStream = new MemoryStream(content))
				{
					// Deserializes straight from the raw bytes, so the file content is read as
					// UTF-8 JSON. A JSON null literal also yields null.
					return JsonSerializer.Deserialize<Dictionary<string, string>>(memInputStream);
				}
			}
			catch
			{
				return null;
			}
		}

		#endregion IRuleEvents Methods
	}
}
