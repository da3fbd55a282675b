/*
 * Opens a remote desktop view for one device. It builds RemoteDesktopModel on Loaded, disposes it
 * when closing starts and appends the serial to the XAML title.
 */
using AndroidCtrl;
using AndroidCtrlUI.RemoteDesktop;
using System.Windows;
using SharedUI.Tools;

namespace ADBOverlay.View.Android.Actions
{
    public partial class RemoteDesktopWindow : SharedUI.XControls.GlassWindow
    {
        public RemoteDesktopWindow(IDeviceInfo device)
        {
            if (device == null)
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));

            this.Loaded += (s, e) => {

                // Built in Loaded, so a window that is constructed but never shown creates no
                // model.
                var vm = new RemoteDesktopModel(device);

                this.Closing += (s1, e1) => {
                    vm?.Dispose();
                };

                this.DataContext = vm;
            };

            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Title += $" - {device.Serial}";
        }
    }
}
