/*
 * Enumerates launch messages, each tagged with a Description text key.
 */
using System.ComponentModel;

namespace Intel.DSA.Rules.Models
{
    internal enum LaunchMessage
    {
        [Description("LaunchImas")]
        Imas = 1,
    }
}
