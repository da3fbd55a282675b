/*
 * Hosts the main view model and allows only a single running instance through a named system
 * mutex. The first instance takes the mutex, hooks logging for unhandled exceptions, builds
 * MainModel and applies the saved window placement once loaded. On closing it stores placement,
 * releases the mutex and disposes the model. A second instance shows a warning and shuts down
 * without building the UI.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using ADBOverlay.Internal;
using ADBOverlay.View.Android;
using ADBOverlay.View.FTP;
using SharedUI.XControls;

namespace ADBOverlay {
    /// <summary>
    /// The main view and view model (DataContext).
    /// </summary>
    public partial class MainWindow: GlassWindow, IDisposable {
        /// <summary>
        /// Stays null when another instance already runs, so the dispose path must tolerate it.
        /// </summary>
        private readonly MainModel? _vm;

        /// <summary>
        /// The mutex is created unowned. Ownership is taken only by the zero-timeout WaitOne in the
        /// constructor, which returns at once instead of blocking when another process holds it.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0052:Nicht gelesene private Member entfernen", Justification = "There is no need to store the reference after initialization on MutexSecurity.")]
        [SuppressMessage("CodeQuality", "IDE0044:Schreibgeschützten Modifizierer hinzufügen", Justification = "Creating the Mutex for Unique access threat safe.")]
        private readonly Mutex _lock = new(false, "ADB-Overlay SingleInstance");

        /// <summary>
        /// Initializes a new instance of the MainWindow class.
        /// </summary>
        public MainWindow()
            : base()
        {
            //If there is no mutex already, start or shutdown.
            if (_lock.WaitOne(TimeSpan.Zero, true)) {
                //[Fundamental, MainWindowConstruction]
                AppDomain.CurrentDomain.UnhandledException += ExceptionHandler;
                //[Fundamental]
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                InitializeComponent();
                //config manager has to be created before this instance to provide values for different usage points.
                _vm = new MainModel();
                //Handle this event a last time, in this event MainModel.Dispose() will be called that calls Settings.Instance.Save().
                Closing += (s, e) => {
                    // The mutex is released here on the UI thread that acquired it, since
                    // ReleaseMutex must be called by the owning thread. Dispose afterwards saves
                    // the model settings as well.
                    Settings.Instance.SetCurrentWindowPosition();
                    Settings.Instance.SetCurrentBackground();
                    Settings.Instance.Save();
                    _lock.ReleaseMutex();
                    Dispose();
                };
                //Do needed things and set datacontext on loaded. For UI customizing has the instance to be constructed already.
                Loaded += (s, e) => {
                    // DataContext is set only after the window and background are aligned, so
                    // bindings attach to an already placed window.
                    Settings.Instance.AlignWindow();
                    Settings.Instance.AlignBackground();
                    DataContext = _vm;
                };

                Title += " v." + Assembly.GetExecutingAssembly().GetName().Version;
                return;
            }

            //There is already a running instance, activate/show it? That was the behaviour of SingleFileStandalone, not usable.
            _ = MessageBox.Show("There is already a running instance of the ADB-Overlay, please close it before you start a new one. If you haven't a taskbar icon, check the running processes.", "ADB-Overlay",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            // Disposing here closes only this process's mutex handle. Ownership was never taken,
            // so nothing is released.
            Dispose();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Handles destructor, here to make visual studio happy.
        /// </summary>
        ~MainWindow()
        {
            Dispose(false);
        }

        /// <summary>
        /// Relase the ressources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose common.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path does work; the finalizer passes false and touches no managed
            // objects.
            if (disposing) {
                _vm?.Dispose();
                _lock.Dispose();
            }
        }

        private void ExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so ToString supplies the type, message and stack
            // trace for the log entry labelled unhandled.
            Helper.WriteLog(e.ExceptionObject.ToString(), "unhandled");
        }

        private void ExceptionHandler(object sender, FirstChanceExceptionEventArgs e)
        {
            Helper.WriteLog(e.Exception.ToString(), "firstchance");
        }
    }
}
