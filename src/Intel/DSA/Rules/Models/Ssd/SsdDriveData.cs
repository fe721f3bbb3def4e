using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Intel.DSA.Rules.Models.Ssd {
    /// <summary>
    /// SSD drive data model
    /// </summary>
    internal class SsdDriveData {
        /// <summary>
        /// Collection of drives indexed by the drive model
        /// </summary>
        private readonly Dictionary<string, List<SsdDrive>> _data;

        /// <summary>
        /// Add a drive
        /// </summary>
        /// <param name="drive"></param>
        public void AddDrive(SsdDrive drive) {
            // Model keys are upper-cased, so "abc" and "ABC" share one list. A null Model throws
            // here.
            string model = drive.Model.ToUpperInvariant();
            if (this._data.ContainsKey(model)) {
                List<SsdDrive> drives = this._data[model];

                // Two drives with the same model and config ID must be identical by value.
                // Otherwise lookups could not tell them apart, so the drive is rejected with an
                // exception.
                SsdDrive existingConflictingDrive = drives.FirstOrDefault(d => d.ConfigId == drive.ConfigId);
                if (existingConflictingDrive != null) {
                    // There is already a drive with the same model and config ID
                    if (drive != existingConflictingDrive) {
                        // They are not the same, so this data is not supported
                        throw new Exception("Cannot distinguish between " + existingConflictingDrive.Model + "." + existingConflictingDrive.ConfigId +
                                            " and " + drive.Model + "." + drive.ConfigId);
                    }
                    // An identical drive passes the check above and is kept only once.
                } else {
                    drives.Add(drive);
                }
            } else {
                this._data.Add(model, new List<SsdDrive>() { drive });
            }
        }

        /// <summary>
        /// Get the list of drives associated with a model.
        /// </summary>
        /// <param name="model"></param>
        /// <returns>A list of drives with the provided model</returns>
        public ReadOnlyCollection<SsdDrive> GetDrives(string model) {
            if (model == null) {
                return null;
            }

            var testModel = model.ToUpperInvariant();

            // Returns null rather than an empty collection for a null or unknown model. The
            // returned wrapper is read-only, but it is still backed by the live list.
            return this._data.ContainsKey(testModel) ? new ReadOnlyCollection<SsdDrive>(this._data[testModel]) : null;
        }

        public SsdDriveData() {
            this._data = new Dictionary<string, List<SsdDrive>>();
        }
    }
}
