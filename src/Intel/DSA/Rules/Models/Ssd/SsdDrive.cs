namespace Intel.DSA.Rules.Models.Ssd {
    /// <summary>
    /// SSD drive model
    /// </summary>
    internal class SsdDrive : System.IEquatable<SsdDrive> {
        /// <summary>
        /// The configuration ID of the drive
        /// </summary>
        public string ConfigId { get; set; }

        /// <summary>
        /// Drive model marketing name
        /// </summary>
        public string ModelMarketingName { get; set; }

        /// <summary>
        /// Drive model
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Drive product module name
        /// </summary>
        public string ProductModuleName { get; set; }

        /// <summary>
        /// Drive OEM
        /// </summary>
        public string Oem { get; set; }

        /// <summary>
        /// An Oem of "Generic" in any letter case counts as the Intel OEM. A null Oem is treated as
        /// empty and returns false.
        /// </summary>
        public bool IsIntelOem() {
            return "Generic".Equals(this.Oem ?? "", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Is Equals to
        /// </summary>
        /// <param name="drive"></param>
        /// <returns></returns>
        public bool Equals(SsdDrive drive) {
            if (drive == null) {
                return false;
            }

            // All five fields must match by ordinal, case-sensitive comparison. Two drives that
            // differ only in model letter case are therefore not equal, even though SsdDriveData
            // files them under the same key.
            return this.ConfigId == drive.ConfigId &&
                this.ModelMarketingName == drive.ModelMarketingName &&
                this.Model == drive.Model &&
                this.ProductModuleName == drive.ProductModuleName &&
                this.Oem == drive.Oem;
        }

        /// <summary>
        /// Is Equals to
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            SsdDrive dataDrive = obj as SsdDrive;
            if (dataDrive == null) {
                return false;
            }

            return this.Equals(dataDrive);
        }

        /// <summary>
        /// Get hash code
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() {
            // Uses the usual 17/23 hash-combining pattern. Null fields are skipped, so equal
            // drives always give equal hashes. For example, a single non-null field gives 17 * 23
            // + h = 391 + h.
            int hash = 17;

            if (this.ConfigId != null) {
                hash = hash * 23 + this.ConfigId.GetHashCode();
            }

            if (this.ModelMarketingName != null) {
                hash = hash * 23 + this.ModelMarketingName.GetHashCode();
            }

            if (this.Model != null) {
                hash = hash * 23 + this.Model.GetHashCode();
            }

            if (this.ProductModuleName != null) {
                hash = hash * 23 + this.ProductModuleName.GetHashCode();
            }

            if (this.Oem != null) {
                hash = hash * 23 + this.Oem.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Equals operator
        /// </summary>
        /// <param name="drive1"></param>
        /// <param name="drive2"></param>
        /// <returns></returns>
        public static bool operator ==(SsdDrive drive1, SsdDrive drive2) {
            // Casting to object avoids calling this operator again. Two nulls compare equal, and
            // one null compares unequal.
            if (((object)drive1 == null) || ((object)drive2 == null)) {
                return object.Equals(drive1, drive2);
            }

            return drive1.Equals(drive2);
        }

        /// <summary>
        /// Not equals operator
        /// </summary>
        /// <param name="drive1"></param>
        /// <param name="drive2"></param>
        /// <returns></returns>
        public static bool operator !=(SsdDrive drive1, SsdDrive drive2) {
            if (((object)drive1 == null) || ((object)drive2 == null)) {
                return !object.Equals(drive1, drive2);
            }

            return !drive1.Equals(drive2);
        }
    }
}
