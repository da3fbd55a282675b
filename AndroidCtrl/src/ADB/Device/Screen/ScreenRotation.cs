/*
 * Rotation codes 0 to 3 in the order Portrait, Landscape, PortraitReversed, LandscapeReversed;
 * None is -1.
 */
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Screen
{
    public enum ScreenRotation
    {
        Landscape = 1,

        LandscapeReversed = 3,

        None = -1,

        Portrait = 0,

        PortraitReversed = 2
    }
}
