/*
 * Stands in for the outside AndroidCtrlUI library. Sideloads an OTA zip from the PC to a device in
 * sideload (recovery) mode through AndroidCtrl's Sideload (or the rescue install when constructed so);
 * a booted device of the adb-server bridge is first rebooted into that mode. The transfer's progress is shown and can be cancelled.
 */
using System;
using System.Linq;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrlUI.Explorer.Actions.Models;
using AndroidCtrlUI.Internal;
using Microsoft.Win32;
using SharedUI.SoldeVik;

namespace AndroidCtrlUI.Sideload
{
    public sealed class SideloadModel : ActionModel
    {
        private string _file;
        private ICommand _iBrowse;
        private ICommand _iStart;

        private readonly IADBClient _client;
        private readonly bool _rescue;

        /// <param name="rescue">true for the rescue install (rescue-install service) instead of sideload.</param>
        public SideloadModel(bool rescue, IDeviceInfo device) : base(null)
        {
            _rescue = rescue;
            Device = device;
            _client = Clients.Get(device);
        }

        public IDeviceInfo Device { get; }

        /// <summary>Gets or sets the zip file to sideload.</summary>
        public string File
        {
            get => _file;
            set { if (_file != value) { _file = value; OnPropertyChanged(); } }
        }

        public ICommand IBrowse => _iBrowse ??= new UICommand(p =>
        {
            var dialog = new OpenFileDialog { Filter = "ZIP (*.zip)|*.zip" };
            if (dialog.ShowDialog() == true)
                File = dialog.FileName;
        }, p => !IsRunning);

        public ICommand IStart => _iStart ??= new UICommandSemiAsync(
            p => RunAsync(token =>
            {
                // Only the adb-server bridge can wait for the sideload state; a device of another bridge is left as it is.
                if (Device.Mode == DeviceMode.ADB && _client.GetState() == DeviceState.Device)
                {
                    if (!_client.Reboot(_rescue ? BootMode.Rescue : BootMode.Sideload))
                        return false;
                    _client.WaitFor(Device.Transport, _rescue ? DeviceState.Rescue : DeviceState.Sideload, token);
                    // The client takes the new state from the server's device list, as the monitor would hand it on later.
                    AndroidCtrl.ADB.Binary.ADB.Update(AndroidCtrl.ADB.Binary.ADB.Devices().FirstOrDefault(d => d.Serial == Device.Serial));
                }
                return _client.Sideload(File, _rescue, OnTransfer, token);
            }),
            p => !IsRunning && System.IO.File.Exists(File));
    }
}
