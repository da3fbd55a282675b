namespace AndroidCtrl.ADB.Device.IO;

/// <summary>Defines constants for specifying the file access (flags) being used.</summary>
public enum AMountAccess {
    /// <summary>Mount read-only.</summary>
    ReadOnly,

    /// <summary>Mount read-write.</summary>
    ReadWrite,
}
