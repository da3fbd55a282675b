namespace AndroidCtrl.ADB.Binary;

/// <summary>Defines constants for specifying the type of channel to create.</summary>
public enum ChannelMode {
    /// <summary>The host handles the request itself and sends back its reply.</summary>
    Host,

    /// <summary>Same as above, but direct communication with a device.</summary>
    HostSerial,

    /// <summary>The host decides what kind of stream to create by parsing the host request.</summary>
    Tunnel
}
