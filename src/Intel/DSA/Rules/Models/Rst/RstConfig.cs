using System.Collections.Generic;
using System.Linq;
using Intel.DSA.CommonCore.Rules.Models;

namespace Intel.DSA.Rules.Models.Rst {
    internal class RstConfig {
        /// <summary>
        /// Collection of rules to determine if an RST update is available
        /// </summary>
        public List<RstRule> Rules { get; }
        /// <summary>
        /// Collection of Intel Chipsets used if an intel GPU is detected
        /// </summary>
        
        public List<ChipsetConfig> Chipsets { get; }

        /// <summary>
        /// Throws if either the Rules list or the IntelChipsets list from the JSON is null. Chipset
        /// objects are shared with the JSON, not copied.
        /// </summary>
        public RstConfig(RstConfigJson rstConfigJson) {
            this.Rules = new List<RstRule>();
            foreach (RstRuleJson rule in rstConfigJson.Rules) {
                this.Rules.Add(new RstRule(rule));
            }
            this.Chipsets = new List<ChipsetConfig>() ;
            foreach(ChipsetConfig chipset in rstConfigJson.IntelChipsets) {
                this.Chipsets.Add(chipset);
            }
        }
    }
    /// <summary>
    /// Local configuration data for the Intel Rapid Storage Technology (RST) driver rules.
    /// This class is used as a deserialization target so the rules and rule components are
    ///   separate enough from the deserialization.
    /// </summary>
    internal class RstConfigJson {
        /// <summary>
        /// Collection of rules to determine if an RST update is available
        /// </summary>
        public List<RstRuleJson> Rules { get; set; }
        /// <summary>
        /// Collection of Intel Chipsets used if an intel GPU is detected
        /// </summary>
        
        public List<ChipsetConfig> IntelChipsets { get; set; }
    }
}
