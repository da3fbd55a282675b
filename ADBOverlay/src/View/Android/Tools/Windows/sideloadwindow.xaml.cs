/*
 * Sets up a sideload window for one device. It builds the SideloadModel in the constructor and
 * disposes it on Closed, after the window has closed, rather than on Closing.
 */
using AndroidCtrl;
using AndroidCtrl.Internal;
using AndroidCtrlUI.Sideload;
using System.Windows;

namespace ADBOverlay.View.Android.Tools.Windows
{
    public partial class SideloadWindow : SharedUI.XControls.GlassWindow
    {
        public SideloadWindow(IDeviceInfo device)
        {
            if (device == null)
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));

            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Title += " - " + device.Serial;

            var vm = new SideloadModel(false, device);

            this.Closed += (s, e) => {
                vm?.Dispose();
            };

            this.DataContext = vm;
        }
    }
}
