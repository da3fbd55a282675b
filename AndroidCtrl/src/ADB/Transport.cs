namespace AndroidCtrl.ADB;

/// <summary>Defines constants for specifying the transport a device is connected through.</summary>
public enum Transport {
    /// <summary>No transport.</summary>
    None = 0,

    /// <summary>Any transport.</summary>
    Any = 1,

    /// <summary>USB transport.</summary>
    USB = 2,

    /// <summary>Local (TCP/IP) transport.</summary>
    Local = 3
}
