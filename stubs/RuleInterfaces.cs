// Stand-in for the host application, not part of the plug-in: what the host asks of a rule set.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DSAClientCore.Models;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Rules.Models;

namespace Intel.DSA.CommonCore.Rules.Interfaces
{
    /// <summary>The host sets the properties, calls Initialize, then calls the IRuleEvents hooks in Order.</summary>
    public interface IRuleSet
    {
        int Order { get; }
        string Name { get; }
        Dictionary<string, string> Translations { get; set; }
        Dictionary<string, byte[]> ConfigurationFiles { get; set; }
        ILogging Logging { get; set; }
        ITelemetry Telemetry { get; set; }
        ILocalization Localization { get; set; }
        IRegistry Registry { get; set; }
        void Initialize();
        void AddConfigurationFile(string key, byte[] content);
    }

    /// <summary>Hooks of the scan. A hook returns true when the rule set has decided the outcome it
    /// gives out, false to leave it to the next rule set and then to the host's default.</summary>
    public interface IRuleEvents
    {
        bool AfterDeviceScan(List<MutableDevice> devices);
        bool AfterFindMatchingDriverConfiguration(Device matchedDevice, IReadOnlyCollection<Device> devices, SoftwareConfiguration matchedConfiguration,
            SoftwareConfigurationComponent matchedComponent, out bool skipDevice);
        bool AfterGetMostRecentDriver(Device device, out Driver mostRecentDriver);
        bool NeedToGetOemCustomized(SoftwareConfigurationComponent matchedComponent, out bool getOemCustomized);
        bool DeviceAnyApplicableSoftwareOverride(List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, bool isIntelSystem, bool isGraphicsDch,
            out bool anyApplicableSoftware);
        bool AfterIsDriverUpdate(DeviceDriverConfigurationPair matchedDriverConfigPair, bool isIntelSystem, bool isGraphicsDch, out bool isUpdate);
        bool AfterUpdateCreation(MutableUpdate update, DeviceDriverConfigurationPair matchedDriverConfigPair, bool isIntelSystem, bool isGraphicsDch,
            OemSupportContactInfo oemSupportContactInfo);
        bool AfterGetDriverUpdates(List<MutableUpdate> updates, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs);
        bool AfterDeviceComponentCreation(MutableDeviceComponent deviceComponent, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs,
            bool isIntelSystem, bool isGraphicsDch, OemSupportContactInfo oemSupportContactInfo);
        bool AfterGetDeviceComponents(List<MutableDeviceComponent> deviceComponents);
        bool CustomUpdateDetermination(UserLanguage userLanguage, SystemInventory systemInventory, ReadOnlyCollection<Device> devices,
            ReadOnlyCollection<Device> storageDevices, ReadOnlyCollection<SoftwareConfiguration> customConfigurations, string operatingSystemId,
            out List<Application> customDetectionApplicationsForTelemetrySnapshot, out List<UpdateInstall> customDetectionUpdates,
            out List<SystemComponent> customDetectionProgramComponents, out bool anyApplicableSoftwareFromCustomDetection,
            out Dictionary<string, string> logFiles);
        bool GetMessages(string manufacturerName, string manufacturerUri, out List<Message> messages);
        bool GetNotifications(List<Message> messages, out List<Notification> notifications);
    }
}
