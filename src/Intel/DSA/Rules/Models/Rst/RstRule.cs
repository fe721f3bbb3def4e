using System;
using System.Collections.Generic;
using Intel.DSA.Rules.Controllers.Detection;

namespace Intel.DSA.Rules.Models.Rst {
    /// <summary>
    /// Local configuration data for the Intel Rapid Storage Technology (RST) driver rules.
    /// </summary>
    internal class RstRule {
        /// <summary>
        /// Section label for this rule
        /// </summary>
        public string Section { get; set; }
        /// <summary>
        /// Name for this rule
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Description for this rule
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Ordering number for this rule in a collection of RstRules
        /// </summary>
        public int Order { get; set; }
        /// <summary>
        /// Minimum version of rst already install for this rule to apply
        /// </summary>
        public Version InstalledVersionMin { get; set; }
        /// <summary>
        /// Maximum version of rst already install for this rule to apply
        /// </summary>
        public Version InstalledVersionMax { get; set; }
        /// <summary>
        /// Flag to indicate if this rule is for an Intel device
        /// </summary>
        public bool IsIntelDevice { get; set; }
        /// <summary>
        /// Primary set of metadata used to search for a match in the rules table
        /// </summary>
        public List<string> PrimaryDetectionValues { get; }
        /// <summary>
        /// Supplemental set of metadata used to search for a match in the rules table
        /// </summary>
        public List<string> SecondaryDetectionValues { get; }
        /// <summary>
        /// Shipping intel driver version that is the upgrade from a rules installed version
        /// </summary>
        public string UpgradeVersion { get; set; }

        public RstRule(RstRuleJson rstRuleJson) {
            // string.Copy throws on null, so Section, Name, Description, UpgradeVersion and every
            // detection value must be present in the JSON.
            this.Section = string.Copy(rstRuleJson.Section);
            this.Name = string.Copy(rstRuleJson.Name);
            this.Description = string.Copy(rstRuleJson.Description);
            Order = rstRuleJson.Order;
            // The minimum version is parsed as given.
            this.InstalledVersionMin = RstVersionController.GetRstVersion(rstRuleJson.InstalledVersionMin);
            // The maximum version is advanced to the next version by GetNextRstVersion before
            // being stored.
            this.InstalledVersionMax = RstVersionController.GetNextRstVersion(rstRuleJson.InstalledVersionMax);
            this.IsIntelDevice = rstRuleJson.IsIntelDevice;
            this.PrimaryDetectionValues = new List<string>();
            // Both detection lists must be non-null in the JSON, otherwise the loop throws.
            foreach (string detectionValue in rstRuleJson.PrimaryDetectionValues) {
                this.PrimaryDetectionValues.Add(string.Copy(detectionValue));
            }
            this.SecondaryDetectionValues = new List<string>();
            foreach (string detectionValue in rstRuleJson.SecondaryDetectionValues) {
                this.SecondaryDetectionValues.Add(string.Copy(detectionValue));
            }
            this.UpgradeVersion = string.Copy(rstRuleJson.UpgradeVersion);
        }

        public override string ToString() {
            // Example output: "Name" (3).
            return $"\"{this.Name}\" ({this.Order})";
        }
    }
    /// <summary>
    /// Local configuration data for the Intel Rapid Storage Technology (RST) driver rules.
    /// This class is used as a deserialization target so the rules and rule components are
    ///   separate enough from the deserialization.
    /// </summary>
    internal class RstRuleJson {
        /// <summary>
        /// Section label for this rule
        /// </summary>
        public string Section { get; set; }
        /// <summary>
        /// Name for this rule
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Description for this rule
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Ordering number for this rule in a collection of RstRules
        /// </summary>
        public int Order { get; set; }
        /// <summary>
        /// Metadata used to test if a machine is matched with this rule
        /// </summary>
        public string InstalledVersionMin { get; set; }
        /// <summary>
        /// Metadata used to test if a machine is matched with this rule
        /// </summary>
        public string InstalledVersionMax { get; set; }
        /// <summary>
        /// Flag to indicate if this rule is for an Intel device
        /// </summary>
        public bool IsIntelDevice { get; set; }
        /// <summary>
        /// Primary set of metadata used to search for a match in the rules table
        /// </summary>
        public List<string> PrimaryDetectionValues { get; set; }
        /// <summary>
        /// Supplemental set of metadata used to search for a match in the rules table
        /// </summary>
        public List<string> SecondaryDetectionValues { get; set; }
        /// <summary>
        /// Shipping intel driver version that is the upgrade from a rules installed version
        /// </summary>
        public string UpgradeVersion { get; set; }
    }
}
