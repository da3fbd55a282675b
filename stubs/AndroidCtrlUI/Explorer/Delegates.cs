/*
 * Stands in for the outside AndroidCtrlUI library. The hooks through which the explorer asks its host
 * to show a window: delete, edit, properties and tar/untar of device items, and the remote desktop
 * and shell of a device.
 */
using System.Collections.Generic;
using AndroidCtrl;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Explorer.Actions.Models;

namespace AndroidCtrlUI.Explorer
{
    /// <summary>Asks the host to delete <paramref name="toDelete"/> on <paramref name="device"/>.</summary>
    public delegate void DeleteWindow(object view, IDeviceInfo device, IList<string> toDelete, bool scanMedia, string refreshPath);

    /// <summary>Asks the host to edit <paramref name="file"/>; <paramref name="openAs"/> opens it with a program of the user's choice.</summary>
    public delegate void EditWindow(object view, AFileInfo file, bool openAs);

    /// <summary>Asks the host to show the properties of an <see cref="ADirectoryInfo"/>, <see cref="AFileInfo"/> or <see cref="AMountPointInfo"/>.</summary>
    public delegate void PropertiesWindow(object view, object item, string refreshPath);

    /// <summary>Asks the host to pack (<paramref name="compress"/> true) or unpack <paramref name="items"/> on <paramref name="device"/>.</summary>
    public delegate void TarWindow(object view, IDeviceInfo device, IList<TarItem> items, bool compress, bool scanMedia, string refreshPath);

    /// <summary>Asks the host to open the remote desktop of <paramref name="device"/>.</summary>
    public delegate void RemoteDesktopWindow(IDeviceInfo device);

    /// <summary>Asks the host to open a shell on <paramref name="device"/>.</summary>
    public delegate void ShellWindow(IDeviceInfo device);
}
