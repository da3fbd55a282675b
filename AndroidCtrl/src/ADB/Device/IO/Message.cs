namespace AndroidCtrl.ADB.Device.IO;

/// <summary>The <see cref="SyncCmd"/> ids of the sync protocol as <see cref="uint"/> constants, for <see cref="SyncStream"/>.</summary>
internal static class Message
{
    public const uint DATA = (uint)SyncCmd.DATA;
    public const uint DONE = (uint)SyncCmd.DONE;
    public const uint FAIL = (uint)SyncCmd.FAIL;
    public const uint OKAY = (uint)SyncCmd.OKAY;
    public const uint QUIT = (uint)SyncCmd.QUIT;
    public const uint RCV2 = (uint)SyncCmd.RCV2;
    public const uint RECV = (uint)SyncCmd.RECV;
    public const uint SEND = (uint)SyncCmd.SEND;
    public const uint SND2 = (uint)SyncCmd.SND2;
    public const uint STA2 = (uint)SyncCmd.STA2;
    public const uint STAT = (uint)SyncCmd.STAT;
}
