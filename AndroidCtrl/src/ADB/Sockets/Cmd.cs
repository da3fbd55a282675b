/*
 * Protocol command words. Each value, stored little-endian, spells its name in ASCII; for example,
 * CNXN is stored as the bytes 43 4E 58 4E.
 */
namespace AndroidCtrl.ADB.Sockets
{
    public enum Cmd : uint
    {
        AUTH = 0x48545541,

        CLSE = 0x45534c43,

        CNXN = 0x4e584e43,

        None = 0,

        OKAY = 0x59414b4f,

        OPEN = 0x4e45504f,

        STLS = 0x534c5453,

        SYNC = 0x434E5953,

        WRTE = 0x45545257
    }
}
