namespace AndroidCtrl.ADB.Device.BusyBox;

/// <summary>Defines constants for specifying the tar compression type.</summary>
public enum CompressionTar {
    /// <summary>A tar archive.</summary>
    TAR,

    /// <summary>BZIP archive.</summary>
    BZIP2,

    /// <summary>GZIP archive.</summary>
    GZIP,

    /// <summary>LZMA archive.</summary>
    LZMA,

    /// <summary>XZ archive.</summary>
    XZ,
}
