/*
 * Wraps one directory on an Android device reached through an IADBClient. It reads the directory's
 * state by running ls and stat in a device shell and lists children by parsing ls lines into cache
 * objects. It creates, deletes, renames, moves, copies, pulls to the local disk and pushes from
 * it, walking the tree recursively through the same listing methods. Shared state is FullName plus
 * the base-class CacheObj, which Refresh rebuilds and most mutating operations leave untouched.
 * Shell choice prefers BusyBox, then su, then the plain shell, except in Chown and Delete. Every
 * synchronous method has an async twin with the same steps.
 */
using AndroidCtrl.Internal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Device.IO
{
    /// <summary>
    /// One remote directory path bound to the client it was built with. Instances created by path
    /// contact the device at once, while instances built from a parsed listing entry reuse that
    /// entry's data without a round trip.
    /// </summary>
    public sealed class ADirectoryInfo : AFileSystemInfo, IEquatable<ADirectoryInfo>
    {
        #region Constructors
        /// <summary>
        /// Rejects a null or empty path, normalizes it with UPath.AdjustDirectory and calls Refresh
        /// immediately. Every construction through this overload therefore costs one shell round
        /// trip. The many places in this class that build child, parent or destination instances by
        /// path each pay that cost.
        /// </summary>
        public ADirectoryInfo(IADBClient adb, string remoteDirectory) : base(adb)
        {
            if (string.IsNullOrEmpty(remoteDirectory))
                throw ExFactory.ArgumentNullOrEmpty(nameof(remoteDirectory), typeof(string));
            FullName = UPath.AdjustDirectory(remoteDirectory);
            Refresh();
        }

        /// <summary>
        /// Builds an instance from an already parsed listing entry without contacting the device.
        /// CacheObj is read after the base constructor has run. Only Directory, SymlinkDirectory
        /// and SDCard entries are accepted, and any other type, such as a file entry, throws an
        /// argument exception. FullName is taken from the cached path and normalized with
        /// AdjustDirectory.
        /// </summary>
        public ADirectoryInfo(IADBClient adb, IFileSystemCache cache) : base(adb, cache)
        {
            if (CacheObj.ID != FileType.Directory && CacheObj.ID != FileType.SymlinkDirectory && CacheObj.ID != FileType.SDCard)
                throw ExFactory.Argument(nameof(cache), $"The provided {typeof(IFileSystemCache)} is no valid sym-/directory.");
            FullName = UPath.AdjustDirectory(CacheObj.Path);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns null at the root path and when Name is empty. Otherwise it builds a new instance
        /// for the containing path through the string constructor. Each read of this property
        /// therefore runs a fresh Refresh on the device and returns a different object.
        /// </summary>
        public ADirectoryInfo Parent
        {
            get
            {
                if (FullName == UPath.DirectorySeparator || string.IsNullOrEmpty(Name))
                    return null;
                return new(Client, UPath.GetDirectory(FullName));
            }
        }

        public override long Size
        {
            get
            {
                // Directory size is computed lazily. The du -H -s command on the quoted path runs
                // only when the directory exists and the base value is still -1, using BusyBox
                // first, then su, then the plain shell. The result is stored on the cache object,
                // so later reads return it without another command. If parsing fails the value
                // stays -1 and the next read runs du again.
                if (Exists && base.Size == -1)
                {
                    string cmd = "du -H -s " + UPath.Quote(FullName, QuoteMode.QuoteAlways);
                    IEnumerable<string> output = Client.UseBusyBox
                        ? Client.Device.BusyBox.ShellCmd(cmd)
                        : (Client.UseSu
                            ? Client.Device.Su.ShellCmd(cmd)
                            : Client.ShellCmd(cmd));
                    // Only the last output line is parsed: its leading digits, before the
                    // whitespace and path, are read as a count of 1024-byte units. A final line of
                    // 48, a tab and the path gives 48 * 1024 = 49152 bytes. The write goes through
                    // a cast to FileSystemCache, so CacheObj must be that concrete type here or
                    // the cast throws.
                    if (output.Any() && long.TryParse(Regex.Match(output.Reverse().ElementAt(0), "^(?<SIZE>[0-9]{1,})\\s{1,}(?<PATH>.*)$").Groups["SIZE"].Value, out long size))
                        ((FileSystemCache)CacheObj).Size = size * 1024;
                }
                return base.Size;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds the owner spec passed to chown. An owner alone gives 'owner:', a group alone
        /// gives ':group', and both give 'owner:group'. If both are empty, the method throws before
        /// any command runs. The command always runs through su regardless of UseBusyBox and UseSu,
        /// adds -R unless recursive is false, and succeeds only on exit code 0.
        /// </summary>
        public bool Chown(string owner, string group, bool recursive = true)
        {
            if (string.IsNullOrEmpty(owner) && string.IsNullOrEmpty(group))
                throw ExFactory.InvalidOperation("Owner and group couldn't be null or empty.");
            string owners = string.IsNullOrEmpty(owner) ? ":" : owner + ":";
            if (!string.IsNullOrEmpty(group))
                owners += group;
            string cmd = "chown " + (recursive ? "-R " : string.Empty) + UPath.Quote(owners, QuoteMode.QuoteAlways);
            return Client.Device.Su.ShellCmdHRes(cmd + " " + UPath.Quote(FullName, QuoteMode.QuoteAlways)) == 0;
        }

        /// <summary>
        /// Same owner spec and su-only command as Chown. The call is awaited with
        /// ConfigureAwait(false), so the continuation does not resume on the caller's context.
        /// </summary>
        public async Task<bool> ChownAsync(string owner, string group, bool recursive = true)
        {
            if (string.IsNullOrEmpty(owner) && string.IsNullOrEmpty(group))
                throw ExFactory.InvalidOperation("Owner and group couldn't be null or empty.");
            string owners = string.IsNullOrEmpty(owner) ? ":" : owner + ":";
            if (!string.IsNullOrEmpty(group))
                owners += group;
            string cmd = "chown " + (recursive ? "-R " : string.Empty) + UPath.Quote(owners, QuoteMode.QuoteAlways);
            return await Client.Device.Su.ShellCmdHResAsync(cmd + " " + UPath.Quote(FullName, QuoteMode.QuoteAlways)).ConfigureAwait(false) == 0;
        }

        /// <summary>
        /// Copies this directory tree to another path on the same device. A Pending message is
        /// raised first, then the destination is created if needed. Every entry from
        /// GetFileSystemInfos is then copied through its own virtual CopyTo: files go through
        /// AFileInfo's implementation and subdirectories recurse here. The first failing child
        /// stops the walk, and the final report is Done, Canceled when the token is set, or Error.
        /// </summary>
        public override bool CopyTo(string destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(destination))
                throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string));

            // One TransferMessage is reused for the whole operation: UpdateState changes its state
            // and each report wraps the same object in new event args. Nested copies raise their
            // own messages through the same handler under their own source paths.
            TransferMessage msg = new(TransferMode.Copy, Client.ID, FullName, destination, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (Exists)
            {
                ADirectoryInfo dest = new(Client, destination);
                if (!dest.Exists)
                {
                    dest.Create();
                    // Create never touches CacheObj, so this Refresh is what lets the next Exists
                    // check see the newly made directory. Without it, dest would still carry the
                    // missing state read when it was constructed, and the copy would report Error.
                    dest.Refresh();
                }
                if (dest.Exists)
                {
                    foreach (AFileSystemInfo fsInfo in GetFileSystemInfos(cancellationToken))
                    {
                        if (!fsInfo.CopyTo(UPath.Combine(dest.FullName, fsInfo.Name), transferEventHandler, cancellationToken))
                        {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                            return false;
                        }
                    }
                    // A cancellation that arrives after the last child succeeded still skips Done.
                    // Control falls through to the Canceled report below, and the method returns
                    // false even though every child was copied.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                        return true;
                    }
                }
            }
            // Reached when this directory does not exist, when the destination could not be
            // created, or when cancellation was seen after the loop. A missing source therefore
            // produces an Error report and false, not an exception.
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Async twin of the same-device copy. It follows the same steps with CreateAsync and
        /// RefreshAsync on the destination, and enumerates children through
        /// GetFileSystemInfosAsync, which reads the whole listing before yielding.
        /// </summary>
        public override async Task<bool> CopyToAsync(string destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(destination))
                throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string));

            TransferMessage msg = new(TransferMode.Copy, Client.ID, FullName, destination, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (Exists)
            {
                ADirectoryInfo dest = new(Client, destination);
                if (!dest.Exists)
                {
                    await dest.CreateAsync().ConfigureAwait(false);
                    await dest.RefreshAsync().ConfigureAwait(false);
                }
                if (dest.Exists)
                {
                    await foreach (AFileSystemInfo fsInfo in GetFileSystemInfosAsync(cancellationToken).ConfigureAwait(false))
                    {
                        if (!await fsInfo.CopyToAsync(UPath.Combine(dest.FullName, fsInfo.Name), transferEventHandler, cancellationToken).ConfigureAwait(false))
                        {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                            return false;
                        }
                    }
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                        return true;
                    }
                }
            }
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Convenience overload with no progress handler and no cancellation.
        /// </summary>
        public bool CopyTo(IADBClient device, ADirectoryInfo destination)
        {
            return CopyTo(device, destination, null, CancellationToken.None);
        }

        /// <summary>
        /// Copies this tree into a destination instance that the caller binds to the target client
        /// given by device. Subdirectories recurse into this overload and files go to AFileInfo's
        /// cross-device CopyTo. Each target child is built through the path constructor with
        /// device, so it refreshes against the target device before use.
        /// </summary>
        public bool CopyTo(IADBClient device, ADirectoryInfo destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (device == null)
                throw ExFactory.ArgumentNull(nameof(device), typeof(IADBClient));
            if (destination is null)
                throw ExFactory.ArgumentNull(nameof(destination), typeof(ADirectoryInfo));

            // This message overload carries the source client ID and path plus the target device
            // ID and path, so a handler can tell both sides apart. Reports are still raised under
            // Client.ID, the source side.
            TransferMessage msg = new(TransferMode.Copy, Client.ID, FullName, device.ID, destination.FullName, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (Exists)
            {
                if (!destination.Exists)
                {
                    destination.Create();
                    // Create and Refresh run on the client that destination was built with, so the
                    // directory is made on the target device. The caller's destination object is
                    // mutated: after a successful create, its cached state reflects the new
                    // directory.
                    destination.Refresh();
                }
                if (destination.Exists)
                {
                    foreach (AFileSystemInfo fsInfo in GetFileSystemInfos(cancellationToken))
                    {
                        // GetFileSystemInfos only ever yields ADirectoryInfo or AFileInfo, so
                        // these two branches handle every entry it returns.
                        if (fsInfo is ADirectoryInfo dir)
                        {
                            if (!dir.CopyTo(device, new(device, UPath.Combine(destination.FullName, dir.Name)), transferEventHandler, cancellationToken))
                            {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                                return false;
                            }
                        }
                        else if (fsInfo is AFileInfo file)
                        {
                            if (!file.CopyTo(device, new(device, UPath.Combine(destination.FullName, file.Name)), transferEventHandler, cancellationToken))
                            {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                                return false;
                            }
                        }
                    }
                    // As in the same-device copy, a cancellation seen after all children succeeded
                    // skips Done and leads to the Canceled report and a false result.
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                        return true;
                    }
                }
            }
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Convenience overload with no progress handler and no cancellation.
        /// </summary>
        public Task<bool> CopyToAsync(IADBClient device, ADirectoryInfo destination)
        {
            return CopyToAsync(device, destination, null, CancellationToken.None);
        }

        /// <summary>
        /// Async twin of the cross-device copy. Destination creation and refresh are awaited, and
        /// child instances for the target are still built through the path constructor, whose
        /// synchronous Refresh runs inside the async flow.
        /// </summary>
        public async Task<bool> CopyToAsync(IADBClient device, ADirectoryInfo destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (device == null)
                throw ExFactory.ArgumentNull(nameof(device), typeof(IADBClient));
            if (destination is null)
                throw ExFactory.ArgumentNull(nameof(destination), typeof(ADirectoryInfo));

            TransferMessage msg = new(TransferMode.Copy, Client.ID, FullName, device.ID, destination.FullName, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (Exists)
            {
                if (!destination.Exists)
                {
                    await destination.CreateAsync().ConfigureAwait(false);
                    await destination.RefreshAsync().ConfigureAwait(false);
                }
                if (destination.Exists)
                {
                    await foreach (AFileSystemInfo fsInfo in GetFileSystemInfosAsync(cancellationToken).ConfigureAwait(false))
                    {
                        if (fsInfo is ADirectoryInfo dir)
                        {
                            if (!await dir.CopyToAsync(device, new(device, UPath.Combine(destination.FullName, dir.Name)), transferEventHandler, cancellationToken).ConfigureAwait(false))
                            {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                                return false;
                            }
                        }
                        else if (fsInfo is AFileInfo file)
                        {
                            if (!await file.CopyToAsync(device, new(device, UPath.Combine(destination.FullName, file.Name)), transferEventHandler, cancellationToken).ConfigureAwait(false))
                            {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                                return false;
                            }
                        }
                    }
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                        return true;
                    }
                }
            }
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// The parameterless and handler-only Create overloads default createParent to true, so
        /// mkdir -p is used unless the caller passes false.
        /// </summary>
        public bool Create()
        {
            return Create(true, null);
        }

        public bool Create(bool createParent)
        {
            return Create(createParent, null);
        }

        public bool Create(FileTransferEventHandler transferEventHandler)
        {
            return Create(true, transferEventHandler);
        }

        /// <summary>
        /// Reports Done without running anything when the current state says the directory exists.
        /// Otherwise it runs mkdir through BusyBox, su or the plain shell, in that order of
        /// preference, and treats exit code 0 as success. The instance is not refreshed afterwards,
        /// so a caller that checks Exists next must call Refresh first, as the copy and move
        /// methods do.
        /// </summary>
        public bool Create(bool createParent, FileTransferEventHandler transferEventHandler)
        {
            // Creation has no second path, so the target argument of the message is null.
            TransferMessage msg = new(TransferMode.Create, Client.ID, FullName, null, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (Exists)
            {
                msg.UpdateState(TransferState.Done);
                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                return true;
            }
            // With -p, missing parents are made and an already existing directory does not fail
            // mkdir. Without it, a missing parent makes mkdir exit non-zero and the method reports
            // Error.
            string cmd = "mkdir " + (createParent ? "-p " : string.Empty) + UPath.Quote(FullName, QuoteMode.QuoteAlways);
            int i = Client.UseBusyBox
                ? Client.Device.BusyBox.ShellCmdHRes(cmd, 0)
                : (Client.UseSu
                    ? Client.Device.Su.ShellCmdHRes(cmd, 0)
                    : Client.ShellCmdHRes(cmd, 0));
            if (i == 0)
            {
                msg.UpdateState(TransferState.Done);
                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                return true;
            }
            msg.UpdateState(TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        public Task<bool> CreateAsync()
        {
            return CreateAsync(true, null);
        }

        public Task<bool> CreateAsync(bool createParent)
        {
            return CreateAsync(createParent, null);
        }

        public Task<bool> CreateAsync(FileTransferEventHandler transferEventHandler)
        {
            return CreateAsync(true, transferEventHandler);
        }

        /// <summary>
        /// Async twin of Create. The selected shell call is awaited as one expression, and the same
        /// exit-code rule decides between Done and Error.
        /// </summary>
        public async Task<bool> CreateAsync(bool createParent, FileTransferEventHandler transferEventHandler)
        {
            TransferMessage msg = new(TransferMode.Create, Client.ID, FullName, null, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (Exists)
            {
                msg.UpdateState(TransferState.Done);
                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                return true;
            }
            string cmd = "mkdir " + (createParent ? "-p " : string.Empty) + UPath.Quote(FullName, QuoteMode.QuoteAlways);
            int i = await (Client.UseBusyBox
                ? Client.Device.BusyBox.ShellCmdHResAsync(cmd, 0)
                : (Client.UseSu
                    ? Client.Device.Su.ShellCmdHResAsync(cmd, 0)
                    : Client.ShellCmdHResAsync(cmd, 0))).ConfigureAwait(false);
            if (i == 0)
            {
                msg.UpdateState(TransferState.Done);
                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                return true;
            }
            msg.UpdateState(TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Default delete is not forced and raises no events.
        /// </summary>
        public override bool Delete()
        {
            return Delete(false, null);
        }

        public override bool Delete(bool force)
        {
            return Delete(force, null);
        }

        /// <summary>
        /// Returns false without raising any transfer message when the directory does not exist or
        /// is the root path. Deletion runs through su or the plain shell only; the BusyBox setting
        /// is not consulted here. The cached state is not cleared on success, so this instance
        /// keeps its old data until Refresh.
        /// </summary>
        public override bool Delete(bool force, FileTransferEventHandler transferEventHandler)
        {
            if (Exists && FullName != UPath.DirectorySeparator)
            {
                TransferMessage msg = new(TransferMode.Delete, Client.ID, FullName, null, TransferState.Pending, -1, 0);
                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));

                // A directory symlink gets plain rm without -r, on the path formatted by
                // AdjustFile, so rm receives the link entry itself instead of the tree behind it.
                // A real directory gets rm -r on the quoted path. force adds -f in both cases.
                string cmd = CacheObj.ID == FileType.SymlinkDirectory
                    ? "rm " + (force ? "-f " : string.Empty) + UPath.AdjustFile(FullName, QuoteMode.QuoteAlways)
                    : "rm -r " + (force ? "-f " : string.Empty) + UPath.Quote(FullName, QuoteMode.QuoteAlways);
                int i = (Client.UseSu
                    ? Client.Device.Su.ShellCmdHRes(cmd)
                    : Client.ShellCmdHRes(cmd));
                if (i == 0)
                {
                    msg.UpdateState(TransferState.Done);
                    transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                    return true;
                }
                msg.UpdateState(TransferState.Error);
                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            }
            return false;
        }

        public override Task<bool> DeleteAsync()
        {
            return DeleteAsync(false, null);
        }

        public override Task<bool> DeleteAsync(bool force)
        {
            return DeleteAsync(force, null);
        }

        /// <summary>
        /// Async twin of Delete, with the same root and existence guard and the same su-or-plain
        /// shell choice.
        /// </summary>
        public override async Task<bool> DeleteAsync(bool force, FileTransferEventHandler transferEventHandler)
        {
            if (Exists && FullName != UPath.DirectorySeparator)
            {
                TransferMessage msg = new(TransferMode.Delete, Client.ID, FullName, null, TransferState.Pending, -1, 0);
                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));

                string cmd = CacheObj.ID == FileType.SymlinkDirectory
                    ? "rm " + (force ? "-f " : string.Empty) + UPath.AdjustFile(FullName, QuoteMode.QuoteAlways)
                    : "rm -r " + (force ? "-f " : string.Empty) + UPath.Quote(FullName, QuoteMode.QuoteAlways);
                int i = await (Client.UseSu
                    ? Client.Device.Su.ShellCmdHResAsync(cmd)
                    : Client.ShellCmdHResAsync(cmd)).ConfigureAwait(false);
                if (i == 0)
                {
                    msg.UpdateState(TransferState.Done);
                    transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                    return true;
                }
                msg.UpdateState(TransferState.Error);
                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            }
            return false;
        }

        /// <summary>
        /// Overload without cancellation.
        /// </summary>
        public IEnumerable<ADirectoryInfo> GetDirectories()
        {
            return GetDirectories(CancellationToken.None);
        }

        /// <summary>
        /// Streams subdirectories lazily: nothing runs on the device until enumeration starts. Each
        /// yielded instance comes from the cache constructor, so there is no extra round trip per
        /// entry. Lines are first narrowed to entries whose type letter is d or l, then the full
        /// pattern splits each line into named fields that decide how links are handled.
        /// </summary>
        public IEnumerable<ADirectoryInfo> GetDirectories(CancellationToken cancellationToken)
        {
            foreach (string item in GetItemsRaw(cancellationToken))
            {
                // The pattern is an optional leading inode number, as added by -i under BusyBox,
                // then d or l, then nine permission characters. With IgnoreCase, uppercase letters
                // also pass. For example, '  812 lrwxrwxrwx ...' and 'drwxr-x--x ...' both pass,
                // while '-rw-r--r-- ...' does not.
                if (Regex.IsMatch(item, "^(\\s{0,}[0-9]{1,}\\s{1,})?(d|l){1}(-|r|s|t|w|x){9}.*", RegexOptions.IgnoreCase))
                {
                    // ExplicitCapture keeps only the named groups. The pattern reads: optional
                    // INODE; a one-letter TYPE; PERM as nine characters or four digits; optional
                    // link count; lazy OWNER and GROUP; optional 'n,' device number; optional
                    // SIZE; lazy DATE; a TIME of 4 to 13 digits, colons or dots; NAME and an
                    // optional ' -> ' SYMLINK, each possibly wrapped in ANSI colour escapes; and
                    // an optional trailing '*' or '/' as SUBTYPE. For a tail 'link -> /target/',
                    // NAME is 'link', SYMLINK '/target' and SUBTYPE '/'.
                    GroupCollection groups = Regex.Match(item, "^\\s{0,}((?<INODE>[0-9]{1,})\\s{1,})?(?<TYPE>(-|b|c|d|l|s|p){1})" +
                        "(?<PERM>((-|r|s|t|w|x){9}|[0-9]{4}))(\\s{1,}(?<INCLUDES>[0-9]{1,}))?\\s{1,}(?<OWNER>.*?)\\s{1,}(?<GROUP>.*?)" +
                        "(\\s{1,}(?<ID>[0-9]{1,},))?\\s{1,}(?<SIZE>[0-9]{1,})?\\s{1,}(?<DATE>.*?)\\s{1,}(?<TIME>[0-9:\\.]{4,13})\\s{1,}" +
                        "(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<NAME>.*?)(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?" +
                        "(\\s{1,}->\\s{1,}(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<SYMLINK>.*?)(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?" +
                        "[a-zA-Z]{1}(=)?)?)?(?<SUBTYPE>(\\*|\\/){1})?$", RegexOptions.ExplicitCapture).Groups;
                    // Symlink
                    if (groups["TYPE"].Value == "l")
                    {
                        // Busybox - Symlink Dir
                        if (Client.UseBusyBox && groups["SUBTYPE"].Value == "/")
                        {
                            // Under BusyBox, a link whose line ends in '/' is yielded after
                            // parsing without checking the parsed type, while one ending in '*' is
                            // skipped.
                            Tuple<bool, IFileSystemCache> cache = TryParseLine(item);
                            if (cache.Item1)
                                yield return new(Client, cache.Item2);
                        }
                        // Busybox - Symlink File
                        else if (Client.UseBusyBox && groups["SUBTYPE"].Value == "*")
                            continue;
                        // Normal - Symlink
                        else if (!string.IsNullOrEmpty(groups["SYMLINK"].Value))
                        {
                            // Any link not settled by the BusyBox markers, including BusyBox lines
                            // without a marker, is kept only when it has a target and TryParseLine
                            // resolves it to a directory-like type. A link line with neither a
                            // marker nor a target is dropped.
                            Tuple<bool, IFileSystemCache> cache = TryParseLine(item);
                            if (cache.Item1 && (cache.Item2.ID == FileType.Directory || cache.Item2.ID == FileType.SymlinkDirectory || cache.Item2.ID == FileType.SDCard))
                                yield return new(Client, cache.Item2);
                        }
                    }
                    // Directory
                    else
                    {
                        // Only d entries reach this branch, since the pre-filter allowed just d or
                        // l. The entry is yielded whenever parsing succeeds.
                        Tuple<bool, IFileSystemCache> cache = TryParseLine(item);
                        if (cache.Item1)
                            yield return new(Client, cache.Item2);
                    }
                }
            }
        }

        public IAsyncEnumerable<ADirectoryInfo> GetDirectoriesAsync()
        {
            return GetDirectoriesAsync(CancellationToken.None);
        }

        /// <summary>
        /// Async twin. EnumeratorCancellation lets a token supplied through WithCancellation reach
        /// this iterator. Raw lines come from GetItemsRawAsync, which waits for the whole ls output
        /// before filtering.
        /// </summary>
        public async IAsyncEnumerable<ADirectoryInfo> GetDirectoriesAsync([EnumeratorCancellation] CancellationToken cancellationToken)
        {
            await foreach (string item in GetItemsRawAsync(cancellationToken).ConfigureAwait(false))
            {
                if (Regex.IsMatch(item, "^(\\s{0,}[0-9]{1,}\\s{1,})?(d|l){1}(-|r|s|t|w|x){9}.*", RegexOptions.IgnoreCase))
                {
                    GroupCollection groups = Regex.Match(item, "^\\s{0,}((?<INODE>[0-9]{1,})\\s{1,})?(?<TYPE>(-|b|c|d|l|s|p){1})" +
                        "(?<PERM>((-|r|s|t|w|x){9}|[0-9]{4}))(\\s{1,}(?<INCLUDES>[0-9]{1,}))?\\s{1,}(?<OWNER>.*?)\\s{1,}(?<GROUP>.*?)" +
                        "(\\s{1,}(?<ID>[0-9]{1,},))?\\s{1,}(?<SIZE>[0-9]{1,})?\\s{1,}(?<DATE>.*?)\\s{1,}(?<TIME>[0-9:\\.]{4,13})\\s{1,}" +
                        "(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<NAME>.*?)(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?" +
                        "(\\s{1,}->\\s{1,}(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<SYMLINK>.*?)(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?" +
                        "[a-zA-Z]{1}(=)?)?)?(?<SUBTYPE>(\\*|\\/){1})?$", RegexOptions.ExplicitCapture).Groups;
                    // Symlink
                    if (groups["TYPE"].Value == "l")
                    {
                        // Busybox - Symlink Dir
                        if (Client.UseBusyBox && groups["SUBTYPE"].Value == "/")
                        {
                            Tuple<bool, IFileSystemCache> cache = await TryParseLineAsync(item).ConfigureAwait(false);
                            if (cache.Item1)
                                yield return new(Client, cache.Item2);
                        }
                        // Busybox - Symlink File
                        else if (Client.UseBusyBox && groups["SUBTYPE"].Value == "*")
                            continue;
                        // Normal - Symlink
                        else if (!string.IsNullOrEmpty(groups["SYMLINK"].Value))
                        {
                            Tuple<bool, IFileSystemCache> cache = await TryParseLineAsync(item).ConfigureAwait(false);
                            if (cache.Item1 && (cache.Item2.ID == FileType.Directory || cache.Item2.ID == FileType.SymlinkDirectory || cache.Item2.ID == FileType.SDCard))
                                yield return new(Client, cache.Item2);
                        }
                    }
                    // Directory
                    else
                    {
                        Tuple<bool, IFileSystemCache> cache = await TryParseLineAsync(item).ConfigureAwait(false);
                        if (cache.Item1)
                            yield return new(Client, cache.Item2);
                    }
                }
            }
        }

        public IEnumerable<AFileInfo> GetFiles()
        {
            return GetFiles(CancellationToken.None);
        }

        /// <summary>
        /// Mirror of GetDirectories for non-directory entries. The pre-filter accepts the '-', b,
        /// c, l, s and p type letters, so regular files, device nodes, sockets, pipes and links
        /// pass, while d never does.
        /// </summary>
        public IEnumerable<AFileInfo> GetFiles(CancellationToken cancellationToken)
        {
            foreach (string item in GetItemsRaw(cancellationToken))
            {
                if (Regex.IsMatch(item, "^(\\s{0,}[0-9]{1,}\\s{1,})?(-|b|c|l|s|p){1}(-|r|s|t|w|x){9}.*", RegexOptions.IgnoreCase))
                {
                    GroupCollection groups = Regex.Match(item, "^\\s{0,}((?<INODE>[0-9]{1,})\\s{1,})?(?<TYPE>(-|b|c|d|l|s|p){1})" +
                        "(?<PERM>((-|r|s|t|w|x){9}|[0-9]{4}))(\\s{1,}(?<INCLUDES>[0-9]{1,}))?\\s{1,}(?<OWNER>.*?)\\s{1,}(?<GROUP>.*?)" +
                        "(\\s{1,}(?<ID>[0-9]{1,},))?\\s{1,}(?<SIZE>[0-9]{1,})?\\s{1,}(?<DATE>.*?)\\s{1,}(?<TIME>[0-9:\\.]{4,13})\\s{1,}" +
                        "(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<NAME>.*?)(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?" +
                        "(\\s{1,}->\\s{1,}(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<SYMLINK>.*?)(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?" +
                        "[a-zA-Z]{1}(=)?)?)?(?<SUBTYPE>(\\*|\\/){1})?$", RegexOptions.ExplicitCapture).Groups;
                    // Symlink
                    if (groups["TYPE"].Value == "l")
                    {
                        // Busybox - Symlink Dir
                        if (Client.UseBusyBox && groups["SUBTYPE"].Value == "/")
                            continue;
                        // Busybox - Symlink File
                        else if (Client.UseBusyBox && groups["SUBTYPE"].Value == "*")
                        {
                            Tuple<bool, IFileSystemCache> cache = TryParseLine(item);
                            if (cache.Item1)
                                yield return new(Client, cache.Item2);
                        }
                        // Normal - Symlink
                        else if (!string.IsNullOrEmpty(groups["SYMLINK"].Value))
                        {
                            // Other links with a target are kept only when parsed as File or
                            // SymlinkFile, which drops links that resolve to directories or to any
                            // other type.
                            Tuple<bool, IFileSystemCache> cache = TryParseLine(item);
                            if (cache.Item1 && (cache.Item2.ID == FileType.File || cache.Item2.ID == FileType.SymlinkFile))
                                yield return new(Client, cache.Item2);
                        }
                    }
                    // File
                    else
                    {
                        // Every non-link entry that parses is yielded, including b, c, s and p
                        // entries; no type check happens on this branch.
                        Tuple<bool, IFileSystemCache> cache = TryParseLine(item);
                        if (cache.Item1)
                            yield return new(Client, cache.Item2);
                    }
                }
            }
        }

        public IAsyncEnumerable<AFileInfo> GetFilesAsync()
        {
            return GetFilesAsync(CancellationToken.None);
        }

        /// <summary>
        /// Async twin of GetFiles, with the same branch rules and parsing awaited through
        /// TryParseLineAsync.
        /// </summary>
        public async IAsyncEnumerable<AFileInfo> GetFilesAsync([EnumeratorCancellation] CancellationToken cancellationToken)
        {
            await foreach (string item in GetItemsRawAsync(cancellationToken).ConfigureAwait(false))
            {
                if (Regex.IsMatch(item, "^(\\s{0,}[0-9]{1,}\\s{1,})?(-|b|c|l|s|p){1}(-|r|s|t|w|x){9}.*", RegexOptions.IgnoreCase))
                {
                    GroupCollection groups = Regex.Match(item, "^\\s{0,}((?<INODE>[0-9]{1,})\\s{1,})?(?<TYPE>(-|b|c|d|l|s|p){1})" +
                        "(?<PERM>((-|r|s|t|w|x){9}|[0-9]{4}))(\\s{1,}(?<INCLUDES>[0-9]{1,}))?\\s{1,}(?<OWNER>.*?)\\s{1,}(?<GROUP>.*?)" +
                        "(\\s{1,}(?<ID>[0-9]{1,},))?\\s{1,}(?<SIZE>[0-9]{1,})?\\s{1,}(?<DATE>.*?)\\s{1,}(?<TIME>[0-9:\\.]{4,13})\\s{1,}" +
                        "(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<NAME>.*?)(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?" +
                        "(\\s{1,}->\\s{1,}(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<SYMLINK>.*?)(\\x1B\\[([0-9]{1,};)?([0-9]{1,})?" +
                        "[a-zA-Z]{1}(=)?)?)?(?<SUBTYPE>(\\*|\\/){1})?$", RegexOptions.ExplicitCapture).Groups;
                    // Symlink
                    if (groups["TYPE"].Value == "l")
                    {
                        // Busybox - Symlink Dir
                        if (Client.UseBusyBox && groups["SUBTYPE"].Value == "/")
                            continue;
                        // Busybox - Symlink File
                        else if (Client.UseBusyBox && groups["SUBTYPE"].Value == "*")
                        {
                            Tuple<bool, IFileSystemCache> cache = await TryParseLineAsync(item).ConfigureAwait(false);
                            if (cache.Item1)
                                yield return new(Client, cache.Item2);
                        }
                        // Normal - Symlink
                        else if (!string.IsNullOrEmpty(groups["SYMLINK"].Value))
                        {
                            Tuple<bool, IFileSystemCache> cache = await TryParseLineAsync(item).ConfigureAwait(false);
                            if (cache.Item1 && (cache.Item2.ID == FileType.File || cache.Item2.ID == FileType.SymlinkFile))
                                yield return new(Client, cache.Item2);
                        }
                    }
                    // File
                    else
                    {
                        Tuple<bool, IFileSystemCache> cache = await TryParseLineAsync(item).ConfigureAwait(false);
                        if (cache.Item1)
                            yield return new(Client, cache.Item2);
                    }
                }
            }
        }

        public IEnumerable<AFileSystemInfo> GetFileSystemInfos()
        {
            return GetFileSystemInfos(CancellationToken.None);
        }

        /// <summary>
        /// Parses every raw line once and dispatches on the parsed type. Directory-like types
        /// become ADirectoryInfo, File and SymlinkFile become AFileInfo, and any other type or
        /// failed parse is skipped. Unlike GetDirectories and GetFiles, it does not look at the
        /// BusyBox markers, so link classification rests entirely on TryParseLine. Copy, move and
        /// pull walk the tree through this method.
        /// </summary>
        public IEnumerable<AFileSystemInfo> GetFileSystemInfos(CancellationToken cancellationToken)
        {
            foreach (string item in GetItemsRaw(cancellationToken))
            {
                Tuple<bool, IFileSystemCache> cache = TryParseLine(item);
                if (cache.Item1)
                {
                    if (cache.Item2.ID == FileType.Directory || cache.Item2.ID == FileType.SymlinkDirectory || cache.Item2.ID == FileType.SDCard)
                        yield return new ADirectoryInfo(Client, cache.Item2);
                    else if (cache.Item2.ID == FileType.File || cache.Item2.ID == FileType.SymlinkFile)
                        yield return new AFileInfo(Client, cache.Item2);
                }
            }
        }

        public IAsyncEnumerable<AFileSystemInfo> GetFileSystemInfosAsync()
        {
            return GetFileSystemInfosAsync(CancellationToken.None);
        }

        /// <summary>
        /// Async twin of GetFileSystemInfos, with the same dispatch on the parsed type.
        /// </summary>
        public async IAsyncEnumerable<AFileSystemInfo> GetFileSystemInfosAsync([EnumeratorCancellation] CancellationToken cancellationToken)
        {
            await foreach (string item in GetItemsRawAsync(cancellationToken).ConfigureAwait(false))
            {
                Tuple<bool, IFileSystemCache> cache = await TryParseLineAsync(item).ConfigureAwait(false);
                if (cache.Item1)
                {
                    if (cache.Item2.ID == FileType.Directory || cache.Item2.ID == FileType.SymlinkDirectory || cache.Item2.ID == FileType.SDCard)
                        yield return new ADirectoryInfo(Client, cache.Item2);
                    else if (cache.Item2.ID == FileType.File || cache.Item2.ID == FileType.SymlinkFile)
                        yield return new AFileInfo(Client, cache.Item2);
                }
            }
        }

        public IEnumerable<string> GetItemsRaw()
        {
            return GetItemsRaw(CancellationToken.None);
        }

        /// <summary>
        /// Runs ls -a -l on the quoted path, adding -F and -i under BusyBox, through BusyBox, su or
        /// the plain shell in that order of preference. Lines are yielded only when non-empty and
        /// shaped like an entry, which drops the 'total' header and error text. Because this is an
        /// iterator, the command runs only when enumeration begins.
        /// </summary>
        public IEnumerable<string> GetItemsRaw(CancellationToken cancellationToken)
        {
            string cmd = "ls -a -l " + (Client.UseBusyBox ? "-F -i " : string.Empty) + UPath.Quote(FullName, QuoteMode.QuoteAlways);
            foreach (string item in Client.UseBusyBox
                ? Client.Device.BusyBox.ShellCmd(cmd, cancellationToken)
                : (Client.UseSu
                    ? Client.Device.Su.ShellCmd(cmd, cancellationToken)
                    : Client.ShellCmd(cmd, cancellationToken)))
            {
                // Checked for every line, so a token set mid-listing stops further lines quietly
                // instead of throwing. The same token is also handed to the shell call.
                if (cancellationToken.IsCancellationRequested)
                    break;
                // This filter is case-sensitive, unlike the IgnoreCase pre-filters in
                // GetDirectories and GetFiles, so only lowercase type letters ever reach those
                // methods.
                if (!string.IsNullOrEmpty(item) && Regex.IsMatch(item, "^(\\s{0,}[0-9]{1,}\\s{1,})?(-|b|c|d|l|s|p){1}(-|r|s|t|w|x){9}.*", RegexOptions.ExplicitCapture))
                    yield return item;
            }
        }

        public IAsyncEnumerable<string> GetItemsRawAsync()
        {
            return GetItemsRawAsync(CancellationToken.None);
        }

        /// <summary>
        /// Unlike the synchronous version, the whole command output is awaited into one sequence
        /// before any line is yielded. The token is then checked per line while filtering.
        /// </summary>
        public async IAsyncEnumerable<string> GetItemsRawAsync([EnumeratorCancellation] CancellationToken cancellationToken)
        {
            string cmd = "ls -a -l " + (Client.UseBusyBox ? "-F -i " : string.Empty) + UPath.Quote(FullName, QuoteMode.QuoteAlways);
            IEnumerable<string> items = await (Client.UseBusyBox
                ? Client.Device.BusyBox.ShellCmdAsync(cmd, cancellationToken)
                : (Client.UseSu
                    ? Client.Device.Su.ShellCmdAsync(cmd, cancellationToken)
                    : Client.ShellCmdAsync(cmd, cancellationToken))).ConfigureAwait(false);
            foreach (string item in items)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;
                if (!string.IsNullOrEmpty(item) && Regex.IsMatch(item, "^(\\s{0,}[0-9]{1,}\\s{1,})?(-|b|c|d|l|s|p){1}(-|r|s|t|w|x){9}.*", RegexOptions.ExplicitCapture))
                    yield return item;
            }
        }

        /// <summary>
        /// Moves a directory within the same device. A directory symlink is moved with one mv of
        /// the link entry. A real directory is moved by creating the destination, moving every
        /// child into it recursively, then deleting the emptied source. On success FullName points
        /// at the destination, while CacheObj is left as it was.
        /// </summary>
        public override bool MoveTo(string destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(destination))
                throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string));

            TransferMessage msg = new(TransferMode.Move, Client.ID, FullName, destination, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (Exists)
            {
                if (CacheObj.ID == FileType.SymlinkDirectory)
                {
                    // A destination ending in the separator is treated as a parent folder, so the
                    // link keeps its Name and lands inside it. The combined path goes through
                    // AdjustFile to stay in file form.
                    if (destination.EndsWith(UPath.DirectorySeparator, StringComparison.Ordinal))
                        destination = UPath.AdjustFile(UPath.Combine(destination, Name));
                    // -f is added only under BusyBox. The source goes through AdjustFile so that
                    // mv receives the link entry itself. If mv exits non-zero, control falls to
                    // the Error report at the end.
                    string cmd = $"mv {(Client.UseBusyBox ? "-f " : string.Empty)}{UPath.AdjustFile(FullName, QuoteMode.QuoteAlways)} {UPath.Quote(destination, QuoteMode.QuoteAlways)}";
                    int i = Client.UseBusyBox
                        ? Client.Device.BusyBox.ShellCmdHRes(cmd, cancellationToken)
                        : (Client.UseSu
                            ? Client.Device.Su.ShellCmdHRes(cmd, cancellationToken)
                            : Client.ShellCmdHRes(cmd, cancellationToken));
                    if (i == 0)
                    {
                        FullName = UPath.AdjustDirectory(destination);
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                        return true;
                    }
                }
                else
                {
                    // Building the destination by path refreshes it once; after Create, the
                    // explicit Refresh is what lets the following Exists check see the new
                    // directory.
                    ADirectoryInfo dest = new(Client, destination);
                    if (!dest.Exists)
                    {
                        dest.Create();
                        dest.Refresh();
                    }
                    if (dest.Exists)
                    {
                        foreach (AFileSystemInfo fsInfo in GetFileSystemInfos(cancellationToken))
                        {
                            // Each child's MoveTo is virtual, so files use AFileInfo's move and
                            // subdirectories recurse here. A failure midway leaves the already
                            // moved children at the destination and the rest at the source.
                            if (!fsInfo.MoveTo(UPath.Combine(dest.FullName, fsInfo.Name), transferEventHandler, cancellationToken))
                            {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                                return false;
                            }
                        }
                        // The source is removed with a non-forced recursive rm only after all
                        // children have moved and no cancellation was seen. If that rm fails, the
                        // method reports Error even though the contents have moved. FullName takes
                        // the destination string as given, without the AdjustDirectory step used
                        // in the link branch.
                        if (!cancellationToken.IsCancellationRequested && Delete())
                        {
                            FullName = destination;
                            msg.UpdateState(TransferState.Done);
                            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                            return true;
                        }
                    }
                }
            }
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Async twin of MoveTo, awaiting the mv, the destination's creation and refresh, each
        /// child's move and the final DeleteAsync.
        /// </summary>
        public override async Task<bool> MoveToAsync(string destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(destination))
                throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string));

            TransferMessage msg = new(TransferMode.Move, Client.ID, FullName, destination, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (Exists)
            {
                if (CacheObj.ID == FileType.SymlinkDirectory)
                {
                    if (destination.EndsWith(UPath.DirectorySeparator, StringComparison.Ordinal))
                        destination = UPath.AdjustFile(UPath.Combine(destination, Name));
                    string cmd = $"mv {(Client.UseBusyBox ? "-f " : string.Empty)}{UPath.AdjustFile(FullName, QuoteMode.QuoteAlways)} {UPath.Quote(destination, QuoteMode.QuoteAlways)}";
                    int i = await (Client.UseBusyBox
                        ? Client.Device.BusyBox.ShellCmdHResAsync(cmd, cancellationToken)
                        : (Client.UseSu
                            ? Client.Device.Su.ShellCmdHResAsync(cmd, cancellationToken)
                            : Client.ShellCmdHResAsync(cmd, cancellationToken))).ConfigureAwait(false);
                    if (i == 0)
                    {
                        FullName = UPath.AdjustDirectory(destination);
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                        return true;
                    }
                }
                else
                {
                    ADirectoryInfo dest = new(Client, destination);
                    if (!dest.Exists)
                    {
                        await dest.CreateAsync().ConfigureAwait(false);
                        await dest.RefreshAsync().ConfigureAwait(false);
                    }
                    if (dest.Exists)
                    {
                        await foreach(AFileSystemInfo fsInfo in GetFileSystemInfosAsync(cancellationToken).ConfigureAwait(false))
                        {
                            if (!await fsInfo.MoveToAsync(UPath.Combine(dest.FullName, fsInfo.Name), transferEventHandler, cancellationToken).ConfigureAwait(false))
                            {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                                return false;
                            }
                        }
                        if (!cancellationToken.IsCancellationRequested && await DeleteAsync().ConfigureAwait(false))
                        {
                            FullName = destination;
                            msg.UpdateState(TransferState.Done);
                            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                            return true;
                        }
                    }
                }
            }
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Overload with no progress handler.
        /// </summary>
        public bool PullTo(System.IO.DirectoryInfo destination, CancellationToken cancellationToken = default)
        {
            return PullTo(destination, null, cancellationToken);
        }

        /// <summary>
        /// Copies this directory tree to the local file system. The local directory is created when
        /// missing, and System.IO.DirectoryInfo caches its Exists value, so Refresh is needed
        /// before the second check. Subdirectories recurse into this method and files go to
        /// AFileInfo.PullTo. Each local child path joins the local path with the remote Name after
        /// UPath.NormalizePath.
        /// </summary>
        public bool PullTo(System.IO.DirectoryInfo destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (destination is null)
                throw ExFactory.ArgumentNull(nameof(destination), typeof(System.IO.DirectoryInfo));

            TransferMessage msg = new(TransferMode.Pull, Client.ID, FullName, destination.FullName, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (destination != null && Exists)
            {
                if (!destination.Exists)
                {
                    destination.Create();
                    destination.Refresh();
                }
                if (destination.Exists)
                {
                    foreach (AFileSystemInfo fsInfo in GetFileSystemInfos(cancellationToken))
                    {
                        if (fsInfo is ADirectoryInfo dir)
                        {
                            if (!dir.PullTo(new(System.IO.Path.Combine(destination.FullName, UPath.NormalizePath(dir.Name))), transferEventHandler, cancellationToken))
                            {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                                return false;
                            }
                        }
                        else if (fsInfo is AFileInfo file)
                        {
                            if (!file.PullTo(new System.IO.FileInfo(System.IO.Path.Combine(destination.FullName, UPath.NormalizePath(file.Name))), transferEventHandler, cancellationToken))
                            {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                                return false;
                            }
                        }
                    }
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        // Timestamps are applied only after all children are written, because
                        // creating files inside the local directory would change its write time
                        // again. CreationTime is taken from the remote LastWriteTime.
                        destination.CreationTime = LastWriteTime;
                        destination.LastAccessTime = LastAccessTime;
                        destination.LastWriteTime = LastWriteTime;
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                        return true;
                    }
                }
            }
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        public Task<bool> PullToAsync(System.IO.DirectoryInfo destination, CancellationToken cancellationToken = default)
        {
            return PullToAsync(destination, null, cancellationToken);
        }

        /// <summary>
        /// Async twin of PullTo. The local Create and Refresh stay synchronous; only the remote
        /// enumeration and the child pulls are awaited.
        /// </summary>
        public async Task<bool> PullToAsync(System.IO.DirectoryInfo destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (destination is null)
                throw ExFactory.ArgumentNull(nameof(destination), typeof(System.IO.DirectoryInfo));

            TransferMessage msg = new(TransferMode.Pull, Client.ID, FullName, destination.FullName, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (destination != null && Exists)
            {
                if (!destination.Exists)
                {
                    destination.Create();
                    destination.Refresh();
                }
                if (destination.Exists)
                {
                    await foreach (AFileSystemInfo fsInfo in GetFileSystemInfosAsync(cancellationToken).ConfigureAwait(false))
                    {
                        if (fsInfo is ADirectoryInfo dir)
                        {
                            if (!await dir.PullToAsync(new(System.IO.Path.Combine(destination.FullName, UPath.NormalizePath(dir.Name))), transferEventHandler, cancellationToken).ConfigureAwait(false))
                            {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                                return false;
                            }
                        }
                        else if (fsInfo is AFileInfo file)
                        {
                            if (!await file.PullToAsync(new System.IO.FileInfo(System.IO.Path.Combine(destination.FullName, UPath.NormalizePath(file.Name))), transferEventHandler, cancellationToken).ConfigureAwait(false))
                            {
                                msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                                transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                                return false;
                            }
                        }
                    }
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        destination.CreationTime = LastWriteTime;
                        destination.LastAccessTime = LastAccessTime;
                        destination.LastWriteTime = LastWriteTime;
                        msg.UpdateState(TransferState.Done);
                        transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                        return true;
                    }
                }
            }
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Overload with no progress handler.
        /// </summary>
        public bool PushFrom(System.IO.DirectoryInfo source, CancellationToken cancellationToken = default)
        {
            return PushFrom(source, null, cancellationToken);
        }

        /// <summary>
        /// Uploads a local directory tree into this remote path. Create() with parents succeeds
        /// without a command when the path already exists, so pushing into an existing directory
        /// merges into it. Local entries are walked in the order GetFileSystemInfos returns them.
        /// Each remote child is built by path, which refreshes it on the device before its own
        /// push.
        /// </summary>
        public bool PushFrom(System.IO.DirectoryInfo source, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (source is null)
                throw ExFactory.ArgumentNull(nameof(source), typeof(System.IO.DirectoryInfo));

            TransferMessage msg = new(TransferMode.Push, Client.ID, source.FullName, FullName, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (Create())
            {
                foreach (System.IO.FileSystemInfo fsInfo in source.GetFileSystemInfos())
                {
                    // Cancellation is checked before each entry. Breaking out leads to the check
                    // after the loop, which then reports Canceled and returns false.
                    if (cancellationToken.IsCancellationRequested)
                        break;
                    if (fsInfo is System.IO.DirectoryInfo dir)
                    {
                        if (!new ADirectoryInfo(Client, UPath.Combine(FullName, dir.Name)).PushFrom(dir, transferEventHandler, cancellationToken))
                        {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                            return false;
                        }
                    }
                    else if (fsInfo is System.IO.FileInfo file)
                    {
                        if (!new AFileInfo(Client, UPath.Combine(FullName, file.Name)).PushFrom(file, transferEventHandler, cancellationToken))
                        {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                            return false;
                        }
                    }
                }
                // Unlike PullTo, no timestamps are copied onto the remote directory once the push
                // succeeds.
                if (!cancellationToken.IsCancellationRequested)
                {
                    msg.UpdateState(TransferState.Done);
                    transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                    return true;
                }
            }
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        public Task<bool> PushFromAsync(System.IO.DirectoryInfo source, CancellationToken cancellationToken = default)
        {
            return PushFromAsync(source, null, cancellationToken);
        }

        /// <summary>
        /// Async twin of PushFrom. The local listing is still read synchronously; remote creation
        /// and child pushes are awaited.
        /// </summary>
        public async Task<bool> PushFromAsync(System.IO.DirectoryInfo source, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (source is null)
                throw ExFactory.ArgumentNull(nameof(source), typeof(System.IO.DirectoryInfo));

            TransferMessage msg = new(TransferMode.Push, Client.ID, source.FullName, FullName, TransferState.Pending, -1, 0);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            if (await CreateAsync().ConfigureAwait(false))
            {
                foreach (System.IO.FileSystemInfo fsInfo in source.GetFileSystemInfos())
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;
                    if (fsInfo is System.IO.DirectoryInfo dir)
                    {
                        if (!await new ADirectoryInfo(Client, UPath.Combine(FullName, dir.Name)).PushFromAsync(dir, transferEventHandler, cancellationToken).ConfigureAwait(false))
                        {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                            return false;
                        }
                    }
                    else if (fsInfo is System.IO.FileInfo file)
                    {
                        if (!await new AFileInfo(Client, UPath.Combine(FullName, file.Name)).PushFromAsync(file, transferEventHandler, cancellationToken).ConfigureAwait(false))
                        {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
                            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                            return false;
                        }
                    }
                }
                if (!cancellationToken.IsCancellationRequested)
                {
                    msg.UpdateState(TransferState.Done);
                    transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
                    return true;
                }
            }
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Rebuilds the cached state from scratch. CacheObj is cleared first, so when no matching
        /// ls line is found the instance ends with no cache entry at all. One command runs ls -d on
        /// the entry itself, then stat. The output is read in order: the ls line fills CacheObj,
        /// then stat's Access, Change and Modify lines overwrite its times.
        /// </summary>
        public override void Refresh()
        {
            CacheObj = null;
            // ls -d lists the directory entry rather than its contents. The ls path goes through
            // AdjustFile while stat gets the quoted FullName. The ';' separator makes stat run
            // even when ls fails.
            string cmd = $"ls -a -d -l {(Client.UseBusyBox ? "-F -i " : string.Empty)}{UPath.AdjustFile(FullName, QuoteMode.QuoteAlways)}; stat {UPath.Quote(FullName, QuoteMode.QuoteAlways)}";
            foreach (string item in Client.UseBusyBox
                ? Client.Device.BusyBox.ShellCmd(cmd, 0)
                : (Client.UseSu
                    ? Client.Device.Su.ShellCmd(cmd, 0)
                    : Client.ShellCmd(cmd, 0)))
            {
                if (!string.IsNullOrEmpty(item))
                {
                    if (Regex.IsMatch(item, "^(\\s{0,}[0-9]{1,}\\s{1,})?(d|l){1}(-|r|s|t|w|x){9}.*"))
                    {
                        // For a non-root path, the ls line names the entry relative to its parent,
                        // so it is parsed against UPath.GetDirectory(FullName). The root has no
                        // parent and is parsed against itself. In both cases the result is kept
                        // only when it is directory-like and its Path equals FullName, which
                        // rejects a line describing another entry.
                        if (FullName != UPath.DirectorySeparator)
                        {
                            Tuple<bool, IFileSystemCache> cache = TryParseLine(UPath.GetDirectory(FullName), item);
                            if (cache.Item1 && (cache.Item2.ID == FileType.Directory || cache.Item2.ID == FileType.SymlinkDirectory || cache.Item2.ID == FileType.SDCard) && cache.Item2.Path == FullName)
                                CacheObj = cache.Item2;
                        }
                        else
                        {
                            Tuple<bool, IFileSystemCache> cache = TryParseLine(item);
                            if (cache.Item1 && (cache.Item2.ID == FileType.Directory || cache.Item2.ID == FileType.SymlinkDirectory || cache.Item2.ID == FileType.SDCard) && cache.Item2.Path == FullName)
                                CacheObj = cache.Item2;
                        }
                    }
                    else if (CacheObj != null)
                    {
                        // Timestamp lines count only once the ls line has produced CacheObj, which
                        // holds because ls runs first in the command. The pattern needs a numeric
                        // date, a time and an optional ±hhmm offset, so stat's 'Access:
                        // (0755/...)' permissions line never matches.
                        Match match = Regex.Match(item, "^(Access|Change|Modify):\\s{0,}(?<DATE>[0-9\\-]{1,})\\s{1,}(?<TIME>[0-9\\:\\.]{1,})(\\s{1,}[-+][0-9]{4})?$");
                        if (match.Success)
                        {
                            GroupCollection groups = match.Groups;
                            // The time is cut to its first 16 characters to fit
                            // 'HH:mm:ss.fffffff', the seven fractional digits DateTime holds:
                            // '12:34:56.123456789' becomes '12:34:56.1234567'. Shorter times such
                            // as '12:34:56' are skipped, leaving the times CacheObj already had.
                            // The offset is ignored, so the parsed value has
                            // DateTimeKind.Unspecified.
                            if (groups["TIME"].Value.Length >= 16 && DateTime.TryParseExact(groups["DATE"].Value + " " + groups["TIME"].Value[..16], "yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime timestamp))
                            {
                                // The line's prefix, compared ignoring case, picks ATime, CTime or
                                // MTime. The cast requires CacheObj to be a FileSystemCache.
                                if (item.StartsWith("Access", StringComparison.OrdinalIgnoreCase))
                                    ((FileSystemCache)CacheObj).ATime = timestamp;
                                else if (item.StartsWith("Change", StringComparison.OrdinalIgnoreCase))
                                    ((FileSystemCache)CacheObj).CTime = timestamp;
                                else if (item.StartsWith("Modify", StringComparison.OrdinalIgnoreCase))
                                    ((FileSystemCache)CacheObj).MTime = timestamp;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Async twin of Refresh. The whole output is awaited first, then lines are processed in
        /// the same order with the same rules.
        /// </summary>
        public override async Task RefreshAsync()
        {
            CacheObj = null;
            string cmd = $"ls -a -d -l {(Client.UseBusyBox ? "-F -i " : string.Empty)}{UPath.AdjustFile(FullName, QuoteMode.QuoteAlways)}; stat {UPath.Quote(FullName, QuoteMode.QuoteAlways)}";
            IEnumerable<string> items = await (Client.UseBusyBox
                ? Client.Device.BusyBox.ShellCmdAsync(cmd, 0)
                : (Client.UseSu
                    ? Client.Device.Su.ShellCmdAsync(cmd, 0)
                    : Client.ShellCmdAsync(cmd, 0))).ConfigureAwait(false);
            foreach (string item in items)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    if (Regex.IsMatch(item, "^(\\s{0,}[0-9]{1,}\\s{1,})?(d|l){1}(-|r|s|t|w|x){9}.*"))
                    {
                        if (FullName != UPath.DirectorySeparator)
                        {
                            Tuple<bool, IFileSystemCache> cache = await TryParseLineAsync(UPath.GetDirectory(FullName), item).ConfigureAwait(false);
                            if (cache.Item1 && (cache.Item2.ID == FileType.Directory || cache.Item2.ID == FileType.SymlinkDirectory || cache.Item2.ID == FileType.SDCard) && cache.Item2.Path == FullName)
                                CacheObj = cache.Item2;
                        }
                        else
                        {
                            Tuple<bool, IFileSystemCache> cache = await TryParseLineAsync(item).ConfigureAwait(false);
                            if (cache.Item1 && (cache.Item2.ID == FileType.Directory || cache.Item2.ID == FileType.SymlinkDirectory || cache.Item2.ID == FileType.SDCard) && cache.Item2.Path == FullName)
                                CacheObj = cache.Item2;
                        }
                    }
                    else if (CacheObj != null)
                    {
                        Match match = Regex.Match(item, "^(Access|Change|Modify):\\s{0,}(?<DATE>[0-9\\-]{1,})\\s{1,}(?<TIME>[0-9\\:\\.]{1,})(\\s{1,}[-+][0-9]{4})?$");
                        if (match.Success)
                        {
                            GroupCollection groups = match.Groups;
                            if (groups["TIME"].Value.Length >= 16 && DateTime.TryParseExact(groups["DATE"].Value + " " + groups["TIME"].Value[..16], "yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime timestamp))
                            {
                                if (item.StartsWith("Access", StringComparison.OrdinalIgnoreCase))
                                    ((FileSystemCache)CacheObj).ATime = timestamp;
                                else if (item.StartsWith("Change", StringComparison.OrdinalIgnoreCase))
                                    ((FileSystemCache)CacheObj).CTime = timestamp;
                                else if (item.StartsWith("Modify", StringComparison.OrdinalIgnoreCase))
                                    ((FileSystemCache)CacheObj).MTime = timestamp;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames in place within the same parent. It returns false without running a command for
        /// the root, for names containing the separator, for '.' or '..', and when the path-built
        /// instance for the new name reports Exists. Both paths go through AdjustFile, and -f is
        /// added only under BusyBox. No transfer events are raised, and only FullName changes on
        /// success.
        /// </summary>
        public override bool Rename(string newName)
        {
            if (string.IsNullOrEmpty(newName))
                throw ExFactory.ArgumentNullOrEmpty(nameof(newName), typeof(string));
            if (FullName == UPath.DirectorySeparator || newName.Contains(UPath.DirectorySeparator, StringComparison.Ordinal) || newName == "." || newName == "..")
                return false;
            ADirectoryInfo newDir = new(Client, UPath.Combine(UPath.GetDirectory(FullName), newName));
            if (!newDir.Exists)
            {
                string cmd = $"mv {(Client.UseBusyBox ? "-f " : string.Empty)}{UPath.AdjustFile(FullName, QuoteMode.QuoteAlways)} {UPath.AdjustFile(newDir.FullName, QuoteMode.QuoteAlways)}";
                int i = Client.UseBusyBox
                    ? Client.Device.BusyBox.ShellCmdHRes(cmd)
                    : (Client.UseSu
                        ? Client.Device.Su.ShellCmdHRes(cmd)
                        : Client.ShellCmdHRes(cmd));
                if (i == 0)
                {
                    FullName = newDir.FullName;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Async twin of Rename. The existence check on the new path still goes through the path
        /// constructor's synchronous Refresh.
        /// </summary>
        public override async Task<bool> RenameAsync(string newName)
        {
            if (string.IsNullOrEmpty(newName))
                throw ExFactory.ArgumentNullOrEmpty(nameof(newName), typeof(string));
            if (FullName == UPath.DirectorySeparator || newName.Contains(UPath.DirectorySeparator, StringComparison.Ordinal) || newName == "." || newName == "..")
                return false;
            ADirectoryInfo newDir = new(Client, UPath.Combine(UPath.GetDirectory(FullName), newName));
            if (!newDir.Exists)
            {
                string cmd = $"mv {(Client.UseBusyBox ? "-f " : string.Empty)}{UPath.AdjustFile(FullName, QuoteMode.QuoteAlways)} {UPath.AdjustFile(newDir.FullName, QuoteMode.QuoteAlways)}";
                int i = await (Client.UseBusyBox
                    ? Client.Device.BusyBox.ShellCmdHResAsync(cmd)
                    : (Client.UseSu
                        ? Client.Device.Su.ShellCmdHResAsync(cmd)
                        : Client.ShellCmdHResAsync(cmd))).ConfigureAwait(false);
                if (i == 0)
                {
                    FullName = newDir.FullName;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses the ls line of one of this directory's children, with FullName as the parent
        /// path. Refresh uses the two-argument form with the parent path instead, because it parses
        /// the directory's own line.
        /// </summary>
        public Tuple<bool, IFileSystemCache> TryParseLine(string rawItem)
        {
            return TryParseLine(FullName, rawItem);
        }

        /// <summary>
        /// Async form of the child-line parse, again using FullName as the parent path.
        /// </summary>
        public Task<Tuple<bool, IFileSystemCache>> TryParseLineAsync(string rawItem)
        {
            return TryParseLineAsync(FullName, rawItem);
        }

        /// <summary>
        /// null is never equal. Otherwise equality is decided by the base class, and GetHashCode
        /// defers there too, so the two stay consistent.
        /// </summary>
        public bool Equals(ADirectoryInfo item)
        {
            if (item is null)
                return false;
            return base.Equals(item);
        }

        /// <summary>
        /// Any object that is not an ADirectoryInfo becomes null through 'as' and therefore
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as ADirectoryInfo);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Two null references are equal; a null and a non-null reference are unequal whichever
        /// side holds the null.
        /// </summary>
        public static bool operator ==(ADirectoryInfo left, ADirectoryInfo right)
        {
            if (left is not null)
                return left.Equals(right);
            return right is null;
        }

        public static bool operator !=(ADirectoryInfo left, ADirectoryInfo right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Format 'ls' renders a listing-style line; any other value, including null, returns
        /// FullName. The line uses 'd' when SymbolicPath is null and 'l' otherwise, a fixed link
        /// count of 0, size 4096 for real directories and Size for links, LastWriteTime to the
        /// minute, and ' -&gt; target/' for links. Reading Size for a link can run du on the device
        /// through the Size getter.
        /// </summary>
        public override string ToString(string format)
        {
            string result;
            if (format == "ls")
                result = $"{INode.ToString(NumberFormatInfo.InvariantInfo)} {(SymbolicPath == null ? "d" : "l")}{Permission} 0 {Owner} {Group} {(SymbolicPath == null ? 4096 : Size).ToString(NumberFormatInfo.InvariantInfo)} {LastWriteTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)} {Name}{(SymbolicPath == null ? string.Empty : " -> " + SymbolicPath + "/")}";
            else
                result = FullName;
            return result;
        }
        #endregion
    }
}
