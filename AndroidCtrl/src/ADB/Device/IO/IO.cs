/*
 * Gives one entry point for device-side file work, tied to a single ADB client. It hands out info
 * objects for directories, files and mount points, and lazily builds one shared MediaScanner and
 * one Mount. It also runs dd on the device and builds mount-point records by joining parsed
 * "mount" and "df" output. Each shell command here goes through the superuser shell when the
 * client's UseSu is set, and through the plain shell otherwise. The sync and async mount-point
 * readers use the same parsing and matching steps.
 */
using AndroidCtrl.Internal;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace AndroidCtrl.ADB.Device.IO
{
    public sealed class IO
    {
        /// <summary>
        /// Passed on to every object this class creates, so they all talk to the same device and
        /// share its UseSu setting.
        /// </summary>
        private readonly IADBClient _adb;
        /// <summary>
        /// Each lazy property has its own lock, so building the scanner never waits on building the
        /// mount helper.
        /// </summary>
        private readonly object syncMediaScanner = new();
        private readonly object syncMount = new();
        private MediaScanner _mediaScanner;
        private Mount _mount;

        internal IO(IADBClient adb)
        {
            _adb = adb;
        }

        /// <summary>
        /// Returns a new object on every call with no caching, unlike MediaScanner and Mount.
        /// </summary>
        public ADirectoryInfo DirectoryInfo(string remoteDirectory)
        {
            return new ADirectoryInfo(_adb, remoteDirectory);
        }

        public AFileInfo FileInfo(string remoteFile)
        {
            return new AFileInfo(_adb, remoteFile);
        }

        public MediaScanner MediaScanner
        {
            get
            {
                lock (syncMediaScanner)
                {
                    // The null check runs inside the lock, so callers racing on first access still
                    // get exactly one instance, and later calls return that same one.
                    _mediaScanner ??= new MediaScanner(_adb);

                    return _mediaScanner;
                }
            }
        }

        public Mount Mount
        {
            get
            {
                lock (syncMount)
                {
                    // Same lock-guarded lazy creation as MediaScanner: one Mount per IO instance.
                    _mount ??= new Mount(_adb);

                    return _mount;
                }
            }
        }

        public AMountPointInfo MountPointInfo(string mountPoint)
        {
            return new AMountPointInfo(_adb, mountPoint);
        }

        /// <summary>
        /// Convert and copy a file
        /// </summary>
        /// <returns>Conversion Success</returns>
        /// <param name="input">Input Remote File.</param>
        /// <param name="output">Output Remote File.</param>
        public bool DD(string input, string output)
        {
            return DD(input, output, null, default(CancellationToken));
        }

        /// <summary>
        /// Convert and copy a file
        /// </summary>
        /// <returns>Conversion Success</returns>
        /// <param name="input">Input Remote File.</param>
        /// <param name="output">Output Remote File.</param>
        /// <param name="cancellationToken">Control the cancellation</param>
        public bool DD(string input, string output, CancellationToken cancellationToken = default)
        {
            return DD(input, output, null, cancellationToken);
        }

        /// <summary>
        /// Convert and copy a file
        /// </summary>
        /// <returns>Conversion Success</returns>
        /// <param name="input">Input Remote File.</param>
        /// <param name="output">Output Remote File.</param>
        /// <param name="args">Other Arguments for the dd command</param>
        /// <param name="cancellationToken">Control the cancellation</param>
        public bool DD(string input, string output, string args, CancellationToken cancellationToken = default)
        {
            // Null or empty paths throw before any shell command is sent.
            if (string.IsNullOrEmpty(input))
                throw ExFactory.ArgumentNullOrEmpty("input", typeof(string));

            if (string.IsNullOrEmpty(output))
                throw ExFactory.ArgumentNullOrEmpty("output", typeof(string));

            string cmd = $"dd if={UPath.AdjustFile(input)} of={UPath.AdjustFile(output)}";

            // Extra arguments go after a space unchanged; for example, args "bs=4096" gives "dd
            // if=<input> of=<output> bs=4096".
            if (!string.IsNullOrEmpty(args))
            {
                cmd += $" {args}";
            }

            // Returns true only when the shell result equals 0; any other value gives false.
            return (_adb.UseSu ? _adb.Device.Su.ShellCmdHRes(cmd, cancellationToken) : _adb.ShellCmdHRes(cmd, cancellationToken)) == 0;
        }

        /// <summary>
        /// Reads all mount points from the mount and df output
        /// </summary>
        /// <returns>All Mount Points</returns>
        public IEnumerable<AMountPointInfo> GetMountPoints()
        {
            // Both outputs are fully read and parsed before any joining, because every mount line
            // is compared against every df line.
            List<GroupCollection> mounts = new();
            List<GroupCollection> dfs = new();

            foreach (string mount in _adb.UseSu ? _adb.Device.Su.ShellCmd("mount") : _adb.ShellCmd("mount"))
            {
                // All groups are optional and lazy, anchored by $. A line like "/dev/block/sda1 on
                // /system type ext4 (ro,seclabel)" gives NAME "/dev/block/sda1", PATH "/system",
                // TYPE "ext4" and OPTS "ro,seclabel".
                GroupCollection mpg = Regex.Match(mount, @"^\s{0,}(?<NAME>.*?)(\s{1,}(on\s{1,})?(?<PATH>.*?))?(\s{1,}(type\s{1,})?(?<TYPE>.*?))?(\s{1,}(\()?(?<OPTS>.*?)(\))?)?(\s{1,}(?<TRAIL>.*?))?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture).Groups;

                // Lines with no PATH cannot be matched or keyed, so they are dropped.
                if (!string.IsNullOrEmpty(mpg["PATH"].Value))
                {
                    mounts.Add(mpg);
                }
            }

            foreach (string df in _adb.UseSu ? _adb.Device.Su.ShellCmd("df") : _adb.ShellCmd("df"))
            {
                // Accepts both column output and the "total, used, available (block size" form,
                // and strips a leading "df: ". For example, "/system: 1.2G total, 600M used, 600M
                // available (block size 4096)" gives NAME "/system", SIZE "1.2G", USED "600M",
                // FREE "600M" and BLOCKSIZE "4096".
                GroupCollection mpg = Regex.Match(df, @"^(df:\s{1,})?(?<NAME>(.*?))(:)?(\s{1,}(?<SIZE>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}total,)?(\s{1,}(?<USED>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}used,)?(\s{1,}(?<FREE>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}available\s{1,}\(block size)?(\s{1,}(?<BLOCKSIZE>[0-9]{1,}(\.[0-9]{1,}[a-zA-Z]{1,})?))?(\))?(\s{1,}(?<USE>[0-9]{1,}(%)?))?(\s{1,}(?<PATH>(.*?)))?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture).Groups;

                // Lines with an empty NAME, such as blank lines, are skipped.
                if (!string.IsNullOrEmpty(mpg["NAME"].Value))
                {
                    dfs.Add(mpg);
                }
            }

            // Yields one record for each df entry whose PATH or NAME equals the mount's PATH. A
            // mount matching two df lines therefore yields two records, and a mount with no match
            // yields one record without df data.
            foreach (GroupCollection mpg in mounts)
            {
                bool hasDf = false;

                foreach (GroupCollection df in dfs)
                {
                    if (!string.IsNullOrEmpty(mpg["PATH"].Value))
                    {
                        if (mpg["PATH"].Value == df["PATH"].Value || mpg["PATH"].Value == df["NAME"].Value)
                        {
                            hasDf = true;

                            // Because this is an iterator, the shell commands run only when
                            // enumeration starts, and they run again on each new enumeration.
                            yield return new AMountPointInfo(_adb, mpg["PATH"].Value, mpg, df);
                        }
                    }
                }

                if (!hasDf)
                {
                    yield return new AMountPointInfo(_adb, mpg["PATH"].Value, mpg);
                }
            }
        }

        /// <summary>
        /// Reads all mount points from the mount and df output
        /// </summary>
        /// <returns>All Mount Points</returns>
        public async IAsyncEnumerable<AMountPointInfo> GetMountPointsAsync()
        {
            // Mirrors GetMountPoints step by step. It awaits the shell output with
            // ConfigureAwait(false), so continuations do not return to the caller's context, and
            // it takes no cancellation token.
            List<GroupCollection> mounts = new();
            List<GroupCollection> dfs = new();

            foreach (string mount in _adb.UseSu
                         ? await _adb.Device.Su.ShellCmdAsync("mount").ConfigureAwait(false)
                         : await _adb.ShellCmdAsync("mount").ConfigureAwait(false))
            {
                GroupCollection mpg = Regex.Match(mount, @"^\s{0,}(?<NAME>.*?)(\s{1,}(on\s{1,})?(?<PATH>.*?))?(\s{1,}(type\s{1,})?(?<TYPE>.*?))?(\s{1,}(\()?(?<OPTS>.*?)(\))?)?(\s{1,}(?<TRAIL>.*?))?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture).Groups;

                if (!string.IsNullOrEmpty(mpg["PATH"].Value))
                {
                    mounts.Add(mpg);
                }
            }

            foreach (string df in _adb.UseSu
                         ? await _adb.Device.Su.ShellCmdAsync("df").ConfigureAwait(false)
                         : await _adb.ShellCmdAsync("df").ConfigureAwait(false))
            {
                GroupCollection mpg = Regex.Match(df, @"^(df:\s{1,})?(?<NAME>(.*?))(:)?(\s{1,}(?<SIZE>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}total,)?(\s{1,}(?<USED>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}used,)?(\s{1,}(?<FREE>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}available\s{1,}\(block size)?(\s{1,}(?<BLOCKSIZE>[0-9]{1,}(\.[0-9]{1,}[a-zA-Z]{1,})?))?(\))?(\s{1,}(?<USE>[0-9]{1,}(%)?))?(\s{1,}(?<PATH>(.*?)))?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture).Groups;

                if (!string.IsNullOrEmpty(mpg["NAME"].Value))
                {
                    dfs.Add(mpg);
                }
            }

            // Same join as the sync version: one record per matching df entry, or a single record
            // without df data when none match.
            foreach (GroupCollection mpg in mounts)
            {
                bool hasDf = false;

                foreach (GroupCollection df in dfs)
                {
                    if (!string.IsNullOrEmpty(mpg["PATH"].Value))
                    {
                        if (mpg["PATH"].Value == df["PATH"].Value || mpg["PATH"].Value == df["NAME"].Value)
                        {
                            hasDf = true;

                            yield return new AMountPointInfo(_adb, mpg["PATH"].Value, mpg, df);
                        }
                    }
                }

                if (!hasDf)
                {
                    yield return new AMountPointInfo(_adb, mpg["PATH"].Value, mpg);
                }
            }
        }
    }
}
