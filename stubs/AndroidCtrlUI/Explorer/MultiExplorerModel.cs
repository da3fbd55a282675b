/*
 * Stands in for the outside AndroidCtrlUI library. The multi-device explorer: one tab per device that
 * AndroidCtrl's monitors report (adb server, adb socket and fastboot, each switched on by a flag).
 * Monitor events arrive on worker threads and are handed to the thread that created the model, where
 * tabs are added, updated and removed and the tray icon tells about it. The host's window hooks,
 * integrations and copy handlers are kept here and reach every device explorer. A device is reached
 * straight over TCP by connecting its address (host[:port]) through the adb socket bridge.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrlUI.Internal;
using AndroidCtrlUI.Tools;
using SharedUI.Base;
using SharedUI.Explorer;
using SharedUI.SoldeVik;
using Res = AndroidCtrlUI.Properties.Resources;

namespace AndroidCtrlUI.Explorer
{
    public sealed class MultiExplorerModel : INotify, IDisposable
    {
        private bool _disposed;
        private DeviceItem _selectedDevice;
        private ICommand _iRemoteDesktop;
        private ICommand _iShell;
        private ICommand _iConnect;

        private readonly SynchronizationContext _context;
        private readonly List<IMonitor> _monitors = new();
        private readonly List<Tuple<string, Type, CopyWindow>> _copyHandler = new();

        /// <summary>
        /// Creates the explorer over the devices of the adb server (<paramref name="useADB"/>), of the
        /// adb socket bridge (<paramref name="useSocket"/>) and of fastboot (<paramref name="useFastboot"/>).
        /// </summary>
        public MultiExplorerModel(bool useADB, bool useSocket, bool useFastboot)
        {
            _context = SynchronizationContext.Current;

            if (useADB)
                Hook(AndroidCtrl.ADB.Binary.ADB.Monitor);
            if (useSocket)
                Hook(AndroidCtrl.ADB.Sockets.ADB.Monitor);
            if (useFastboot)
                Hook(AndroidCtrl.Fastboot.Fastboot.Monitor);
        }

        /// <summary>Gets the connected devices.</summary>
        public ObservableCollection<DeviceItem> Devices { get; } = new();

        /// <summary>Gets or sets the device tab the user selected.</summary>
        public DeviceItem SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                if (!ReferenceEquals(_selectedDevice, value))
                {
                    _selectedDevice = value;
                    OnPropertyChanged();
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>Gets the device tools the host offers.</summary>
        public ExplorerIntegrations Integrations { get; } = new();

        public DeleteWindow WindowDelete { get; set; }

        public EditWindow WindowEdit { get; set; }

        public PropertiesWindow WindowProperties { get; set; }

        public TarWindow WindowTar { get; set; }

        /// <summary>Opens the host's remote desktop for the selected device.</summary>
        public ICommand IRemoteDesktop => _iRemoteDesktop ??= new UICommand(
            p => Integrations.RemoteDesktopWindow?.Invoke(SelectedDevice.Device),
            p => Integrations.RemoteDesktop && IsADBDevice(SelectedDevice?.Device));

        /// <summary>Opens the host's shell for the selected device.</summary>
        public ICommand IShell => _iShell ??= new UICommand(
            p => Integrations.ShellWindow?.Invoke(SelectedDevice.Device),
            p => Integrations.Shell && IsADBDevice(SelectedDevice?.Device));

        /// <summary>Gets or sets the address (host or host:port) of a device to connect over TCP.</summary>
        public string ConnectAddress { get; set; }

        /// <summary>Connects the device at <see cref="ConnectAddress"/> through the adb socket bridge, whose monitor adds its tab.</summary>
        public ICommand IConnect => _iConnect ??= new UICommandSemiAsync(async p =>
        {
            string address = ConnectAddress.Trim();
            int colon = address.LastIndexOf(':');
            int port = colon < 0 ? 5555 : int.TryParse(address[(colon + 1)..], out int n) ? n : 0;
            bool ok = await Task.Run(() =>
            {
                try { return AndroidCtrl.ADB.Sockets.ADB.Connect(colon < 0 ? address : address[..colon], port); }
                catch (Exception e) when (e is ArgumentException or System.Net.Sockets.SocketException) { return false; }
            }).ConfigureAwait(true);
            if (!ok)
                TrayNotify.Instance.Notify(Res.GetString("explorer_connect_fail"), address);
        }, p => !string.IsNullOrWhiteSpace(ConnectAddress));

        /// <summary>
        /// Registers a copy handler on every device explorer, present and future (see
        /// <see cref="SharedUI.Explorer.Base.ExplorerBase{TTreeView,TTreeItem,TListView,TListItem,TInfoBar}.RegisterCopyHandler"/>).
        /// </summary>
        public void RegisterCopyHandler(string sender, Type dataType, CopyWindow action)
        {
            lock (_copyHandler)
            {
                _copyHandler.RemoveAll(h => h.Item1 == sender);
                _copyHandler.Add(Tuple.Create(sender, dataType, action));
            }

            foreach (DeviceItem item in Devices.ToList())
                item.Explorer?.RegisterCopyHandler(sender, dataType, action);
        }

        /// <summary>Registers the stored copy handlers on a new device explorer.</summary>
        internal void ApplyCopyHandler(Models.Explorer explorer)
        {
            lock (_copyHandler)
            {
                foreach (var handler in _copyHandler)
                    explorer.RegisterCopyHandler(handler.Item1, handler.Item2, handler.Item3);
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;

            foreach (IMonitor monitor in _monitors)
            {
                monitor.Added -= OnAdded;
                monitor.Changed -= OnChanged;
                monitor.Removed -= OnRemoved;
            }
            _monitors.Clear();

            foreach (DeviceItem item in Devices)
                item.Dispose();
            Devices.Clear();
            SelectedDevice = null;
        }

        private static bool IsADBDevice(IDeviceInfo device) =>
            device != null && device.Mode != DeviceMode.Fastboot && device.State == DeviceState.Device;

        private void Hook(IMonitor monitor)
        {
            _monitors.Add(monitor);
            monitor.Added += OnAdded;
            monitor.Changed += OnChanged;
            monitor.Removed += OnRemoved;

            // A monitor that already runs has reported its devices before; a fresh scan reports them again.
            if (monitor.IsStarted)
                monitor.ForceScan(true);
        }

        private void OnAdded(object sender, MonitorAddedEventArgs e)
        {
            var devices = e.Devices.ToList();
            Clients.Post(_context, () =>
            {
                foreach (IDeviceInfo device in devices)
                {
                    if (AddOrUpdate(device))
                        Notify("explorer_device_added", device);
                }
            });
        }

        private void OnChanged(object sender, MonitorChangedEventArgs e)
        {
            var devices = e.Devices.ToList();
            Clients.Post(_context, () =>
            {
                foreach (IDeviceInfo device in devices)
                    AddOrUpdate(device);
            });
        }

        private void OnRemoved(object sender, MonitorRemovedEventArgs e)
        {
            var devices = e.Devices.ToList();
            Clients.Post(_context, () =>
            {
                foreach (IDeviceInfo device in devices)
                {
                    DeviceItem item = Find(device);
                    if (item == null)
                        continue;

                    Devices.Remove(item);
                    item.Dispose();
                    if (ReferenceEquals(SelectedDevice, item))
                        SelectedDevice = Devices.FirstOrDefault();
                    Notify("explorer_device_removed", device);
                }
            });
        }

        /// <summary>Adds a tab for <paramref name="device"/> or updates its tab; true when added.</summary>
        private bool AddOrUpdate(IDeviceInfo device)
        {
            if (_disposed || string.IsNullOrEmpty(device?.Serial))
                return false;

            DeviceItem item = Find(device);
            if (item != null)
            {
                item.Update(device);
                CommandManager.InvalidateRequerySuggested();
                return false;
            }

            item = new DeviceItem(this, device);
            Devices.Add(item);
            SelectedDevice ??= item;
            return true;
        }

        private DeviceItem Find(IDeviceInfo device) =>
            Devices.FirstOrDefault(d => d.Device.Serial == device.Serial && d.Device.Mode == device.Mode);

        private void Notify(string key, IDeviceInfo device)
        {
            if (!_disposed)
                TrayNotify.Instance.Notify(Res.GetString(key), $"{device.Model} ({device.Serial}) [{device.Mode}]");
        }
    }
}
