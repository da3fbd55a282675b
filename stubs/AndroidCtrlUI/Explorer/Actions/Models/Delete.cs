/*
 * Stands in for the outside AndroidCtrlUI library. Deletes device items after the user confirmed:
 * folders recursively, files and links forced, each through AndroidCtrl's Delete. With scanMedia,
 * deleted media files are announced to the device's media scanner.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Internal;
using SharedUI.SoldeVik;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
    public sealed class Delete : ActionModel
    {
        private ICommand _iStart;
        private readonly IADBClient _client;

        public Delete(IDeviceInfo device, IList<string> toDelete, bool scanMedia, EventHandler onClose) : base(onClose)
        {
            _client = Clients.Get(device);
            Items = toDelete;
            if (scanMedia)
                ScanClients.Add(_client);
        }

        /// <summary>Gets the device paths to delete.</summary>
        public IList<string> Items { get; }

        /// <summary>Deletes the items (the user's confirmation).</summary>
        public ICommand IStart => _iStart ??= new UICommandSemiAsync(p => RunAsync(Run), p => !IsRunning);

        private bool Run(CancellationToken token)
        {
            bool ok = true;
            foreach (string path in Items)
            {
                if (token.IsCancellationRequested)
                    return false;
                AFileSystemInfo info = Clients.Resolve(_client, path);
                ok &= info.Exists && info.Delete(true, OnTransfer);
            }
            return ok;
        }
    }
}
