/*
 * Builds rule sets and their inputs for the tests: Load fills every property of a new T with
 * in-memory services and the given files, then calls Initialize and returns the ready instance.
 * Files, Device, Driver and Package make the models with fixed defaults. Log and Telemetry cast
 * the services back to the stub controllers to read what the rule set recorded, so they work only
 * on rule sets made by Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Interfaces;

namespace Intel.DSA.Rules.Tests
{
    /// <summary>Loads a rule set and builds its inputs as the host application does.</summary>
    internal static class Host
    {
        /// <summary>
        /// A null translations argument gives an empty dictionary; the configuration files are
        /// passed through as given.
        /// </summary>
        public static T Load<T>(Dictionary<string, byte[]> files, Dictionary<string, string> translations = null) where T : IRuleSet, new()
        {
            // Initialize runs only after all properties are set, so it already sees the files and
            // services; the registry holds no keys, so every GetValue returns null.
            var ruleSet = new T
            {
                Translations = translations ?? new Dictionary<string, string>(),
                ConfigurationFiles = files,
                Logging = new LoggingController(),
                Telemetry = new TelemetryController(),
                Localization = new LocalizationController(),
                Registry = new RegistryController(new Dictionary<string, Dictionary<string, string>>()),
            };
            ruleSet.Initialize();
            return ruleSet;
        }

        /// <summary>
        /// Contents are stored as UTF-8 bytes without a byte order mark; no arguments give an empty
        /// dictionary, and a repeated name makes ToDictionary throw.
        /// </summary>
        public static Dictionary<string, byte[]> Files(params (string Name, string Content)[] files)
        {
            return files.ToDictionary(f => f.Name, f => Encoding.UTF8.GetBytes(f.Content));
        }

        /// <summary>
        /// A Logging that is not the stub LoggingController makes this cast throw
        /// InvalidCastException.
        /// </summary>
        public static List<string> Log(IRuleSet ruleSet) => ((LoggingController)ruleSet.Logging).Entries;

        public static List<Exception> Telemetry(IRuleSet ruleSet) => ((TelemetryController)ruleSet.Telemetry).Exceptions;

        public static Device Device(string deviceId, string[] hardwareIds, params Driver[] drivers)
        {
            // Name is the second backslash-separated part, e.g. "VEN_8086&DEV_9A49" from
            // "PCI\VEN_8086&DEV_9A49\3&1", and an id without a backslash throws; Manufacturer is
            // always "Intel Corporation", whatever the drivers say.
            return new Device { DeviceId = deviceId, Name = deviceId.Split('\\')[1], Manufacturer = "Intel Corporation", HardwareIds = hardwareIds.ToList(), Drivers = drivers.ToList() };
        }

        public static Driver Driver(string provider, string version, bool? isOemCustomized = null)
        {
            // Description is the provider plus " driver", which RstTests expects as the driver
            // name; the version goes through System.Version, so it needs two to four numeric parts
            // ("19.0" works, "18" throws), and the release date is fixed.
            return new Driver { Description = provider + " driver", Manufacturer = provider, Version = new Version(version), ReleaseDate = new DateTime(2021, 3, 10), IsOemCustomizedNoDetect = isOemCustomized };
        }

        public static SoftwareConfiguration Package(int id, string name, string version, ComponentCategory category, params string[] detectionValues)
        {
            // Each package gets exactly one component, which is why callers can use Components[0];
            // the display release date is the same for every package.
            return new SoftwareConfiguration
            {
                Id = id,
                Name = name,
                Version = version,
                DisplayReleaseDate = new DateTime(2024, 5, 2),
                Components = { new SoftwareConfigurationComponent { Category = category, DetectionValues = detectionValues.ToList() } },
            };
        }
    }
}
