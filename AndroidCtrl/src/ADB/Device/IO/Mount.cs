/*
 * Queries and changes mount state on the device by running mount-related commands through the
 * client's Su shell. IsReadWrite reads the output of `mount`, splits each line into name, path,
 * type and options, and reports whether the first line naming the given id has options starting
 * with "rw". ReadOnly and ReadWrite ask IsReadWrite first and send a remount only when the state
 * differs. RootRO and RootRW change "/system" and "rootfs" as a pair, and undo the first change
 * when the second one fails.
 */
using AndroidCtrl.Internal;
using System;
using System.Text.RegularExpressions;

namespace AndroidCtrl.ADB.Device.IO
{
    public sealed class Mount
    {
        private readonly IADBClient _adb;


        internal Mount(IADBClient adb)
        {
            _adb = adb;
        }


        /// <summary>
        /// Both entries must be writable; if "rootfs" is not, "/system" is never queried.
        /// </summary>
        public bool IsRootRW() => IsReadWrite("rootfs") && IsReadWrite("/system");


        public bool IsReadWrite(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw ExFactory.ArgumentNullOrEmpty(nameof(id), typeof(string));

            GroupCollection gc;
            foreach (var l in _adb.Device.Su.ShellCmd("mount", 0))
            {
                // For "rootfs on / type rootfs (ro,seclabel)" this yields NAME "rootfs", PATH "/",
                // TYPE "rootfs" and OPTS "ro,seclabel"; the optional "on", "type" and parentheses
                // also let space-separated lines such as "/dev/x /system ext4 ro 0 0" split into
                // NAME, PATH, TYPE, OPTS and TRAIL "0 0".
                gc = Regex.Match(l, @"^\s{0,}(?<NAME>.*?)(\s{1,}(on\s{1,})?(?<PATH>.*?))?(\s{1,}(type\s{1,})?(?<TYPE>.*?))?(\s{1,}(\()?(?<OPTS>.*?)(\))?)?(\s{1,}(?<TRAIL>.*?))?$").Groups;
                // The id may match either the device name or the mount point, and the first
                // matching line decides; "rw" must be the leading option, so "ro,rw" counts as
                // read-only.
                if (gc["NAME"].Value == id || gc["PATH"].Value == id)
                    return gc["OPTS"].Value.StartsWith("rw", StringComparison.Ordinal);
            }

            // An id that appears in no line is reported as not writable.
            return false;
        }


        public bool Loop(string type, string source, string destination)
        {
            string cmd;

            if (string.IsNullOrEmpty(type))
                throw ExFactory.ArgumentNullOrEmpty(nameof(type), typeof(string));
            else if (string.IsNullOrEmpty(source))
                throw ExFactory.ArgumentNullOrEmpty(nameof(source), typeof(string));
            else if (string.IsNullOrEmpty(destination))
                throw ExFactory.ArgumentNullOrEmpty(nameof(destination), typeof(string));

            // Only the type is trimmed; all three values are double-quoted so paths with spaces
            // reach mount as single arguments.
            cmd = $"mount -t {UPath.Quote(type.Trim(), QuoteMode.Double, false)} -o loop {UPath.Quote(source, QuoteMode.Double, false)} {UPath.Quote(destination, QuoteMode.Double, false)}";
            return _adb.Device.Su.ShellCmdHRes(cmd, 0) == 0;
        }


        public bool ReadOnly(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw ExFactory.ArgumentNullOrEmpty(nameof(id), typeof(string));

            // An id that is already read-only, or that is absent from the mount output, returns
            // true without running a remount.
            return !IsReadWrite(id) || _adb.Device.Su.ShellCmdHRes($"mount -o ro,remount {UPath.Quote(id, QuoteMode.Double, false)}", 0) == 0;
        }


        public bool ReadWrite(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw ExFactory.ArgumentNullOrEmpty(nameof(id), typeof(string));

            // An absent id is treated as not writable, so a remount is still attempted for it.
            return IsReadWrite(id) || _adb.Device.Su.ShellCmdHRes($"mount -o rw,remount {UPath.Quote(id, QuoteMode.Double, false)}", 0) == 0;
        }


        public bool RootRO()
        {
            if (ReadOnly("/system"))
            {
                if (ReadOnly("rootfs"))
                    return true;

                // Rolls "/system" back to writable, but false is still returned.
                ReadWrite("/system");
            }

            return false;
        }


        public bool RootRW()
        {
            if (ReadWrite("rootfs"))
            {
                if (ReadWrite("/system"))
                    return true;

                // Rolls "rootfs" back to read-only, but false is still returned.
                ReadOnly("rootfs");
            }

            return false;
        }


        public bool UnMount(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw ExFactory.ArgumentNullOrEmpty(nameof(id), typeof(string));

            // "unmount" is only tried when "umount" returns a non-zero result.
            return _adb.Device.Su.ShellCmdHRes($"umount {UPath.Quote(id, QuoteMode.Double, false)}", 0) == 0 || _adb.Device.Su.ShellCmdHRes($"unmount {UPath.Quote(id, QuoteMode.Double, false)}", 0) == 0;
        }
    }
}
