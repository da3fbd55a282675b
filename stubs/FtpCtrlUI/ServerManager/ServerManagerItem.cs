/*
 * Stand-in for the outside FtpCtrlUI library: one node of the server manager's tree, a stored group
 * (with its groups and servers) or a stored server. A group's expansion is written back to the store.
 */
using System.Collections.ObjectModel;
using FtpCtrl.Config;
using SharedUI.Base;

namespace FtpCtrlUI.ServerManager
{
    public sealed class ServerManagerItem : INotify
    {
        private bool _isSelected;

        internal ServerManagerItem(ConfigEntry entry, ServerManagerItem parent)
        {
            Entry = entry;
            Parent = parent;
        }

        internal ConfigEntry Entry { get; }

        internal ServerManagerItem Parent { get; }

        public bool IsGroup => Entry is GroupConfig;

        public string Name => Entry.Name;

        public ObservableCollection<ServerManagerItem> Children { get; } = new();

        public bool IsExpanded
        {
            get => (Entry as GroupConfig)?.Expanded ?? false;
            set
            {
                if (Entry is GroupConfig group && group.Expanded != value)
                {
                    group.Expanded = value;
                    ConfigManager.Instance.Update(group);
                    OnPropertyChanged();
                }
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; OnPropertyChanged(); }
        }

        internal void NotifyName() => OnPropertyChanged(nameof(Name));
    }
}
