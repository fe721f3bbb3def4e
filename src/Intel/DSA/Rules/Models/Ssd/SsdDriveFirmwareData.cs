using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Intel.DSA.Rules.Models.Ssd {
    internal class SsdDriveFirmwareData {
        private readonly Dictionary<string, List<FirmwareMap>> _data;

        /// <summary>
        /// The module key is upper-cased. If the module already exists, the first list is kept and
        /// the new maps are ignored.
        /// </summary>
        public void AddMaps(string moduleName, List<FirmwareMap> maps) {
            var firmwareModule = moduleName.ToUpperInvariant();
            if (!this._data.ContainsKey(firmwareModule)) {
                this._data.Add(firmwareModule, maps);
            }
        }

        /// <summary>
        /// Add a firmware map for a module
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="map"></param>
        public void AddMap(string moduleName, FirmwareMap map) {
            this.AddMaps(moduleName, new List<FirmwareMap>() { map });
        }

        /// <summary>
        /// Get the most recent firmware version supported for a drive
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="configId"></param>
        /// <param name="currentVersion"></param>
        /// <returns></returns>
        public string GetLatestVersion(string moduleName, string configId, string currentVersion) {
            // Returns null when the module, the config, or the current version is not found in the
            // maps.
            var firmwareModule = moduleName.ToUpperInvariant();

            if (!this._data.ContainsKey(firmwareModule)) {
                return null;
            }

            List<FirmwareMap> firmwareMaps = this._data[firmwareModule];

            // In the late of dev environment, the configid read from nvme drive might be null and ProductModuleName and ConfigId in data
            // in the firmwaremaps.json will be the same as well
            var firmwareMap = firmwareMaps.Find(m => string.Equals(m.ConfigId, configId, StringComparison.OrdinalIgnoreCase));
            if (firmwareMap == null) {
                return null;
            }

            // A drive already on the target version also returns ToVersion, so a non-null result
            // does not by itself mean an update exists.
            if (firmwareMap.FromVersions.Any(v => v.Equals(currentVersion, StringComparison.OrdinalIgnoreCase)) || firmwareMap.ToVersion.Equals(currentVersion, StringComparison.OrdinalIgnoreCase)) {
                return firmwareMap.ToVersion;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Get the most recent firmware version supported for a group of Dirves
        /// </summary>
        public string GetLatestVersion(ReadOnlyCollection<SsdDrive> ssdDrives, string currentVersion, out SsdDrive foundSsdDrive) {
            foundSsdDrive = null;
            // Drives are tried in list order, and the first one with a mapping wins. For example,
            // if the first drive yields null and the second yields "X", the result is "X" and the
            // second drive is reported as found.
            foreach (SsdDrive drive in ssdDrives) {
                var latestVersion = this.GetLatestVersion(drive.ProductModuleName, drive.ConfigId, currentVersion);
                if (latestVersion != null) {
                    foundSsdDrive = drive;
                    return latestVersion;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks if a drive is supported in firmware maps
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="configId"></param>
        /// <param name="supportedFirmwareUpdates"></param>
        /// <returns></returns>
        internal bool AreSupportedUpdates(string moduleName, string configId, out List<string> supportedFirmwareUpdates) {
            string firmwareModule = moduleName.ToUpperInvariant();

            if (!this._data.ContainsKey(firmwareModule)) {
                // The out list is always filled, even on failure, so GetSupportedUpdates can add
                // its text without checking the result.
                supportedFirmwareUpdates = new List<string>() { "No updates found in configuration data for this drive. Module: " + moduleName + ", Config: " + (configId ?? "N/A") };
                return false;
            }
            List<FirmwareMap> firmwareMaps = this._data[firmwareModule];

            FirmwareMap firmwareMap;
            if (configId != null) {
                firmwareMap = firmwareMaps.Find(m => string.Equals(m.ConfigId, configId, StringComparison.OrdinalIgnoreCase));
            } else {
                // With no config ID, the first map for the module is used.
                firmwareMap = firmwareMaps.FirstOrDefault();
            }

            if (firmwareMap == null) {
                supportedFirmwareUpdates = new List<string>() { "No updates found in configuration data for this drive. Module: " + moduleName + ", Config: " + (configId ?? "N/A") };
                return false;
            }

            // The first line is a header. Each later line reads "from => to", one per FromVersion,
            // so two from-versions give three lines.
            supportedFirmwareUpdates = new List<string>(firmwareMap.FromVersions.Count + 1) { "Module: " + moduleName + ", Config: " + (configId ?? "N/A") };
            foreach (string from in firmwareMap.FromVersions) {
                supportedFirmwareUpdates.Add(from + " => " + firmwareMap.ToVersion);
            }
            return true;
        }

        /// <summary>
        /// Get supported drive firmware versions as a list of strings.
        /// </summary>
        internal List<string> GetSupportedUpdates(ReadOnlyCollection<SsdDrive> ssdDrives) {
            List<string> supportedUpdates = new List<string>();
            foreach (SsdDrive drive in ssdDrives) {
                List<string> supportedFirmwareUpdates;
                // The return value is ignored. Failure messages are collected in the list
                // alongside real update lines.
                this.AreSupportedUpdates(drive.ProductModuleName, drive.ConfigId, out supportedFirmwareUpdates);
                supportedUpdates.AddRange(supportedFirmwareUpdates);
            }
            return supportedUpdates;
        }

        public SsdDriveFirmwareData() {
            this._data = new Dictionary<string, List<FirmwareMap>>();
        }
    }
}
