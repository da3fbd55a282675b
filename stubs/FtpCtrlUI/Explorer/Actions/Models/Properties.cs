/*
 * Stand-in for the outside FtpCtrlUI library: shows a remote folder's or file's details and saves
 * a new name (a move in the same folder) and new permissions (SITE CHMOD, octal such as 755). On
 * save IsSaved is set and onClose is raised with this object as sender; cancel raises it unsaved.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Input;
using FtpCtrl.IO;
using SharedUI.Base;
using SharedUI.SoldeVik;

namespace FtpCtrlUI.Explorer.Actions.Models
{
    public sealed class Properties : INotify
    {
        private readonly FFileSystemInfo _info;
        private readonly EventHandler _onClose;
        private readonly string _permissions = string.Empty;
        private string _name;
        private ICommand _iSave;
        private ICommand _iCancel;

        public Properties(FDirectoryInfo directory, EventHandler onClose) : this((FFileSystemInfo)directory, onClose)
        {
        }

        public Properties(FFileInfo file, EventHandler onClose) : this((FFileSystemInfo)file, onClose)
        {
        }

        private Properties(FFileSystemInfo info, EventHandler onClose)
        {
            _info = info;
            _onClose = onClose;
            _name = info.Name;
            try
            {
                info.Refresh();
                Size = (info as FFileInfo)?.Length ?? 0;
                LastWriteTime = info.LastWriteTime;
                _permissions = info.Permissions > 0 ? info.Permissions.ToString("000", System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            }
            catch (Exception e) when (UIHelper.IsFtpError(e))
            {
                UIHelper.ShowError(e.Message);
            }
            Permissions = _permissions;
        }

        /// <summary>Name, editable.</summary>
        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(); }
        }

        public string FullName => _info.FullName;

        public bool IsDirectory => _info is FDirectoryInfo;

        /// <summary>"Directory" or the file's extension.</summary>
        public string Type => IsDirectory ? "Directory" : System.IO.Path.GetExtension(_info.Name);

        public long Size { get; }

        public DateTime LastWriteTime { get; }

        /// <summary>Permissions in octal (e.g. 755), editable; empty when the server tells none.</summary>
        public string Permissions { get; set; }

        /// <summary>Whether the changes were saved.</summary>
        public bool IsSaved { get; private set; }

        public ICommand ISave => _iSave ??= new UICommand(p =>
        {
            if (string.IsNullOrWhiteSpace(Name) || Name.Contains('/') || Name is "." or ".."
                || (Permissions?.Length > 0 && !Regex.IsMatch(Permissions, "^[0-7]{3,4}$")))
            {
                UIHelper.ShowError(UIHelper.GetString("error_properties_input"));
                return;
            }
            try
            {
                if (Permissions?.Length > 0 && Permissions != _permissions)
                    _info.SetPermissions(int.Parse(Permissions, System.Globalization.CultureInfo.InvariantCulture));
                if (Name != _info.Name)
                    _info.MoveTo(_info.Parent.FullName + Name);
            }
            catch (Exception e) when (UIHelper.IsFtpError(e))
            {
                UIHelper.ShowError(e.Message);
                return;
            }
            IsSaved = true;
            _onClose?.Invoke(this, EventArgs.Empty);
        });

        public ICommand ICancel => _iCancel ??= new UICommand(p => _onClose?.Invoke(this, EventArgs.Empty));
    }
}
