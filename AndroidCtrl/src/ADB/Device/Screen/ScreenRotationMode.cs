/*
 * Rotation mode: Manually is 0, Auto is 1, and None is -1 for no value.
 */
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Screen
{
    public enum ScreenRotationMode
    {
        Auto = 1,

        None = -1,

        Manually = 0
    }
}
