/*
 * Holds one firmware mapping from several source versions to a target version for a module and
 * config id; the constructor starts FromVersions as an empty list.
 */
using System.Collections.Generic;

namespace Intel.DSA.Rules.Models.Ssd {
    internal class FirmwareMap {
        public List<string> FromVersions { get; set; }
        public string ToVersion { get; set; }
        public string ModuleName { get; set; }

        public string ConfigId { get; set; }

        public FirmwareMap() {
            this.FromVersions = new List<string>();
        }
    }
}
