/*
 * Represents one file on an Android device, reached through an IADBClient, and carries out file
 * operations either by building shell commands (echo, chown, cp, mv, rm, ls, stat) or by streaming
 * data through AFileStream. Metadata comes from Refresh, which parses ls and stat output into a
 * cache entry. The path constructor calls Refresh at once, while the cache constructor takes an
 * existing entry and makes no device call. Copy, move and refresh pick the shell in the order
 * BusyBox, then su, then the plain shell; delete and append pick only between su and the plain
 * shell. Shell commands count exit code zero as success. Copy, move, delete, pull and push each
 * report a TransferMessage through the optional handler, first as Pending and then with its final
 * state, and failed streamed transfers remove what was written at the destination.
 */
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Device.IO
{
    /// <summary>
    /// Wraps one remote path held in FullName, which changes only in the constructors and after a
    /// successful move. Equality extends the base comparison with the parent directory and the
    /// extension.
    /// </summary>
    public sealed class AFileInfo : AFileSystemInfo, IEquatable<AFileInfo>
    {
        public AFileInfo(IADBClient adb, string remoteFile)
            : base(adb)
        {
            // A null or empty path throws before any device work, so Refresh never runs on an
            // empty path.
            if (string.IsNullOrEmpty(remoteFile)) { throw ExFactory.ArgumentNullOrEmpty(nameof(remoteFile), typeof(string)); }

            // The path is normalised before it is stored. Refresh later matches parsed entries
            // against FullName by exact string equality, so the stored form matters.
            FullName = UPath.AdjustFile(remoteFile, UPath.Caller.None);

            // Loads metadata straight away: building an instance by path runs an ls/stat shell
            // command on the device and blocks until it returns.
            Refresh();
        }

        public AFileInfo(IADBClient adb, IFileSystemCache cache)
            : base(adb, cache)
        {
            // Only plain files and symlinks to files are accepted. The check reads CacheObj right
            // after the base constructor has taken the cache, and any other entry type throws an
            // argument exception.
            if (CacheObj.ID != FileType.File && CacheObj.ID != FileType.SymlinkFile) { throw ExFactory.Argument(nameof(cache), $"The provided {typeof(IFileSystemCache)} is no valid sym-/file."); }

            // Takes the path from the cache entry and, unlike the path constructor, does not call
            // Refresh. The metadata is therefore whatever the cache entry already held.
            FullName = UPath.AdjustFile(CacheObj.Path, UPath.Caller.None);
        }

        public ADirectoryInfo Directory
        {
            // Creates a new ADirectoryInfo for the parent path on every access. Callers that need
            // it repeatedly should keep the result.
            get { return new ADirectoryInfo(Client, DirectoryName); }
        }

        public string DirectoryName
        {
            // Derived from FullName on each call, so it follows the new path after a successful
            // MoveTo or Rename.
            get { return UPath.GetDirectory(FullName); }
        }

        public string Extension
        {
            get
            {
                // Splits the name on every dot and keeps only the last piece. For example,
                // "backup.tar.gz" gives ".gz", while "README" splits into a single piece and gives
                // an empty string.
                var split = Name.Split('.');
                return split.Length > 1 ? $".{split[^1]}" : string.Empty;
            }
        }

        /// <summary>
        /// Appends text to an existing file.
        /// </summary>
        /// <param name="data">The string to write to the file.</param>
        /// <returns>if write was successful</returns>
        public bool Append(string data)
        {
            // A null string throws. An empty string is allowed and is passed to echo like any
            // other value.
            if (data == null) { throw ExFactory.ArgumentNull(nameof(data), typeof(string)); }

            // Only an existing file is appended to. For a missing file no command runs and false
            // is returned, so this method never creates the file.
            if (Exists)
            {
                // Carriage returns and line feeds are turned into the two-character texts \r and
                // \n before quoting, so the whole value goes out as one echo argument on one shell
                // line. The >> redirection then appends echo's output to the quoted file path.
                var cmd = $"echo {ToolBox.Quote(data.Replace("\r", "\\r", StringComparison.Ordinal).Replace("\n", "\\n", StringComparison.Ordinal), noEscape: false)} >> {UPath.Quote(FullName, UPath.Caller.File)}";

                // Runs through su when the client is set to use it, otherwise through the plain
                // shell. Only a result code of zero counts as success.
                return (Client.UseSu ? Client.Device.Su.ShellCmdHRes(cmd) : Client.ShellCmdHRes(cmd)) == 0x00;
            }

            return false;
        }

        /// <summary>
        /// Appends lines of text to an existing file.
        /// </summary>
        /// <param name="data">The string to write to the file.</param>
        /// <returns>if write was successful</returns>
        public bool Append(IEnumerable<string> data)
        {
            // A null or empty sequence throws. Any is called here, so the sequence is enumerated
            // once for this check and again in the loop below.
            if (data == null || !data.Any()) { throw ExFactory.ArgumentNullOrEmpty(nameof(data), typeof(IEnumerable<string>)); }

            if (Exists)
            {
                // Collects one shell command per input line. The whole list is then sent as a
                // single command stack.
                var sb = new List<string>();

                foreach (var line in data)
                {
                    // Each echo appends one line and then concatenates its exit status onto the
                    // shell variable r. For example, after three lines where the second fails, r
                    // holds "010".
                    sb.Add($"echo {ToolBox.Quote(line.Replace("\r", "\\r", StringComparison.Ordinal).Replace("\n", "\\n", StringComparison.Ordinal), noEscape: false)} >> {UPath.Quote(FullName, UPath.Caller.File)}; r=$r$?");
                }

                // Prints the collected statuses between HRES# markers as the final output line,
                // which is the only output parsed below.
                sb.Add($"echo HRES#$r#");

                // Uses su when the client is set for it, otherwise the plain shell. The result is
                // the output lines of the whole stack.
                var spl = Client.UseSu ? Client.Device.Su.ShellCmdStack(sb) : Client.ShellCmdStack(sb);

                if (spl.Any())
                {
                    // Takes the last output line and extracts the text between "HRES#" and the
                    // next "#". If that line does not match the pattern, Value is an empty string.
                    var hres = Regex.Match(spl.Reverse().ElementAt(0x00), "^\\s{0,}HRES\\#(?<HRES>.*?)\\#.*").Groups["HRES"].Value;
                    // Success requires one or more characters, all of them zeros. "000" passes,
                    // "010" fails, and an empty capture also fails, so missing status output
                    // counts as failure.
                    return Regex.IsMatch(hres, "^0{1,}$");
                }
            }

            // Reached when the file does not exist, or when the command stack returned no output
            // lines at all.
            return false;
        }

        /// <summary>
        /// Change file ownership
        /// </summary>
        /// <param name="owner">user id; could be null</param>
        /// <param name="group">group id; could be null</param>
        /// <returns>true on success</returns>
        public bool Chown(string owner, string group)
        {
            // At least one of owner or group must be given. Both empty throws, instead of
            // returning false.
            if (string.IsNullOrEmpty(owner) && string.IsNullOrEmpty(group))
            {
                throw ExFactory.InvalidOperation($"Owner and group couldn't be null or empty.");
            }

            // Each non-empty ID may contain only letters, digits, underscore, dot and dash.
            // Anything else, such as a space or a quote, makes the method return false without
            // running a command.
            if (!IsValidId(owner) || !IsValidId(group)) { return false; }

            // Builds the chown spec. Owner alone gives "owner:", group alone gives ":group", and
            // both give "owner:group" once the group is appended below.
            var cmd = $"chown {(string.IsNullOrEmpty(owner) ? ":" : owner + ":")}";

            if (!string.IsNullOrEmpty(group))
            {
                cmd += group;
            }

            // Always runs through su, whatever UseSu is set to, and succeeds only when the exit
            // code is zero.
            return Client.Device.Su.ShellCmdHRes($"{cmd} {UPath.Quote(FullName, UPath.Caller.File)}") == 0x00;
        }

        /// <summary>
        /// Same validation and spec building as Chown, but the su command is awaited instead of
        /// blocking.
        /// </summary>
        public async Task<bool> ChownAsync(string owner, string group)
        {
            if (string.IsNullOrEmpty(owner) && string.IsNullOrEmpty(group))
            {
                throw ExFactory.InvalidOperation($"Owner and group couldn't be null or empty.");
            }

            if (!IsValidId(owner) || !IsValidId(group)) { return false; }

            var cmd = $"chown {(string.IsNullOrEmpty(owner) ? ":" : owner + ":")}";

            if (!string.IsNullOrEmpty(group))
            {
                cmd += group;
            }

            return await Client.Device.Su.ShellCmdHResAsync($"{cmd} {UPath.Quote(FullName, UPath.Caller.File)}").ConfigureAwait(false) == 0x00;
        }

        /// <summary>
        /// Null and empty pass because an omitted owner or group is allowed. Only a non-empty value
        /// is matched against the permitted character set.
        /// </summary>
        private static bool IsValidId(string id)
        {
            return string.IsNullOrEmpty(id) || Regex.IsMatch(id, "^[A-Za-z0-9_.\\-]+$");
        }

        /// <summary>
        /// Copies to another path on the same device with a single cp command, not through a
        /// stream. The handler sees a Pending message and then Done, Canceled or Error.
        /// </summary>
        public override bool CopyTo(string destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(destination)) { throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string)); }

            // The message is built with the destination exactly as passed, before a trailing
            // separator is expanded into a file path below.
            var msg = new TransferMessage(TransferMode.Copy, Client.ID, FullName, destination, TransferState.Pending, Size, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            // A destination ending in the directory separator is treated as a folder. With Name
            // "a.txt", the target becomes that folder combined with "a.txt".
            if (destination.EndsWith(UPath.DirectorySeparator, StringComparison.Ordinal))
            {
                destination = UPath.Combine(destination, Name);
            }

            // -f makes cp overwrite an existing target. -p, added only when BusyBox is in use,
            // asks cp to keep mode and timestamps.
            var cmd = $"cp -f {(Client.UseBusyBox ? "-p " : string.Empty)}{UPath.Quote(FullName, UPath.Caller.File)} {UPath.Quote(destination, UPath.Caller.File)}";

            // Chooses BusyBox first, then su, then the plain shell, and passes the token so the
            // command can be stopped. Exit code zero means success.
            if ((Client.UseBusyBox ? Client.Device.BusyBox.ShellCmdHRes(cmd, cancellationToken) : Client.UseSu ? Client.Device.Su.ShellCmdHRes(cmd, cancellationToken) : Client.ShellCmdHRes(cmd, cancellationToken)) == 0x00)
            {
                msg.UpdateState(TransferState.Done);
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

                return true;
            }

            // A non-zero result is reported as Canceled if the token has been signalled by now,
            // otherwise as Error. The method returns false in both cases.
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            return false;
        }

        /// <summary>
        /// Asynchronous twin of the path-based CopyTo, with the same destination expansion, shell
        /// choice and message states.
        /// </summary>
        public override async Task<bool> CopyToAsync(string destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(destination)) { throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string)); }

            var msg = new TransferMessage(TransferMode.Copy, Client.ID, FullName, destination, TransferState.Pending, Size, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            if (destination.EndsWith(UPath.DirectorySeparator, StringComparison.Ordinal))
            {
                destination = UPath.Combine(destination, Name);
            }

            var cmd = $"cp -f {(Client.UseBusyBox ? "-p " : string.Empty)}{UPath.Quote(FullName, UPath.Caller.File)} {UPath.Quote(destination, UPath.Caller.File)}";

            if (await (Client.UseBusyBox ? Client.Device.BusyBox.ShellCmdHResAsync(cmd, cancellationToken) : Client.UseSu ? Client.Device.Su.ShellCmdHResAsync(cmd, cancellationToken) : Client.ShellCmdHResAsync(cmd, cancellationToken)).ConfigureAwait(false) == 0x00)
            {
                msg.UpdateState(TransferState.Done);
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

                return true;
            }

            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            return false;
        }

        /// <summary>
        /// Copy file to remote location.
        /// </summary>
        /// <param name="device">Target client</param>
        /// <param name="destination">Target file</param>
        /// <returns>Returns true on success</returns>
        public bool CopyTo(IADBClient device, AFileInfo destination)
        {
            // Streams the copy with no progress handler and the default, never-cancelled token.
            return CopyTo(device, destination, null);
        }

        /// <summary>
        /// Copy file to remote location.
        /// </summary>
        /// <param name="device">Target client</param>
        /// <param name="destination">Target file</param>
        /// <param name="transferEventHandler">Transfer file event notification</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on success</returns>
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public bool CopyTo(IADBClient device, AFileInfo destination, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
        {
            // Both the target client and the destination file are required. Either null throws
            // before any message is sent.
            if (device == null) { throw ExFactory.ArgumentNull(nameof(device), typeof(IADBClient)); }
            if (destination == null) { throw ExFactory.ArgumentNull(nameof(destination), typeof(AFileInfo)); }

            // The message records device.ID, but the write below goes through
            // destination.OpenWrite, which uses the client the destination AFileInfo was built
            // with. The device argument therefore only supplies the ID for reporting.
            var msg = new TransferMessage(TransferMode.Copy, Client.ID, FullName, device.ID, destination.FullName, TransferState.Pending, Size, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            try
            {
                // The source stream opens before the destination stream. Being using declarations,
                // both are disposed in reverse order when the try block ends, whether normally or
                // by an exception.
                using var sfs = OpenRead();
                using var dfs = destination.OpenWrite();

                // An empty source is not copied. Its state is set directly, so the Done check
                // below still passes, or it becomes Canceled if the token is already signalled.
                if (sfs.Length > 0x00)
                {
                    // The stream copy receives the message and the token. The success test below
                    // relies on this copy having set the message state to Done.
                    sfs.CopyTo(dfs, msg, cancellationToken);
                }
                else
                {
                    msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
                }

                // Closes the destination and passes it the source's LastWriteTime, before the
                // using declarations dispose both streams.
                dfs.Close(LastWriteTime);
            }
            catch (InvalidOperationException)
            {
                // Open, copy and close failures of these exception types become an Error state
                // instead of propagating. Any other exception type still reaches the caller.
                msg.UpdateState(TransferState.Error);
            }
            catch (IOException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (NotSupportedException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (OperationCanceledException)
            { } // cancelled

            // A cancellation exception leaves the state wherever the copy left it. Any state other
            // than Done, including Canceled and Error, falls through to the cleanup below.
            if (msg.State == TransferState.Done)
            {
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                return true;
            }
            else if (destination.Exists)
            {
                // After a failed or cancelled copy, any file present at the destination is
                // deleted, whether this call wrote it or it existed before.
                destination.Delete();
            }

            // The final notification carries the non-Done state, and false is returned.
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Asynchronously copy file to remote location.
        /// </summary>
        /// <param name="device">Target client</param>
        /// <param name="destination">Target file</param>
        /// <returns>Returns true on success</returns>
        public Task<bool> CopyToAsync(IADBClient device, AFileInfo destination)
        {
            // Passes no handler and the default token to the full overload.
            return CopyToAsync(device, destination, null);
        }

        /// <summary>
        /// Asynchronously copy file to remote location.
        /// </summary>
        /// <param name="device">Target client</param>
        /// <param name="destination">Target file</param>
        /// <param name="transferEventHandler">Transfer file event notification</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on success</returns>
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public async Task<bool> CopyToAsync(IADBClient device, AFileInfo destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            // Same argument checks, message, empty-source handling and cleanup as the synchronous
            // stream copy, with the copy and the delete awaited.
            if (device == null) { throw ExFactory.ArgumentNull(nameof(device), typeof(IADBClient)); }
            if (destination == null) { throw ExFactory.ArgumentNull(nameof(destination), typeof(AFileInfo)); }

            var msg = new TransferMessage(TransferMode.Copy, Client.ID, FullName, device.ID, destination.FullName, TransferState.Pending, Size, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            try
            {
                using (var sfs = OpenRead())
                {
                    using (var dfs = destination.OpenWrite())
                    {
                        if (sfs.Length > 0x00)
                        {
                            // As in the synchronous version, success depends on this awaited copy
                            // having set the message to Done.
                            await sfs.CopyToAsync(dfs, msg, cancellationToken).ConfigureAwait(false);
                        }
                        else
                        {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
                        }

                        dfs.Close(LastWriteTime);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (IOException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (NotSupportedException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (OperationCanceledException)
            { } // cancelled

            if (msg.State == TransferState.Done)
            {
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                return true;
            }
            else if (destination.Exists)
            {
                // Uses the asynchronous delete, which awaits its shell command instead of waiting
                // for it.
                await destination.DeleteAsync().ConfigureAwait(false);
            }

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Creates or opens a file for writing.
        /// </summary>
        /// <returns>
        /// Returns a write-only stream on the file.
        /// </returns>
        public AFileStream Create()
        {
            // Makes no device call of its own; it only builds a write stream. Whether the file is
            // created or truncated depends on AFileStream in write mode.
            return OpenWrite();
        }

        /// <summary>
        /// Creates a System.IO.StreamWriter that writes UTF8 encoded text to the file.
        /// </summary>
        /// <returns>Returns a new stream writer.</returns>
        public StreamWriter CreateText()
        {
            // The StreamWriter takes ownership of the AFileStream, so disposing the writer also
            // disposes the stream.
            return new StreamWriter(OpenWrite(), Helper.UTF8);
        }

        /// <summary>
        /// Creates a System.IO.StreamWriter that writes encoded text to the file.
        /// </summary>
        /// <param name="encoding">An System.Text.Encoding value that specifies the encoding to apply to the current stream.</param>
        /// <returns>Returns a new stream writer.</returns>
        public StreamWriter CreateText(Encoding encoding)
        {
            // Same as the UTF-8 variant, but uses the caller's encoding. The writer again owns the
            // stream.
            return new StreamWriter(OpenWrite(), encoding);
        }

        /// <summary>
        /// Permanently deletes a file.
        /// </summary>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        public override bool Delete()
        {
            // Non-forced delete with no notification.
            return Delete(false, null);
        }

        /// <summary>
        /// Permanently deletes a file.
        /// </summary>
        /// <param name="force">With -f will force removal even if the file is missing and
        /// overrides any previously seen errors. This option also clears any
        /// write protection bits, if present, in order to ensure the file has
        /// been removed.</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        public override bool Delete(bool force)
        {
            return Delete(force, null);
        }

        /// <summary>
        /// Permanently deletes a file.
        /// </summary>
        /// <param name="force">With -f will force removal even if the file is missing and
        /// overrides any previously seen errors. This option also clears any
        /// write protection bits, if present, in order to ensure the file has
        /// been removed.</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        public override bool Delete(bool force, FileTransferEventHandler transferEventHandler)
        {
            // The message has no destination, and its size is taken from the currently cached
            // metadata.
            var msg = new TransferMessage(TransferMode.Delete, Client.ID, FullName, null, TransferState.Pending, Size, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            // Adds -f only when forced. The path is quoted as a file path.
            var cmd = $"rm {(force ? "-f " : string.Empty)}{UPath.Quote(FullName, UPath.Caller.File)}";

            // Unlike copy and move, delete never goes through BusyBox: it uses su when UseSu is
            // set, otherwise the plain shell. No cancellation token is involved.
            if ((Client.UseSu ? Client.Device.Su.ShellCmdHRes(cmd) : Client.ShellCmdHRes(cmd)) == 0x00)
            {
                msg.UpdateState(TransferState.Done);
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

                return true;
            }

            // Without a token, a non-zero exit code is always reported as Error, never as
            // Canceled.
            msg.UpdateState(TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            return false;
        }

        /// <summary>
        /// Permanently deletes a file.
        /// </summary>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        public override Task<bool> DeleteAsync()
        {
            // Same defaults as Delete(): not forced, no handler.
            return DeleteAsync(false, null);
        }

        /// <summary>
        /// Permanently deletes a file.
        /// </summary>
        /// <param name="force">With -f will force removal even if the file is missing and
        /// overrides any previously seen errors. This option also clears any
        /// write protection bits, if present, in order to ensure the file has
        /// been removed.</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        public override Task<bool> DeleteAsync(bool force)
        {
            return DeleteAsync(force, null);
        }

        /// <summary>
        /// Permanently deletes a file.
        /// </summary>
        /// <param name="force">With -f will force removal even if the file is missing and
        /// overrides any previously seen errors. This option also clears any
        /// write protection bits, if present, in order to ensure the file has
        /// been removed.</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        public override async Task<bool> DeleteAsync(bool force, FileTransferEventHandler transferEventHandler)
        {
            // Same message, rm command and su-or-shell choice as the synchronous Delete, with the
            // command awaited.
            var msg = new TransferMessage(TransferMode.Delete, Client.ID, FullName, null, TransferState.Pending, Size, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            var cmd = $"rm {(force ? "-f " : string.Empty)}{UPath.Quote(FullName, UPath.Caller.File)}";

            if (await (Client.UseSu ? Client.Device.Su.ShellCmdHResAsync(cmd) : Client.ShellCmdHResAsync(cmd)).ConfigureAwait(false) == 0x00)
            {
                msg.UpdateState(TransferState.Done);
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

                return true;
            }

            msg.UpdateState(TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            return false;
        }

        /// <summary>
        /// Hashes through the device's BusyBox helper regardless of UseBusyBox. MD5 is the default
        /// mode.
        /// </summary>
        public string Hash(HashMode hash = HashMode.MD5)
        {
            return Client.Device.BusyBox.HashFile(FullName, hash);
        }

        /// <summary>
        /// Creates a hexdump of the complete file
        /// </summary>
        /// <param name="cancellationToken">The token to stop the task, if required.</param>
        /// <returns>Returns a hexdump</returns>
        public IEnumerable<string> HexDump(CancellationToken cancellationToken = default)
        {
            // Also always goes through BusyBox, and passes the token so a long dump can be
            // stopped.
            return Client.Device.BusyBox.HexDump(FullName, cancellationToken);
        }

        /// <summary>
        /// Moves a file.
        /// If the destination specifies a different file name, the method allows you to rename a file.
        /// </summary>
        /// <param name="destination">The absolute file path to move the file to.</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        public override bool MoveTo(string destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            // A null or empty destination throws before any message is sent.
            if (string.IsNullOrEmpty(destination)) { throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string)); }

            // The message carries the destination as given, before folder expansion.
            var msg = new TransferMessage(TransferMode.Move, Client.ID, FullName, destination, TransferState.Pending, Size, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            // A trailing separator means move into that folder and keep the current Name, as in
            // CopyTo.
            if (destination.EndsWith(UPath.DirectorySeparator, StringComparison.Ordinal))
            {
                destination = UPath.Combine(destination, Name);
            }

            // -f, added only with BusyBox, makes mv overwrite without prompting. Otherwise the
            // command carries no option.
            var cmd = $"mv {(Client.UseBusyBox ? "-f " : string.Empty)}{UPath.Quote(FullName, UPath.Caller.File)} {UPath.Quote(destination, UPath.Caller.File)}";

            // Uses the same shell order as CopyTo: BusyBox, then su, then the plain shell.
            if ((Client.UseBusyBox ? Client.Device.BusyBox.ShellCmdHRes(cmd, cancellationToken) : Client.UseSu ? Client.Device.Su.ShellCmdHRes(cmd, cancellationToken) : Client.ShellCmdHRes(cmd, cancellationToken)) == 0x00)
            {
                // On success this instance points at the new path, so later calls act on the moved
                // file. The cached metadata is not re-read here.
                FullName = destination;

                msg.UpdateState(TransferState.Done);
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

                return true;
            }

            // On failure FullName stays unchanged. The state is Canceled if the token was
            // signalled, otherwise Error.
            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            return false;
        }

        /// <summary>
        /// Moves a file.
        /// If the destination specifies a different file name, the method allows you to rename a file.
        /// </summary>
        /// <param name="destination">The absolute file path to move the file to.</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        public override async Task<bool> MoveToAsync(string destination, FileTransferEventHandler transferEventHandler, CancellationToken cancellationToken = default)
        {
            // Asynchronous twin of MoveTo, with the same expansion, shell choice and message
            // states.
            if (string.IsNullOrEmpty(destination)) { throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string)); }

            var msg = new TransferMessage(TransferMode.Move, Client.ID, FullName, destination, TransferState.Pending, Size, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            if (destination.EndsWith(UPath.DirectorySeparator, StringComparison.Ordinal))
            {
                destination = UPath.Combine(destination, Name);
            }

            var cmd = $"mv {(Client.UseBusyBox ? "-f " : string.Empty)}{UPath.Quote(FullName, UPath.Caller.File)} {UPath.Quote(destination, UPath.Caller.File)}";

            if (await (Client.UseBusyBox ? Client.Device.BusyBox.ShellCmdHResAsync(cmd, cancellationToken) : Client.UseSu ? Client.Device.Su.ShellCmdHResAsync(cmd, cancellationToken) : Client.ShellCmdHResAsync(cmd, cancellationToken)).ConfigureAwait(false) == 0x00)
            {
                // FullName is updated only after the awaited command reports exit code zero.
                FullName = destination;

                msg.UpdateState(TransferState.Done);
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

                return true;
            }

            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Error);
            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            return false;
        }

        /// <summary>
        /// Opens a file with the specified access.
        /// </summary>
        /// <returns>A stream that provides access to the file with the specified access.</returns>
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public AFileStream Open(AFileAccess access)
        {
            // Each call creates a new stream bound to this client and path, with the requested
            // access. The caller owns the stream and must dispose it.
            return new AFileStream(Client, FullName, access);
        }

        /// <summary>
        /// Opens a existing file with read access and unshared part of it.
        /// </summary>
        /// <returns>A read-only unshared System.IO.FileStream object for the specified file path.</returns>
        public AFileStream OpenRead()
        {
            // Read-mode stream used by OpenText, by the streamed copies from this file, and by the
            // pulls.
            return new AFileStream(Client, FullName, AFileAccess.Read);
        }

        /// <summary>
        /// Opens a existing UTF-8 encoded text file for reading
        /// </summary>
        /// <returns>A stream reader that reads from the existing text file.</returns>
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public StreamReader OpenText()
        {
            // The reader takes ownership of the stream, so disposing the reader closes it as well.
            return new StreamReader(OpenRead(), Helper.UTF8);
        }

        /// <summary>
        /// Opens a existing encoded text file for reading
        /// </summary>
        /// <returns>A stream reader that reads from the existing text file.</returns>
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public StreamReader OpenText(Encoding encoding)
        {
            return new StreamReader(OpenRead(), encoding);
        }

        /// <summary>
        /// Opens the file for writing.
        /// </summary>
        /// <returns>A stream that provides write access to the file.</returns>
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public AFileStream OpenWrite()
        {
            // Write-mode stream used by Create, CreateText, streamed copies that target this file,
            // and the pushes.
            return new AFileStream(Client, FullName, AFileAccess.Write);
        }

        /// <summary>
        /// Copy remote to local file.
        /// </summary>
        /// <param name="destination">local destination file</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        public bool PullTo(FileInfo destination, CancellationToken cancellationToken = default)
        {
            // No handler; the token is passed through.
            return PullTo(destination, null, cancellationToken);
        }

        /// <summary>
        /// Copy remote to local file.
        /// </summary>
        /// <param name="destination">local destination file</param>
        /// <param name="transferEventHandler">transfer notification</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public bool PullTo(FileInfo destination, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
        {
            // A null local file throws. All other failures are reported through the return value
            // and the handler.
            if (destination == null) { throw ExFactory.ArgumentNull(nameof(destination), typeof(FileInfo)); }

            // The message size comes from the remote file's cached metadata.
            var msg = new TransferMessage(TransferMode.Pull, Client.ID, FullName, destination.FullName, TransferState.Pending, Size, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            try
            {
                // The local file is opened first with FileMode.Create. This creates it, or
                // truncates an existing file to zero length, before the remote read starts.
                using (var dfs = destination.Open(FileMode.Create, FileAccess.Write))
                {
                    using (var sfs = this.OpenRead())
                    {
                        // Unlike the device-to-device copy, an empty remote file still goes
                        // through this copy, so its Done state must come from the call itself.
                        sfs.CopyTo(dfs, msg, cancellationToken);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (IOException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (NotSupportedException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (OperationCanceledException)
            {
                // Here a cancellation sets Canceled explicitly, whereas the device-to-device copy
                // leaves the state untouched.
                msg.UpdateState(TransferState.Canceled);
            }
            catch (UnauthorizedAccessException)
            {
                // UnauthorizedAccessException is not an IOException, so access denied on the local
                // file needs its own catch.
                msg.UpdateState(TransferState.Error);
            }

            // Refreshing makes destination.Exists reflect the file just created or truncated,
            // rather than its state when the FileInfo was built.
            destination.Refresh();

            if (msg.State == TransferState.Done)
            {
                // The local creation time is set from the remote last-write time, while access and
                // write times follow the remote values directly.
                destination.CreationTime = this.LastWriteTime;
                destination.LastAccessTime = this.LastAccessTime;
                destination.LastWriteTime = this.LastWriteTime;

                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                return true;
            }
            else if (destination.Exists)
            {
                // A failed or cancelled pull removes the local file, which FileMode.Create may
                // already have created or truncated.
                destination.Delete();
            }

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Asynchronously copy remote to local file.
        /// </summary>
        /// <param name="destination">local destination file</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        public Task<bool> PullToAsync(FileInfo destination, CancellationToken cancellationToken = default)
        {
            return PullToAsync(destination, null, cancellationToken);
        }

        /// <summary>
        /// Asynchronously copy remote to local file.
        /// </summary>
        /// <param name="destination">local destination file</param>
        /// <param name="transferEventHandler">transfer notification</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public async Task<bool> PullToAsync(FileInfo destination, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
        {
            // Same flow as PullTo with the copy awaited. Timestamp copying and cleanup are
            // identical.
            if (destination == null) { throw ExFactory.ArgumentNull(nameof(destination), typeof(FileInfo)); }

            var msg = new TransferMessage(TransferMode.Pull, Client.ID, FullName, destination.FullName, TransferState.Pending, Size, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            try
            {
                using (var dfs = destination.Open(FileMode.Create, FileAccess.Write))
                {
                    using (var sfs = this.OpenRead())
                    {
                        // As in PullTo, the Done state has to come from this awaited copy, empty
                        // files included.
                        await sfs.CopyToAsync(dfs, msg, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (IOException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (NotSupportedException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (OperationCanceledException)
            {
                msg.UpdateState(TransferState.Canceled);
            }
            catch (UnauthorizedAccessException)
            {
                msg.UpdateState(TransferState.Error);
            }

            destination.Refresh();

            if (msg.State == TransferState.Done)
            {
                destination.CreationTime = this.LastWriteTime;
                destination.LastAccessTime = this.LastAccessTime;
                destination.LastWriteTime = this.LastWriteTime;

                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                return true;
            }
            else if (destination.Exists)
            {
                destination.Delete();
            }

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Copy local to remote file.
        /// </summary>
        /// <param name="source">local source file</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        public bool PushFrom(FileInfo source, CancellationToken cancellationToken = default)
        {
            return PushFrom(source, null, cancellationToken);
        }

        /// <summary>
        /// Copy local to remote file.
        /// </summary>
        /// <param name="source">local source file</param>
        /// <param name="transferEventHandler">transfer notification</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public bool PushFrom(FileInfo source, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
        {
            // A null local source throws.
            if (source == null) { throw ExFactory.ArgumentNull(nameof(source), typeof(FileInfo)); }

            // Tracks whether the remote write stream was opened, so cleanup deletes the remote
            // file only when this call could have written to it.
            var remoteOpened = false;

            // source.Length is read here, before the try block, so an exception from it reaches
            // the caller instead of becoming an Error state.
            var msg = new TransferMessage(TransferMode.Push, Client.ID, source.FullName, FullName, TransferState.Pending, source.Length, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            try
            {
                // The local file is opened for reading with FileShare.Read, so other readers may
                // share it while writers are refused.
                using (var sfs = source.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var dfs = OpenWrite())
                    {
                        // Set only after OpenWrite returns, so a failure to open either stream
                        // leaves an existing remote file alone.
                        remoteOpened = true;

                        // An empty local file skips the copy and is marked Done, or Canceled if
                        // the token is already signalled.
                        if (sfs.Length > 0L)
                        {
                            dfs.CopyFrom(sfs, msg, cancellationToken);
                        }
                        else
                        {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
                        }

                        // Closes the remote stream and passes it the local file's last-write time.
                        dfs.Close(source.LastWriteTime);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException derives from IOException, so its catch must come before
                // the IOException clause. Both give Error.
                msg.UpdateState(TransferState.Error);
            }
            catch (InvalidOperationException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (IOException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (NotSupportedException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (OperationCanceledException)
            {
                // An explicit cancellation marks the transfer Canceled, which still triggers the
                // remote cleanup below.
                msg.UpdateState(TransferState.Canceled);
            }
            catch (UnauthorizedAccessException)
            {
                msg.UpdateState(TransferState.Error);
            }

            if (msg.State == TransferState.Done)
            {
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                return true;
            }

            // Deletes the remote file only when its write stream had been opened. The deletion is
            // neither forced nor reported.
            if (remoteOpened)
            {
                Delete();
            }

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Async. copy local to remote file.
        /// </summary>
        /// <param name="source">local source file</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        public Task<bool> PushFromAsync(FileInfo source, CancellationToken cancellationToken = default)
        {
            return PushFromAsync(source, null, cancellationToken);
        }

        /// <summary>
        /// Async. copy local to remote file.
        /// </summary>
        /// <param name="source">local source file</param>
        /// <param name="transferEventHandler">transfer notification</param>
        /// <param name="cancellationToken">The token to stop the transfer</param>
        /// <returns>Returns true on sucess, otherwise false.</returns>
        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public async Task<bool> PushFromAsync(FileInfo source, FileTransferEventHandler? transferEventHandler, CancellationToken cancellationToken = default)
        {
            // Same flow as PushFrom, with the remote copy and the cleanup delete awaited.
            if (source == null) { throw ExFactory.ArgumentNull(nameof(source), typeof(FileInfo)); }

            var remoteOpened = false;

            var msg = new TransferMessage(TransferMode.Push, Client.ID, source.FullName, FullName, TransferState.Pending, source.Length, 0.0);

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));

            try
            {
                using (var sfs = source.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var dfs = OpenWrite())
                    {
                        remoteOpened = true;

                        if (sfs.Length > 0L)
                        {
                            await dfs.CopyFromAsync(sfs, msg, cancellationToken).ConfigureAwait(false);
                        }
                        else
                        {
                            msg.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
                        }

                        dfs.Close(source.LastWriteTime);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (InvalidOperationException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (IOException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (NotSupportedException)
            {
                msg.UpdateState(TransferState.Error);
            }
            catch (OperationCanceledException)
            {
                msg.UpdateState(TransferState.Canceled);
            }
            catch (UnauthorizedAccessException)
            {
                msg.UpdateState(TransferState.Error);
            }

            if (msg.State == TransferState.Done)
            {
                transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
                return true;
            }

            if (remoteOpened)
            {
                await DeleteAsync().ConfigureAwait(false);
            }

            transferEventHandler?.Invoke(Client.ID, new FileTransferEventArgs(Client.ID, msg));
            return false;
        }

        /// <summary>
        /// Re-reads this file's metadata from the device by running ls and stat in one shell call,
        /// then parses the output line by line into CacheObj.
        /// </summary>
        public override void Refresh()
        {
            // Clearing the cache first means that, if no output line matches this file, the
            // instance is left with no cache entry.
            CacheObj = null;

            // ls -d lists the path itself, and -l gives the long form that TryParseLine parses;
            // with BusyBox, -F and -i add type markers and a leading inode number. stat runs after
            // ls, so its time lines follow the line that sets the cache.
            var cmd = $"ls -a -d -l {(Client.UseBusyBox ? "-F -i " : string.Empty)}{UPath.Quote(FullName, UPath.Caller.File)}; stat {UPath.Quote(FullName, UPath.Caller.File)}";
            // Shell order is BusyBox, then su, then the plain shell, with no cancellation token.
            var spl = Client.UseBusyBox ? Client.Device.BusyBox.ShellCmd(cmd) : Client.UseSu ? Client.Device.Su.ShellCmd(cmd) : Client.ShellCmd(cmd);

            foreach (var s in spl)
            {
                // Blank output lines are skipped before any pattern is tried.
                if (string.IsNullOrEmpty(s))
                {
                    continue;
                }

                // Accepts an optional leading inode number, then one type character from - b c l s
                // p, then nine permission characters. A directory line starting with d never
                // matches, so a directory cannot fill the cache.
                if (Regex.IsMatch(s, "^(\\s{0,}[0-9]{1,}\\s{1,})?(-|b|c|l|s|p){1}(-|r|s|t|w|x){9}.*"))
                {
                    // Parses the long listing relative to the parent directory. Item1 reports
                    // whether parsing worked and Item2 holds the entry.
                    var fsci = TryParseLine(DirectoryName, s);

                    if (fsci.Item1)
                    {
                        // Only plain files and symlinks to files are kept.
                        if (fsci.Item2.ID == FileType.File || fsci.Item2.ID == FileType.SymlinkFile)
                        {
                            // The parsed path must equal FullName exactly; any other path is
                            // ignored.
                            if (fsci.Item2.Path == FullName)
                            {
                                CacheObj = fsci.Item2;
                                // Skips the time parsing for the ls line that has just set the
                                // cache.
                                continue;
                            }
                        }
                    }
                }

                // Time lines are applied only after a matching ls line has set the cache. Stat
                // lines seen before that point are ignored.
                if (CacheObj is not null)
                {
                    // Matches stat's Access, Change and Modify lines: a date of digits and dashes,
                    // a time of digits, colons and dots, and an optional numeric offset. A line
                    // such as "Access: (" fails, because the date group needs digits right after
                    // the label.
                    var matches = Regex.Match(s, "^(Access|Change|Modify):\\s{0,}(?<DATE>[0-9\\-]{1,})\\s{1,}(?<TIME>[0-9\\:\\.]{1,})(\\s{1,}[-+][0-9]{4})?$");

                    if (matches.Success)
                    {
                        var gs = matches.Groups;

                        // Times shorter than 16 characters, such as a time without fractional
                        // seconds, are skipped and leave the field as the ls parse set it.
                        if (gs["TIME"].Value.Length >= 16)
                        {
                            // Keeps the first 16 characters of the time. For example,
                            // "12:34:56.123456789" becomes "12:34:56.1234567", whose seven
                            // fraction digits are exactly what the format below expects.
                            var sdtObj = $"{gs["DATE"].Value} {gs["TIME"].Value[0..16]}";

                            // Parsed with the invariant culture and no style flags. The matched
                            // offset is not part of the string, so no conversion for it takes
                            // place.
                            if (DateTime.TryParseExact(sdtObj, "yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out var curTime))
                            {
                                // The line's first word picks the field: Access sets ATime, Change
                                // sets CTime, Modify sets MTime. The casts assume the cache entry
                                // is a FileSystemCache.
                                if (s.StartsWith("Access", StringComparison.OrdinalIgnoreCase))
                                {
                                    ((FileSystemCache)CacheObj).ATime = curTime;
                                }
                                else if (s.StartsWith("Change", StringComparison.OrdinalIgnoreCase))
                                {
                                    ((FileSystemCache)CacheObj).CTime = curTime;
                                }
                                else if (s.StartsWith("Modify", StringComparison.OrdinalIgnoreCase))
                                {
                                    ((FileSystemCache)CacheObj).MTime = curTime;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same parsing as Refresh, with the shell command awaited.
        /// </summary>
        public override async Task RefreshAsync()
        {
            Tuple<bool, IFileSystemCache> fsci;

            // Cleared first so that an unmatched listing leaves no stale cache entry.
            CacheObj = null;

            var cmd = $"ls -a -d -l {(Client.UseBusyBox ? "-F -i " : string.Empty)}{UPath.Quote(FullName, UPath.Caller.File)}; stat {UPath.Quote(FullName, UPath.Caller.File)}";
            // Same shell order as Refresh: BusyBox, then su, then the plain shell.
            var spl = await (Client.UseBusyBox ? Client.Device.BusyBox.ShellCmdAsync(cmd) : Client.UseSu ? Client.Device.Su.ShellCmdAsync(cmd) : Client.ShellCmdAsync(cmd)).ConfigureAwait(false);

            foreach (var s in spl)
            {
                if (string.IsNullOrEmpty(s))
                {
                    continue;
                }

                // Combines the listing check and the parse in one condition. Because &&
                // short-circuits, TryParseLineAsync is awaited only for lines that look like a
                // long listing.
                if (Regex.IsMatch(s, "^(\\s{0,}[0-9]{1,}\\s{1,})?(-|b|c|l|s|p){1}(-|r|s|t|w|x){9}.*") && (fsci = await TryParseLineAsync(DirectoryName, s).ConfigureAwait(false)).Item1)
                {
                    if (fsci.Item2.ID == FileType.File || fsci.Item2.ID == FileType.SymlinkFile)
                    {
                        if (fsci.Item2.Path == FullName)
                        {
                            CacheObj = fsci.Item2;
                            continue;
                        }
                    }
                }

                if (CacheObj != null)
                {
                    var matches = Regex.Match(s, "^(Access|Change|Modify):\\s{0,}(?<DATE>[0-9\\-]{1,})\\s{1,}(?<TIME>[0-9\\:\\.]{1,})(\\s{1,}[-+][0-9]{4})?$");

                    if (matches.Success)
                    {
                        var gs = matches.Groups;

                        if (gs["TIME"].Value.Length >= 16)
                        {
                            var sdtObj = $"{gs["DATE"].Value} {gs["TIME"].Value[0..16]}";

                            if (DateTime.TryParseExact(sdtObj, "yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out var curTime))
                            {
                                if (s.StartsWith("Access", StringComparison.OrdinalIgnoreCase))
                                {
                                    ((FileSystemCache)CacheObj).ATime = curTime;
                                }
                                else if (s.StartsWith("Change", StringComparison.OrdinalIgnoreCase))
                                {
                                    ((FileSystemCache)CacheObj).CTime = curTime;
                                }
                                else if (s.StartsWith("Modify", StringComparison.OrdinalIgnoreCase))
                                {
                                    ((FileSystemCache)CacheObj).MTime = curTime;
                                }
                            }
                        }
                    }
                }
            }
        }

        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public override bool Rename(string newName)
        {
            // A null or empty name throws.
            if (string.IsNullOrEmpty(newName)) { throw ExFactory.ArgumentNullOrEmpty(nameof(newName), typeof(string)); }

            // A name containing the separator, or equal to "." or "..", is refused with false
            // rather than an exception. Only plain names in the same directory get through.
            if (newName.Contains(UPath.DirectorySeparator, StringComparison.Ordinal) || newName == "." || newName == "..") { return false; }

            // Building the target AFileInfo runs its constructor's Refresh, one shell round trip,
            // to learn whether the name is already taken.
            var newNameFi = new AFileInfo(Client, UPath.Combine(DirectoryName, newName));

            // An existing target is never overwritten; the method returns false instead.
            if (!newNameFi.Exists)
            {
                // Renaming is a move inside the same directory, so FullName changes on success. No
                // cancellation is possible.
                return MoveTo(newNameFi.FullName, default(CancellationToken));
            }

            return false;
        }

        [SuppressMessage("Design", "CA1062:Argumente validieren, die als NotNull markiert sind", Justification = "<Ausstehend>")]
        [SuppressMessage("Reliability", "CA2000:Objekte verwerfen, bevor Bereich verloren geht", Justification = "<Ausstehend>")]
        public override async Task<bool> RenameAsync(string newName)
        {
            if (string.IsNullOrEmpty(newName)) { throw ExFactory.ArgumentNullOrEmpty(nameof(newName), typeof(string)); }

            if (newName.Contains(UPath.DirectorySeparator, StringComparison.Ordinal) || newName == "." || newName == "..") { return false; }

            // The target object is still built synchronously, so its constructor's Refresh blocks
            // even inside this async method.
            var newNameFi = new AFileInfo(Client, UPath.Combine(DirectoryName, newName));

            if (!newNameFi.Exists)
            {
                return await MoveToAsync(newNameFi.FullName, default(CancellationToken)).ConfigureAwait(false);
            }

            return false;
        }

        /// <summary>
        /// Two files are equal when the base comparison holds and their parent directories and
        /// extensions match as ordinal strings. A null argument is unequal.
        /// </summary>
        public bool Equals([AllowNull] AFileInfo item)
        {
            if (item is null) { return false; }
            else
            {
                return base.Equals(item) && this.DirectoryName == item.DirectoryName && this.Extension == item.Extension;
            }
        }

        /// <summary>
        /// Objects that are not AFileInfo become null through "as" and therefore compare unequal.
        /// </summary>
        public override bool Equals([AllowNull] object obj)
        {
            return Equals(obj as AFileInfo);
        }

        /// <summary>
        /// Folds the directory and extension hashes onto the base hash, multiplying by 523 before
        /// each addition, so the same parts in a different order give a different result.
        /// </summary>
        public override int GetHashCode()
        {
            var result = base.GetHashCode() * 523;
            // The lifted addition gives null when DirectoryName is null, and GetValueOrDefault
            // then turns that into 0, dropping the base part computed so far. The extension step
            // works the same way.
            result = (result + DirectoryName?.GetHashCode(StringComparison.Ordinal)).GetValueOrDefault();
            result *= 523;
            result = (result + Extension?.GetHashCode(StringComparison.Ordinal)).GetValueOrDefault();
            return result;
        }

        /// <summary>
        /// Null-aware equality: two nulls are equal, and a null compared with an instance is
        /// unequal.
        /// </summary>
        public static bool operator ==(AFileInfo left, AFileInfo right)
        {
            if (left is not null)
            {
                return left.Equals(right);
            }

            return right is null;
        }

        /// <summary>
        /// Defined as the negation of ==, so it has the same null handling.
        /// </summary>
        public static bool operator !=(AFileInfo left, AFileInfo right)
        {
            return !(left == right);
        }

        [SuppressMessage("Globalization", "CA1305:Gebietsschemaspezifische Zeichenfolge in nicht resourcenfähige Zeichenfolge angeben", Justification = "<Ausstehend>")]
        public override string ToString(string format)
        {
            // The "ls" format renders the file as a long-listing line. Any other format, including
            // null, returns FullName.
            if (format == "ls")
            {
                // Fields in order: inode; l for a symlink or - otherwise; permissions; a fixed
                // link count of 0; owner; group; size; last write time to the minute; and the
                // name. Symlinks get " -> target*" appended.
                return $"{INode.ToString(NumberFormatInfo.InvariantInfo)} {(SymbolicPath is null ? "-" : "l")}{Permission} 0 {Owner} {Group} {Size.ToString(NumberFormatInfo.InvariantInfo)} {LastWriteTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)} {Name}{(SymbolicPath is null ? string.Empty : " -> " + SymbolicPath + "*")}";
            }

            return FullName;
        }
    }
}
