namespace AndroidCtrl.ADB.Device.IO;

/// <summary>Defines constants for specifying the file access (flags) being used.</summary>
public enum AFileAccess {
    /// <summary>File is being read.</summary>
    Read,

    /// <summary>File is being written.</summary>
    Write,
}
