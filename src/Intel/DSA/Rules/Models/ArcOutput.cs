using System.Collections.Generic;
using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.Rules.Models
{
    /// <summary>
    /// Contents of arc-detect-output.json: whether to show a resizable-BAR message, which one, and
    /// the devices it applies to.
    /// </summary>
    internal class ArcOutput
    {
        public bool ShowMessage { get; set; }

        public MessageIds MessageId { get; set; }

        public List<string> FoundDeviceIds { get; set; }
    }
}
