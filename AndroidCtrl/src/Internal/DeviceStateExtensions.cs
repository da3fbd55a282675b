/*
 * Sorts device states into two connection modes: states reached through ADB and states handled by
 * fastboot. Every other state belongs to neither.
 */
using AndroidCtrl.ADB;

namespace AndroidCtrl.Internal
{
    internal static class DeviceStateExtensions
    {
        /// <summary>
        /// True only for Device, Recovery, Rescue and Sideload. Any other state, including enum
        /// members added later, gives false.
        /// </summary>
        public static bool IsADB(this DeviceState state)
        {
            return state switch
            {
                DeviceState.Device => true,
                DeviceState.Recovery => true,
                DeviceState.Rescue => true,
                DeviceState.Sideload => true,
                _ => false,
            };
        }

        /// <summary>
        /// True only for Bootloader, Download and Fastboot.
        /// </summary>
        public static bool IsFastboot(this DeviceState state)
        {
            return state switch
            {
                DeviceState.Bootloader => true,
                DeviceState.Download => true,
                DeviceState.Fastboot => true,
                _ => false,
            };
        }
    }
}
