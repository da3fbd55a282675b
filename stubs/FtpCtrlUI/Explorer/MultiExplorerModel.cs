/*
 * Stand-in for the outside FtpCtrlUI library: the FTP explorer with one tab per open server
 * connection. The server manager opens connections here; each tab has its own FtpCtrl client,
 * registered in FtpManager under a unique id and removed when the tab closes. Copy handlers and the
 * delete and properties hooks set by the host apply to every tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using FtpCtrl;
using FtpCtrl.Config;
using FtpCtrl.Tools;
using SharedUI.Base;
using SharedUI.Explorer;
using SharedUI.Explorer.Base;
using SharedUI.SoldeVik;
using FtpExplorer = FtpCtrlUI.Explorer.Models.Explorer;

namespace FtpCtrlUI.Explorer
{
    public sealed class MultiExplorerModel : INotify, IDisposable
    {
        private readonly bool _syncTreeView;
        private readonly List<CopyHandler> _copyHandler = new();
        private FtpExplorer _selectedExplorer;
        private ICommand _iClose;
        private bool _disposed;

        /// <param name="syncTreeView">Whether the folder tree of each tab follows the shown folder.</param>
        public MultiExplorerModel(bool syncTreeView)
        {
            _syncTreeView = syncTreeView;
        }

        /// <summary>One explorer per open connection.</summary>
        public ObservableCollection<FtpExplorer> Explorers { get; } = new();

        /// <summary>The shown tab.</summary>
        public FtpExplorer SelectedExplorer
        {
            get => _selectedExplorer;
            set { if (_selectedExplorer != value) { _selectedExplorer = value; OnPropertyChanged(); } }
        }

        /// <summary>Called when the user deletes items.</summary>
        public DeleteWindow WindowDelete { get; set; }

        /// <summary>Called for "Properties".</summary>
        public PropertiesWindow WindowProperties { get; set; }

        /// <summary>Closes the tab given as parameter.</summary>
        public ICommand IClose => _iClose ??= new UICommand<FtpExplorer>(Close);

        /// <summary>
        /// Registers a copy handler on every tab, present and future (see <see cref="ExplorerBase{TTreeView,TTreeItem,TListView,TListItem,TInfoBar}.RegisterCopyHandler"/>).
        /// </summary>
        public void RegisterCopyHandler(string sender, Type dataType, CopyWindow action)
        {
            _copyHandler.RemoveAll(h => h.Sender == sender);
            _copyHandler.Add(new CopyHandler(sender, dataType, action));
            foreach (FtpExplorer explorer in Explorers)
                explorer.RegisterCopyHandler(sender, dataType, action);
        }

        /// <summary>
        /// Connects to a stored server and opens a tab for it; must be called on the UI thread.
        /// </summary>
        /// <exception cref="Exception">The connection or login failed.</exception>
        public async Task OpenAsync(ServerConfig server)
        {
            IFtpClient client = FtpManager.Register(server.Name);
            try
            {
                client.Host = server.Host;
                client.SetCredentials(server.Username, ToolBox.SecureStringConverter(server.Password));
                client.KeepAlive = server.KeepAlive;
                await Task.Run(client.Connect);
            }
            catch
            {
                FtpManager.Remove(client.ID);
                throw;
            }

            var explorer = new FtpExplorer(this, client, server.Name) { SyncTreeView = _syncTreeView };
            foreach (CopyHandler h in _copyHandler)
                explorer.RegisterCopyHandler(h.Sender, h.DataType, h.Action);
            Explorers.Add(explorer);
            SelectedExplorer = explorer;
        }

        private void Close(FtpExplorer explorer)
        {
            if (explorer != null && Explorers.Remove(explorer))
            {
                explorer.Dispose();
                FtpManager.Remove(explorer.ID);
                if (SelectedExplorer == null && Explorers.Count > 0)
                    SelectedExplorer = Explorers[0];
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                foreach (FtpExplorer explorer in new List<FtpExplorer>(Explorers))
                    Close(explorer);
            }
        }
    }
}
