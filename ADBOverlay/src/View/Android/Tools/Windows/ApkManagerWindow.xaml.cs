/*
 * Shows an APK manager window for one device, titled with its serial and bound to a ManagerModel
 * that is disposed as soon as the window starts closing.
 */
using AndroidCtrl;
using AndroidCtrlUI.Apk;
using SharedUI.Tools;
using SharedUI.XControls;

namespace ADBOverlay.View.Android.Tools.Windows
{
    /// <summary>
    /// Logique d'interaction pour ApkManagerWindow.xaml
    /// </summary>
    public partial class ApkManagerWindow : GlassWindow
    {
        // ************************** Public Methods *************************** //

        public ApkManagerWindow(IDeviceInfo device)
        {
            // A null device throws before any UI is created.
            if (device == null)
            {
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
            }

            InitializeComponent();
            // Owned by the main window, so it stays above it and closes with it.
            Owner = System.Windows.Application.Current.MainWindow;

            Title = $"{Title} - {device.Serial}";

            var vm = new ManagerModel(device);
            Closing += (s, e) =>
            {
                vm?.Dispose();
            };

            DataContext = vm;
        }
    }
}
