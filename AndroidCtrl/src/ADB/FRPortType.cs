namespace AndroidCtrl.ADB;

/// <summary>Defines constants for specifying the type of forward and reverse port in use.</summary>
public enum FRPortType {
    /// <summary>Device port.</summary>
    Dev,

    /// <summary>JDWP port.</summary>
    JDWP,

    /// <summary>Local abstract port.</summary>
    LocalAbstract,

    /// <summary>Local reserved port.</summary>
    LocalReserved,

    /// <summary>Local filesystem port.</summary>
    LocalFileSystem,

    /// <summary>TCP port.</summary>
    TCP
}
