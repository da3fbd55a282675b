/*
 * Triggers Android media scanner rescans on a device over ADB by broadcasting the
 * MEDIA_SCANNER_SCAN_FILE intent for single file paths. A list of directory prefixes, seeded with
 * fixed defaults and editable at run time, decides in Media mode whether a path may be scanned; in
 * any other mode every path is broadcast. Directory scans walk the remote tree through the
 * client's directory info, handling files first and then recursing into subdirectories, and switch
 * to All mode once the start path matched a prefix. CreateScanList walks the tree the same way but
 * only collects file paths into a caller-supplied list. ScanObject maps one transfer message to
 * the single path it changed.
 */
using AndroidCtrl.Internal;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Device.IO
{
    public sealed class MediaScanner
    {
        #region Constructors
        /// <summary>
        /// Internal, so instances are only created inside the library; the defaults are copied in
        /// before the instance is published, which is why this AddRange needs no lock.
        /// </summary>
        internal MediaScanner(IADBClient adb)
        {
            _adb = adb;
            _directories.AddRange(DEFAULT);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds a prefix for Media-mode matching; a duplicate is silently ignored. Matching later
        /// is a plain ordinal StartsWith, so a prefix without a trailing slash such as "/mnt/ext"
        /// also matches "/mnt/external/a.jpg".
        /// </summary>
        public void AddDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(path), typeof(string));
            }

            lock (_directories)
            {
                if (!_directories.Contains(path))
                {
                    _directories.Add(path);
                }
            }
        }

        public IList<string> CreateScanList(string remoteDirectory, MediaScanMode mode, CancellationToken cancellationToken = default)
        {
            // Starts with a fresh list, so with Media mode and no matching prefix the result is
            // empty.
            return CreateScanList(remoteDirectory, new List<string>(), mode, cancellationToken);
        }

        /// <summary>
        /// Appends to and returns the same list instance it was given. In Media mode only the start
        /// path is checked against the prefixes: "/" yields nothing even though "/sdcard" lies
        /// under it, while "/sdcard/DCIM" matches "/sdcard" and collects the whole subtree.
        /// </summary>
        public IList<string> CreateScanList(string remoteDirectory, IList<string> files, MediaScanMode mode, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(remoteDirectory))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remoteDirectory), typeof(string));
            }

            if (files is null)
            {
                throw ExFactory.ArgumentNull(nameof(files), typeof(IList<string>));
            }

            if (mode == MediaScanMode.Media)
            {
                // are we in media folder?
                foreach (string directory in Directories)
                {
                    // Cancellation here returns whatever was collected so far instead of throwing;
                    // the token is also passed on to the file and directory listings.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (!string.IsNullOrEmpty(directory) && remoteDirectory.StartsWith(directory, StringComparison.Ordinal))
                    {
                        // we are recursively scanning media folder here, we do not have to use the 'media' flag anymore here
                        // if we are already in media folder
                        ADirectoryInfo directoryInfo = _adb.Device.IO.DirectoryInfo(remoteDirectory);
                        foreach (AFileInfo file in directoryInfo.GetFiles(cancellationToken))
                        {
                            files.Add(file.FullName);
                        }

                        foreach (ADirectoryInfo dir in directoryInfo.GetDirectories(cancellationToken))
                        {
                            // Everything below a matched directory is under the same prefix, so
                            // recursing with All avoids rechecking each descendant; the return
                            // value is discarded because the shared list is filled in place.
                            _ = CreateScanList(dir.FullName, files, MediaScanMode.All, cancellationToken);
                        }
                        // Stops after the first matching prefix so a subtree is listed only once
                        // even when prefixes overlap, for example "/sdcard" and an added
                        // "/sdcard/DCIM".
                        break;
                    }
                }

                return files;
            }

            {
                // Any mode other than Media collects every file, and the mode is passed unchanged
                // into each subdirectory.
                ADirectoryInfo directoryInfo = _adb.Device.IO.DirectoryInfo(remoteDirectory);
                foreach (AFileInfo file in directoryInfo.GetFiles(cancellationToken))
                {
                    files.Add(file.FullName);
                }

                foreach (ADirectoryInfo dir in directoryInfo.GetDirectories(cancellationToken))
                {
                    _ = CreateScanList(dir.FullName, files, mode, cancellationToken);
                }

                return files;
            }
        }

        /// <summary>
        /// Same walk as CreateScanList, but each file is broadcast as soon as it is listed.
        /// ScanFile takes no token, so cancellation is seen only by the prefix loop and by whatever
        /// the listing calls do with the token.
        /// </summary>
        public void ScanDirectory(string remotePath, MediaScanMode mode, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(remotePath))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
            }

            if (mode == MediaScanMode.Media)
            {
                // are we in media folder?
                foreach (string directory in Directories)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (!string.IsNullOrEmpty(directory) && remotePath.StartsWith(directory, StringComparison.Ordinal))
                    {
                        // we are recursively scanning media folder here, we do not have to use the 'media' flag anymore here
                        // if we are already in media folder
                        ADirectoryInfo directoryInfo = _adb.Device.IO.DirectoryInfo(remotePath);
                        foreach (AFileInfo file in directoryInfo.GetFiles(cancellationToken))
                        {
                            // All makes ScanFile skip its own prefix check, which this directory
                            // already passed.
                            ScanFile(file.FullName, MediaScanMode.All);
                        }

                        foreach (ADirectoryInfo dir in directoryInfo.GetDirectories(cancellationToken))
                        {
                            // Recursion goes depth first, so a deep tree leads to an equally deep
                            // call stack.
                            ScanDirectory(dir.FullName, MediaScanMode.All, cancellationToken);
                        }
                        break;
                    }
                }

                return;
            }

            {
                ADirectoryInfo directoryInfo = _adb.Device.IO.DirectoryInfo(remotePath);
                // first scan existing files
                foreach (AFileInfo file in directoryInfo.GetFiles(cancellationToken))
                {
                    ScanFile(file.FullName, mode);
                }

                // dig deeper
                foreach (ADirectoryInfo dir in directoryInfo.GetDirectories(cancellationToken))
                {
                    ScanDirectory(dir.FullName, mode, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Throws on a null or empty sequence; Any() and the foreach each enumerate it, so a lazily
        /// built sequence is produced twice.
        /// </summary>
        public void ScanDirectory(IEnumerable<string> remotePaths, MediaScanMode mode, CancellationToken cancellationToken = default)
        {
            if (remotePaths is null || !remotePaths.Any())
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePaths), typeof(IEnumerable<string>));
            }

            foreach (string remotePath in remotePaths)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                ScanDirectory(remotePath, mode, cancellationToken);
            }
        }

        /// <summary>
        /// Asynchronous mirror of ScanDirectory; every broadcast and every subdirectory is awaited
        /// in turn, so scans run one at a time, never in parallel.
        /// </summary>
        public async Task ScanDirectoryAsync(string remotePath, MediaScanMode mode, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(remotePath))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
            }

            if (mode == MediaScanMode.Media)
            {
                // are we in media folder?
                foreach (string directory in Directories)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    if (!string.IsNullOrEmpty(directory) && remotePath.StartsWith(directory, StringComparison.Ordinal))
                    {
                        // we are recursively scanning media folder here, we do not have to use the 'media' flag anymore here
                        // if we are already in media folder
                        ADirectoryInfo directoryInfo = _adb.Device.IO.DirectoryInfo(remotePath);
                        await foreach (AFileInfo file in directoryInfo.GetFilesAsync(cancellationToken).ConfigureAwait(false))
                        {
                            // Awaiting each file before moving on keeps the broadcast order the
                            // same as the listing order.
                            await ScanFileAsync(file.FullName, MediaScanMode.All).ConfigureAwait(false);
                        }

                        await foreach (ADirectoryInfo dir in directoryInfo.GetDirectoriesAsync(cancellationToken).ConfigureAwait(false))
                        {
                            await ScanDirectoryAsync(dir.FullName, MediaScanMode.All, cancellationToken).ConfigureAwait(false);
                        }
                        break;
                    }
                }

                return;
            }

            {
                ADirectoryInfo directoryInfo = _adb.Device.IO.DirectoryInfo(remotePath);
                // first scan existing files
                await foreach (AFileInfo file in directoryInfo.GetFilesAsync(cancellationToken).ConfigureAwait(false))
                {
                    await ScanFileAsync(file.FullName, mode).ConfigureAwait(false);
                }

                // dig deeper
                await foreach (ADirectoryInfo dir in directoryInfo.GetDirectoriesAsync(cancellationToken).ConfigureAwait(false))
                {
                    await ScanDirectoryAsync(dir.FullName, mode, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Paths are scanned one after another; cancellation between them stops the loop without
        /// throwing.
        /// </summary>
        public async Task ScanDirectoryAsync(IEnumerable<string> remotePaths, MediaScanMode mode, CancellationToken cancellationToken = default)
        {
            if (remotePaths is null || !remotePaths.Any())
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePaths), typeof(IEnumerable<string>));
            }

            foreach (string remotePath in remotePaths)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                await ScanDirectoryAsync(remotePath, mode, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// In Media mode a path under no prefix is silently skipped; there is no error or return
        /// value to tell the caller.
        /// </summary>
        public void ScanFile(string remotePath, MediaScanMode mode)
        {
            if (string.IsNullOrEmpty(remotePath))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
            }

            if (mode == MediaScanMode.Media)
            {
                // are we in media folder?
                foreach (string directory in Directories)
                {
                    if (!string.IsNullOrEmpty(directory) && remotePath.StartsWith(directory, StringComparison.Ordinal))
                    {
                        _adb.Device.Manager.ActivityManager.Broadcast("android.intent.action.MEDIA_SCANNER_SCAN_FILE", "-a", "-d 'file://" + remotePath.Replace("'", "'\\''") + "' > /dev/null");
                        // Ends the search after one broadcast so overlapping prefixes cannot scan
                        // the same file twice.
                        break;
                    }
                }

                return;
            }

            // Modes other than Media broadcast any path without a prefix check.
            _adb.Device.Manager.ActivityManager.Broadcast("android.intent.action.MEDIA_SCANNER_SCAN_FILE", "-a", "-d 'file://" + remotePath.Replace("'", "'\\''") + "' > /dev/null");
        }

        /// <summary>
        /// The token is checked only between files, since a single broadcast cannot be cancelled
        /// through it.
        /// </summary>
        public void ScanFile(IEnumerable<string> remotePaths, MediaScanMode mode, CancellationToken cancellationToken = default)
        {
            if (remotePaths is null || !remotePaths.Any())
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePaths), typeof(IEnumerable<string>));
            }

            foreach (string remotePath in remotePaths)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                ScanFile(remotePath, mode);
            }
        }

        /// <summary>
        /// Asynchronous mirror of ScanFile with the same quoting and Media-mode prefix rule.
        /// </summary>
        public async Task ScanFileAsync(string remotePath, MediaScanMode mode)
        {
            if (string.IsNullOrEmpty(remotePath))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePath), typeof(string));
            }

            if (mode == MediaScanMode.Media)
            {
                // are we in media folder?
                foreach (string directory in Directories)
                {
                    if (!string.IsNullOrEmpty(directory) && remotePath.StartsWith(directory, StringComparison.Ordinal))
                    {
                        await _adb.Device.Manager.ActivityManager.BroadcastAsync("android.intent.action.MEDIA_SCANNER_SCAN_FILE", "-a", "-d 'file://" + remotePath.Replace("'", "'\\''") + "' > /dev/null").ConfigureAwait(false);
                        break;
                    }
                }

                return;
            }

            await _adb.Device.Manager.ActivityManager.BroadcastAsync("android.intent.action.MEDIA_SCANNER_SCAN_FILE", "-a", "-d 'file://" + remotePath.Replace("'", "'\\''") + "' > /dev/null").ConfigureAwait(false);
        }

        /// <summary>
        /// Each file's broadcast is awaited before the next starts.
        /// </summary>
        public async Task ScanFileAsync(IEnumerable<string> remotePaths, MediaScanMode mode, CancellationToken cancellationToken = default)
        {
            if (remotePaths is null || !remotePaths.Any())
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(remotePaths), typeof(IEnumerable<string>));
            }

            foreach (string remotePath in remotePaths)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                await ScanFileAsync(remotePath, mode).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Does nothing for a null message, an empty source path or a source ending in "/". Create,
        /// Delete and Tar scan the source path; Copy, Move and Push scan the destination, if one is
        /// set. Any other mode triggers no scan. The trailing-slash test looks only at the source,
        /// even when the destination is the path scanned.
        /// </summary>
        public void ScanObject(ITransferMessage message, MediaScanMode mode)
        {
            if (!string.IsNullOrEmpty(message?.SrcPath) && !message.SrcPath.EndsWith("/", StringComparison.Ordinal))
            {
                if (message.Mode == TransferMode.Create || message.Mode == TransferMode.Delete || message.Mode == TransferMode.Tar)
                {
                    ScanFile(message.SrcPath, mode);
                }
                else if (!string.IsNullOrEmpty(message.DestPath))
                {
                    if (message.Mode == TransferMode.Copy || message.Mode == TransferMode.Move || message.Mode == TransferMode.Push)
                    {
                        ScanFile(message.DestPath, mode);
                    }
                }
            }
        }

        /// <summary>
        /// Asynchronous mirror of ScanObject with the same rules for which path is scanned.
        /// </summary>
        public async Task ScanObjectAsync(ITransferMessage message, MediaScanMode mode)
        {
            if (!string.IsNullOrEmpty(message?.SrcPath) && !message.SrcPath.EndsWith("/", StringComparison.Ordinal))
            {
                if (message.Mode == TransferMode.Create || message.Mode == TransferMode.Delete || message.Mode == TransferMode.Tar)
                {
                    await ScanFileAsync(message.SrcPath, mode).ConfigureAwait(false);
                }
                else if (!string.IsNullOrEmpty(message.DestPath))
                {
                    if (message.Mode == TransferMode.Copy || message.Mode == TransferMode.Move || message.Mode == TransferMode.Push)
                    {
                        await ScanFileAsync(message.DestPath, mode).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for a default prefix, which can never be removed, and for a path not in
        /// the list; for example RemoveDirectory("/sdcard") is always false.
        /// </summary>
        public bool RemoveDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(path), typeof(string));
            }

            lock (_directories)
            {
                if (!DEFAULT.Contains(path) && _directories.Contains(path))
                {
                    return _directories.Remove(path);
                }

                return false;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while other threads add
        /// or remove prefixes, and edits to the copy do not change the scanner.
        /// </summary>
        public IList<string> Directories { get { lock (_directories) { return _directories.ToList(); } } }
        #endregion

        #region Fields
        private readonly IADBClient _adb;
        /// <summary>
        /// Also the lock object; AddDirectory, RemoveDirectory and Directories touch it only while
        /// holding the lock.
        /// </summary>
        private readonly List<string> _directories = new();
        /// <summary>
        /// "/storage/" ends in a slash, so it matches "/storage/emulated/0" but not "/storage"
        /// itself, while the other entries also match longer names such as "/sdcard2".
        /// </summary>
        private readonly string[] DEFAULT = new[] { "/mnt/ext", "/mnt/sdcard", "/sdcard", "/storage/" };
        #endregion
    }
}
