/*
 * Which settings table to address: Global, Secure or System.
 */
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Settings
{
    public enum SettingsNamespace
    {
        Global,

        Secure,

        System
    }
}
