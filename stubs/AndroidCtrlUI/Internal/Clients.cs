/*
 * Stands in for the outside AndroidCtrlUI library. Finds the AndroidCtrl client of a device: devices
 * reached straight over TCP (socket mode) belong to the socket bridge, all others to the adb server
 * bridge. Also runs code on the thread that owns a model, and resolves a device path to a file or a
 * directory.
 */
using System;
using System.Threading;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.IO;

namespace AndroidCtrlUI.Internal
{
    internal static class Clients
    {
        /// <summary>
        /// Gets the client of <paramref name="device"/> from the bridge its mode belongs to.
        /// </summary>
        internal static IADBClient Get(IDeviceInfo device)
        {
            if (device == null)
                return null;
            return device.Mode == DeviceMode.ADBSocket
                ? AndroidCtrl.ADB.Sockets.ADB.Instance(device)
                : AndroidCtrl.ADB.Binary.ADB.Instance(device);
        }

        /// <summary>
        /// Gets the directory at <paramref name="path"/> if there is one, otherwise the file.
        /// </summary>
        internal static AFileSystemInfo Resolve(IADBClient client, string path)
        {
            ADirectoryInfo dir = client.Device.IO.DirectoryInfo(path);
            if (dir.Exists)
                return dir;
            return client.Device.IO.FileInfo(path);
        }

        /// <summary>
        /// Runs <paramref name="action"/> through <paramref name="context"/>, or at once when there is none.
        /// </summary>
        internal static void Post(SynchronizationContext context, Action action)
        {
            if (context == null)
                action();
            else
                context.Post(_ => action(), null);
        }
    }
}
