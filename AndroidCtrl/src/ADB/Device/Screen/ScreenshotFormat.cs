/*
 * Screenshot output choice, PNG or RAW; PNG is zero and the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Screen
{
    public enum ScreenshotFormat
    {
        PNG,

        RAW
    }
}
