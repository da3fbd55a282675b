/*
 * Holds extended device details as plain settable properties with no logic of their own: BusyBox
 * and su presence, versions and BusyBox tool names, then ADB, boot, build and product values.
 * Every member is nullable except the two existence flags, which default to false.
 */
namespace AndroidCtrl.ADB.Device
{
    /// <summary>
    /// A class for extended device properites.
    /// </summary>
    public class ExtDeviceInfo
    {
        /// <summary>
        /// Nothing here links this flag to BusyBoxVersion or BusyBoxTools, so a caller may set them
        /// so that they disagree.
        /// </summary>
        public bool BusyBoxExist { get; set; }
        public string? BusyBoxVersion { get; set; }
        /// <summary>
        /// Stays null until assigned, so check for null before enumerating.
        /// </summary>
        public IEnumerable<string>? BusyBoxTools { get; set; }

        public bool SUExist { get; set; }
        public string? SUVersion { get; set; }

        /// <summary>
        /// ADB values are stored as text with no parsing or validation.
        /// </summary>
        public string? ADBSerial { get; set; }
        public string? ADBSecure { get; set; }
        public string? ADBRoot { get; set; }
        public string? ADBTCPPort { get; set; }
        public string? ADBQEmuD { get; set; }

        public string? BootHardware { get; set; }
        public string? BootMode { get; set; }
        public string? BootSerialNo { get; set; }

        public string? BuildCharacteristics { get; set; }
        public string? BuildPDA { get; set; }
        public string? BuildDate { get; set; }
        public string? BuildHost { get; set; }
        public string? BuildDescription { get; set; }
        public string? BuildDisplayID { get; set; }
        public string? BuildFingerprint { get; set; }
        public string? BuildHiddenVer { get; set; }
        public string? BuildID { get; set; }
        public string? BuildProduct { get; set; }
        public string? BuildSeLinux { get; set; }
        public string? BuildTags { get; set; }
        public string? BuildType { get; set; }
        public string? BuildUser { get; set; }
        public string? BuildVersion { get; set; }
        public string? BuildVersionCodename { get; set; }
        public string? BuildVersionIncremental { get; set; }
        public string? BuildVersionRelease { get; set; }
        /// <summary>
        /// Kept as a string; callers comparing SDK levels must parse it themselves.
        /// </summary>
        public string? BuildVersionSDK { get; set; }

        public string? ProductName { get; set; }
        public string? ProductModel { get; set; }
        public string? ProductManufacturer { get; set; }
        public string? ProductDevice { get; set; }
        public string? ProductBoard { get; set; }
        public string? ProductBrand { get; set; }
        public string? ProductCpuAbi { get; set; }
        public string? ProductCpuAbi2 { get; set; }
    }
}
