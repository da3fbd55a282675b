/*
 * Stands in for the outside AndroidCtrlUI library. Copies or moves items, chosen by sender and
 * receiver: "local" -> "android" pushes PC files to the device, "android" -> "local" pulls device
 * items to the PC, "android" -> "android" copies on one device, or from one device to another when a
 * destination device is given. The transfer starts at once; a move deletes each source after it was
 * copied. With scanMedia, new and deleted media files are announced on their device.
 */
using System;
using System.IO;
using System.Threading;
using AndroidCtrl;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.IO;
using AndroidCtrlUI.Internal;

namespace AndroidCtrlUI.Explorer.Actions.Models
{
    public sealed class Copy : ActionModel
    {
        private readonly IADBClient _src;
        private readonly IADBClient _dst;
        private readonly string _sender;
        private readonly string _receiver;
        private readonly bool _move;

        /// <param name="srcDevice">The device read from, or written to when <paramref name="sender"/> is "local".</param>
        /// <param name="destDevice">The other device of a device-to-device copy, else null.</param>
        public Copy(IDeviceInfo srcDevice, string sender, IDeviceInfo destDevice, string receiver, string destDirName, string[] data, bool moveElements, bool scanMedia, EventHandler onClose)
            : base(onClose)
        {
            _src = Clients.Get(srcDevice);
            _dst = destDevice != null ? Clients.Get(destDevice) : null;
            _sender = sender;
            _receiver = receiver;
            _move = moveElements;
            Destination = destDirName;
            Data = data;

            if (scanMedia)
            {
                ScanClients.Add(_src);
                if (_dst != null)
                    ScanClients.Add(_dst);
            }

            _ = RunAsync(Run);
        }

        /// <summary>Gets the items to copy.</summary>
        public string[] Data { get; }

        /// <summary>Gets the destination folder.</summary>
        public string Destination { get; }

        /// <summary>Gets whether the items are moved.</summary>
        public bool IsMove => _move;

        private bool Run(CancellationToken token)
        {
            bool ok = true;
            foreach (string path in Data)
            {
                if (token.IsCancellationRequested)
                    return false;
                if (string.IsNullOrEmpty(path))
                    continue;

                if (_sender == "local")
                    ok &= Push(path, token);
                else if (_receiver == "local")
                    ok &= Pull(path, token);
                else if (_dst != null)
                    ok &= CopyToDevice(path, token);
                else
                    ok &= CopyOnDevice(path, token);
            }
            return ok && !token.IsCancellationRequested;
        }

        private bool Push(string local, CancellationToken token)
        {
            string target = UPath.Combine(Destination, Path.GetFileName(local.TrimEnd('\\', '/')));
            if (Directory.Exists(local))
            {
                if (!_src.Device.IO.DirectoryInfo(target).PushFrom(new DirectoryInfo(local), OnTransfer, token))
                    return false;
                if (_move)
                    Directory.Delete(local, true);
                return true;
            }
            if (!File.Exists(local) || !_src.Device.IO.FileInfo(target).PushFrom(new FileInfo(local), OnTransfer, token))
                return false;
            if (_move)
                File.Delete(local);
            return true;
        }

        private bool Pull(string remote, CancellationToken token)
        {
            AFileSystemInfo info = Clients.Resolve(_src, remote);
            if (!info.Exists)
                return false;

            string target = Path.Combine(Destination, UPath.NormalizePath(info.Name));
            bool ok = info is ADirectoryInfo dir
                ? dir.PullTo(new DirectoryInfo(target), OnTransfer, token)
                : ((AFileInfo)info).PullTo(new FileInfo(target), OnTransfer, token);
            return ok && (!_move || info.Delete(true, OnTransfer));
        }

        private bool CopyOnDevice(string remote, CancellationToken token)
        {
            AFileSystemInfo info = Clients.Resolve(_src, remote);
            if (!info.Exists)
                return false;

            string target = UPath.Combine(Destination, info.Name);
            return _move ? info.MoveTo(target, OnTransfer, token) : info.CopyTo(target, OnTransfer, token);
        }

        private bool CopyToDevice(string remote, CancellationToken token)
        {
            AFileSystemInfo info = Clients.Resolve(_src, remote);
            if (!info.Exists)
                return false;

            string target = UPath.Combine(Destination, info.Name);
            bool ok = info is ADirectoryInfo dir
                ? dir.CopyTo(_dst, new ADirectoryInfo(_dst, target), OnTransfer, token)
                : ((AFileInfo)info).CopyTo(_dst, new AFileInfo(_dst, target), OnTransfer, token);
            return ok && (!_move || info.Delete(true, OnTransfer));
        }
    }
}
