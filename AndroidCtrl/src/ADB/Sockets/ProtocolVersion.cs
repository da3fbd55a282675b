namespace AndroidCtrl.ADB.Sockets
{
    public enum ProtocolVersion : uint
    {
        // Legacy protocol that uses “shell” for interactive sessions
        V1 = 0x01000000,

        // Newer protocol that uses “shell,v2” for interactive sessions
        V2 = 0x01000001
    }
}
