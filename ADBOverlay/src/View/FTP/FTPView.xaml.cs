/*
 * Hosts the FTP file browser: the constructor builds a multi-explorer model and wires its delete,
 * properties and copy windows so that each one refreshes an explorer only when that explorer is
 * still showing the affected folder. The view is its own data context, which exposes the explorer,
 * the main model, the FtpCtrl version and a command that opens at most one server-manager window
 * at a time. Dispose disposes the explorer, closes that window and then destroys the global
 * FtpManager.
 */
using FtpCtrl;
using FtpCtrlUI.Explorer;
using FtpCtrlUI.Explorer.Actions.Models;
using FtpCtrlUI.Explorer.Models;
using SharedUI.Explorer;
using SharedUI.SoldeVik;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ADBOverlay.View.FTP
{
    /// <summary>
    /// Logique d'interaction pour FTPView.xaml
    /// </summary>
    public partial class FTPView : ContentControl, IDisposable
    {
        #region Variables

        /// <summary>
        /// Est-ce que l'objet est supprimé
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Instance de gestion du tunnel et des serveur FTP
        /// </summary>
        private ServerManagerWindow _serverManager;

        /// <summary>
        /// Action pour la gestion des serveurs
        /// </summary>
        private ICommand _iManageMenu;

        #endregion

        /// <summary>
        /// Instancie l'affichage des serveur FTP
        /// </summary>
        public FTPView(MainModel mainModel)
        {
            // MainModel is assigned before InitializeComponent, so it is already set when the XAML
            // loads.
            MainModel = mainModel;
            InitializeComponent();
            Explorer = new MultiExplorerModel(true)
            {
                WindowDelete = new DeleteWindow((view, client, toDelete, refreshPath) =>
                {
                    new Actions.DeleteWindow(client, toDelete, (s, e) =>
                    {
                        // CurrentPath is compared at callback time, so if the user has moved
                        // elsewhere in the meantime, no refresh happens.
                        if (view is Explorer explorerView && explorerView.CurrentPath == refreshPath)
                        {
                            explorerView.Refresh();
                        }
                    }).Show();
                }),
                WindowProperties = new PropertiesWindow((view, item, refreshPath) =>
                {
                    new Actions.PropertiesWindow(item, (s, e) =>
                    {
                        // A refresh happens only if the properties dialog reports a save; a
                        // cancelled dialog leaves the listing untouched.
                        if (s is Properties properties && properties.IsSaved)
                        {
                            if (view is Explorer explorerView && explorerView.CurrentPath == refreshPath)
                            {
                                explorerView.Refresh();
                            }
                        }
                    }).Show();
                }),
            };
            Explorer.RegisterCopyHandler("ftp", typeof(string), new SharedUI.Explorer.CopyWindow((view, data, sender, receiver, dest, dropList, moveElements) =>
            {
                if (view is Explorer explorerView && data is string path)
                {
                    // The path at drop time is kept so that the source folder of a move can also
                    // be refreshed afterwards.
                    string oldLoc = explorerView.CurrentPath;
                    foreach (string p in dropList)
                    {
                        // The self-drop check applies only when the drop comes from this same
                        // explorer, that is, from the same server.
                        if (path == explorerView.ID && !string.IsNullOrEmpty(p))
                        {
                            string[] u = p.Split('/');
                            // This rejects a drop onto the item's own parent folder, for files and
                            // for folders ending in '/'. For example, p "/a/b.txt" with dest "/a/"
                            // splits into ["", "a", "b.txt"], so "/a/" + "b.txt" matches.
                            // Likewise, p "/a/c/" gives ["", "a", "c", ""], so "/a/" + "c" + "/"
                            // matches.
                            if (p == dest + u[u.Length - 1]
                                || p == dest + u[u.Length - 2] + '/')
                            {
                                // A single self-drop cancels the whole drop list, not only the
                                // matching item.
                                return;
                            }
                        }
                    }
                    new Actions.CopyWindow(path, sender, receiver, dest, dropList, moveElements, (s, e) =>
                {
                    // The explorer is refreshed if it shows either the destination or the folder
                    // it showed when the drop began.
                    if (explorerView.CurrentPath == dest || explorerView.CurrentPath == oldLoc)
                    {
                        explorerView.Refresh();
                    }
                }).Show();
                }
            }));
            Explorer.RegisterCopyHandler("local", typeof(string), new SharedUI.Explorer.CopyWindow((view, data, sender, receiver, dest, dropList, moveElements) =>
            {
                if (view is Explorer explorerView)
                {
                    // For local sources, the copy runs against this explorer's ID, and only the
                    // destination folder is refreshed.
                    new Actions.CopyWindow(explorerView.ID, sender, receiver, dest, dropList, moveElements, (s, e) =>
                    {
                        if (explorerView.CurrentPath == dest)
                        {
                            explorerView.Refresh();
                        }
                    }).Show();
                }
            }));
            DataContext = this;
        }

        /// <summary>
        /// Explorateur de fichiers FTP
        /// </summary>
        public MultiExplorerModel Explorer { get; private set; }

        /// <summary>
        /// Instance principale d'ADB-Overlay
        /// </summary>
        public MainModel MainModel { get; private set; }

        /// <summary>
        /// Version de FtpCtrl
        /// </summary>
        public Version Version => FtpManager.Version;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool dispose)
        {
            // The _disposed flag makes teardown run once, and only when called with true.
            if (!_disposed & dispose)
            {
                _disposed = true;
                // The explorer is disposed before FtpManager.Destroy, which comes after the 200 ms
                // pause.
                Explorer?.Dispose();
                _serverManager?.Close();
                _serverManager = null;
                System.Threading.Tasks.Task.Delay(200).Wait();
                FtpManager.Destroy();
            }
        }

        /// <summary>
        /// Action pour la gestion des serveurs
        /// </summary>
        public ICommand IManageMenu => _iManageMenu ?? (_iManageMenu = new UICommand<string>(p =>
        {
            if (!string.IsNullOrEmpty(p) && p == "manager")
            {
                if (_serverManager == null)
                {
                    _serverManager = new ServerManagerWindow(Explorer);
                    // Clearing the field on Closing lets the next "manager" command create a fresh
                    // window.
                    _serverManager.Closing += (s, e) => _serverManager = null;
                    _serverManager.Show();
                }
                else if (_serverManager?.IsLoaded ?? false)
                {
                    // An open window is brought to the front instead of a second one being
                    // created.
                    _serverManager.Activate();
                }
            }
        }));
    }
}
