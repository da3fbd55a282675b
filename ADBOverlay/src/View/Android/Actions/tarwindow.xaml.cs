/*
 * Runs packing or unpacking of device items. compress picks the title text and is passed to the
 * Tar view model. The model is created on Loaded, disposed on Closing and given the caller's
 * onClose chained with OnClose, so it can close this window.
 */
using AndroidCtrl;
using ADBOverlay.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;
using AndroidCtrlUI.Properties;
using SharedUI.Tools;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ADBOverlay.View.Android.Actions
{
    public sealed partial class TarWindow : SharedUI.XControls.GlassWindow
    {
        public TarWindow(IDeviceInfo device, IList<TarItem> elements, bool compress, bool scanMedia, EventHandler onClose)
        {
            if (device == null)
                throw ExFactory.ArgumentNull(nameof(device), typeof(IDeviceInfo));
            else if (elements == null)
                throw ExFactory.ArgumentNull(nameof(elements), typeof(IList<TarItem>));

            if (onClose != null)
                onClose += this.OnClose;

            this.Loaded += (s, e) => {
                var vm = new Tar(device, elements, compress, scanMedia, onClose);

                this.Closing += (s1, e1) => {
                    vm?.Dispose();
                };

                this.DataContext = vm;
            };

            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
            // Replaces the XAML title with the tar title text and " - (serial)" when compress is
            // true, or with the untar text otherwise.
            this.Title = $"{Helper.GetStringEx("androidctrlui", compress ? "explorer_tar_title" : "explorer_untar_title")} - ({device.Serial})";
        }

        private void OnClose(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(delegate
            {
                this.Close();
            });
        }
    }
}
