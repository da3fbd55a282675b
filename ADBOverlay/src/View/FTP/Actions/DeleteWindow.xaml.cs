/*
 * Shows a delete dialog for a list of FTP paths on one server. Arguments are checked, a Delete
 * model becomes the DataContext on load, and that model is disposed when the window starts
 * closing.
 */
using SharedUI.Tools;
using SharedUI.XControls;
using System;
using System.Collections.Generic;
using System.Windows;
using FtpCtrl;
using FtpCtrlUI;
using FtpCtrlUI.Explorer;
using FtpCtrlUI.Explorer.Actions.Models;

namespace ADBOverlay.View.FTP.Actions
{
    /// <summary>
    /// Interaction logic for DeleteWindow.xaml
    /// </summary>
    public sealed partial class DeleteWindow : GlassWindow
    {
        public DeleteWindow(string server, IList<string> todelete, EventHandler onClose)
        {
            if (string.IsNullOrEmpty(server))
                throw ExFactory.ArgumentNullOrEmpty(nameof(server), typeof(string));
            if (todelete == null)
                throw ExFactory.ArgumentNull(nameof(todelete), typeof(IList<string>));
            // The combined delegate handed to Delete also closes this window. When onClose is
            // null, nothing is added.
            if (onClose != null)
                onClose += OnClose;

            this.Loaded += (s1, e1) => this.DataContext = new Delete(server, todelete, onClose);
            this.Closing += (s1, e1) => (this.DataContext as IDisposable)?.Dispose();

            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            // base.Title holds the title set by InitializeComponent, so the server name is
            // appended to it.
            this.Title = $"{base.Title} - ({server})";
        }

        private void OnClose(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() => this.Close());
        }
    }
}
