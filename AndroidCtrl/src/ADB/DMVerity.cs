namespace AndroidCtrl.ADB;

/// <summary>Defines constants for specifying the type of DM verification to be used.</summary>
public enum DMVerity {
    /// <summary>Enable DM verification.</summary>
    Enable,

    /// <summary>Disable DM verification.</summary>
    Disable
}
