/*
 * Opens the FTP server manager. On a fresh configuration, the constructor first seeds an expanded
 * group holding one server entry and saves the config. It then passes the shared explorer model to
 * a ServerManagerModel whose callback closes this window.
 */
using System.Windows;
using ADBOverlay.Internal;
using FtpCtrl.Config;
using FtpCtrlUI;
using FtpCtrlUI.Explorer;
using FtpCtrlUI.ServerManager;
using SharedUI.XControls;

namespace ADBOverlay.View.FTP
{
    /// <summary>
    /// Interaction logic for ServerManagerWindow.xaml
    /// </summary>
    public partial class ServerManagerWindow : GlassWindow
    {
        public ServerManagerWindow(MultiExplorerModel fsVM)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;

            if (ConfigManager.Instance.IsFreshConfig)
            {
                // A null group skips all seeding, and the group is disposed after use.
                using (GroupConfig developers = ConfigManager.Instance.CreateGroup(0, "Developer"))
                {
                    if (developers != null)
                    {
                        developers.Expanded = true;
                        // Update stores the Expanded flag before the server is created under the
                        // group's ID.
                        ConfigManager.Instance.Update(developers);

                        using (ServerConfig update = ConfigManager.Instance.CreateServer(developers.ID, "ADB-Overlay (Update)"))
                        {
                            if (update != null)
                            {
                                // The host comes from the main/update-host setting, with a fixed
                                // fallback when that setting is unset.
                                update.Host = Settings.Instance.Get("main", "update-host") ?? "updates.example";
                                update.Username = "ADB-Overlay";
                                // The existing SecureString is disposed before it is replaced.
                                update.Password?.Dispose();
                                update.Password = FtpCtrl.Tools.ToolBox.SecureStringConverter("YOUR_PASSWORD");
                                update.KeepAlive = true;
                                ConfigManager.Instance.Update(update);
                                // Save runs only when the server entry was created.
                                ConfigManager.Instance.Save();
                            }
                        }
                    }
                }
            }

            this.DataContext = new ServerManagerModel(fsVM, (s1, e1) => { this.Close(); });
        }
    }
}
