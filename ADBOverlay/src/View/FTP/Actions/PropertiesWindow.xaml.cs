/*
 * Shows the properties of one FTP directory or file. The model is built in a Loaded handler that
 * detaches itself after its first run, so a later Loaded event creates no second model. The
 * element's name is appended to the title.
 */
using SharedUI.XControls;
using System;
using System.Windows;
using FtpCtrl.IO;
using FtpCtrl.Tools;
using FtpCtrl;
using FtpCtrlUI;
using FtpCtrlUI.Explorer;
using FtpCtrlUI.Explorer.Actions.Models;
using SharedUI.Tools;

namespace ADBOverlay.View.FTP.Actions
{
    /// <summary>
    /// Interaction logic for PropertiesWindow.xaml
    /// </summary>
    public partial class PropertiesWindow : GlassWindow
    {
        public PropertiesWindow(object element, EventHandler onClose)
        {
            if (onClose != null)
                onClose += OnClose;

            // The handler is declared as null first so that the lambda can refer to itself when
            // unsubscribing.
            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                if (element is FDirectoryInfo dir)
                {
                    this.Title = $"{base.Title} {dir.Name}";
                    // When the caller gives no handler, OnClose alone is passed so that the model
                    // can still close the window.
                    this.DataContext = new Properties(dir, onClose ?? OnClose);
                }
                else if (element is FFileInfo file)
                {
                    this.Title = $"{base.Title} {file.Name}";
                    this.DataContext = new Properties(file, onClose ?? OnClose);
                }
                else throw ExFactory.Argument(nameof(element),
                    $"The provided object is no {typeof(FDirectoryInfo)} or {typeof(FFileInfo)}.");
                // An element of any other type throws before this line runs, so the handler stays
                // attached.
                this.Loaded -= loaded;
            };
            this.Loaded += loaded;

            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }

        private void OnClose(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs Close on the window's thread, so this handler works from any
            // thread.
            Dispatcher.Invoke(() => this.Close());
        }
    }
}
