/*
 * Chooses whether a media scan covers all files or only media.
 */
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.IO
{
    public enum MediaScanMode
    {
        All,

        Media
    }
}
