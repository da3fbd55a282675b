namespace AndroidCtrl.ADB;

/// <summary>Defines constants for specifying the type of sync command being used.</summary>
public enum SyncCmd : uint {
    /// <summary>Sync data (stream) command.</summary>
    DATA = 0x41544144,

    /// <summary>Sync file/folder message command.</summary>
    DENT = 0x544E4544,

    /// <summary>Sync file/folder message command 2.</summary>
    DNT2 = 0x32544E44,

    /// <summary>Sync done command.</summary>
    DONE = 0x454E4F44,

    /// <summary>Sync failed command.</summary>
    FAIL = 0x4C494146,

    /// <summary>Sync delta directory command.</summary>
    LIST = 0x5453494C,

    /// <summary>Sync delta directory command 2.</summary>
    LIS2 = 0x3253494C,

    /// <summary>Sync okay command.</summary>
    OKAY = 0x59414B4F,

    /// <summary>Sync quit command.</summary>
    QUIT = 0x54495551,

    /// <summary>Sync receive file command.</summary>
    RECV = 0x56434552,

    /// <summary>Sync receive file command 2.</summary>
    RCV2 = 0x32564352,

    /// <summary>Sync send file command.</summary>
    SEND = 0x444E4553,

    /// <summary>Sync send file command 2.</summary>
    SND2 = 0x32444E53,

    /// <summary>Sync file status message command.</summary>
    STAT = 0x54415453,

    /// <summary>Sync file status message command 2.</summary>
    STA2 = 0x32415453,

    /// <summary>Sync delta directory command 4.</summary>
    LST2 = 0x3254534C
}
