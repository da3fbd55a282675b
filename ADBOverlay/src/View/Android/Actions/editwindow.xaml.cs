/*
 * Opens a device file in an Edit view model built on Loaded. Unlike the other action windows, it
 * never gives the model a close callback.
 */
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Explorer.Actions.Models;
using SharedUI.Tools;
using SharedUI.XControls;
using System;
using System.Windows;

namespace ADBOverlay.View.Android.Actions
{
    public partial class EditWindow : GlassWindow
    {
        public EditWindow(AFileInfo fileInfo, bool openAs, EventHandler onClose)
        {
            if (fileInfo == null)
                throw ExFactory.ArgumentNull(nameof(fileInfo), typeof(AFileInfo));

            this.Loaded += (s, e) => {
                Edit? vm = new Edit(fileInfo, openAs);

                this.Closing += (s1, e1) => {
                    // The caller is told before the model is disposed, and on every closing
                    // attempt, even one that is later cancelled.
                    onClose?.Invoke(this, EventArgs.Empty);
                    vm?.Dispose();
                };

                this.DataContext = vm;
            };

            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
        }
    }
}
