/*
 * Shows the properties of a device directory, file or mount point. On the first Loaded it checks
 * the element's type, appends its name or root directory to the title and builds a Properties view
 * model with a close callback. Any other element type throws from inside the Loaded handler, not
 * from the constructor.
 */
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Explorer.Actions.Models;
using SharedUI.Tools;
using SharedUI.XControls;
using System;
using System.Windows;

namespace ADBOverlay.View.Android.Actions
{
    public sealed partial class PropertiesWindow : GlassWindow
    {
        public PropertiesWindow(object element, EventHandler onClose)
        {
            if (onClose != null)
            {
                onClose += this.OnClose;
            }

            RoutedEventHandler? onLoaded = null;
            onLoaded = (s, e) =>
            {
                switch (element)
                {
                    case ADirectoryInfo dirInfo:
                        {
                            this.Title += " " + dirInfo.Name;
                            // The model always gets a callback: the caller's handler chained with
                            // OnClose, or OnClose alone when the caller passed null.
                            this.DataContext = new Properties(dirInfo, onClose ?? this.OnClose);
                        }
                        break;
                    case AFileInfo fileInfo:
                        {
                            this.Title += " " + fileInfo.Name;
                            this.DataContext = new Properties(fileInfo, onClose ?? this.OnClose);
                        }
                        break;
                    case AMountPointInfo mpInfo:
                        {
                            this.Title += " " + mpInfo.RootDirectory;
                            this.DataContext = new Properties(mpInfo, onClose ?? this.OnClose);
                        }
                        break;
                    default:
                        throw ExFactory.Argument(nameof(element), $"The provided object is no {typeof(ADirectoryInfo)}, {typeof(AFileInfo)} or {typeof(AMountPointInfo)}.");
                }

                // The handler removes itself, so a second Loaded neither appends the name twice
                // nor builds a second model. onLoaded is declared first so the lambda can refer to
                // itself.
                this.Loaded -= onLoaded;
            };
            this.Loaded += onLoaded;

            InitializeComponent();

            this.Owner = System.Windows.Application.Current.MainWindow;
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
