/*
 * Stand-in for the outside FtpCtrlUI library: the server manager. Shows the stored groups and
 * servers as a tree; adds, edits and removes them through FtpCtrl's ConfigManager (each change is
 * saved); connects the selected server in the FTP explorer, which adds a tab, and then raises onClose.
 * The password comes from the view's PasswordBox, given as command parameter, and is kept when left
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FtpCtrl.Config;
using FtpCtrlUI.Explorer;
using SharedUI.Base;
using SharedUI.SoldeVik;

namespace FtpCtrlUI.ServerManager
{
    public sealed class ServerManagerModel : INotify
    {
        private readonly MultiExplorerModel _explorer;
        private readonly EventHandler _onClose;
        private ServerManagerItem _selectedItem;
        private string _name, _host, _username;
        private bool _keepAlive, _isConnecting;
        private ICommand _iAddGroup, _iAddServer, _iRemove, _iSave, _iConnect, _iClose, _iSelect;

        public ServerManagerModel(MultiExplorerModel explorer, EventHandler onClose)
        {
            _explorer = explorer;
            _onClose = onClose;
            ConfigManager config = ConfigManager.Instance;
            var nodes = new Dictionary<int, ServerManagerItem>();
            IList<GroupConfig> groups = config.GetGroups();
            // Groups are added once their parent is in, so nested groups find their parent node.
            for (bool added = true; added;)
            {
                added = false;
                foreach (GroupConfig group in groups.Where(g => !nodes.ContainsKey(g.ID) && (g.ParentID == 0 || nodes.ContainsKey(g.ParentID))).ToList())
                {
                    nodes[group.ID] = Add(group);
                    added = true;
                }
            }
            foreach (ServerConfig server in config.GetServers())
                Add(server);

            ServerManagerItem Add(ConfigEntry entry)
            {
                nodes.TryGetValue(entry.ParentID, out ServerManagerItem parent);
                var item = new ServerManagerItem(entry, parent);
                (parent?.Children ?? Items).Add(item);
                return item;
            }
        }

        /// <summary>The root groups and servers.</summary>
        public ObservableCollection<ServerManagerItem> Items { get; } = new();

        /// <summary>The node being edited; the view sets it from the tree.</summary>
        public ServerManagerItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                _name = value?.Entry.Name;
                var server = value?.Entry as ServerConfig;
                _host = server?.Host;
                _username = server?.Username;
                _keepAlive = server?.KeepAlive ?? false;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsServer));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Host));
                OnPropertyChanged(nameof(Username));
                OnPropertyChanged(nameof(KeepAlive));
            }
        }

        /// <summary>Takes the tree's selection (TreeView.SelectedItemChanged).</summary>
        public ICommand ISelect => _iSelect ??= new UICommand<RoutedPropertyChangedEventArgs<object>>(p => SelectedItem = p?.NewValue as ServerManagerItem);

        public bool IsServer => SelectedItem?.Entry is ServerConfig;

        public string Name { get => _name; set { _name = value; OnPropertyChanged(); } }

        /// <summary>Host name, optionally followed by ":port".</summary>
        public string Host { get => _host; set { _host = value; OnPropertyChanged(); } }

        public string Username { get => _username; set { _username = value; OnPropertyChanged(); } }

        public bool KeepAlive { get => _keepAlive; set { _keepAlive = value; OnPropertyChanged(); } }

        public bool IsConnecting { get => _isConnecting; private set { _isConnecting = value; OnPropertyChanged(); } }

        public ICommand IAddGroup => _iAddGroup ??= new UICommand(p =>
            AddNode(ConfigManager.Instance.CreateGroup(ParentGroup?.Entry.ID ?? 0, UIHelper.GetString("servermanager_new_group"))));

        public ICommand IAddServer => _iAddServer ??= new UICommand(p =>
            AddNode(ConfigManager.Instance.CreateServer(ParentGroup?.Entry.ID ?? 0, UIHelper.GetString("servermanager_new_server"))));

        /// <summary>Removes the selected server, or group with all inside.</summary>
        public ICommand IRemove => _iRemove ??= new UICommand(p =>
        {
            ServerManagerItem item = SelectedItem;
            if (ConfigManager.Instance.Remove(item.Entry.ID))
            {
                (item.Parent?.Children ?? Items).Remove(item);
                ConfigManager.Instance.Save();
                SelectedItem = null;
            }
        }, p => SelectedItem != null);

        /// <summary>Writes the edited fields back; the parameter is the view's PasswordBox.</summary>
        public ICommand ISave => _iSave ??= new UICommand(p => Save(p as PasswordBox), p => SelectedItem != null && !string.IsNullOrWhiteSpace(Name));

        /// <summary>Saves, then connects the selected server in the FTP explorer and closes.</summary>
        public ICommand IConnect => _iConnect ??= new UICommandSemiAsync(async p =>
        {
            Save(p as PasswordBox);
            IsConnecting = true;
            try
            {
                await _explorer.OpenAsync((ServerConfig)SelectedItem.Entry);
                _onClose?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e) when (UIHelper.IsFtpError(e) || e is ArgumentException)
            {
                UIHelper.ShowError(e.Message);
            }
            finally
            {
                IsConnecting = false;
            }
        }, p => IsServer && !IsConnecting && !string.IsNullOrWhiteSpace(Host));

        /// <summary>Saves the store (tree expansion) and closes.</summary>
        public ICommand IClose => _iClose ??= new UICommand(p =>
        {
            ConfigManager.Instance.Save();
            _onClose?.Invoke(this, EventArgs.Empty);
        });

        /// <summary>The group that receives new entries: the selected group, or the selected server's group.</summary>
        private ServerManagerItem ParentGroup => SelectedItem == null ? null : SelectedItem.IsGroup ? SelectedItem : SelectedItem.Parent;

        private void AddNode(ConfigEntry entry)
        {
            if (entry == null)
                return;
            ServerManagerItem parent = ParentGroup;
            var item = new ServerManagerItem(entry, parent);
            (parent?.Children ?? Items).Add(item);
            if (parent != null)
                parent.IsExpanded = true;
            ConfigManager.Instance.Save();
            item.IsSelected = true;
            SelectedItem = item;
        }

        private void Save(PasswordBox password)
        {
            ServerManagerItem item = SelectedItem;
            if (item == null || string.IsNullOrWhiteSpace(Name))
                return;
            item.Entry.Name = Name;
            if (item.Entry is ServerConfig server)
            {
                server.Host = Host?.Trim();
                server.Username = Username;
                server.KeepAlive = KeepAlive;
                SecureString secure = password?.SecurePassword;
                if (secure?.Length > 0)
                {
                    server.Password?.Dispose();
                    server.Password = secure;
                    password.Clear();
                }
                else
                {
                    secure?.Dispose();
                }
                ConfigManager.Instance.Update(server);
            }
            else
            {
                ConfigManager.Instance.Update((GroupConfig)item.Entry);
            }
            ConfigManager.Instance.Save();
            item.NotifyName();
        }
    }
}
