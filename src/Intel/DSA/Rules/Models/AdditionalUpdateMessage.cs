namespace Intel.DSA.Rules.Models
{
    /// <summary>
    /// matches additional_update_message in msgs.msg
    /// </summary>
    internal enum AdditionalUpdateMessage
    {
        /// <summary>
        /// The numbers must match the message ids in msgs.msg, so they must not be renumbered.
        /// </summary>
        None = 0,
        InstallImas = 5,
        InstallImasFirmware = 6,
    }
}
