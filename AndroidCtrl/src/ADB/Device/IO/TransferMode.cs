/*
 * Names the kind of operation a transfer message describes, from plain copies to tar archiving.
 */
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.IO
{
    public enum TransferMode
    {
        Copy,

        Create,

        Delete,

        Move,

        Pull,

        Push,

        Sideload,

        Tar,

        UnTar
    }
}
