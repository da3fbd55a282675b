/*
 * Lifecycle states a transfer reports; Canceled is zero and so is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.IO
{
    public enum TransferState
    {
        Canceled,

        Done,

        Error,

        Installing,

        Pending,

        Verifying
    }
}
