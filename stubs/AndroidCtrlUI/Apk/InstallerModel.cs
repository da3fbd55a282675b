/*
 * Stands in for the outside AndroidCtrlUI library. Installs APK files from the PC on a device: the
 * user adds files (the file dialog starts in LastDirectory, which follows the last choice), picks the
 * install options and installs them one after another through AndroidCtrl's Install; each file shows
 * its outcome.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Manager;
using AndroidCtrlUI.Internal;
using Microsoft.Win32;
using SharedUI.Base;
using SharedUI.SoldeVik;
using Res = AndroidCtrlUI.Properties.Resources;

namespace AndroidCtrlUI.Apk
{
    public sealed class InstallerModel : INotify, IDisposable
    {
        private bool _disposed;
        private bool _isRunning;
        private ApkItem _selectedItem;
        private ICommand _iAdd;
        private ICommand _iRemove;
        private ICommand _iInstall;
        private ICommand _iStop;

        private readonly IADBClient _client;

        public InstallerModel(IDeviceInfo device)
        {
            Device = device;
            _client = Clients.Get(device);
        }

        public IDeviceInfo Device { get; }

        /// <summary>Gets or sets the folder the file dialog starts in.</summary>
        public string LastDirectory { get; set; }

        public ObservableCollection<ApkItem> Items { get; } = new();

        public ApkItem SelectedItem
        {
            get => _selectedItem;
            set { _selectedItem = value; OnPropertyChanged(); }
        }

        public bool Reinstall { get; set; } = true;

        public bool Downgrade { get; set; }

        public bool GrantAll { get; set; }

        public bool SDCard { get; set; }

        public bool TestPackage { get; set; }

        public bool IsRunning
        {
            get => _isRunning;
            private set { if (_isRunning != value) { _isRunning = value; OnPropertyChanged(); } }
        }

        public ICommand IAdd => _iAdd ??= new UICommand(p =>
        {
            var dialog = new OpenFileDialog
            {
                Filter = "APK (*.apk)|*.apk",
                Multiselect = true,
                InitialDirectory = Directory.Exists(LastDirectory) ? LastDirectory : string.Empty,
            };
            if (dialog.ShowDialog() != true)
                return;

            LastDirectory = Path.GetDirectoryName(dialog.FileNames[0]);
            foreach (string file in dialog.FileNames.Where(f => Items.All(i => i.Path != f)))
                Items.Add(new ApkItem(file));
        }, p => !IsRunning);

        public ICommand IRemove => _iRemove ??= new UICommand(p => Items.Remove(SelectedItem), p => !IsRunning && SelectedItem != null);

        /// <summary>Installs every file not yet installed, in list order.</summary>
        public ICommand IInstall => _iInstall ??= new UICommandSemiAsync(async p =>
        {
            IsRunning = true;
            PackageInstallArgs args = (Reinstall ? PackageInstallArgs.Reinstall : 0) | (Downgrade ? PackageInstallArgs.Downgrade : 0) |
                (GrantAll ? PackageInstallArgs.GrantAll : 0) | (SDCard ? PackageInstallArgs.SDCard : 0) | (TestPackage ? PackageInstallArgs.TestPackage : 0);

            foreach (ApkItem item in Items.Where(i => i.Installed != true).ToList())
            {
                if (!IsRunning || _disposed)
                    break;
                item.Status = Res.GetString("general_running");
                try
                {
                    item.Installed = await Task.Run(() => _client.Install(item.Path, args)).ConfigureAwait(true);
                    item.Status = Res.GetString(item.Installed == true ? "apk_installed" : "apk_install_fail");
                }
                catch (Exception ex) when (ex is IOException or ArgumentException or NotSupportedException)
                {
                    item.Installed = false;
                    item.Status = $"{Res.GetString("apk_install_fail")}: {ex.Message}";
                }
            }
            IsRunning = false;
        }, p => !IsRunning && Items.Count > 0);

        /// <summary>Stops after the file being installed.</summary>
        public ICommand IStop => _iStop ??= new UICommand(p => IsRunning = false, p => IsRunning);

        public void Dispose() => _disposed = true;
    }

    /// <summary>One APK file of the installer list.</summary>
    public sealed class ApkItem : INotify
    {
        private bool? _installed;
        private string _status;

        public ApkItem(string path) => Path = path;

        public string Path { get; }

        public string Name => System.IO.Path.GetFileName(Path);

        public bool? Installed
        {
            get => _installed;
            set { _installed = value; OnPropertyChanged(); }
        }

        public string Status
        {
            get => _status;
            set { _status = value; OnPropertyChanged(); }
        }
    }
}
