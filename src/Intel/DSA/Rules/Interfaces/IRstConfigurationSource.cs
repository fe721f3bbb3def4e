using Intel.DSA.Rules.Models.Rst;

namespace Intel.DSA.Rules.Interfaces
{
    /// <summary>
    /// Reads control data from RST Config schema v2 json files.
    /// </summary>
    internal interface IRstConfigurationSource
    {
        /// <summary>
        /// Returns data for rst-config.json.
        /// </summary>
        /// <returns>RstConfigurationControl</returns>
        RstConfig GetRstConfig();
    }
}
