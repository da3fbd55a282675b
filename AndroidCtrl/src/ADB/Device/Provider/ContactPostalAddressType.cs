/*
 * Postal address types, from Custom at zero to Other at three.
 */
using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.ADB.Device.Provider
{
    public enum ContactPostalAddressType
    {
        Custom,

        Home,

        Work,

        Other
    }
}
