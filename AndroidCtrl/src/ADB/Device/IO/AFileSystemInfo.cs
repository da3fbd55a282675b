using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Device.IO
{
    /// <summary>
    /// Describe the abstraction of <see cref="FileInfoItem"/> and <see cref="DirectoryInfoItem"/>.
    /// </summary>
    public abstract class AFileSystemInfo : IEquatable<AFileSystemInfo>
    {
        private static readonly DateTime DT = new DateTime(1970, 1, 1, 0, 0, 0);

        internal AFileSystemInfo(IADBClient adb)
        {
            this.Client = adb ?? throw ExFactory.ArgumentNull(nameof(adb), typeof(IADBClient));
        }

        internal AFileSystemInfo(IADBClient adb, IFileSystemCache cache)
        {
            this.Client = adb ?? throw ExFactory.ArgumentNull(nameof(adb), typeof(IADBClient));
            this.CacheObj = cache ?? throw ExFactory.ArgumentNull(nameof(cache), typeof(IFileSystemCache));
            if (string.IsNullOrEmpty(this.CacheObj.Path))
                throw ExFactory.ArgumentNullOrEmpty(nameof(this.CacheObj.Path), typeof(string));
        }

        /// <summary>
        /// Gets the <see cref="ADB.Device.IO.FileSystem"/>'s information.
        /// </summary>
        protected IFileSystemCache? CacheObj { get; set; }

        /// <summary>
        /// Gets the <see cref="IADBClient"/> used.
        /// </summary>
        protected IADBClient Client { get; }

        /// <summary>
        /// Gets the time of the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/>'s last metadata change.
        /// </summary>
        public DateTime ChangeTime => this.CacheObj?.CTime ?? AFileSystemInfo.DT;

        /// <summary>
        /// Determines whether the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/> exists.
        /// </summary>
        public bool Exists => this.CacheObj != null;

        /// <summary>
        /// Gets a string representing the <see cref="AFileSystemInfo"/>'s full path.
        /// </summary>
        public string FullName { get; protected set; }

        /// <summary>
        /// Gets the <see cref="AFileSystemInfo"/>'s group.
        /// </summary>
        public string? Group => this.CacheObj?.Group;

        /// <summary>
        /// Gets the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/>'s INode.
        /// </summary>
        public ulong INode => this.CacheObj?.INode ?? 0L;

        /// <summary>
        /// Gets the time of the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/>'s last access.
        /// </summary>
        public DateTime LastAccessTime => this.CacheObj?.ATime ?? AFileSystemInfo.DT;

        /// <summary>
        /// Gets the time of the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/>'s last write.
        /// </summary>
        public DateTime LastWriteTime => this.CacheObj?.MTime ?? AFileSystemInfo.DT;

        /// <summary>
        /// Gets the name of the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/>.
        /// </summary>
        public string Name => UPath.GetName(this.FullName);

        /// <summary>
        /// Gets the <see cref="AFileSystemInfo"/>'s owner.
        /// </summary>
        public string? Owner => this.CacheObj?.Owner;

        /// <summary>
        /// Gets the <see cref="AFileSystemInfo"/>'s permission.
        /// </summary>
        public string? Permission => this.CacheObj?.Permission;

        /// <summary>
        /// Gets the size, in bytes, of the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/>.<br/>
        /// If <see cref="AFileSystemInfo"/> is a <see cref="DirectoryInfoItem"/> or a <see cref="FileInfoItem"/> matching a directory, returns -1.
        /// </summary>
        public virtual long Size => this.CacheObj?.Size ?? -1;

        /// <summary>
        /// Gets a string representing the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/>'s symbolic path.
        /// </summary>
        public string? SymbolicPath => this.CacheObj?.SymPath;

        /// <summary>
        /// Gets a string representing the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/>'s type.
        /// </summary>
        public string? Type => this.CacheObj?.Type;

        /// <summary>
        /// Copies the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/> to the destination.
        /// </summary>
        /// <param name="destination">The destination path.</param>
        /// <param name="transferEventHandler">The handler notified about the transfer.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        /// <returns></returns>
        public abstract bool CopyTo(string destination, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default(CancellationToken));

        /// <inheritdoc cref="CopyTo(string, FileTransferEventHandler, CancellationToken)"/>
        public abstract Task<bool> CopyToAsync(string destination, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Deletes the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/>.
        /// </summary>
        /// <returns></returns>
        public abstract bool Delete();

        /// <inheritdoc cref="Delete()"/>
        /// <param name="force"><see langword="true"/> to force the deletion.</param>
        public abstract bool Delete(bool force);

        /// <inheritdoc cref="Delete(bool)"/>
        /// <param name="force"><see langword="true"/> to force the deletion.</param>
        /// <param name="transferEventHandler">The handler notified about the progress.</param>
        public abstract bool Delete(bool force, FileTransferEventHandler? transferEventHandler);

        /// <inheritdoc cref="Delete()"/>
        public abstract Task<bool> DeleteAsync();

        /// <inheritdoc cref="Delete(bool)"/>
        public abstract Task<bool> DeleteAsync(bool force);

        /// <inheritdoc cref="Delete(bool, FileTransferEventHandler)"/>
        public abstract Task<bool> DeleteAsync(bool force, FileTransferEventHandler? transferEventHandler);

        /// <summary>
        /// Moves the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/> to the destination.
        /// </summary>
        /// <param name="destination">The destination path.</param>
        /// <param name="transferEventHandler">The handler notified about the transfer.</param>
        /// <param name="cancellationToken">The token to cancel the operation.</param>
        /// <returns></returns>
        public abstract bool MoveTo(string destination, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default(CancellationToken));

        /// <inheritdoc cref="MoveTo(string, FileTransferEventHandler, CancellationToken)"/>
        public abstract Task<bool> MoveToAsync(string destination, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Refreshes the <see cref="AFileSystemInfo"/>'s information.
        /// </summary>
        public abstract void Refresh();

        /// <inheritdoc cref="Refresh()"/>
        public abstract Task RefreshAsync();

        /// <summary>
        /// Renames the <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/>.
        /// </summary>
        /// <param name="newName">The new name.</param>
        /// <returns></returns>
        public abstract bool Rename(string newName);

        /// <inheritdoc cref="Rename(string)"/>
        public abstract Task<bool> RenameAsync(string newName);

        /// <summary>
        /// Modify the access permissions of the associated <see cref="AFileSystemInfo"/>'s <see cref="ADB.Device.IO.FileSystem"/>.
        /// </summary>
        /// <param name="chmod">The access mode. It's comparable to the Linux chmod command.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"/>
        public bool Chmod(string chmod)
        {
            if (string.IsNullOrEmpty(chmod)) throw ExFactory.ArgumentNullOrEmpty(nameof(chmod), typeof(string));

            if (chmod.Length == 9)
                chmod = ToolBox.ConvertUnixChmod(chmod);

            if (!Regex.IsMatch(chmod, @"^[0-7ugoarwxXst+,=-]+$"))
                return false;

            string cmd = "chmod " + chmod + " " + UPath.Quote(this.FullName);

            return (this.Client.UseSu ? this.Client.Device.Su.ShellCmdHRes(cmd) : this.Client.ShellCmdHRes(cmd)) == 0;
        }

        /// <inheritdoc cref="Chmod(string)"/>
        public async Task<bool> ChmodAsync(string chmod)
        {
            if (string.IsNullOrEmpty(chmod)) throw ExFactory.ArgumentNullOrEmpty(nameof(chmod), typeof(string));

            if (chmod.Length == 9)
                chmod = ToolBox.ConvertUnixChmod(chmod);

            if (!Regex.IsMatch(chmod, @"^[0-7ugoarwxXst+,=-]+$"))
                return false;

            string cmd = "chmod " + chmod + " " + UPath.Quote(this.FullName);

            return (await (this.Client.UseSu ? this.Client.Device.Su.ShellCmdHResAsync(cmd) : this.Client.ShellCmdHResAsync(cmd)).ConfigureAwait(false)) == 0;
        }

        /// <inheritdoc cref="CopyToAsync(string, FileTransferEventHandler, CancellationToken)"/>
        public bool CopyTo(string destination, CancellationToken cancellationToken = default(CancellationToken)) => CopyTo(destination, null, cancellationToken);

        /// <inheritdoc cref="CopyToAsync(string, FileTransferEventHandler, CancellationToken)"/>
        public Task<bool> CopyToAsync(string destination, CancellationToken cancellationToken = default(CancellationToken)) => CopyToAsync(destination, null, cancellationToken);

        /// <summary>
        /// Gets the value of the <see cref="AFileSystemInfo.CacheObj"/>.
        /// </summary>
        /// <returns></returns>
        public IFileSystemCache? GetCache() => this.CacheObj;

        /// <summary>
        /// Create a hard link (or symbolic link by default) from the file to the destination.
        /// </summary>
        /// <param name="destination">The path to the new linked file.</param>
        /// <param name="symlink"><see langword="true"/> to create a symbolic link, otherwise, create an hard link.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"/>
        public bool LinkTo(string destination, bool symlink = true)
        {
            if (string.IsNullOrEmpty(destination)) throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string));

            string cmd = $"ln {(symlink ? "-s " : string.Empty)}{UPath.Quote(this.FullName)} {UPath.Quote(UPath.AdjustFile(destination))}";

            return (this.Client.UseSu ? this.Client.Device.Su.ShellCmdHRes(cmd) : this.Client.ShellCmdHRes(cmd)) == 0;
        }

        /// <inheritdoc cref="LinkTo(string, bool)"/>
        /// <exception cref="ArgumentNullException"/>
        public async Task<bool> LinkToAsync(string destination, bool symlink = true)
        {
            if (string.IsNullOrEmpty(destination)) throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string));

            var cmd = $"ln {(symlink ? "-s " : string.Empty)}{UPath.Quote(this.FullName)} {UPath.Quote(UPath.AdjustFile(destination))}";

            return (await (this.Client.UseSu ? this.Client.Device.Su.ShellCmdHResAsync(cmd) : this.Client.ShellCmdHResAsync(cmd)).ConfigureAwait(false)) == 0;
        }

        /// <inheritdoc cref="MoveToAsync(string, FileTransferEventHandler, CancellationToken)"/>
        public bool MoveTo(string destination, CancellationToken cancellationToken = default(CancellationToken)) => MoveTo(destination, null, cancellationToken);


        /// <inheritdoc cref="MoveToAsync(string, FileTransferEventHandler, CancellationToken)"/>
        public Task<bool> MoveToAsync(string destination, CancellationToken cancellationToken = default(CancellationToken)) => MoveToAsync(destination, null, cancellationToken);

        /// <summary>
        /// Attempts to parse the specified <paramref name="rawItem"/>.
        /// </summary>
        /// <param name="directoryPath">The <see cref="Directory"/>'s path.</param>
        /// <param name="rawItem">A <see cref="string"/> as Linux ls formatted.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"/>
        protected Tuple<bool, IFileSystemCache?> TryParseLine(string directoryPath, string rawItem)
        {
            if (string.IsNullOrEmpty(directoryPath)) throw ExFactory.ArgumentNullOrEmpty(nameof(directoryPath), typeof(string));
            if (string.IsNullOrEmpty(rawItem)) throw ExFactory.ArgumentNullOrEmpty(nameof(rawItem), typeof(string));

            string format = "yyyy-MM-dd HH:mm";
            const string regex = @"^\s{0,}((?<INODE>[0-9]{1,})\s{1,})?(?<TYPE>(-|b|c|d|l|s|p){1})(?<PERM>((-|r|s|t|w|x){9}|[0-9]{4}))(\s{1,}(?<INCLUDES>[0-9]{1,}))?\s{1,}(?<OWNER>.*?)\s{1,}(?<GROUP>.*?)(\s{1,}(?<ID>[0-9]{1,},))?\s{1,}(?<SIZE>[0-9]{1,})?\s{1,}(?<DATE>.*?)\s{1,}(?<TIME>[0-9:\.]{4,13})\s{1,}(\x1b\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<NAME>.*?)(\x1b\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(\s{1,}->\s{1,}(\x1b\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<SYMLINK>.*?)(\x1b\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?)?(?<SUBTYPE>(\*|\/){1})?$";
            var regexMatch = Regex.Match(rawItem, regex, RegexOptions.ExplicitCapture);
            var groups = regexMatch.Groups;

            var datas = new[] { // MAX: 11 !!!
                groups["TYPE"].Value,
                groups["NAME"].Value,
                groups["SYMLINK"].Value,
                groups["INODE"].Value,
                groups["PERM"].Value,
                groups["OWNER"].Value,
                groups["GROUP"].Value,
                groups["ID"].Value,
                groups["SIZE"].Value,
                groups["DATE"].Value + " " + groups["TIME"].Value,
                groups["SUBTYPE"].Value
            };

            if (!ulong.TryParse(datas[3], out var inode))
                inode = 0;

            if (!long.TryParse(datas[8], out var size))
                size = -1;

            if (this.Client.UseBusyBox)
                format = (Regex.IsMatch(datas[9], "[a-z]{3} [0-9]{2}", RegexOptions.IgnoreCase) ? "MMM dd" : "MMM  d") + " " + (datas[9].Contains(':', StringComparison.Ordinal) ? "HH:mm" : "yyyy");

            if (!DateTime.TryParseExact(datas[9], format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                date = AFileSystemInfo.DT;

            if (!Regex.IsMatch(datas[1], @"^(\.){1,2}$"))
            {
                datas[1] = (datas[1].StartsWith(directoryPath, StringComparison.Ordinal) ? datas[1][directoryPath.Length..] : datas[1]);
                var tFP = UPath.AdjustFile(UPath.Combine(directoryPath, datas[1]));
                var tDP = UPath.AdjustDirectory(UPath.Combine(directoryPath, datas[1]));

                switch (datas[0])
                {
                    case "-": // regular file
                        var extension = datas[1].Split('.');
                        return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, null, FileType.File, inode, extension.Length > 1 ? extension[^1] : datas[0], datas[4], datas[5], datas[6], size, date));
                    case "b": // block special file
                        return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, null, FileType.File, inode, datas[0], datas[4], datas[5], datas[6], size, date));
                    case "c": // character special file
                        return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, null, FileType.File, inode, datas[0], datas[4], datas[5], datas[6], size, date));
                    case "d": // directory
                        if (Regex.IsMatch(tDP, @"^(/(mnt(/media_rw)?|storage))?/(ext)?(_)?sd(card)?(-)?(ext)?[0-9]{0,}/$", RegexOptions.IgnoreCase))
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tDP, null, FileType.SDCard, inode, $"{FileType.SDCard}", datas[4], datas[5], datas[6], -1, date));
                        else
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tDP, null, FileType.Directory, inode, datas[0], datas[4], datas[5], datas[6], -1, date));
                    case "l": // symbolic link
                        if (!string.IsNullOrEmpty(datas[2]) && !datas[2].StartsWith('/'))
                            datas[2] = UPath.Combine(directoryPath, datas[2]);
                        if (Regex.IsMatch(tDP, @"^(/(mnt(/media_rw)?|storage))?/(ext)?(_)?sd(card)?(-)?(ext)?[0-9]{0,}/$", RegexOptions.IgnoreCase))
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tDP, UPath.AdjustDirectory(datas[2]), FileType.SDCard, inode, $"{FileType.SDCard}", datas[4], datas[5], datas[6], -1, date));
                        else if (this.Client.UseBusyBox && datas[10] == "/")
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tDP, UPath.AdjustDirectory(datas[2]), FileType.SymlinkDirectory, inode, datas[0], datas[4], datas[5], datas[6], size, date));
                        else if (this.Client.UseBusyBox && datas[10] == "*")
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, UPath.AdjustFile(datas[2]), FileType.SymlinkFile, inode, datas[0], datas[4], datas[5], datas[6], size, date));
                        else if(!string.IsNullOrEmpty(datas[2]) && IsDirectory(datas[2]))
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tDP, UPath.AdjustDirectory(datas[2]), FileType.SymlinkDirectory, inode, datas[0], datas[4], datas[5], datas[6], size, date));
                        else 
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, UPath.AdjustFile(datas[2]), FileType.SymlinkFile, inode, datas[0], datas[4], datas[5], datas[6], size, date));
                    case "p": // named pipe
                        return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, null, FileType.File, inode, datas[0], datas[4], datas[5], datas[6], size, date));
                    case "s": // Local Socket
                        return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, null, FileType.File, inode, datas[0], datas[4], datas[5], datas[6], size, date));
                    default:
                        break;
                }
            }

            return new Tuple<bool, IFileSystemCache?>(false, null);
        }

        /// <summary>
        /// Attempts to parse the specified <paramref name="rawItem"/>.
        /// </summary>
        /// <param name="directoryPath">The <see cref="Directory"/>'s path.</param>
        /// <param name="rawItem">A <see cref="string"/> as Linux ls formatted.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"/>
        protected async Task<Tuple<bool, IFileSystemCache?>> TryParseLineAsync(string directoryPath, string rawItem)
        {
            if (string.IsNullOrEmpty(directoryPath)) throw ExFactory.ArgumentNullOrEmpty(nameof(directoryPath), typeof(string));
            if (string.IsNullOrEmpty(rawItem)) throw ExFactory.ArgumentNullOrEmpty(nameof(rawItem), typeof(string));

            string format = "yyyy-MM-dd HH:mm";
            const string regex = @"^\s{0,}((?<INODE>[0-9]{1,})\s{1,})?(?<TYPE>(-|b|c|d|l|s|p){1})(?<PERM>((-|r|s|t|w|x){9}|[0-9]{4}))(\s{1,}(?<INCLUDES>[0-9]{1,}))?\s{1,}(?<OWNER>.*?)\s{1,}(?<GROUP>.*?)(\s{1,}(?<ID>[0-9]{1,},))?\s{1,}(?<SIZE>[0-9]{1,})?\s{1,}(?<DATE>.*?)\s{1,}(?<TIME>[0-9:\.]{4,13})\s{1,}(\x1b\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<NAME>.*?)(\x1b\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(\s{1,}->\s{1,}(\x1b\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?(?<SYMLINK>.*?)(\x1b\[([0-9]{1,};)?([0-9]{1,})?[a-zA-Z]{1}(=)?)?)?(?<SUBTYPE>(\*|\/){1})?$";
            var regexMatch = Regex.Match(rawItem, regex, RegexOptions.ExplicitCapture);
            var groups = regexMatch.Groups;

            var datas = new[] { // MAX: 11 !!!
                groups["TYPE"].Value,
                groups["NAME"].Value,
                groups["SYMLINK"].Value,
                groups["INODE"].Value,
                groups["PERM"].Value,
                groups["OWNER"].Value,
                groups["GROUP"].Value,
                groups["ID"].Value,
                groups["SIZE"].Value,
                groups["DATE"].Value + " " + groups["TIME"].Value,
                groups["SUBTYPE"].Value
            };

            if (!ulong.TryParse(datas[3], out var iNode))
                iNode = 0;

            if (!long.TryParse(datas[8], out var size))
                size = -1;

            if (this.Client.UseBusyBox)
                format = (Regex.IsMatch(datas[9], "[a-z]{3} [0-9]{2}", RegexOptions.IgnoreCase) ? "MMM dd" : "MMM  d") + " " + (datas[9].Contains(':', StringComparison.Ordinal) ? "HH:mm" : "yyyy");

            if (!DateTime.TryParseExact(datas[9], format, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                date = AFileSystemInfo.DT;

            if (!Regex.IsMatch(datas[1], @"^(\.){1,2}$"))
            {
                datas[1] = (datas[1].StartsWith(directoryPath, StringComparison.Ordinal) ? datas[1][directoryPath.Length..] : datas[1]);
                var tFP = UPath.AdjustFile(UPath.Combine(directoryPath, datas[1]));
                var tDP = UPath.AdjustDirectory(UPath.Combine(directoryPath, datas[1]));

                switch (datas[0])
                {
                    case "-": // regular file
                        var extension = datas[1].Split('.');
                        return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, null, FileType.File, iNode, extension.Length > 1 ? extension[^1] : datas[0], datas[4], datas[5], datas[6], size, date));
                    case "b": // block special file
                        return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, null, FileType.File, iNode, datas[0], datas[4], datas[5], datas[6], size, date));
                    case "c": // character special file
                        return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, null, FileType.File, iNode, datas[0], datas[4], datas[5], datas[6], size, date));
                    case "d": // directory
                        if (Regex.IsMatch(tDP, @"^(/(mnt(/media_rw)?|storage))?/(ext)?(_)?sd(card)?(-)?(ext)?[0-9]{0,}/$", RegexOptions.IgnoreCase))
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tDP, null, FileType.SDCard, iNode, $"{FileType.SDCard}", datas[4], datas[5], datas[6], -1, date));
                        else
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tDP, null, FileType.Directory, iNode, datas[0], datas[4], datas[5], datas[6], -1, date));
                    case "l": // symbolic link
                        if (!string.IsNullOrEmpty(datas[2]) && !datas[2].StartsWith('/'))
                            datas[2] = UPath.Combine(directoryPath, datas[2]);
                        if (Regex.IsMatch(tDP, @"^(/(mnt(/media_rw)?|storage))?/(ext)?(_)?sd(card)?(-)?(ext)?[0-9]{0,}/$", RegexOptions.IgnoreCase))
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tDP, UPath.AdjustDirectory(datas[2]), FileType.SDCard, iNode, $"{FileType.SDCard}", datas[4], datas[5], datas[6], -1, date));
                        else if (this.Client.UseBusyBox && datas[10] == "/")
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tDP, UPath.AdjustDirectory(datas[2]), FileType.SymlinkDirectory, iNode, datas[0], datas[4], datas[5], datas[6], size, date));
                        else if (this.Client.UseBusyBox && datas[10] == "*")
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, UPath.AdjustFile(datas[2]), FileType.SymlinkFile, iNode, datas[0], datas[4], datas[5], datas[6], size, date));
                        else if (!string.IsNullOrEmpty(datas[2]) && await this.IsDirectoryAsync(datas[2]).ConfigureAwait(false))
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tDP, UPath.AdjustDirectory(datas[2]), FileType.SymlinkDirectory, iNode, datas[0], datas[4], datas[5], datas[6], size, date));
                        else
                            return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, UPath.AdjustFile(datas[2]), FileType.SymlinkFile, iNode, datas[0], datas[4], datas[5], datas[6], size, date));
                    case "p": // named pipe
                        return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, null, FileType.File, iNode, datas[0], datas[4], datas[5], datas[6], size, date));
                    case "s": // Local Socket
                        return new Tuple<bool, IFileSystemCache?>(true, new FileSystemCache(datas[1], tFP, null, FileType.File, iNode, datas[0], datas[4], datas[5], datas[6], size, date));
                    default:
                        break;
                }
            }

            return new Tuple<bool, IFileSystemCache?>(false, null);
        }

        /// <inheritdoc cref="IEquatable{AFileSystemInfo}.Equals(AFileSystemInfo?)"/>
        public bool Equals(AFileSystemInfo? obj)
        {
            if (obj is null) return false;

            return
                ReferenceEquals(this.CacheObj, obj.CacheObj)
                && ReferenceEquals(this.Client, obj.Client)
                && this.FullName == obj.FullName;
        }

        /// <inheritdoc cref="object.Equals(object?)"/>
        public override bool Equals(object? obj) => this.Equals(obj as AFileSystemInfo);

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 8193;

                hash = ((hash * 523) + this.CacheObj?.GetHashCode()) ?? 0;
                hash = ((hash * 523) + this.Client?.GetHashCode()) ?? 0;
                hash = ((hash * 523) + this.FullName?.GetHashCode(StringComparison.Ordinal)) ?? 0;

                return hash;
            }
        }

        /// <summary>
        /// Indicates whether the specified <see cref="AFileSystemInfo"/> are equal.
        /// </summary>
        /// <param name="left">The left <see cref="AFileSystemInfo"/>.</param>
        /// <param name="right">The right <see cref="AFileSystemInfo"/>.</param>
        /// <returns></returns>
        public static bool operator ==(AFileSystemInfo? left, AFileSystemInfo? right)
        {
            if (left is not null)
                return left.Equals(right);
            else
                return right is null;
        }

        /// <summary>
        /// Indicates whether the specified <see cref="AFileSystemInfo"/> are different.
        /// </summary>
        /// <param name="left">The left <see cref="AFileSystemInfo"/>.</param>
        /// <param name="right">The right <see cref="AFileSystemInfo"/>.</param>
        /// <returns></returns>
        public static bool operator !=(AFileSystemInfo? left, AFileSystemInfo? right) => !(left == right);

        /// <inheritdoc cref="object.ToString()"/>
        public override string ToString() => ToString(null);

        /// <inheritdoc cref="ToString()"/>
        /// <param name="format">Not use in this context. Set it to <see langword="null"/>.</param>
        public abstract string ToString(string? format);

        private bool IsDirectory(string path)
        {
            string tCmd = "ls -a -d -l " + UPath.Quote(path);

            foreach (var item in (this.Client.UseSu ? this.Client.Device.Su.ShellCmd(tCmd) : this.Client.ShellCmd(tCmd)))
            {
                if (!string.IsNullOrEmpty(item) && Regex.IsMatch(item, @"^(\s{0,}[0-9]{1,}\s{1,})?(d|l){1}(-|r|s|t|w|x){9}.*"))
                    return true;
            }

            return false;
        }

        private async Task<bool> IsDirectoryAsync(string path)
        {
            string tCmd = "ls -a -d -l " + UPath.Quote(path);

            foreach (var item in await (this.Client.UseSu ? this.Client.Device.Su.ShellCmdAsync(tCmd) : this.Client.ShellCmdAsync(tCmd)).ConfigureAwait(false))
            {
                if (!string.IsNullOrEmpty(item) && Regex.IsMatch(item, @"^(\s{0,}[0-9]{1,}\s{1,})?(d|l){1}(-|r|s|t|w|x){9}.*"))
                    return true;
            }

            return false;
        }
    }
}
