/*
 * Shows a copy or move dialog for FTP entries on one server. The constructor checks its arguments,
 * sets a Copy model as DataContext once the window has loaded, and disposes that model when the
 * window starts closing. The model receives the close handler, so raising it closes the window.
 */
using System;
using System.Windows;
using ADBOverlay.Internal;
using FtpCtrlUI;
using FtpCtrlUI.Explorer;
using FtpCtrlUI.Explorer.Actions.Models;
using SharedUI.Tools;
using SharedUI.XControls;

namespace ADBOverlay.View.FTP.Actions
{
    /// <summary>
    /// Interaction logic for CopyWindow.xaml
    /// </summary>
    public sealed partial class CopyWindow : GlassWindow
    {
        public CopyWindow(string server, string sender, string receiver, string destDirName, string[] data, bool moveElements, EventHandler onClose)
        {
            if (string.IsNullOrEmpty(server))
                throw ExFactory.ArgumentNullOrEmpty(nameof(server), typeof(string));
            if (string.IsNullOrEmpty(receiver))
                throw ExFactory.ArgumentNullOrEmpty(nameof(receiver), typeof(string));
            if (string.IsNullOrEmpty(destDirName))
                throw ExFactory.ArgumentNullOrEmpty(nameof(destDirName), typeof(string));
            if (data == null)
                throw ExFactory.ArgumentNull(nameof(data), typeof(string[]));
            // Delegates are immutable, so this builds a new combined delegate in the local
            // variable only, and that delegate is what the model receives. A null handler stays
            // null.
            if (onClose != null)
                onClose += OnClose;

            this.Loaded += (s, e)
                => this.DataContext = new Copy(server, sender, receiver, destDirName, data, moveElements, onClose);
            this.Closing += (s1, e1) => (this.DataContext as IDisposable)?.Dispose();

            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            // The first part of the title comes from the ftpctrlui resources, using the move or
            // the copy key.
            this.Title = $"{Helper.GetStringEx("ftpctrlui", moveElements ? "general_move" : "general_copy")} - ({server})";
        }

        private void OnClose(object sender, EventArgs e)
        {
            Dispatcher.Invoke(()=> this.Close());
        }
    }
}
