/*
 * Stands in for the outside AndroidCtrlUI library. Packs device items into one tar archive (beside
 * them, with the chosen name and compression) or unpacks tar archives (each into a folder named
 * after it), through AndroidCtrl's BusyBox tar. With scanMedia, the new archive or the unpacked
 * files are announced to the media scanner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Input;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.BusyBox;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Internal;
using SharedUI.SoldeVik;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
    /// <summary>
    /// Packs the items with BusyBox tar (a single item from its path, several as a name list in the
    /// first item's folder) or unpacks each archive with a compression picked from its extension,
    /// storing every item's Result. IStart runs Pack or Unpack, chosen by Compress, through
    /// RunAsync and is disabled while a run is going; with scanMedia, successful results are handed
    /// to the device's media scanner.
    /// </summary>
    public sealed class Tar : ActionModel
    {
        private string _archiveName;
        private CompressionTar _compression = CompressionTar.GZIP;
        private ICommand _iStart;

        private readonly IADBClient _client;
        private readonly bool _scanMedia;

        public Tar(IDeviceInfo device, IList<TarItem> items, bool compress, bool scanMedia, EventHandler onClose) : base(onClose)
        {
            _client = Clients.Get(device);
            _scanMedia = scanMedia;
            Items = items;
            Compress = compress;
            _archiveName = items.Count == 1 ? items[0].Name : UPath.GetName(UPath.GetDirectory(items[0].Path));
        }

        public IList<TarItem> Items { get; }

        /// <summary>Gets whether the items are packed (true) or unpacked.</summary>
        public bool Compress { get; }

        /// <summary>Gets or sets the archive name without ".tar" and the compression's extension.</summary>
        public string ArchiveName
        {
            get => _archiveName;
            set { if (_archiveName != value) { _archiveName = value; OnPropertyChanged(); } }
        }

        public CompressionTar Compression
        {
            get => _compression;
            set { if (_compression != value) { _compression = value; OnPropertyChanged(); } }
        }

        public IEnumerable<CompressionTar> Compressions => Enum.GetValues<CompressionTar>();

        public ICommand IStart => _iStart ??= new UICommandSemiAsync(p => RunAsync(Compress ? Pack : Unpack), p => !IsRunning);

        private bool Pack(CancellationToken token)
        {
            AndroidCtrl.ADB.Device.BusyBox.Tar tar = _client.Device.BusyBox.Tar;
            string directory = UPath.GetDirectory(Items[0].Path);
            bool ok;

            if (Items.Count == 1)
            {
                ok = Items[0].IsDirectory
                    ? tar.CreateFromDirectory(Items[0].Path, Compression, ArchiveName, token)
                    : tar.CreateFromFile(Items[0].Path, Compression, ArchiveName, token);
            }
            else
            {
                ok = tar.CreateFromDirectoryList(directory, Items.Select(i => i.Name).ToList(), Compression, ArchiveName, token);
            }

            foreach (TarItem item in Items)
                item.Result = ok;

            if (ok && _scanMedia)
            {
                string ext = Compression switch { CompressionTar.BZIP2 => ".bz2", CompressionTar.GZIP => ".gz", CompressionTar.LZMA => ".lz", CompressionTar.XZ => ".xz", _ => string.Empty };
                _client.Device.IO.MediaScanner.ScanFile(UPath.Combine(directory, ArchiveName + ".tar" + ext), MediaScanMode.Media);
            }
            return ok;
        }

        private bool Unpack(CancellationToken token)
        {
            bool ok = true;
            foreach (TarItem item in Items)
            {
                if (token.IsCancellationRequested)
                    return false;

                string name = item.Name;
                CompressionTar compression =
                    Regex.IsMatch(name, @"\.(tar\.gz|tgz)$", RegexOptions.IgnoreCase) ? CompressionTar.GZIP :
                    Regex.IsMatch(name, @"\.tar\.bz2$", RegexOptions.IgnoreCase) ? CompressionTar.BZIP2 :
                    Regex.IsMatch(name, @"\.tar\.xz$", RegexOptions.IgnoreCase) ? CompressionTar.XZ :
                    Regex.IsMatch(name, @"\.tar\.lz$", RegexOptions.IgnoreCase) ? CompressionTar.LZMA : CompressionTar.TAR;

                item.Result = _client.Device.BusyBox.Tar.Extract(item.Path, compression, token);
                ok &= item.Result == true;

                if (item.Result == true && _scanMedia)
                    _client.Device.IO.MediaScanner.ScanDirectory(UPath.GetDirectory(item.Path), MediaScanMode.Media, token);
            }
            return ok;
        }
    }
}
