namespace AndroidCtrl.ADB;

/// <summary>Defines constants for specifying the type of compression used.</summary>
public enum CompressionType : uint {
    /// <summary>No compression is being used.</summary>
    None = 0,

    /// <summary>Brotli compression is being used.</summary>
    Brotli = 1,

    /// <summary>LZ4 compression is being used.</summary>
    LZ4 = 2,

    /// <summary>Zstd compression is being used.</summary>
    Zstd = 4
}
