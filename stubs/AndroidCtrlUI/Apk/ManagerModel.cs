/*
 * Stands in for the outside AndroidCtrlUI library. Manages the packages of a device through
 * AndroidCtrl's PackageManager: lists them (with path, installer and whether disabled), filters them
 * by name, uninstalls (optionally keeping data), enables and disables the selected package.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Manager;
using AndroidCtrlUI.Internal;
using SharedUI.Base;
using SharedUI.SoldeVik;
using Res = AndroidCtrlUI.Properties.Resources;

namespace AndroidCtrlUI.Apk
{
    public sealed class ManagerModel : INotify, IDisposable
    {
        private bool _isBusy;
        private string _filter;
        private string _status;
        private PackageItem _selectedItem;
        private ICommand _iRefresh;
        private ICommand _iUninstall;
        private ICommand _iEnable;
        private ICommand _iDisable;

        private readonly IADBClient _client;

        public ManagerModel(IDeviceInfo device)
        {
            Device = device;
            _client = Clients.Get(device);
            View = CollectionViewSource.GetDefaultView(Packages);
            View.Filter = o => string.IsNullOrEmpty(Filter) || ((PackageItem)o).Name.Contains(Filter, StringComparison.OrdinalIgnoreCase);
            IRefresh.Execute(null);
        }

        public IDeviceInfo Device { get; }

        public ObservableCollection<PackageItem> Packages { get; } = new();

        /// <summary>Gets the packages shown (filtered by <see cref="Filter"/>).</summary>
        public ICollectionView View { get; }

        public string Filter
        {
            get => _filter;
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    OnPropertyChanged();
                    View.Refresh();
                }
            }
        }

        public PackageItem SelectedItem
        {
            get => _selectedItem;
            set { _selectedItem = value; OnPropertyChanged(); }
        }

        /// <summary>Gets or sets whether uninstalling keeps the package's data.</summary>
        public bool KeepData { get; set; }

        public bool IsBusy
        {
            get => _isBusy;
            private set { if (_isBusy != value) { _isBusy = value; OnPropertyChanged(); } }
        }

        public string Status
        {
            get => _status;
            private set { if (_status != value) { _status = value; OnPropertyChanged(); } }
        }

        public ICommand IRefresh => _iRefresh ??= new UICommandSemiAsync(async p =>
        {
            IsBusy = true;
            try
            {
                List<PackageItem> list = await Task.Run(() =>
                {
                    PackageManager pm = _client.Device.Manager.PackageManager;
                    var disabled = new HashSet<string>(pm.ListPackages(PackageListArgs.Disabled).Select(x => x.Name));
                    return pm.ListPackages(PackageListArgs.Installer)
                        .Select(x => new PackageItem(x, disabled.Contains(x.Name)))
                        .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ToList();
                }).ConfigureAwait(true);

                Packages.Clear();
                foreach (PackageItem item in list)
                    Packages.Add(item);
                Status = Res.GetString("apk_packages", list.Count);
            }
            catch (Exception ex) when (ex is IOException or InvalidOperationException)
            {
                Status = $"{Res.GetString("general_failed")}: {ex.Message}";
            }
            IsBusy = false;
        }, p => !IsBusy);

        public ICommand IUninstall => _iUninstall ??= new UICommandSemiAsync(
            p => RunAsync(item => _client.Uninstall(item.Name, KeepData), "apk_uninstalled", item => Packages.Remove(item)),
            p => !IsBusy && SelectedItem != null);

        public ICommand IEnable => _iEnable ??= new UICommandSemiAsync(
            p => RunAsync(item => _client.Device.Manager.PackageManager.Enable(item.Name), "apk_enabled", item => item.IsDisabled = false),
            p => !IsBusy && SelectedItem?.IsDisabled == true);

        public ICommand IDisable => _iDisable ??= new UICommandSemiAsync(
            p => RunAsync(item => _client.Device.Manager.PackageManager.DisableUser(item.Name), "apk_disabled", item => item.IsDisabled = true),
            p => !IsBusy && SelectedItem?.IsDisabled == false);

        public void Dispose() => Packages.Clear();

        /// <summary>Runs <paramref name="job"/> for the selected package on a worker thread, then <paramref name="onSuccess"/>.</summary>
        private async Task RunAsync(Func<PackageItem, bool> job, string okKey, Action<PackageItem> onSuccess)
        {
            PackageItem item = SelectedItem;
            IsBusy = true;
            bool ok = await Task.Run(() => job(item)).ConfigureAwait(true);
            Status = $"{item.Name}: {Res.GetString(ok ? okKey : "apk_action_fail")}";
            if (ok)
                onSuccess?.Invoke(item);
            IsBusy = false;
        }
    }

    /// <summary>One installed package.</summary>
    public sealed class PackageItem : INotify
    {
        private bool _isDisabled;

        internal PackageItem(IPackage package, bool isDisabled)
        {
            Name = package.Name;
            Path = package.Path;
            Installer = package.Installer;
            _isDisabled = isDisabled;
        }

        public string Name { get; }

        public string Path { get; }

        public string Installer { get; }

        public bool IsDisabled
        {
            get => _isDisabled;
            set { _isDisabled = value; OnPropertyChanged(); }
        }
    }
}
