/*
 * TLS version word; V1 reuses ProtocolVersion.V1, which is 0x01000000.
 */
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Sockets
{
    public enum TlsVersion : uint
    {
        None = 0,

        V1 = (uint)ProtocolVersion.V1
    }
}
