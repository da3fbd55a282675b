/*
 * Hosts a copy or move between paths on one device or between two devices. The constructor checks
 * its arguments, sets the owner and title, and waits until Loaded to build the Copy view model.
 * The model is disposed when closing starts. It receives the caller's onClose chained with this
 * window's OnClose, so when the model raises it, the window closes too.
 */
using AndroidCtrl;
using ADBOverlay.Internal;
using AndroidCtrlUI.Explorer.Actions.Models;
using System;
using System.Windows;
using SharedUI.Tools;

namespace ADBOverlay.View.Android.Actions
{
    public partial class CopyWindow : SharedUI.XControls.GlassWindow
    {
        /// <summary>
        /// Same-device overload: it passes null as destDevice, which also drops the arrow and
        /// second serial from the title.
        /// </summary>
        public CopyWindow(
            IDeviceInfo device, string sender, string receiver,
            string destDirName, string[] data, bool moveElements,
            bool scanMedia, EventHandler onClose) : this(device, sender, null, receiver, destDirName, data, moveElements, scanMedia, onClose)
        { }

        public CopyWindow(
            IDeviceInfo srcDevice, string sender,
            IDeviceInfo? destDevice, string receiver,
            string destDirName, string[] data,
            bool moveElements,
            bool scanMedia, EventHandler onClose)
        {
            // sender is not checked and may be null. srcDevice, receiver, destDirName and data
            // must be set.
            if (srcDevice == null)
                throw ExFactory.ArgumentNull(nameof(srcDevice), typeof(IDeviceInfo));
            else if (string.IsNullOrEmpty(receiver))
                throw ExFactory.ArgumentNullOrEmpty(nameof(receiver), typeof(string));
            else if (string.IsNullOrEmpty(destDirName))
                throw ExFactory.ArgumentNullOrEmpty(nameof(destDirName), typeof(string));
            else if (data == null)
                throw ExFactory.ArgumentNull(nameof(data), typeof(string[]));

            // OnClose is chained on only when the caller supplies a handler. If the caller passes
            // null, the model gets no close callback at all.
            if (onClose != null)
                onClose += this.OnClose;

            this.Loaded += (s, e) => {
                var vm = new Copy(srcDevice, sender, destDevice, receiver, destDirName, data, moveElements, scanMedia, onClose);

                this.Closing += (s1, e1) => {
                    vm?.Dispose();
                };

                this.DataContext = vm;
            };

            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Title = $"{Helper.GetStringEx("androidctrlui", moveElements ? "general_move" : "general_copy")} - ({srcDevice.Serial}{(destDevice != null ? " -> " + destDevice.Serial : string.Empty)})";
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
