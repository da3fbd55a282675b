/*
 * Drives the Android platform-tools update. ICheck runs the check on a worker thread and, when an
 * update exists, opens one SdkUpdateWindow bound back to this model. IDownload then downloads with
 * a cancellation token that ICancel can trip. The window reference is kept while the window is
 * open, so repeated checks just bring it forward. Automatic checks run at most once per calendar
 * day, tracked by a date stored in settings.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using AndroidCtrl;
using AndroidCtrl.Fastboot;
using AndroidCtrl.SdkUpdate;
using SharedUI.SoldeVik;
using ADBOverlay.Internal;
using ADB = AndroidCtrl.ADB.Binary.ADB;

namespace ADBOverlay.View.Update {
    /// <summary>
    /// The SDK update model is the ViewModel for the SdkUpdateWindow.
    /// </summary>
    public sealed class SdkUpdateModel: SdkPlatformTools, IDisposable {
        /// <summary>
        /// Set only after a check finds an update; IDownload is enabled only while it is true.
        /// </summary>
        private bool _canUpdate;
        private bool _disposed;

        private SdkUpdateWindow? _window;
        private CancellationTokenSource? _cts;
        private ICommand? _iCancel;
        private ICommand? _iCheck;
        private ICommand? _iDownload;
        private ICommand? _iOpenLink;

        public SdkUpdateModel(string absoluteSdkDirectoryPath) : base(absoluteSdkDirectoryPath)
        {
            // The setting main/sdk-update-host, when it holds an absolute URI, replaces the repository host.
            if (Uri.TryCreate(Settings.Instance.Get("main", "sdk-update-host"), UriKind.Absolute, out Uri? host)) {
                HOST = host;
            }
        }

        public System.Windows.Shell.TaskbarItemInfo TaskbarInfo { get; } = new System.Windows.Shell.TaskbarItemInfo {
            ProgressState = global::System.Windows.Shell.TaskbarItemProgressState.None, ProgressValue = 0.0
        };

        /// <summary>
        /// Cancels a running download unless it is already cancelled, ignores an
        /// ObjectDisposedException from the token source, and closes any open update window.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed) {
                _disposed = true;
                try {
                    if (!(_cts?.IsCancellationRequested ?? false)) {
                        _cts?.Cancel();
                    }
                }
                catch (ObjectDisposedException) {
                    //do nothing...
                }
                _window?.Close();
            }
        }

        public ICommand ICancel => _iCancel ??= new UICommand((object? p) => {
            // When there is no token source yet, the null fallback yields true, so there is
            // nothing to cancel.
            if (!(_cts?.IsCancellationRequested ?? true)) {
                _cts?.Cancel();
            }
        }, (object? p) => IsDownloading);

        public ICommand ICheck => _iCheck ??= new UICommandSemiAsync<bool>(async (bool p) => {
            if (!IsDownloading) {
                //if window exists then let her activate herself and return from here.
                if (_window != null) {
                    if (_window.WindowState == WindowState.Minimized) {
                        _window.WindowState = WindowState.Normal;
                    }
                    _window.Activate();
                }
                else {
                    Exception? error = null;
                    try {
                        // A failure to create the cache directory is shown to the user but does
                        // not stop the check.
                        if (!Directory.Exists(Settings.Instance.Cache)) {
                            _ = Directory.CreateDirectory(Settings.Instance.Cache);
                        }
                    }
                    catch (DirectoryNotFoundException ee) {
                        error = ee;
                    }
                    catch (IOException ee) {
                        error = ee;
                    }
                    catch (SecurityException ee) {
                        error = ee;
                    }
                    catch (UnauthorizedAccessException ee) {
                        error = ee;
                    }
                    if (error != null) {
                        _ = MessageBox.Show(error.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // p true marks an automatic check. If the stored date parses to today's year,
                    // month and day, the check returns without running; a value from an earlier
                    // day or an unparsable one lets it run.
                    if (p) {
                        DateTime d = DateTime.Now;
                        string? s = Settings.Instance.Get("main", "last-sdk-update-check");
                        if (!string.IsNullOrEmpty(s) && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime res) && res.Year == d.Year && res.Month == d.Month && res.Day == d.Day) {
                            return;
                        }
                    }
                    _canUpdate = false;
                    // The date is stored before the check runs, so a failed or empty check still
                    // counts as today's check.
                    Settings.Instance.Set("main", "last-sdk-update-check", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    // After ConfigureAwait(false) the code may continue on a pool thread, so the
                    // window is created through the dispatcher on the UI thread.
                    if (await global::System.Threading.Tasks.Task.Run(CheckForUpdates).ConfigureAwait(false)) {
                        _canUpdate = true;
                        Application.Current?.Dispatcher.Invoke(() => {
                            _window = new SdkUpdateWindow(this);
                            // Clearing _window on closing lets the next check open a fresh window
                            // instead of activating a closed one.
                            _window.Closing += (object? s, System.ComponentModel.CancelEventArgs e) => _window = null;
                            _window.Show();
                        });
                    }
                    else if (!p) {
                        _ = MessageBox.Show(Helper.GetString("update_no_update"), Helper.GetStringEx("androidctrlui", "sdk_update"), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }, (bool p) => !IsDownloading);

        public ICommand IDownload => _iDownload ??= new UICommandSemiAsync(async (p) => {
            // A token source is reused until it is cancelled or absent. After a cancel, the next
            // download gets a fresh source, since a cancelled source cannot be reset.
            if (_cts?.IsCancellationRequested ?? true) {
                _cts = new CancellationTokenSource();
            }
            // The window is closed on the UI thread only when the download reports success; on
            // failure or cancel it stays open.
            if (await DownloadUpdate(_cts.Token).ConfigureAwait(false)) {
                Application.Current?.Dispatcher.Invoke(CloseUpdateWindow);
            }
        }, (p) => _canUpdate && !IsDownloading);

        public ICommand IOpenLink => _iOpenLink ??= new UICommand((object? p) => {
            AndroidCtrl.ProcessModels.General.OpenInBrowser("https://developer.android.com/studio/releases/platform-tools");
        });

        /// <summary>
        /// Downloads the archive into the cache (SdkUpdater checks its SHA-1), stops adb and the
        /// fastboot monitor, which hold the files, unpacks the archive's platform-tools folder into
        /// the parent of FeaturePath and starts what ran before again. False on failure or cancel.
        /// </summary>
        private async Task<bool> DownloadUpdate(CancellationToken cancellationToken)
        {
            bool ok = false;
            PropertyChanged += ProgressEventHandler;
            TaskbarInfo.Dispatcher.Invoke(SetTaskbarState);
            try {
                if (await DownloadAsync(Settings.Instance.Cache, cancellationToken).ConfigureAwait(false)) {
                    string archive = Path.Combine(Settings.Instance.Cache, Filename!);
                    bool adbStarted = ADB.IsStarted;
                    bool fastbootMonitor = Fastboot.Monitor.IsStarted;
                    if (fastbootMonitor) {
                        _ = Fastboot.Monitor.Close();
                    }
                    ADB.Stop();
                    try {
                        ZipFile.ExtractToDirectory(archive, Directory.GetParent(Path.GetFullPath(FeaturePath))!.FullName, true);
                        File.Delete(archive);
                    }
                    finally {
                        if (adbStarted) {
                            _ = ADB.Start();
                        }
                        if (ADB.IsStarted && !ADB.Monitor.IsStarted) {
                            _ = ADB.Monitor.Start();
                        }
                        if (fastbootMonitor) {
                            _ = Fastboot.Monitor.Start();
                        }
                    }
                    ok = CheckLocalFeature();
                }
            }
            catch (Exception e) when (e is WebException or IOException or InvalidDataException or UnauthorizedAccessException) {
                _ = MessageBox.Show(e.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally {
                PropertyChanged -= ProgressEventHandler;
                TaskbarInfo.Dispatcher.Invoke(ResetTaskbarState);
            }
            return ok;
        }

        private void ProgressEventHandler(object? sender, PropertyChangedEventArgs e)
        {
                if(e.PropertyName == nameof(Progress)) {
                    _ = TaskbarInfo.Dispatcher.Invoke(() => TaskbarInfo.ProgressValue = Progress / 100.0);
                }
        }

        private void SetTaskbarState()
        {
            TaskbarInfo.ProgressState = TaskbarItemProgressState.Normal;
        }

        private void CloseUpdateWindow()
        {
            _window?.Close();
        }

        private void ResetTaskbarState()
        {
            TaskbarInfo.ProgressValue = 0.0;
            TaskbarInfo.ProgressState = TaskbarItemProgressState.None;
        }
    }
}
