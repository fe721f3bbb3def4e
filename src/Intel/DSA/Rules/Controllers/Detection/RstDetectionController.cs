/*
 * Decides whether a storage driver on this machine should be offered an RST package from the
 * custom software configurations. GetUpdate keeps the configurations tagged "RST", then walks the
 * config rules in order. For each rule it finds a matching device, takes that device's most recent
 * non-Microsoft driver and tests the driver version against the rule's range. The first rule whose
 * range holds the driver version decides the outcome. That rule fills rstMatch, picks the
 * configuration whose version equals the rule's UpgradeVersion, and returns an UpdateInstall only
 * when that package's masked version is newer than the driver's.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Rules.Controllers.Computer;
using Intel.DSA.CommonCore.Rules.Controllers.Configuration;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.Rules.Models;
using Intel.DSA.Rules.Models.Rst;
using DSAClientCore.Models;

namespace Intel.DSA.Rules.Controllers.Detection
{
    /// <summary>
    /// Checks current driver versions to see if rst upgrade is needed
    /// </summary>
    internal class RstDetectionController
    {
        /// <summary>
        /// May be null. GetUpdate only reports the missing file after it has found custom RST
        /// packages.
        /// </summary>
        private readonly RstConfig? _rstConfig;
        private readonly UserLanguage _userLanguage;
        private readonly ILocalization _localization;
        private readonly ILogging _logging;
        private readonly ITelemetry _telemetry;

        /// <summary>
        /// Constructor
        /// </summary>
        public RstDetectionController(RstConfig? rstConfig, UserLanguage userLanguage, ILocalization localization,
            ILogging logging, ITelemetry telemetry)
        {
            _rstConfig = rstConfig;
            _userLanguage = userLanguage;
            _localization = localization;
            _logging = logging;
            _telemetry = telemetry;
        }

        /// <summary>
        /// Does this device need an RST upgrade?
        /// </summary>
        public UpdateInstall? GetUpdate(ReadOnlyCollection<Device> devices, ReadOnlyCollection<SoftwareConfiguration> customConfigurations, out RstMatch? rstMatch)
        {
            // A new controller is made on every call and is used only to look up the driver of the
            // matched device.
            DriverController driverController = new DriverController();
            // rstMatch is cleared first, so every early return leaves it null until a rule's range
            // matches. After that it stays set even when the method returns null because no
            // configuration or no newer package was found. Callers can then see the match with
            // IsUpdate still false.
            rstMatch = null;

            // Only the first component's first detection value is checked, ignoring case, so "rst"
            // also qualifies. Each configuration must have at least one component with at least
            // one detection value, because First() throws on an empty sequence.
            var customRsts = customConfigurations.Where(c => c.Components.First().DetectionValues.First().Equals("RST", StringComparison.OrdinalIgnoreCase)).ToList();
            // Without RST packages there is nothing to offer, so a missing RST config is only an
            // error when packages exist.
            if (customRsts.Count == 0)
            {
                _logging.TraceInformation("No custom RST packages found", GetType(), "GetUpdate");
                return null;
            }

            if (_rstConfig == null)
            {
                _logging.TraceError($"Found {customRsts.Count} RST packages, but no {CommonCore.Rules.Constants.RstConfigFileName} file", GetType(), "GetUpdate");
                // The exception object is recorded for telemetry, not thrown; the caller just gets
                // null.
                _telemetry.RecordException(new MissingRstConfig(), GetType(), false, "GetUpdate");
                return null;
            }

            // Rules are tried in config order. Once a rule's range contains the driver version,
            // every path in that branch returns, so later rules are never evaluated.
            foreach (RstRule rule in _rstConfig.Rules)
            {
                string matchingDetectionValue;
                Device? intelStorageDevice = null;
                foreach (Device device in devices)
                {
                    // A value matches when some hardware ID of the device starts with it, ignoring
                    // case. For example, value "ABC" matches ID "abc\12" but not "X\ABC". Find
                    // returns the first matching value, or null.
                    matchingDetectionValue = rule.PrimaryDetectionValues.Find(v => device.HardwareIds.Any(hid => hid.IndexOf(v, StringComparison.OrdinalIgnoreCase) == 0));
                    if (matchingDetectionValue != null)
                    {
                        // With secondary values listed, the primary match counts only if some
                        // device in the list, possibly the same one, starts with a secondary
                        // value; otherwise intelStorageDevice stays null.
                        if (rule.SecondaryDetectionValues.Count > 0)
                        {
                            Device? pchProxyDevice = null;
                            foreach (Device pchProxyDev in devices)
                            {
                                string? matchingPchDetectionValue = rule.SecondaryDetectionValues.Find(v => pchProxyDev.HardwareIds.Any(hid => hid.IndexOf(v, StringComparison.OrdinalIgnoreCase) == 0));
                                if (matchingPchDetectionValue != null)
                                {
                                    pchProxyDevice = pchProxyDev;
                                    break;
                                }
                            }
                            if (pchProxyDevice != null)
                            {
                                intelStorageDevice = device;
                                _logging.TraceInformation($"RST rule {rule} applies to device {intelStorageDevice.DeviceId} with {pchProxyDevice.DeviceId} present", GetType(), "GetUpdate");
                            }
                        }
                        else
                        {
                            intelStorageDevice = device;
                            _logging.TraceInformation($"RST rule {rule} applies to device {intelStorageDevice.DeviceId}", GetType(), "GetUpdate");
                        }
                        // Stops at the first device matching a primary value even when its
                        // secondary check failed, so later devices are not tried for this rule.
                        break;
                    }
                }

                // Null here means no primary match, or a primary match without a secondary device;
                // the next rule is tried.
                if (intelStorageDevice == null)
                {
                    _logging.TraceInformation("No device matches RST rule " + rule, GetType(), "GetUpdate");
                    continue;
                }

                Driver? driver = driverController.GetMostRecentNonMicrosoftDriver(intelStorageDevice, _logging, _telemetry);
                if (driver == null)
                {
                    _logging.TraceInformation("No driver found for " + intelStorageDevice.DeviceId, GetType(), "GetUpdate");
                    continue;
                }

                // A driver without a version cannot be range-checked, so the rule is skipped.
                if (driver.Version == null)
                {
                    _logging.TraceInformation("No driver version found for " + driver.Description, GetType(), "GetUpdate");
                    continue;
                }

                // Half-open range, min inclusive and max exclusive. With min 15.0 and max 17.0, a
                // 16.5 driver applies, while 17.0 falls to the else branch and the next rule.
                if (rule.InstalledVersionMin <= driver.Version && driver.Version < rule.InstalledVersionMax)
                {
                    _logging.TraceInformation($"Rule applies to driver ({driver.Description}) because {rule.InstalledVersionMin} <= {driver.Version} < {rule.InstalledVersionMax}", GetType(), "GetUpdate");
                    // Records the device and driver found; UpdateId and IsUpdate are filled in
                    // below once a package is chosen.
                    rstMatch = new RstMatch
                    {
                        DeviceName = intelStorageDevice.Name,
                        DeviceId = intelStorageDevice.DeviceId,
                        DeviceManufacturer = intelStorageDevice.Manufacturer,
                        DriverProvider = driver.Manufacturer,
                        DriverName = driver.Description,
                        DriverVersion = driver.Version.ToString(),
                        DriverDate = driver.ReleaseDate.ToShortDateString(),
                        IsIntelDevice = rule.IsIntelDevice,
                    };

                    // The package is chosen by exact string equality of its version with the
                    // rule's UpgradeVersion; the first such configuration wins. If none exists,
                    // null is returned without trying other rules.
                    SoftwareConfiguration? configuration = customRsts.Find(c => SoftwareConfigurationHelper.GetVersion(c, c.Components.First()) == rule.UpgradeVersion);
                    if (configuration == null)
                    {
                        _logging.TraceError("Could not find RST software configuration that matches rule UpgradeVersion " + rule.UpgradeVersion, GetType(), "GetUpdate");
                        _telemetry.RecordException(new NoRstConfig("No RST config for " + rule.UpgradeVersion), GetType(), false, "GetUpdate");
                        return null;
                    }
                    _logging.TraceInformation($"Found RST software configuration that matches rule UpgradeVersion {rule.UpgradeVersion}: {configuration.Id}:{configuration.Name} ({configuration.DisplayReleaseDate})", GetType(), "GetUpdate");

                    rstMatch.UpdateId = configuration.Id;

                    SoftwareConfigurationComponent softwareConfigurationComponent = configuration.Components.First();
                    // Both the driver and package versions pass through the same comparison mask
                    // of the first component, so they are compared on the same fields.
                    int[] driverVersion = MaskController.ApplyComparisonMask(driver.Version, softwareConfigurationComponent.VersionComparisonMask, _logging);

                    string localeSpecificVersion = SoftwareConfigurationHelper.GetVersion(configuration, softwareConfigurationComponent);
                    int[] rstVersion = MaskController.ApplyComparisonMask(localeSpecificVersion, softwareConfigurationComponent.VersionComparisonMask, _logging);

                    _logging.TraceInformation("Comparing RST software configuration Version " + rstVersion.ToVersionString() +
                        " to driver Version " + driverVersion.ToVersionString(), GetType(), "GetUpdate");
                    // A non-negative result means the masked driver version is at least the
                    // package version. For example, 19.5 against 19.5 gives no update; null is
                    // returned and IsUpdate stays unset.
                    if (CommonCore.Helpers.Common.CompareVersions(driverVersion, rstVersion, _logging) >= 0)
                    {
                        _logging.TraceInformation($"{configuration.Id} is not an update.", GetType(), "GetUpdate");
                        return null;
                    }
                    _logging.TraceInformation($"Marking {configuration.Id} as update. {localeSpecificVersion} > {driver.Version}", GetType(), "GetUpdate");

                    rstMatch.IsUpdate = true;

                    // The shown version uses the separate display mask, while
                    // configuration.Version is passed through unmasked.
                    string displayVersion = MaskController.ApplyDisplayMask(localeSpecificVersion, softwareConfigurationComponent.VersionDisplayMask, _logging);
                    string localeSpecificReleaseDate = _localization.LocalizeReleaseDate(configuration.DisplayReleaseDate, _userLanguage);
                    // The update is tied to the first hardware ID of the matched device and to the
                    // first component's category.
                    MutableUpdate mutableUpdate = MutableUpdate.CreateDriverUpdate(configuration, displayVersion, configuration.Version,
                        localeSpecificReleaseDate, false, intelStorageDevice.HardwareIds.First(),
                        userFacingComponentCategory: softwareConfigurationComponent.Category);
                    // The installed driver's version and date are kept for telemetry, with the
                    // date in invariant form so it is independent of the user's locale.
                    mutableUpdate.TelemetryInstalledVersion = driver.Version.ToString();
                    mutableUpdate.TelemetryInstalledDate = CommonCore.Helpers.Common.GetInvariantDateString(driver.ReleaseDate);
                    // The device ID is attached so the update can be linked back to the device
                    // that triggered it.
                    mutableUpdate.AssociatedIdentifiers.Add(intelStorageDevice.DeviceId);
                    return new UpdateInstall(mutableUpdate);
                }
                else
                {
                    _logging.TraceInformation($"Rule does not apply to driver ({driver.Description}) because {driver.Version} is not in range [{rule.InstalledVersionMin}, {rule.InstalledVersionMax})", GetType(), "GetUpdate");
                }
            }

            // Reached when no rule found a device with a versioned driver inside its range.
            return null;
        }
    }
}
