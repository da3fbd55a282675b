/*
 * Stands in for the outside AndroidCtrlUI library. One device item to pack into an archive, or one
 * archive to unpack, with the outcome once the tar job has handled it.
 */
using AndroidCtrl.ADB.Device.IO;
using SharedUI.Base;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
    public sealed class TarItem : INotify
    {
        private bool? _result;

        public TarItem(string path, bool isDirectory)
        {
            Path = path;
            IsDirectory = isDirectory;
        }

        /// <summary>Gets the device path.</summary>
        public string Path { get; }

        /// <summary>Gets the last part of the path.</summary>
        public string Name => UPath.GetName(Path);

        /// <summary>Gets whether the item is a folder.</summary>
        public bool IsDirectory { get; }

        /// <summary>Gets the outcome: null until handled, then true on success.</summary>
        public bool? Result
        {
            get => _result;
            internal set { _result = value; OnPropertyChanged(); }
        }
    }
}
