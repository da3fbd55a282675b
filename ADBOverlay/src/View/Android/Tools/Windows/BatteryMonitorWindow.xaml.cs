/*
 * Shows a live battery monitor for one device. The MonitorModel is bound, started once the window
 * is set up, and disposed after the window has closed.
 */
using AndroidCtrl;
using AndroidCtrlUI.Battery;
using SharedUI.Tools;
using SharedUI.XControls;

namespace ADBOverlay.View.Android.Tools.Windows
{
    /// <summary>
    /// Logique d'interaction pour BatteryMonitorWindow.xaml
    /// </summary>
    public partial class BatteryMonitorWindow : GlassWindow
    {
        // ************************** Public Methods *************************** //

        public BatteryMonitorWindow(IDeviceInfo device)
        {
            if (device == null)
            {
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
            }

            InitializeComponent();
            Owner = System.Windows.Application.Current.MainWindow;

            Title = $"{Title} - {device.Serial}";

            var vm = new MonitorModel(device);
            // Disposal waits for Closed rather than Closing, so the model stays alive through any
            // Closing handlers.
            Closed += (s, e) =>
            {
                vm?.Dispose();
            };

            DataContext = vm;

            // Called last, after DataContext is set, so the bound view receives updates from the
            // start.
            vm.Start();
        }
    }
}
