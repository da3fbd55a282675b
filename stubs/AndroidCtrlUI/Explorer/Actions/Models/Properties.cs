/*
 * Stands in for the outside AndroidCtrlUI library. Shows and edits the properties of a device folder
 * or file (name, permissions, owner and group, sizes, times) or of a mount point (source, format,
 * options, space; read-write or read-only). Save writes the changes through AndroidCtrl (rename,
 * chmod, chown, remount), sets IsSaved when all of them succeeded and raises onClose with this object
 * as sender; Cancel raises it unsaved.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AndroidCtrl.ADB.Device.IO;
using SharedUI.Base;
using SharedUI.SoldeVik;
using Res = AndroidCtrlUI.Properties.Resources;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
    public sealed class Properties : INotify
    {
        private string _name;
        private string _permission;
        private string _owner;
        private string _group;
        private bool _readWrite;
        private long _size;
        private string _status;
        private ICommand _iSave;
        private ICommand _iCancel;

        private readonly AFileSystemInfo _fi;
        private readonly AMountPointInfo _mi;
        private readonly EventHandler _onClose;

        public Properties(ADirectoryInfo directoryInfo, EventHandler onClose) : this((AFileSystemInfo)directoryInfo, onClose)
        {
            // A folder's size is summed up on the device (du), which can take a while.
            Task.Run(() => Size = directoryInfo.Size);
        }

        public Properties(AFileInfo fileInfo, EventHandler onClose) : this((AFileSystemInfo)fileInfo, onClose)
        {
            _size = fileInfo.Size;
        }

        public Properties(AMountPointInfo mountPointInfo, EventHandler onClose)
        {
            _mi = mountPointInfo;
            _onClose = onClose;
            _name = mountPointInfo.RootDirectory;
            _readWrite = mountPointInfo.IsReadWrite;
            _size = mountPointInfo.TotalSize;
        }

        private Properties(AFileSystemInfo info, EventHandler onClose)
        {
            _fi = info;
            _onClose = onClose;
            _name = info.Name;
            _permission = info.Permission?.Length == 10 ? info.Permission[1..] : info.Permission;
            _owner = info.Owner;
            _group = info.Group;
            _size = -1;
        }

        /// <summary>Gets whether the last save wrote every change.</summary>
        public bool IsSaved { get; private set; }

        public bool IsMountPoint => _mi != null;

        public bool IsDirectory => _fi is ADirectoryInfo;

        /// <summary>Gets or sets the name (a folder or file is renamed on save).</summary>
        public string Name
        {
            get => _name;
            set { if (_name != value) { _name = value; OnPropertyChanged(); } }
        }

        public string FullName => _fi?.FullName ?? _mi.RootDirectory;

        public string Type => _fi?.Type ?? _mi.MountFormat;

        public string SymbolicPath => _fi?.SymbolicPath;

        /// <summary>Gets the size in bytes (-1 while a folder's size is read).</summary>
        public long Size
        {
            get => _size;
            private set { _size = value; OnPropertyChanged(); }
        }

        /// <summary>Gets or sets the permissions as "rwxr-xr-x" or octal digits.</summary>
        public string Permission
        {
            get => _permission;
            set { if (_permission != value) { _permission = value; OnPropertyChanged(); } }
        }

        public string Owner
        {
            get => _owner;
            set { if (_owner != value) { _owner = value; OnPropertyChanged(); } }
        }

        public string Group
        {
            get => _group;
            set { if (_group != value) { _group = value; OnPropertyChanged(); } }
        }

        public DateTime LastWriteTime => _fi?.LastWriteTime ?? default;

        public DateTime LastAccessTime => _fi?.LastAccessTime ?? default;

        public DateTime ChangeTime => _fi?.ChangeTime ?? default;

        public string Source => _mi?.Source;

        public string Options => _mi == null ? null : string.Join(",", _mi.Options);

        public long TotalFreeSpace => _mi?.TotalFreeSpace ?? 0;

        public long TotalUsedSize => _mi?.TotalUsedSize ?? 0;

        public int Usage => _mi?.Usage ?? 0;

        /// <summary>Gets or sets whether the mount point is mounted read-write (remounted on save).</summary>
        public bool ReadWrite
        {
            get => _readWrite;
            set { if (_readWrite != value) { _readWrite = value; OnPropertyChanged(); } }
        }

        public string Status
        {
            get => _status;
            private set { if (_status != value) { _status = value; OnPropertyChanged(); } }
        }

        public ICommand ISave => _iSave ??= new UICommandSemiAsync(async p =>
        {
            IsSaved = await Task.Run(Save).ConfigureAwait(true);
            if (IsSaved)
                _onClose?.Invoke(this, EventArgs.Empty);
            else
                Status = Res.GetString("properties_save_fail");
        });

        public ICommand ICancel => _iCancel ??= new UICommand(p => _onClose?.Invoke(this, EventArgs.Empty));

        private bool Save()
        {
            if (_mi != null)
                return _readWrite == _mi.IsReadWrite || _mi.Remount(_readWrite ? AMountAccess.ReadWrite : AMountAccess.ReadOnly);

            bool ok = true;
            string permission = _fi.Permission?.Length == 10 ? _fi.Permission[1..] : _fi.Permission;
            if (!string.IsNullOrEmpty(_permission) && _permission != permission)
                ok &= _fi.Chmod(_permission);

            if ((_owner != _fi.Owner || _group != _fi.Group) && !(string.IsNullOrEmpty(_owner) && string.IsNullOrEmpty(_group)))
                ok &= _fi is ADirectoryInfo dir ? dir.Chown(_owner, _group, false) : ((AFileInfo)_fi).Chown(_owner, _group);

            if (!string.IsNullOrEmpty(_name) && _name != _fi.Name)
                ok &= _fi.Rename(_name);

            return ok;
        }
    }
}
