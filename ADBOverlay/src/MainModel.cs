/*
 * Backs the main window. It creates the configuration, the app and SDK update models and the local
 * explorer, registers how drops from Android devices and FTP servers open a copy window, and
 * restores language, start page and auto-check flags from settings. One remote view, Android or
 * FTP, is shown at a time through RemoteView. Views are built on first use and then kept. Menu
 * commands arrive as strings. Dispose writes the settings back, disposes every owned object and
 * clears the cache directory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ADBOverlay.Internal;
using ADBOverlay.Tools;
using ADBOverlay.View.About;
using ADBOverlay.View.Android;
using ADBOverlay.View.FTP;
using ADBOverlay.View.Update;
using AndroidCtrl;
using FtpCtrl;
using FtpCtrl.Config;
using FtpCtrl.Contracts;
using FtpCtrl.Tools;
using SharedUI.Base;
using SharedUI.Explorer;
using SharedUI.Explorer.Local;
using SharedUI.Explorer.Local.Models;
using SharedUI.SoldeVik;

namespace ADBOverlay {
    /// <summary>
    /// The main view model (DataContext).
    /// </summary>
    public sealed class MainModel: INotify, IDisposable {
        readonly AboutView _aboutView = new AboutView();

        /// <summary>
        /// Both flags are read from settings in the constructor and written back only in Dispose,
        /// so toggling them does not save immediately.
        /// </summary>
        bool _autoUpdatecheck;
        bool _autoSdkUpdatecheck;
        bool _disposed;

        bool _showAbout;
        string? _lang;

        string? _remoteViewID;
        /// <summary>
        /// Each view is created at most once and kept after switching away, so its state survives a
        /// switch back.
        /// </summary>
        FTPView? _ftpView;
        AndroidView? _androidView;

        ContentControl? _remoteView;

        UpdateModel? _update;

        ICommand? _iCloseAbout;

        ICommand? _iManageMenu;
        ICommand? _iAutoUpdateCheck;
        ICommand? _iAutoSdkUpdateCheck;
        ICommand? _iCheckUpdate;
        ICommand? _iCheckSdkUpdate;

        ICommand? _iManageView;

        internal MainModel() : base()
        {
            // This must run before anything reads Settings.Instance, so every model created below
            // sees the loaded configuration.
            ConfigManager.Create(ToolBox.SecureStringConverter("ADB-Overlay"), ToolBox.SecureStringConverter("FtpCtrl"));

            _update = new UpdateModel();
            SdkUpdater = new SdkUpdateModel(Path.Combine(Helper.BasePath, "platform-tools"));
            LocalExplorer = new ExplorerModel();
            // The key names the drag source. The handler acts only when the dropped data has the
            // registered type, so a DeviceInfo opens the Android copy window and any other payload
            // is ignored.
            LocalExplorer!.RegisterCopyHandler("android", typeof(DeviceInfo),
                (view, data, sender, receiver, dest, dropList, moveElements) => {
                    if (data is DeviceInfo info) {
                        new View.Android.Actions.CopyWindow(info, sender, receiver, dest, dropList, moveElements, true, null).Show();
                    }
                }
            );
            // For FTP the payload is a string fingerprint, which is passed on to the FTP copy
            // window.
            LocalExplorer!.RegisterCopyHandler("ftp", typeof(string),
                (view, data, sender, receiver, dest, dropList, moveElements) => {
                    if (data is string fingerprint) {
                        new View.FTP.Actions.CopyWindow(fingerprint, sender, receiver, dest, dropList, moveElements, null).Show();
                    }
                }
            );

            _lang = Settings.Instance.Get("main", "language");
            // Only a stored value equal to "true", ignoring case, turns the flag on; a missing
            // value or anything else, such as "1", leaves it off.
            _autoUpdatecheck = string.Compare(Settings.Instance.Get("main", "auto-update-check"), "true", StringComparison.OrdinalIgnoreCase) == 0;
            _autoSdkUpdatecheck = string.Compare(Settings.Instance.Get("main", "auto-sdk-update-check"), "true", StringComparison.OrdinalIgnoreCase) == 0;
            if (_autoUpdatecheck) {
                _update.ICheck.Execute(true);
            }
            // Passing true marks the check as automatic, so the SDK updater checks at most once
            // per calendar day and shows no message when nothing is new.
            if (_autoSdkUpdatecheck) {
                SdkUpdater.ICheck.Execute(true);
            }
            // Only de-DE and en-GB are applied. Any other or missing value shows the UI in en-GB,
            // while _lang still keeps what was stored.
            Language.Set(_lang is "de-DE" or "en-GB" ? _lang : "en-GB");
            // Only "ftp" selects the FTP view; a missing or unknown start page falls back to
            // Android, and only the chosen view is built now.
            if (Settings.Instance.Get("main", "startpage") == "ftp") {
                _remoteViewID = "ftp";
                _remoteView = _ftpView = new FTPView(this);
            }
            else {
                _remoteViewID = "android";
                _remoteView = _androidView = new AndroidView(this);
            }
        }

        public AboutView About => _aboutView;

        /// <summary>
        /// Guarded by _disposed, so a second call does nothing; MainWindow reaches it from its
        /// Closing handler.
        /// </summary>
        public void Dispose()
        {
            if(!_disposed) {
                _disposed=true;

                // Settings are written and saved before any owned object is disposed, so language,
                // start page and flags persist even if a later disposal throws.
                Settings.Instance.Set("main", "language", CurrentLanguage);
                Settings.Instance.Set("main", "startpage", RemoteViewID);
                Settings.Instance.Set("main", "auto-update-check", AutoUpdateCheck.ToString(CultureInfo.InvariantCulture));
                Settings.Instance.Set("main", "auto-sdk-update-check", AutoSdkUpdateCheck.ToString(CultureInfo.InvariantCulture));
                Settings.Instance.Save();
                if (LocalExplorer != null) {
                    LocalExplorer.Dispose();
                    LocalExplorer = null;
                }
                if (_androidView != null) {
                    _androidView.Dispose();
                    _androidView = null;
                }
                if (_ftpView != null) {
                    _ftpView.Dispose();
                    _ftpView = null;
                }
                if (SdkUpdater != null) {
                    SdkUpdater.Dispose();
                    SdkUpdater = null;
                }
                if (_update != null) {
                    _update.Dispose();
                    _update = null;
                }

                // The cache is removed recursively on every shutdown. A directory that vanished
                // meanwhile or a locked file is ignored so shutdown carries on.
                if (Directory.Exists(Settings.Instance.Cache)) {
                    try {
                        Directory.Delete(Settings.Instance.Cache, true);
                    }
                    catch (DirectoryNotFoundException) {
                    }
                    catch (IOException) {
                    }
                }
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged only on a real change, so the toggle command updates
        /// bound check marks.
        /// </summary>
        public bool AutoUpdateCheck {
            get => _autoUpdatecheck;
            set {
                if (_autoUpdatecheck != value) {
                    _autoUpdatecheck = value;
                    OnPropertyChanged(nameof(AutoUpdateCheck));
                }
            }
        }

        public bool AutoSdkUpdateCheck {
            get => _autoSdkUpdatecheck;
            set {
                if (_autoSdkUpdatecheck != value) {
                    _autoSdkUpdatecheck = value;
                    OnPropertyChanged(nameof(AutoSdkUpdateCheck));
                }
            }
        }

        public string? CurrentLanguage {
            get => _lang;
            private set {
                if (_lang != value) {
                    _lang = value;
                    OnPropertyChanged(nameof(CurrentLanguage));
                }
            }
        }

        public ExplorerModel? LocalExplorer { get; private set; }

        public string? RemoteViewID {
            get => _remoteViewID;
            private set {
                if (_remoteViewID != value) {
                    _remoteViewID = value;
                    OnPropertyChanged(nameof(RemoteViewID));
                }
            }
        }

        public ContentControl? RemoteView {
            get => _remoteView;
            private set {
                if (_remoteView != value) {
                    _remoteView = value;
                    OnPropertyChanged(nameof(RemoteView));
                }
            }
        }

        public SdkUpdateModel? SdkUpdater { get; private set; }

        public bool ShowAbout {
            get => _showAbout;
            private set {
                if (_showAbout != value) {
                    _showAbout = value;
                    OnPropertyChanged(nameof(ShowAbout));
                }
            }
        }

        /// <summary>
        /// Marking the click handled stops the mouse event from bubbling further up past the about
        /// overlay.
        /// </summary>
        public ICommand ICloseAbout => _iCloseAbout ??= new UICommand<System.Windows.Input.MouseButtonEventArgs>((MouseButtonEventArgs p) => { ShowAbout = false; p.Handled = true; });

        public ICommand IManageMenu => _iManageMenu ??= new UICommand<string?>(ManageMenu);

        /// <summary>
        /// Empty or unknown menu keys are ignored.
        /// </summary>
        private void ManageMenu(string? p)
        {
            if (!string.IsNullOrEmpty(p)) {
                switch (p) {
                    case "about":
                        ShowAbout = true;
                        break;
                    // With ShutdownMode.OnMainWindowClose set by MainWindow, closing the main
                    // window ends the application and triggers Dispose through its Closing
                    // handler.
                    case "close":
                        if(Application.Current is { } app) {
                            app.MainWindow.Close();
                        }
                        break;
                    case "lang.de":
                        CurrentLanguage = "de-DE";
                        Language.Set("de-DE");
                        break;
                    case "lang.en":
                        CurrentLanguage = "en-GB";
                        Language.Set("en-GB");
                        break;
                }
            }
        }

        public ICommand IAutoUpdateCheck => _iAutoUpdateCheck ??= new UICommand((object? p) => { AutoUpdateCheck = !AutoUpdateCheck; });

        public ICommand IAutoSdkUpdateCheck => _iAutoSdkUpdateCheck ??= new UICommand((object? p) => { AutoSdkUpdateCheck = !AutoSdkUpdateCheck; });

        public ICommand ICheckUpdate => _iCheckUpdate ??= new UICommand((object? p) => _update!.ICheck.Execute(false), (object? _) => !_update!.IsDownloading);

        /// <summary>
        /// Passing false runs the SDK check even if one already ran today and reports when no
        /// update exists; the command is disabled while a download runs.
        /// </summary>
        public ICommand ICheckSdkUpdate => _iCheckSdkUpdate ??= new UICommand((object? p) => SdkUpdater!.ICheck.Execute(false), (object? _) => !SdkUpdater!.IsDownloading);

        /// <summary>
        /// Switching back to a view reuses the instance created earlier; keys other than android or
        /// ftp leave the current view unchanged.
        /// </summary>
        public ICommand IManageView => _iManageView ??= new UICommand<string?>((string? p) => {
            //If p is not null or empty activate the desired view.
            if (!string.IsNullOrEmpty(p)) {
                switch (p) {
                    case "android":
                        RemoteViewID = p;
                        RemoteView = _androidView ??= new AndroidView(this);
                        break;
                    case "ftp":
                        RemoteViewID = p;
                        RemoteView = _ftpView ??= new FTPView(this);
                        break;
                }
            }
        });
    }
}
