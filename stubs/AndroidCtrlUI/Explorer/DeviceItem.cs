/*
 * Stands in for the outside AndroidCtrlUI library. One connected device as the multi-device explorer
 * shows it: its latest IDeviceInfo and, while the device is reachable through adb (state Device or
 * Recovery), the file explorer of that device.
 */
using System;
using AndroidCtrl;
using SharedUI.Base;

namespace AndroidCtrlUI.Explorer
{
    public sealed class DeviceItem : INotify, IDisposable
    {
        private readonly MultiExplorerModel _owner;
        private IDeviceInfo _device;
        private Models.Explorer _explorer;

        internal DeviceItem(MultiExplorerModel owner, IDeviceInfo device)
        {
            _owner = owner;
            Update(device);
        }

        /// <summary>Gets the device as last reported by its monitor.</summary>
        public IDeviceInfo Device
        {
            get => _device;
            private set
            {
                _device = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Header));
            }
        }

        /// <summary>Gets the file explorer of the device, or null while it can't be browsed.</summary>
        public Models.Explorer Explorer
        {
            get => _explorer;
            private set
            {
                if (!ReferenceEquals(_explorer, value))
                {
                    _explorer = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(HasExplorer));
                }
            }
        }

        /// <summary>Gets whether the device can be browsed now.</summary>
        public bool HasExplorer => _explorer != null;

        /// <summary>Gets the tab text: model, serial, mode and state.</summary>
        public string Header => string.IsNullOrEmpty(_device?.Model)
            ? $"{_device?.Serial} [{_device?.Mode}, {_device?.State}]"
            : $"{_device.Model} ({_device.Serial}) [{_device.Mode}, {_device.State}]";

        internal void Update(IDeviceInfo device)
        {
            Device = device;

            bool browsable = device.Mode != DeviceMode.Fastboot &&
                (device.State == DeviceState.Device || device.State == DeviceState.Recovery);

            if (browsable && Explorer == null)
            {
                Explorer = new Models.Explorer(_owner, device);
            }
            else if (browsable)
            {
                Explorer.Device = device;
            }
            else if (Explorer != null)
            {
                Explorer.Dispose();
                Explorer = null;
            }
        }

        public void Dispose()
        {
            Explorer?.Dispose();
            Explorer = null;
        }
    }
}
