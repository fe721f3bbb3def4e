// Example host: does the host application's part. It loads the four rule sets, runs one scan over
// an input folder, calls the SSD controllers as the client and service cores do, and prints the results.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using DSAClientCore.Models;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Rules.Controllers.Computer;
using Intel.DSA.CommonCore.Rules.Controllers.Configuration;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Interfaces;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.Rules.Controllers.Detection;
using Intel.DSA.Rules.Models.Ssd;
using Intel.DSA.Rules.RuleSets;

namespace Intel.DSA.Rules.Example
{
    /// <summary>The host's own scan of the machine, read from system.json.</summary>
    internal class SystemScan
    {
        /// <summary>
        /// Each device is paired with every component, in every configuration, whose detection
        /// values match the start of any of its hardware ids.
        /// </summary>
        public List<Device> Devices { get; set; } = new List<Device>();
        public List<SoftwareConfiguration> SoftwareConfigurations { get; set; } = new List<SoftwareConfiguration>();
        /// <summary>
        /// Handed to CustomUpdateDetermination and to the SSD tool choice in RunSsd.
        /// </summary>
        public string OperatingSystemId { get; set; }
        /// <summary>
        /// Used to localize each update's release date and handed to CustomUpdateDetermination;
        /// JSON may give it by name because of the string enum converter.
        /// </summary>
        public UserLanguage UserLanguage { get; set; }
        /// <summary>
        /// May be absent from system.json; RunScan then passes null OEM name and URI to
        /// GetMessages.
        /// </summary>
        public OemSupportContactInfo OemSupportContactInfo { get; set; }
        /// <summary>
        /// Passed as isIntelSystem to every hook that takes it.
        /// </summary>
        public bool IsIntelSystem { get; set; }
        public bool IsGraphicsDch { get; set; }
        /// <summary>Registry keys with their values, among them the uninstall keys of installed MSI products.</summary>
        public Dictionary<string, Dictionary<string, string>> Registry { get; set; } = new Dictionary<string, Dictionary<string, string>>();
    }

    internal static class Program
    {
        /// <summary>
        /// Fits one IRuleEvents hook to the shape Decide and Collect loop over; lambdas for it must
        /// spell out their parameter types because of the out parameter.
        /// </summary>
        private delegate bool Hook<T>(IRuleEvents ruleSet, out T outcome);

        /// <summary>
        /// The same three service instances go to every rule set and are used by the host code, so
        /// the closing log and telemetry list entries from both.
        /// </summary>
        private static readonly LoggingController Logging = new LoggingController();
        private static readonly TelemetryController Telemetry = new TelemetryController();
        private static readonly LocalizationController Localization = new LocalizationController();

        /// <summary>
        /// Returns 2 when the arguments are wrong and 0 otherwise, even when the SSD part fails.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length != 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <input folder>");
                return 2;
            }
            // Only files directly in the folder are read, keyed by file name with the default
            // case-sensitive comparer, so names must match exactly.
            Dictionary<string, byte[]> files = Directory.GetFiles(args[0]).ToDictionary(Path.GetFileName, File.ReadAllBytes);
            // translations.json is optional; without it every rule set gets an empty dictionary.
            Dictionary<string, string> translations = files.TryGetValue("translations.json", out byte[] translationsFile)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(translationsFile) : new Dictionary<string, string>();
            // system.json must be present, as the indexer throws otherwise; property names must
            // match exactly since case-insensitive matching is not enabled.
            var scan = JsonSerializer.Deserialize<SystemScan>(files["system.json"], new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } });
            var registry = new RegistryController(scan.Registry);

            // Ascending Order sets the precedence in Decide and Collect; OrderBy is stable, so
            // rule sets with equal Order keep the listed order.
            var ruleSets = new IRuleSet[] { new Graphics(), new Ssd(), new Rebar(), new Rst() }.OrderBy(r => r.Order).ToList();
            foreach (IRuleSet ruleSet in ruleSets)
            {
                ruleSet.Translations = translations;
                ruleSet.ConfigurationFiles = files;
                ruleSet.Logging = Logging;
                ruleSet.Telemetry = Telemetry;
                ruleSet.Localization = Localization;
                ruleSet.Registry = registry;
                // Initialize runs only after every property is set, as IRuleSet requires, and
                // every rule set gets the same files dictionary.
                ruleSet.Initialize();
            }
            // Cast throws if a rule set does not also implement IRuleEvents.
            RunScan(ruleSets.Cast<IRuleEvents>().ToList(), scan);
            RunSsd(files, translations, scan, registry);

            // Printed last so the log and exceptions of both runs are included.
            Console.WriteLine("== Log ==");
            Logging.Entries.ForEach(entry => Console.WriteLine("  " + entry));
            Console.WriteLine("== Telemetry ==");
            Telemetry.Exceptions.ForEach(e => Console.WriteLine($"  {e.GetType().Name}: {e.Message}"));
            return 0;
        }

        /// <summary>The first rule set that returns true decides the outcome; when none does, the host's default stands.</summary>
        private static T Decide<T>(List<IRuleEvents> ruleSets, Hook<T> hook, T defaultOutcome)
        {
            // Asks rule sets in list order; e.g. if Graphics returns false and Ssd returns true
            // with true, the result is true and Rebar and Rst are not asked. An outcome set by a
            // hook that returns false is ignored.
            foreach (IRuleEvents ruleSet in ruleSets)
            {
                if (hook(ruleSet, out T outcome))
                {
                    return outcome;
                }
            }
            return defaultOutcome;
        }

        /// <summary>The lists of every rule set that returns true, joined.</summary>
        private static List<T> Collect<T>(List<IRuleEvents> ruleSets, Hook<List<T>> hook)
        {
            // A rule set that returns false or gives a null list adds nothing; e.g. lists [a] and
            // [b, c] from two rule sets, and false from the rest, give [a, b, c].
            return ruleSets.SelectMany(r => hook(r, out List<T> found) && found != null ? found : new List<T>()).ToList();
        }

        private static void RunScan(List<IRuleEvents> ruleSets, SystemScan scan)
        {
            // Read-only views of the scan lists, handed to the hooks.
            var devices = scan.Devices.AsReadOnly();
            var catalog = scan.SoftwareConfigurations.AsReadOnly();
            bool isIntel = scan.IsIntelSystem, isDch = scan.IsGraphicsDch;
            OemSupportContactInfo oem = scan.OemSupportContactInfo;

            Console.WriteLine("== Skipped pairs ==");
            var pairs = new List<DeviceDriverConfigurationPair>();
            foreach (Device device in scan.Devices)
            {
                foreach (SoftwareConfiguration configuration in scan.SoftwareConfigurations)
                {
                    // Matching is a case-insensitive prefix test, so an id "PCI\ABC&1" matches a
                    // detection value "pci\abc"; a device yields one pair per matching component.
                    foreach (SoftwareConfigurationComponent component in configuration.Components.Where(c =>
                        device.HardwareIds.Any(id => c.DetectionValues.Any(v => id.StartsWith(v, StringComparison.OrdinalIgnoreCase)))))
                    {
                        // A pair is kept unless the first deciding rule set says to skip it.
                        if (Decide(ruleSets, (IRuleEvents r, out bool skip) => r.AfterFindMatchingDriverConfiguration(device, devices, configuration, component, out skip), false))
                        {
                            Console.WriteLine($"  {device.DeviceId} for {configuration.Id}:{configuration.Name}");
                            continue;
                        }
                        bool getOemCustomized = Decide(ruleSets, (IRuleEvents r, out bool get) => r.NeedToGetOemCustomized(component, out get), false);
                        // Looked up again for each pair, so all pairs of one device carry the same
                        // driver.
                        Driver driver = new DriverController().GetMostRecentNonMicrosoftDriver(device, Logging, Telemetry);
                        // A skipped OEM lookup stores a copy made with "with", leaving the
                        // device's own Driver record unchanged.
                        pairs.Add(new DeviceDriverConfigurationPair
                        {
                            Device = device,
                            Configuration = configuration,
                            MatchedComponent = component,
                            // The OEM flag is only looked up when a rule set asks for it.
                            MostRecentNonMicrosoftDriver = getOemCustomized || driver == null ? driver : driver with { IsOemCustomizedNoDetect = null },
                        });
                    }
                }
            }

            // Keyed by pair so the component loop below can tell which pairs got an update.
            var updates = new Dictionary<DeviceDriverConfigurationPair, MutableUpdate>();
            foreach (DeviceDriverConfigurationPair pair in pairs)
            {
                string version = SoftwareConfigurationHelper.GetVersion(pair.Configuration, pair.MatchedComponent);
                string mask = pair.MatchedComponent.VersionComparisonMask;
                bool isNewer = pair.MostRecentNonMicrosoftDriver == null || CommonCore.Helpers.Common.CompareVersions(MaskController.ApplyComparisonMask(pair.MostRecentNonMicrosoftDriver.Version, mask, Logging),
                    MaskController.ApplyComparisonMask(version, mask, Logging), Logging) < 0;
                // The first deciding rule set overrides the version comparison.
                if (Decide(ruleSets, (IRuleEvents r, out bool isUpdate) => r.AfterIsDriverUpdate(pair, isIntel, isDch, out isUpdate), isNewer))
                {
                    // The hardware id is the device's first one; the list cannot be empty, since
                    // the pair exists only because one of its ids matched.
                    updates[pair] = MutableUpdate.CreateDriverUpdate(pair.Configuration, MaskController.ApplyDisplayMask(version, pair.MatchedComponent.VersionDisplayMask, Logging),
                        pair.Configuration.Version, Localization.LocalizeReleaseDate(pair.Configuration.DisplayReleaseDate, scan.UserLanguage), false,
                        pair.Device.HardwareIds.First(), pair.MatchedComponent.Category);
                }
            }
            // Defaults to whether any update was made.
            bool anyApplicableSoftware = Decide(ruleSets, (IRuleEvents r, out bool any) => r.DeviceAnyApplicableSoftwareOverride(pairs, isIntel, isDch, out any), updates.Count > 0);

            foreach (var (pair, update) in updates)
            {
                // Any stops at the first rule set that returns true, so later rule sets do not see
                // that update; rule sets change it in place.
                ruleSets.Any(r => r.AfterUpdateCreation(update, pair, isIntel, isDch, oem));
            }
            var updateList = updates.Values.ToList();
            // Rule sets may change this list, which is what gets printed; the updates dictionary
            // stays as it was and still drives the components.
            ruleSets.Any(r => r.AfterGetDriverUpdates(updateList, pairs));
            Console.WriteLine("== Driver updates ==");
            Console.WriteLine($"  any applicable software: {anyApplicableSoftware}");
            updateList.ForEach(PrintUpdate);

            var components = new List<MutableDeviceComponent>();
            foreach (DeviceDriverConfigurationPair pair in pairs)
            {
                // Display components are shown as "Graphics"; a pair without an update gets id 0
                // and the status UpToDate.
                var component = new MutableDeviceComponent
                {
                    Category = pair.MatchedComponent.Category == ComponentCategory.Display ? "Graphics" : pair.MatchedComponent.Category.ToString(),
                    Name = pair.Device.Name,
                    SystemInventoryDeviceId = pair.Device.DeviceId,
                    UpdateId = updates.ContainsKey(pair) ? pair.Configuration.Id : 0,
                    UpdateStatus = updates.ContainsKey(pair) ? UpdateStatus.Update : UpdateStatus.UpToDate,
                };
                // As with updates, only rule sets up to the first that returns true see each
                // component.
                ruleSets.Any(r => r.AfterDeviceComponentCreation(component, pairs, isIntel, isDch, oem));
                components.Add(component);
            }

            // Takes an empty inventory, passes the same devices as both devices and storage
            // devices, and discards every result but the updates.
            List<UpdateInstall> customUpdates = Collect(ruleSets, (IRuleEvents r, out List<UpdateInstall> found) => r.CustomUpdateDetermination(scan.UserLanguage,
                new SystemInventory(), devices, devices, catalog, scan.OperatingSystemId, out _, out found, out _, out _, out _));
            ruleSets.Any(r => r.AfterGetDeviceComponents(components));
            // OEM name and URI are null when system.json gives no OEM info.
            List<Message> messages = Collect(ruleSets, (IRuleEvents r, out List<Message> found) => r.GetMessages(oem?.Name, oem?.OemUri?.ToString(), out found));
            // Runs after GetMessages because notifications are built from the collected messages.
            List<Notification> notifications = Collect(ruleSets, (IRuleEvents r, out List<Notification> found) => r.GetNotifications(messages, out found));

            Console.WriteLine("== Device components ==");
            foreach (MutableDeviceComponent component in components)
            {
                Console.WriteLine($"  {component.Category} {component.Name} ({component.SystemInventoryDeviceId}): {component.UpdateStatus}, update {component.UpdateId}");
                // A component's message is printed only when it is flagged to be shown.
                if (component.ShowMessage)
                {
                    Console.WriteLine($"    message: {component.Message}");
                }
                component.Attributes.ForEach(a => Console.WriteLine($"    {a.Category} {a.Name}: {a.Value}"));
            }
            Console.WriteLine("== Custom updates ==");
            customUpdates.ForEach(u => PrintUpdate(u.Update));
            Console.WriteLine("== Messages ==");
            foreach (Message message in messages)
            {
                Console.WriteLine($"  {message.Id} ({message.Type}): {message.Title} - {message.Description} [{message.ButtonText}: {message.ButtonLink}] for {string.Join(", ", message.AppliesToIds)}");
            }
            Console.WriteLine("== Notifications ==");
            notifications.ForEach(n => Console.WriteLine($"  {n.TriggeredByMessageId}: {n.Title} - {n.Body} [{n.PrimaryButtonText}: {n.PrimaryButtonLink}]"));
        }

        private static void PrintUpdate(MutableUpdate update)
        {
            Console.WriteLine($"  {update.Id}:{update.Name} {update.DisplayVersion} released {update.ReleaseDate} for {update.HardwareId}, {(update.IsBlocked ? "blocked" : "not blocked")}");
            // The device list is printed only when some identifiers were associated.
            if (update.AssociatedIdentifiers.Count > 0)
            {
                Console.WriteLine($"    devices: {string.Join(", ", update.AssociatedIdentifiers)}");
            }
            // Only the Warning pre-expand message is printed.
            if (update.ShowMessagePreExpand == PreExpandMessageType.Warning)
            {
                Console.WriteLine($"    warning: {update.PreExpandMessageTitle} - {update.PreExpandMessageContent} [{update.InstallOptInLabel}]");
            }
        }

        private static void RunSsd(Dictionary<string, byte[]> files, Dictionary<string, string> translations, SystemScan scan, RegistryController registry)
        {
            // Any failure in the SSD part prints its message and ends this part; earlier output
            // stands and Main still returns 0.
            try
            {
                Console.WriteLine("== SSD drives ==");
                List<DetectedSsd> drives = new SsdDetectionController(files, Logging).GetDrives();
                drives.ForEach(d => Console.WriteLine($"  {d.DeviceName} ({d.DeviceNameDisplay}) at {d.DevicePath}, firmware {d.InstalledFirmwareVersion}, serial {d.SerialNumber}"));

                Console.WriteLine("== SSD firmware ==");
                // The configuration is read through a source controller over the same input files.
                var configuration = new SsdFirmwareConfigurationController(new DSAClientCore.Controllers.Configuration.SsdFirmwareConfigurationSourceController(files, Logging), Logging);
                SsdDriveData driveData = configuration.GetDriveData();
                SsdDriveFirmwareData firmwareMap = configuration.GetFirmwareMap();
                bool hasSupportedDrive = false, hasFirmwareUpdate = false;
                foreach (DetectedSsd drive in drives)
                {
                    var knownDrives = driveData.GetDrives(drive.DeviceName);
                    // A null result marks a drive model that the drive data does not know.
                    if (knownDrives == null)
                    {
                        Console.WriteLine($"  {drive.DeviceName}: not a supported drive");
                        continue;
                    }
                    hasSupportedDrive = true;
                    string latest = firmwareMap.GetLatestVersion(knownDrives, drive.InstalledFirmwareVersion, out _);
                    // Counts as an update when the latest version is known and differs from the
                    // installed one, ignoring case.
                    hasFirmwareUpdate |= latest != null && !latest.Equals(drive.InstalledFirmwareVersion, StringComparison.OrdinalIgnoreCase);
                    Console.WriteLine($"  {drive.DeviceName}: {string.Join(", ", knownDrives.Select(k => $"{k.ModelMarketingName} ({k.ProductModuleName})"))}, latest firmware {latest ?? "unknown"}");
                    firmwareMap.GetSupportedUpdates(knownDrives).ForEach(line => Console.WriteLine("    " + line));
                }

                // Its version detection reads installed versions from the scan's registry data.
                var detection = new SsdFirmwareDetectionController
                {
                    SsdFirmwareAdditionalConfiguration = configuration,
                    VersionDetection = new VersionDetectionController(Logging, registry),
                    Logging = Logging,
                    Telemetry = Telemetry,
                };
                SoftwareConfiguration firmware = detection.SelectSsdFirmware(scan.SoftwareConfigurations);
                Console.WriteLine(firmware == null ? "  no SSD firmware package" : $"  package {firmware.Id}:{firmware.Name}");
                if (firmware != null)
                {
                    // A tool is looked up only when a firmware package was selected; whether any
                    // supported drive was found is passed along.
                    var tool = detection.PickSsdFirmwareTool(detection.DetectFirmwareTools(), scan.OperatingSystemId, hasSupportedDrive);
                    Console.WriteLine(tool == null ? "  no tool for this system" : $"  tool {tool.Name}, installed version {tool.Version ?? "none"}, message: {detection.PickUpdateMessage(tool, hasFirmwareUpdate, translations)}");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"  SSD detection failed: {e.Message}");
            }
        }
    }
}
