using AndroidCtrl.ADB.Device.IO;
using AndroidCtrl.Internal;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace AndroidCtrl.ADB.Device.BusyBox
{
    /// <summary>
    /// Information from https://busybox.net/downloads/BusyBox.html#tar
    /// </summary>
    public sealed class Tar
    {
        private readonly IADBClient _adb;

        internal Tar(IADBClient adb)
        {
            _adb = adb;
        }

        /// <summary>
        /// Create an archive from a device path
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="compression">Compression type</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>true on success; false otherwise</returns>
        public bool CreateFromDirectory
            (string remotePath, CompressionTar compression, CancellationToken cancellationToken = default)
        {
            return CreateFromDirectory(remotePath, compression, null, cancellationToken);
        }

        /// <summary>
        /// Create an archive from a device path
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="compression">Compression type</param>
        /// <param name="tarName">Name for tar file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public bool CreateFromDirectory
            (string remotePath, CompressionTar compression, string? tarName, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(remotePath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));

            var dir = _adb.Device.IO.DirectoryInfo(remotePath);
            if (string.IsNullOrEmpty(tarName))
                tarName = dir.Name;

            if (dir.Exists)
            {
                var parent = dir.Parent;
                string? path = parent == null ? UPath.DirectorySeparator : parent.FullName;
                return UnTar(true, UPath.Combine(path, tarName), null, compression,
                    path, UPath.Quote(dir.Name), cancellationToken);
            }
            return false;
        }

        /// <summary>
        /// Create an archive from a device directory with a list of file/directory of this directory
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="paths">List of file/directory of this directory</param>
        /// <param name="compression">Compression type</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>true on success; false otherwise</returns>
        public bool CreateFromDirectoryList
            (string remotePath, IList<string> paths, CompressionTar compression, CancellationToken cancellationToken = default)
        {
            return CreateFromDirectoryList(remotePath, paths, compression, null, cancellationToken);
        }

        /// <summary>
        /// Create an archive from a device directory with a list of file/directory of this directory
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="paths">List of file/directory in this directory</param>
        /// <param name="compression">Compression type</param>
        /// <param name="tarName">Name for tar file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public bool CreateFromDirectoryList
            (string remotePath, IList<string> paths, CompressionTar compression, string? tarName, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(remotePath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));

            if (paths == null || paths.Count == 0)
                throw ExFactory.ArgumentNullOrEmpty(nameof(paths), typeof(IList<string>));

            var dir = _adb.Device.IO.DirectoryInfo(remotePath);
            if (string.IsNullOrEmpty(tarName))
                tarName = dir.Name;

            if (dir.Exists)
            {
                var quoted = new string[paths.Count];
                for (int i = 0; i < paths.Count; i++)
                    quoted[i] = UPath.Quote(paths[i]);

                return UnTar(true, UPath.Combine(dir.FullName, tarName), null, compression,
                    dir.FullName, String.Join(' ', quoted), cancellationToken);
            }

            return false;
        }

        /// <summary>
        /// Create an archive from a file
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="compression">Compression type</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>true on success; false otherwise</returns>
        public bool CreateFromFile
            (string remotePath, CompressionTar compression, CancellationToken cancellationToken = default)
        {
            return CreateFromFile(remotePath, compression, null, cancellationToken);
        }

        /// <summary>
        /// Create an archive from a file
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="compression">Compression type</param>
        /// <param name="tarName">Name for tar file</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public bool CreateFromFile
            (string remotePath, CompressionTar compression, string? tarName, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(remotePath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));

            var file = _adb.Device.IO.FileInfo(remotePath);
            if (string.IsNullOrEmpty(tarName))
                tarName = file.Name;

            return file.Exists && UnTar(true, UPath.Combine(file.DirectoryName, tarName), null, compression,
                    file.DirectoryName, UPath.Quote(file.Name), cancellationToken);
        }

        /// <summary>
        /// Extract an archive to a device path
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="compression">Compression type</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>true on success; false otherwise</returns>
        public bool Extract
            (string remotePath, CompressionTar compression, CancellationToken cancellationToken = default)
        {
            return Extract(remotePath, compression, null, cancellationToken);
        }

        /// <summary>
        /// Extract an archive to a device path
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="compression">Compression type</param>
        /// <param name="extractTo">Destination path</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>true on success; false otherwise</returns>
        public bool Extract
            (string remotePath, CompressionTar compression, string? extractTo,
                CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(remotePath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));

            var file = _adb.Device.IO.FileInfo(remotePath);
            if (file.Exists)
            {
                var dir = extractTo == null ?
                    _adb.Device.IO.DirectoryInfo(UPath.Combine(file.DirectoryName,
                        Regex.Replace(file.Name, @"\.tar(\.(bz2|gz|lz|xz))?$", "", RegexOptions.IgnoreCase))) :
                    _adb.Device.IO.DirectoryInfo(extractTo);
                if (!dir.Exists)
                {
                    dir.Create();
                    dir.Refresh();
                }
                return UnTar(false, file.FullName, null, compression, dir.FullName, null, cancellationToken);
            }

            return false;
        }

        /// <summary>
        /// Extract an archive to a device directory
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="paths">File or directory to extract from this archive</param>
        /// <param name="compression">Compression type</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>true on success; false otherwise</returns>
        public bool ExtractList
            (string remotePath, IList<string> paths, CompressionTar compression, CancellationToken cancellationToken = default)
        {
            return ExtractList(remotePath, paths, compression, null, cancellationToken);
        }

        /// <summary>
        /// Extract an archive to a device directory
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="paths">File or directory to extract from this archive</param>
        /// <param name="compression">Compression type</param>
        /// <param name="extractTo">Destination path</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>true on success; false otherwise</returns>
        public bool ExtractList
            (string remotePath, IList<string> paths, CompressionTar compression, string? extractTo,
                CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(remotePath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));

            if (paths == null || paths.Count == 0)
                throw ExFactory.ArgumentNullOrEmpty(nameof(paths), typeof(IList<string>));

            var file = _adb.Device.IO.FileInfo(remotePath);
            if (file.Exists)
            {
                var dir = extractTo == null ?
                    _adb.Device.IO.DirectoryInfo(UPath.Combine(file.DirectoryName,
                        Regex.Replace(file.Name, @"\.tar(\.(bz2|gz|lz|xz))?$", "", RegexOptions.IgnoreCase))) :
                    _adb.Device.IO.DirectoryInfo(extractTo);
                if (!dir.Exists)
                {
                    dir.Create();
                    dir.Refresh();
                }
                var quoted = new string[paths.Count];
                for (int i = 0; i < paths.Count; i++)
                    quoted[i] = UPath.Quote(paths[i]);

                return UnTar(false, file.FullName, string.Join(' ', quoted), compression, dir.FullName, null, cancellationToken);
            }
            return false;
        }

        /// <summary>
        /// List the device path archive
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="cancellationToken">Optional stoppage signal</param>
        /// <returns>List of device path from this archive</returns>
        public IEnumerable<string> List
            (string remotePath, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(remotePath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
            
            return _adb.Device.IO.FileInfo(remotePath).Exists ?
                _adb.Device.BusyBox.ShellCmd("tar -t -f " + UPath.AdjustFile(remotePath), cancellationToken, -1) : 
                Enumerable.Empty<string>();
        }

        /// <summary>
        /// Output a single device path file from this archive
        /// </summary>
        /// <param name="remotePath">Source device path</param>
        /// <param name="viewFile">Path to file in this archive</param>
        /// <param name="compression">Compression type</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Lines of the file content; empty if the archive or file is not found</returns>
        public IEnumerable<string> ShowFile
            (string remotePath, string viewFile, CompressionTar compression, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(remotePath))
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));

            if (string.IsNullOrEmpty(viewFile))
                throw ExFactory.ArgumentNullOrEmpty(nameof(viewFile), typeof(string));

            var file = _adb.Device.IO.FileInfo(remotePath);
            if (file.Exists)
            {
                var files = List(remotePath, cancellationToken);
                if (files.Any() && files.Contains(viewFile))
                {
                    string zip;
                    switch (compression)
                    {
                        case CompressionTar.BZIP2:
                            zip = "-j ";
                            break;
                        case CompressionTar.GZIP:
                            zip = "-z ";
                            break;
                        case CompressionTar.LZMA:
                            zip = "-a ";
                            break;
                        case CompressionTar.XZ:
                            zip = "-J ";
                            break;
                        default:
                            zip = string.Empty;
                            break;
                    }

                    return _adb.Device.BusyBox.ShellCmd(
                        "tar -x -v " + zip + "-O -f " + UPath.Quote(file.ToString()) + " " + 
                        UPath.Quote(viewFile), cancellationToken, -1).Skip(1);
                }
            }

            return Enumerable.Empty<string>();
        }

        private bool UnTar(bool create, string rPath, string? eArgs, CompressionTar compression, string wPath, 
            string? cArgs, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrEmpty(rPath))
            {
                string zip, ext;
                string action = create ? "-c" : "-x";
                
                switch (compression)
                {
                    case CompressionTar.BZIP2:
                        zip = "-j ";
                        ext = ".bz2";
                        break;
                    case CompressionTar.GZIP:
                        zip = "-z ";
                        ext = ".gz";
                        break;
                    case CompressionTar.LZMA:
                        zip = "-a ";
                        ext = ".lz";
                        break;
                    case CompressionTar.XZ:
                        zip = "-J ";
                        ext = ".xz";
                        break;
                    default:
                        zip = ext = string.Empty;
                        break;
                }

                if (create)
                    rPath += ".tar" + ext;

                if (String.IsNullOrEmpty(eArgs))
                    eArgs = UPath.Quote(rPath);
                else
                    eArgs = UPath.Quote(rPath) + " " + eArgs;
                if (String.IsNullOrEmpty(cArgs))
                    cArgs = UPath.Quote(wPath);
                else
                    cArgs = UPath.Quote(wPath) + " " + cArgs;

                return _adb.Device.BusyBox.ShellCmdHRes("tar " + action + " -v " + zip + "-f "+ eArgs + " -C " +
                    cArgs, cancellationToken, -1) == 0;
            }
            return false;
        }
    }
}
