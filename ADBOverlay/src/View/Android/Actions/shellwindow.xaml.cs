/*
 * Opens a shell session window for one device. The ShellModel is created on Loaded and disposed
 * when closing starts, and the title from XAML is left unchanged.
 */
using AndroidCtrl;
using AndroidCtrlUI.Shell;
using System.Windows;
using SharedUI.Tools;

namespace ADBOverlay.View.Android.Actions
{
    public partial class ShellWindow : SharedUI.XControls.GlassWindow
    {
        public ShellWindow(IDeviceInfo device)
        {
            // A null device throws before any window setup.
            if (device == null)
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));

            this.Loaded += (s, e) => {
                var vm = new ShellModel(device);

                this.Closing += (s1, e1) => {
                    vm?.Dispose();
                };

                this.DataContext = vm;
            };

            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
        }
    }
}
