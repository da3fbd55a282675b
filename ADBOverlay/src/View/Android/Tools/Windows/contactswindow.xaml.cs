/*
 * Shows one device's contacts. Unlike the action windows, the ContactsModel is created in the
 * constructor after InitializeComponent, so it exists before the window loads. It is disposed when
 * closing starts.
 */
using AndroidCtrl;
using AndroidCtrlUI.Contacts;
using SharedUI.Tools;
using SharedUI.XControls;
using System.Windows;

namespace ADBOverlay.View.Android.Tools.Windows
{
    public partial class ContactsWindow : GlassWindow
    {
        public ContactsWindow(IDeviceInfo device)
        {
            if (device == null)
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));

            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Title += " - " + device.Serial;

            ContactsModel? vm = new ContactsModel(device);

            this.Closing += (s, e) =>
            {
                vm?.Dispose();
            };

            this.DataContext = vm;
        }
    }
}
