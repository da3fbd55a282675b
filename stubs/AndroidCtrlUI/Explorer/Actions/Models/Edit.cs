/*
 * Stands in for the outside AndroidCtrlUI library. Edits a device file: pulls it into a local temp
 * file, shows its text in the editor and pushes it back on save. With openAs the local file is also
 * opened in a program the user picks ("Open with"), and every change that program writes is pushed
 * back to the device and reloaded into the editor. The temp file is removed on dispose.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Internal;
using SharedUI.Base;
using SharedUI.SoldeVik;
using Res = AndroidCtrlUI.Properties.Resources;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
    public sealed class Edit : INotify, IDisposable
    {
        private bool _isBusy;
        private string _text;
        private string _status;
        private FileSystemWatcher _watcher;
        private ICommand _iSave;
        private ICommand _iReload;
        private ICommand _iOpenWith;

        private readonly AFileInfo _file;
        private readonly string _local;
        private readonly SynchronizationContext _context;
        private readonly SemaphoreSlim _sync = new(1, 1);

        public Edit(AFileInfo file, bool openAs)
        {
            _file = file;
            _context = SynchronizationContext.Current;
            _local = Path.Combine(Path.GetTempPath(), "AndroidCtrlUI", Guid.NewGuid().ToString("N"), UPath.NormalizePath(file.Name));
            Directory.CreateDirectory(Path.GetDirectoryName(_local));

            _ = LoadAsync(openAs);
        }

        /// <summary>Gets the device path of the file.</summary>
        public string FileName => _file.FullName;

        /// <summary>Gets or sets the file's text.</summary>
        public string Text
        {
            get => _text;
            set { if (_text != value) { _text = value; OnPropertyChanged(); } }
        }

        /// <summary>Gets whether a pull or push runs.</summary>
        public bool IsBusy
        {
            get => _isBusy;
            private set { if (_isBusy != value) { _isBusy = value; OnPropertyChanged(); } }
        }

        /// <summary>Gets the outcome of the last pull or push.</summary>
        public string Status
        {
            get => _status;
            private set { if (_status != value) { _status = value; OnPropertyChanged(); } }
        }

        /// <summary>Writes the text to the local file and pushes it to the device.</summary>
        public ICommand ISave => _iSave ??= new UICommandSemiAsync(async p =>
        {
            string text = (Text ?? string.Empty).Replace("\r\n", "\n", StringComparison.Ordinal);
            await RunAsync(() =>
            {
                // The editor's own write is no change of the external program.
                FileSystemWatcher watcher = _watcher;
                if (watcher != null) watcher.EnableRaisingEvents = false;
                File.WriteAllText(_local, text, new UTF8Encoding(false));
                if (watcher != null) watcher.EnableRaisingEvents = true;
                return _file.PushFrom(new FileInfo(_local));
            }, "edit_saved", "edit_save_fail").ConfigureAwait(true);
        }, p => !IsBusy);

        /// <summary>Pulls the file again and shows its text.</summary>
        public ICommand IReload => _iReload ??= new UICommandSemiAsync(p => LoadAsync(false), p => !IsBusy);

        /// <summary>Opens the local copy in a program the user picks; its changes are pushed back.</summary>
        public ICommand IOpenWith => _iOpenWith ??= new UICommand(p => OpenWith());

        public void Dispose()
        {
            _watcher?.Dispose();
            _watcher = null;
            try { Directory.Delete(Path.GetDirectoryName(_local), true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        private async Task LoadAsync(bool openAs)
        {
            if (await RunAsync(() => _file.PullTo(new FileInfo(_local)), "edit_loaded", "edit_load_fail").ConfigureAwait(true))
            {
                Text = File.ReadAllText(_local);
                if (openAs)
                    OpenWith();
            }
        }

        private async Task<bool> RunAsync(Func<bool> job, string okKey, string failKey)
        {
            await _sync.WaitAsync().ConfigureAwait(true);
            IsBusy = true;
            try
            {
                bool ok = await Task.Run(job).ConfigureAwait(true);
                Status = Res.GetString(ok ? okKey : failKey);
                return ok;
            }
            finally
            {
                IsBusy = false;
                _sync.Release();
            }
        }

        private void OpenWith()
        {
            if (_watcher == null)
            {
                _watcher = new FileSystemWatcher(Path.GetDirectoryName(_local), Path.GetFileName(_local))
                {
                    NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size,
                };
                _watcher.Changed += (s, e) => Clients.Post(_context, async () =>
                {
                    if (await RunAsync(() => _file.PushFrom(new FileInfo(_local)), "edit_saved", "edit_save_fail").ConfigureAwait(true))
                        Text = File.ReadAllText(_local);
                });
                _watcher.EnableRaisingEvents = true;
            }
            try
            {
                Process.Start(new ProcessStartInfo(_local) { UseShellExecute = true, Verb = "openas" });
            }
            catch (Win32Exception ex)
            {
                Status = ex.Message;
            }
        }
    }
}
