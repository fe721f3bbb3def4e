/*
 * Turns a detection result read from the configuration files into user-facing messages and
 * notifications, and leaves every other rule hook unchanged. GetMessages reads the detection
 * output JSON through a fresh ConfigurationController and deserializes it into an ArcOutput.
 * ConvertDetectionOutputToMessage then turns it into at most one Message, and PopulateMessage
 * fills in the category, type, translated text and button for that message id. GetNotifications
 * then looks through the finished message list for the resizable-BAR-not-enabled message and
 * copies it into a notification. Telemetry and Logging must be set before GetMessages runs,
 * because every failure path reports through both of them.
 */
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Interfaces;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.Rules.Controllers;
using Intel.DSA.Rules.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using ILogging = Intel.DSA.CommonCore.Interfaces.ILogging;
using ITelemetry = Intel.DSA.CommonCore.Interfaces.ITelemetry;

namespace Intel.DSA.Rules.RuleSets
{
    /// <summary>
    /// Ruleset for the Rebar driver.
    /// </summary>
    public class Rebar : IRuleSet, IRuleEvents
    {
		/// <summary>
		/// Built from Translations and ConfigurationFiles; replaced by Initialize and again by
		/// every GetMessages call. PopulateMessage reads all translated text through this instance.
		/// </summary>
		private ConfigurationController _configurationController;

		private ILocalization _localization;

		private IRegistry _registry;

		#region IRuleSet Properties

		/// <summary>
		/// Position value for this rule set; Rst in the same namespace returns 3.
		/// </summary>
		public int Order => 2;

        public string Name => "Rebar";

        public Dictionary<string, string> Translations { get; set; }

        public Dictionary<string, byte[]> ConfigurationFiles { get; set; }

		public ILogging Logging { get; set; }

		public ITelemetry Telemetry { get; set; }

		public ILocalization Localization
		{
			get { return _localization; }
			set { _localization = value; }
		}

		public IRegistry Registry
		{
			get { return _registry; }
			set { _registry = value; }
		}

		#endregion IRuleSet Properties

		#region IRuleSet Methods

		public void Initialize()
		{
			// Translations and ConfigurationFiles are handed over at construction, so they must be
			// assigned before Initialize is called.
			_configurationController = new ConfigurationController(Translations, ConfigurationFiles);
		}

		#endregion IRuleSet Methods

		#region IRuleEvents Methods

		/// <summary>
		/// Like most hooks here, this returns false with no changes; Rst's AfterGetDeviceComponents
		/// returns false with the note that it does not want to override the results.
		/// </summary>
		public bool AfterDeviceScan(List<MutableDevice> devices)
		{
			// No Rebar customizations to devices before scan.

			return false;
		}

		/// <summary>
		/// The out value must be assigned on every path; false here keeps the device in processing.
		/// </summary>
		public bool AfterFindMatchingDriverConfiguration(Device matchedDevice,
														IReadOnlyCollection<Device> devices,
														SoftwareConfiguration matchedConfiguration,
														SoftwareConfigurationComponent matchedComponent,
														out bool skipDevice)
		{
			// Intent is - skipDevice - True: Skip device; False: continue;
			// Return true if any message for skipDevice value. By default false;

			skipDevice = false;

			// No Rebar customizations before component creation.

			return false;
		}

		public bool AfterGetMostRecentDriver(Device device, out Driver mostRecentDriver)
		{
			// A null driver together with a false return leaves the driver choice to other rule
			// sets.
			mostRecentDriver = null;

			// No Rebar customizations to drivers.

			return false;
		}

		public bool NeedToGetOemCustomized(SoftwareConfigurationComponent matchedComponent,
													out bool getOemCustomized)
		{
			// Assigned only to satisfy the out contract; the false return marks it as unused.
			getOemCustomized = false;

			// No Rebar customizations to components.

			return false;
		}

		public bool DeviceAnyApplicableSoftwareOverride(List<DeviceDriverConfigurationPair> matchedDriverConfigPairs,
																bool isIntelSystem,
																bool isGraphicsDch,
																out bool anyApplicableSoftware)
		{
			// Assigned only to satisfy the out contract; the false return means no override of the
			// applicable-software result.
			anyApplicableSoftware = false;

			// No Rebar customizations to DeviceAnyApplicableSoftware.

			return false;
		}

		public bool AfterIsDriverUpdate(DeviceDriverConfigurationPair matchedDriverConfigPair,
												bool isIntelSystem,
												bool isGraphicsDch,
												out bool isUpdate)
		{
			// No override: the false return leaves the update decision untouched.
			isUpdate = false;

			// No Rebar customizations to drivers.

			return false;
		}

		public bool AfterUpdateCreation(MutableUpdate update,
										DeviceDriverConfigurationPair matchedDriverConfigPair,
										bool isIntelSystem,
										bool isGraphicsDch,
										OemSupportContactInfo oemSupportContactInfo)
		{
			// No Rebar customizations to drivers.

			return false;
		}

		public bool AfterGetDriverUpdates(List<MutableUpdate> updates,
												List<DeviceDriverConfigurationPair> matchedDriverConfigPairs)
		{
			// No Rebar customizations to driver updates.

			return false;
		}

		public bool AfterDeviceComponentCreation(MutableDeviceComponent deviceComponent,
													List<DeviceDriverConfigurationPair> matchedDriverConfigPairs,
													bool isIntelSystem,
													bool isGraphicsDch,
													OemSupportContactInfo oemSupportContactInfo)
		{
			// No Rebar customizations to components.

			return false;
		}

		public bool AfterGetDeviceComponents(List<MutableDeviceComponent> deviceComponents)
		{
			// No Rebar customizations after components processed.

			return false;
		}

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
			// No Rebar customizations for custom update detection.

			customDetectionApplicationsForTelemetrySnapshot = null;

			// Every out parameter is set to null or false, and the false return tells the caller
			// that no custom detection ran.
			customDetectionUpdates = null;

			customDetectionProgramComponents = null;

			anyApplicableSoftwareFromCustomDetection = false;

			logFiles = null;

			return false;
		}

		/// <summary>
		/// Generate Resizable Bar messages based on the arc detection output file
		/// </summary>
		/// <param name="manufacturerName">System original manufacturer name</param>
		/// <param name="manufacturerUri">The URI of the OEM's payload for getting it's support</param>
		/// <param name="messages">Output parameter. List of messages to show user.</param>
		/// <returns>True: Function execution completed successfully.</returns>
		public bool GetMessages(string manufacturerName, string manufacturerUri, out List<Message> messages)
		{
			// Rebuilt on every call from the current Translations and ConfigurationFiles, so
			// GetMessages works without Initialize and sees files added since. PopulateMessage
			// relies on this instance being in place.
			_configurationController = new ConfigurationController(Translations, ConfigurationFiles);
			// The list is always non-null. It is empty when the file is missing, fails to parse,
			// or yields no message.
			messages = new List<Message>();

			// Reads the detection output as UTF-8 text. A null or empty result takes the else
			// branch.
			string arcDetectionOutputContent = _configurationController.GetConfigurationValue("arc-detect-output.json", Encoding.UTF8);
			if (!string.IsNullOrEmpty(arcDetectionOutputContent))
			{
				ArcOutput detectionOutput;
				try
				{
                    // If the content is the JSON literal null, this yields a null object.
                    // ConvertDetectionOutputToMessage then throws inside its own try, logs the
                    // error and returns null, so no message is added.
                    detectionOutput = JsonSerializer.Deserialize<ArcOutput>(arcDetectionOutputContent);
				}
				catch (System.Exception e)
				{
                    // Parse errors are recorded and logged but not rethrown, so the caller still
                    // receives an empty list.
                    Telemetry.RecordException(
                        new ArcDetectionOutputDeserializationFailedException(e.Message),
                        GetType(),
                        false,
                        nameof(GetMessages));

                    Logging.TraceError("Failed to deserialize arc-detect-output.json", e, GetType(), nameof(GetMessages));

					// Returns true with an empty list, the same result as a run that found nothing
					// to show.
					return true;
				}

				// Null when ShowMessage is false or the conversion threw. Only a non-null message
				// is appended.
				Message arcMessage = ConvertDetectionOutputToMessage(detectionOutput, manufacturerName, manufacturerUri);
                if (arcMessage != null)
				{
					messages.Add(arcMessage);
				}
			}
			else
			{
                // A missing or empty output file is reported the same way as a parse error, and
                // the method still returns true.
                Telemetry.RecordException(
                    new ArcDetectionOutputNotFoundException(),
                    GetType(),
                    false,
                    nameof(GetMessages));

				Logging.TraceError("Failed to acquire arc-detect-output.json from configuration file set", GetType(), nameof(GetMessages));
			}


			// Every path through GetMessages returns true, whether or not any message was
			// produced.
			return true;
		}

		/// <summary>
		/// Displays Notifications based on Arc detection output file
		/// </summary>
		/// <param name="messages">List of all messages from GetMessages</param>
		/// <param name="notifications">List of notifications to show users, in addition to corresponding messages.</param>
		/// <returns>True: Function execution completed successfully.</returns>
		public bool GetNotifications(List<Message> messages,
												out List<Notification> notifications)
		{
			// Non-null even when no notification applies.
			notifications = new List<Notification>();

			// Firmware resizable Bar not enable
			var unsupportedDeviceMessage = messages.FirstOrDefault(m => m.Id == MessageIds.ArcResizableBarNotEnabled);
			if (unsupportedDeviceMessage != null)
			{
				notifications.Add(new Notification
				{
					TriggeredByMessageId = unsupportedDeviceMessage.Id,
					Title = unsupportedDeviceMessage.Title,
					Body = unsupportedDeviceMessage.Description,
					PrimaryButtonText = unsupportedDeviceMessage.ButtonText,
					PrimaryButtonLink = unsupportedDeviceMessage.ButtonLink
				});
			}

			return true;
		}

		/// <summary>
		/// Configuration files are read from ConfigurationFiles directly, so nothing is stored
		/// here.
		/// </summary>
		public void AddConfigurationFile(string key, byte[] content)
		{
			// No Rebar customizations for configuration file actions.
		}

        /// <summary>
        /// Builds the message only when ShowMessage is true; otherwise returns null. Any exception
        /// thrown while building the message is logged and turned into a null result, so
        /// GetMessages adds nothing.
        /// </summary>
        private Message ConvertDetectionOutputToMessage(ArcOutput detectionOutput, string manufacturerName, string manufacturerUri)
		{
			try
			{
				if (detectionOutput.ShowMessage)
				{
                    // Each shown message is reported through telemetry with its id as text, before
                    // the message is built.
                    Telemetry.RecordException(
                        new ResizableBarMessageException(
							detectionOutput.MessageId.ToString()),
                        GetType(),
                        false,
                        nameof(ConvertDetectionOutputToMessage));

                    Message message = new Message
                    {
                        Id = detectionOutput.MessageId,
                        AppliesToType = MessageMappingTypes.SystemComponent
                    };

					// Relies on _configurationController, which GetMessages replaced just before
					// calling this method.
					PopulateMessage(message, detectionOutput.MessageId, manufacturerName, manufacturerUri);

					// Each found device id is attached to the message. A null FoundDeviceIds
					// throws here and ends in the catch below, so the whole message is dropped.
					foreach (string deviceId in detectionOutput.FoundDeviceIds)
					{
						message.AppliesToIds.Add(deviceId);
					}

					return message;
				}
			}
			catch (System.Exception e)
			{
                Logging.TraceError(string.Format("Failed to convert detection output: {0}", e), GetType(), nameof(ConvertDetectionOutputToMessage));
			}
			// Reached when ShowMessage is false or after a caught exception.
			return null;
		}

		/// <summary>
		/// Switches on the message id to fill Category, Type, Title and Description from
		/// translation keys. Most cases also set a button. Cases with a "get support" button link
		/// to manufacturerUri when it is non-null and fall back to the quick-start link otherwise.
		/// Cases with a "learn more" button always use a fixed link.
		/// </summary>
		private void PopulateMessage(Message message,
										MessageIds messageId,
										string manufacturerName,
										string manufacturerUri)
		{
			switch (messageId)
			{
				case MessageIds.ArcOsNotCompatible:
					message.Category = MessageCategories.OperatingSystem;
					message.Type = MessageTypes.Error;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.ArcOsNotCompatibleTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.ArcOsNotCompatibleDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.LearnMoreButtonLabel);
					message.ButtonLink = _configurationController.GetTranslationValue(TranslationKeys.ArcQuickStartLink);
					break;
				case MessageIds.ArcResizableBarNotSupported:
					message.Category = MessageCategories.OperatingSystem;
					message.Type = MessageTypes.ErrorWithAction;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.ArcResizableBarNotSupportedTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.ArcResizableBarNotSupportedDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.GetSupportButtonLabel);
					// Only null triggers the fallback. For example, a null manufacturerUri gives
					// the translated quick-start link, while an empty string is kept as an empty
					// ButtonLink.
					message.ButtonLink = manufacturerUri != null ? manufacturerUri : _configurationController.GetTranslationValue(TranslationKeys.ArcQuickStartLink);
					break;
				case MessageIds.ArcResizableBarNotEnabled:
					message.Category = MessageCategories.OperatingSystem;
					message.Type = MessageTypes.ErrorWithAction;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.ArcResizableBarNotEnabledTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.ArcResizableBarNotEnabledDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.GetSupportButtonLabel);
					message.ButtonLink = manufacturerUri != null ? manufacturerUri : _configurationController.GetTranslationValue(TranslationKeys.ArcQuickStartLink);
					break;
				case MessageIds.ArcCheckResizableBarError:
					message.Category = MessageCategories.OperatingSystem;
					message.Type = MessageTypes.ErrorWithAction;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.ArcCheckResizableBarErrorTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.ArcCheckResizableBarErrorDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.LearnMoreButtonLabel);
					message.ButtonLink = _configurationController.GetTranslationValue(TranslationKeys.ArcQuickStartLink);
					break;
				case MessageIds.ArcNotRunningInUefiMode:
					message.Category = MessageCategories.OperatingSystem;
					message.Type = MessageTypes.ErrorWithAction;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.ArcNotRunningInUefiModeTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.ArcNotRunningInUefiModeDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.LearnMoreButtonLabel);
					message.ButtonLink = _configurationController.GetTranslationValue(TranslationKeys.ArcQuickStartLink);
					break;
				// Sets no button text or link, so those stay at the Message defaults.
				case MessageIds.ArcPlatformCompatible:
					message.Category = MessageCategories.OperatingSystem;
					message.Type = MessageTypes.Success;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.ArcCompatibilityPassTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.ArcCompatibilityPassDescription);
					break;
				case MessageIds.DedicatedGraphicsCheckPlatformCompatibility:
					message.Category = MessageCategories.Platform;
					message.Type = MessageTypes.ErrorWithAction;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.CheckPlatformErrorTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.CheckPlatformErrorDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.LearnMoreButtonLabel);
					message.ButtonLink = _configurationController.GetTranslationValue(TranslationKeys.ArcQuickStartLink);
					break;
				case MessageIds.ArcPlatformIsAmd:
					message.Category = MessageCategories.Platform;
					message.Type = MessageTypes.ErrorWithAction;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.CheckAmdPlatformTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.CheckAmdPlatformDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.LearnMoreButtonLabel);
					message.ButtonLink = _configurationController.GetTranslationValue(TranslationKeys.ArcQuickStartLink);
					break;
				case MessageIds.ArcPlatformFirmwareUpdateAvailable:
					message.Category = MessageCategories.Platform;
					message.Type = MessageTypes.ErrorWithAction;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.PlatformFwUpdateAvailableTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.PlatformFwUpdateAvailableDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.GetSupportButtonLabel);
					message.ButtonLink = manufacturerUri != null ? manufacturerUri : _configurationController.GetTranslationValue(TranslationKeys.ArcQuickStartLink);
					break;
				case MessageIds.ArcPlatformFirmwareWithoutReBar:
					message.Category = MessageCategories.Platform;
					message.Type = MessageTypes.ErrorWithAction;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.PlatformFwWithoutReBarTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.PlatformFwWithoutReBarDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.GetSupportButtonLabel);
					message.ButtonLink = manufacturerUri != null ? manufacturerUri : _configurationController.GetTranslationValue(TranslationKeys.ArcQuickStartLink);
					break;
				case MessageIds.ArcPlatformFirmwareOnOdm:
					message.Category = MessageCategories.Platform;
					message.Type = MessageTypes.ErrorWithAction;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.PlatformFwOnOdmTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.PlatformFwOnOdmDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.GetSupportButtonLabel);
					message.ButtonLink = manufacturerUri != null ? manufacturerUri : _configurationController.GetTranslationValue(TranslationKeys.ArcQuickStartLink);
					break;
				case MessageIds.ArcPlatformLegacy:
					message.Category = MessageCategories.Platform;
					message.Type = MessageTypes.ErrorWithAction;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.PlatformLegacyTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.PlatformLegacyDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.LearnMoreButtonLabel);
					message.ButtonLink = _configurationController.GetTranslationValue(TranslationKeys.ArcQuickStartLink);
					break;
				// Shares its title and description keys with ArcPlatformCompatible, but uses the
				// Platform category and adds a product-info button.
				case MessageIds.ArcPlatformPassed:
					message.Category = MessageCategories.Platform;
					message.Type = MessageTypes.Success;
					message.Title = _configurationController.GetTranslationValue(TranslationKeys.ArcCompatibilityPassTitle);
					message.Description = _configurationController.GetTranslationValue(TranslationKeys.ArcCompatibilityPassDescription);
					message.ButtonText = _configurationController.GetTranslationValue(TranslationKeys.LearnMoreButtonLabel);
					message.ButtonLink = _configurationController.GetTranslationValue(TranslationKeys.ArcProductInfoLink);
					break;
				// An unknown id is reported and logged, but the caller still returns the message,
				// with only Id and AppliesToType set, and GetMessages adds it to the list.
				default:
                    Telemetry.RecordException(
                        new UnsupportedRebarMessageIdException(messageId.ToString()),
                        GetType(),
                        false,
                        nameof(PopulateMessage));

					Logging.TraceError(string.Format("Unsupported message id: {0}", messageId), GetType(), nameof(PopulateMessage));

					break;
			}
		}

		#endregion
	}
}
