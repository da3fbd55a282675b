/*
 * Shows an APK installer window for one device, titled with its serial and bound to an
 * InstallerModel seeded with the stored last directory. Closing the window saves that directory
 * back and disposes the model.
 */
using AndroidCtrl;
using AndroidCtrlUI.Apk;
using ADBOverlay.Internal;
using SharedUI.Tools;
using SharedUI.XControls;

namespace ADBOverlay.View.Android.Tools.Windows
{
    /// <summary>
    /// Logique d'interaction pour ApkInstallerWindow.xaml
    /// </summary>
    public partial class ApkInstallerWindow : GlassWindow
    {
        // ************************** Public Methods *************************** //

        public ApkInstallerWindow(IDeviceInfo device)
        {
            // A null device throws before InitializeComponent, so no window is built.
            if (device == null)
            {
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
            }

            InitializeComponent();
            Owner = System.Windows.Application.Current.MainWindow;

            Title = $"{Title} - {device.Serial}";

            var vm = new InstallerModel(device)
            {
                LastDirectory = Settings.Instance.LastDirectory,
            };

            // The directory is read from the model before Dispose, while the model is still live.
            Closing += (s, e) =>
            {
                Settings.Instance.LastDirectory = vm.LastDirectory;
                vm?.Dispose();
            };

            DataContext = vm;
        }
    }
}
