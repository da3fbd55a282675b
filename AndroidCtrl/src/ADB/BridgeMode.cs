namespace AndroidCtrl.ADB;

/// <summary>The active mode of the <see cref="ADBridge"/>.</summary>
public enum BridgeMode {
    /// <summary>The bridge is not running, not started.</summary>
    None,

    /// <summary>The bridge is running in binary mode and pushing changes from the ADB server.</summary>
    Binary,

    /// <summary>The bridge is running in socket mode and processing changes from the ADB socket.</summary>
    Socket
}
