/*
 * Shows the progress of deleting a list of device paths. The arguments are checked, the Delete
 * view model is created on Loaded and disposed on Closing, and the caller's onClose, chained with
 * OnClose, lets the model close this window.
 */
using AndroidCtrl;
using ADBOverlay.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using AndroidCtrlUI.Properties;
using SharedUI.Tools;

namespace ADBOverlay.View.Android.Actions
{
    public sealed partial class DeleteWindow : SharedUI.XControls.GlassWindow
    {
        public DeleteWindow(IDeviceInfo device, IList<string> todelete, bool scanMedia, EventHandler onClose)
        {
            if (device == null)
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
            else if (todelete == null)
                throw ExFactory.ArgumentNull(nameof(todelete), typeof(IList<string>));

            if (onClose != null)
                onClose += this.OnClose;

            this.Loaded += (s, e) => {
                var vm = new Delete(device, todelete, scanMedia, onClose);

                this.Closing += (s1, e1) => {
                    vm?.Dispose();
                };

                this.DataContext = vm;
            };

            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
            // Appends the serial to the title set in XAML instead of replacing it.
            this.Title += $" - ({device.Serial})";
        }

        private void OnClose(object sender, EventArgs e)
        {
            // Dispatcher.Invoke lets the handler be raised from any thread while Close still runs
            // on the window's UI thread.
            this.Dispatcher.Invoke(delegate
            {
                this.Close();
            });
        }
    }
}
