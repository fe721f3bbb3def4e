namespace Intel.DSA.Rules.Models.Rst {
    /// <summary>
    /// Metadata used to find a match to determine the presence of a RstUpdate
    /// </summary>
    internal class RstMatch {
        /// <summary>
        /// Tag for Name of device to test against local machine data
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// Tag for device's deviceId to test against local machine data
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// Tag for manufacturer of the device to check against local machine data
        /// </summary>
        public string DeviceManufacturer { get; set; }
        /// <summary>
        /// Tag for Driver Provider of the device to check against local machine data
        /// </summary>
        public string DriverProvider { get; set; }
        /// <summary>
        /// Tag for Driver Name of the device to check against local machine data
        /// </summary>
        public string DriverName { get; set; }
        /// <summary>
        /// Tag for Driver Version of the device to check against local machine data
        /// </summary>
        public string DriverVersion { get; set; }
        /// <summary>
        /// Tag for Driver Date of the device to check against local machine data
        /// </summary>
        public string DriverDate { get; set; }
        /// <summary>
        /// Tag for the UpdateId for a found update
        /// *****Populated by the Matching Algorithm*******
        /// </summary>
        public int UpdateId { get; set; }
        /// <summary>
        /// Flag to indicate this match is for an Intel Device
        /// </summary>
        public bool IsIntelDevice { get; set; }
        /// <summary>
        /// Flag to indicate this Match results in a shipping RST update if true, or false if no update
        /// *****Populated by the Matching Algorithm*******
        /// </summary>
        public bool IsUpdate { get; set; }
    }
}
