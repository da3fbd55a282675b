/*
 * Describes one mount point on an Android device by matching a root path against the output of the
 * device's mount and df shell commands. Refresh and RefreshAsync run both commands, through the
 * superuser shell when the client's UseSu is set. They find the mount line whose path equals
 * RootDirectory, look for a df line naming the same path, and pass both regex matches to the
 * private Refresh, which fills the properties. When no mount line matches, Reset clears every
 * field. Remount and Unmount act through the superuser shell and judge success by a zero exit
 * code, without updating the cached state.
 */
namespace AndroidCtrl.ADB.Device.IO;

using AndroidCtrl.Internal;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

/// <summary>Contains information about the Mount Point located on an Android Device</summary>
public sealed class AMountPointInfo : IEquatable<AMountPointInfo>
{
    private readonly IADBClient _adb;
    /// <summary>
    /// Options split from the mount line's comma list, and empty after Reset; IsReadWrite and the
    /// remount shortcuts search it case-insensitively.
    /// </summary>
    private string[] _opts = [];

    /// <summary>Constructor</summary>
    /// <exception cref="ArgumentNullOrEmptyException"/>
    /// <exception cref="ArgumentNullException"/>
    public AMountPointInfo(IADBClient adb, string mountPath)
    {
        _adb = adb ?? throw ExFactory.ArgumentNull(nameof(adb), typeof(IADBClient));
        if (string.IsNullOrEmpty(mountPath))
            throw ExFactory.ArgumentNullOrEmpty(nameof(mountPath), typeof(string));
        // Every later match compares this value with ordinal equality to the paths printed by
        // mount and df, so it must have the same form the device prints.
        RootDirectory = UPath.AdjustFile(mountPath);
        // Runs df and mount on the device at once, so construction needs a working connection.
        Refresh();
    }

    /// <summary>Constructor</summary>
    /// <exception cref="ArgumentNullOrEmptyException"/>
    /// <exception cref="ArgumentNullException"/>
    internal AMountPointInfo(IADBClient adb, string mountPath, GroupCollection mountGroup, GroupCollection? dfGroup = null)
    {
        _adb = adb ?? throw ExFactory.ArgumentNull(nameof(adb), typeof(IADBClient));
        if (string.IsNullOrEmpty(mountPath))
            throw ExFactory.ArgumentNullOrEmpty(nameof(mountPath), typeof(string));
        if (mountGroup is null)
            throw ExFactory.ArgumentNull(nameof(mountGroup), typeof(GroupCollection));
        RootDirectory = UPath.AdjustFile(mountPath);
        // Fills the properties from groups the caller already matched, so no shell command runs
        // here; the groups must come from the same patterns Refresh uses.
        Refresh(mountGroup, dfGroup);
    }

    /// <summary>Gets a value indicating if the Mount Point is mounted</summary>
    public bool IsMounted { get; private set; }
    /// <summary>Gets a value indicating if the Mounts Point access is <see cref="AMountAccess.ReadWrite"/></summary>
    public bool IsReadWrite => _opts.Contains("rw", StringComparer.OrdinalIgnoreCase);
    /// <summary>Gets the way the device is mounted (e.g. <b>ext4</b>, <b>fuse</b>)</summary>
    public string MountFormat { get; private set; }
    /// <summary>Gets the Mounts Point options</summary>
    public IEnumerable<string> Options => _opts;
    /// <summary>Gets the Absolute Path to the Mount Point</summary>
    public string RootDirectory { get; private set; }
    /// <summary>Gets the Device Block the Mount Point (e.g. <b>/dev/block/mmcblk0p26</b>, <b>/dev/fuse</b>)</summary>
    public string Source { get; private set; }
    /// <summary>Gets the total available free space on the Mount Point</summary>
    public long TotalFreeSpace { get; private set; }
    /// <summary>Gets the total size of the Mount Point</summary>
    public long TotalSize { get; private set; }
    /// <summary>Gets the total amount of space that has been used on the Mount Point</summary>
    public long TotalUsedSize { get; private set; }
    /// <summary>Gets the Mount Usage as a percent</summary>
    public int Usage => TotalUsedSize > 0L && TotalSize > 0L ? (int)(TotalUsedSize / (TotalSize / 100L)) : 0;

    /// <summary>Refresh the Mount Point</summary>
    public void Refresh()
    {
        // Both outputs are fetched up front, but df lines are only parsed once a mount line has
        // matched.
        var df = _adb.UseSu ? _adb.Device.Su.ShellCmd("df") : _adb.ShellCmd("df");
        var mount = _adb.UseSu ? _adb.Device.Su.ShellCmd("mount") : _adb.ShellCmd("mount");
        foreach (var mnt in mount)
        {
            // Splits one mount line into NAME, PATH, TYPE, OPTS and TRAIL. For "/dev/block/sda1 on
            // /system type ext4 (ro,seclabel)" the lazy groups give NAME /dev/block/sda1, PATH
            // /system, TYPE ext4 and OPTS ro,seclabel. The bare form "/dev/block/sda1 /system ext4
            // ro,seclabel 0 0" yields the same values and puts "0 0" in TRAIL.
            var mountGroup = Regex.Match(mnt, @"^\s{0,}(?<NAME>.*?)(\s{1,}(on\s{1,})?(?<PATH>.*?))?(\s{1,}(type\s{1,})?(?<TYPE>.*?))?(\s{1,}(\()?(?<OPTS>.*?)(\))?)?(\s{1,}(?<TRAIL>.*?))?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture).Groups;
            // The first mount line for the path wins; later lines for the same path are not
            // examined.
            if (!string.IsNullOrEmpty(mountGroup["PATH"].Value) && mountGroup["PATH"].Value == RootDirectory)
            {
                foreach (var dfo in df)
                {
                    // Accepts both column output and the "total, used, available (block size"
                    // form. For "/dev/block/dm-0 2.5G 1.2G 1.3G 48% /system" it captures NAME
                    // /dev/block/dm-0, SIZE 2.5G, USED 1.2G, FREE 1.3G, USE 48% and PATH /system.
                    var dfGroup = Regex.Match(dfo, @"^(df:\s{1,})?(?<NAME>(.*?))(:)?(\s{1,}(?<SIZE>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}total,)?(\s{1,}(?<USED>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}used,)?(\s{1,}(?<FREE>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}available\s{1,}\(block size)?(\s{1,}(?<BLOCKSIZE>[0-9]{1,}(\.[0-9]{1,}[a-zA-Z]{1,})?))?(\))?(\s{1,}(?<USE>[0-9]{1,}(%)?))?(\s{1,}(?<PATH>(.*?)))?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture).Groups;
                    // The df line may name the mount point in its last column (PATH) or as its
                    // first field (NAME), as in the colon-terminated summary form.
                    if (!string.IsNullOrEmpty(dfGroup["PATH"].Value) && dfGroup["PATH"].Value == RootDirectory || !string.IsNullOrEmpty(dfGroup["NAME"].Value) && dfGroup["NAME"].Value == RootDirectory)
                    {
                        Refresh(mountGroup, dfGroup);
                        return;
                    }
                };
                // Mounted but no df line matched: the mount fields are updated and the size fields
                // keep their previous values.
                Refresh(mountGroup, null);
                return;
            }
        }
        // No mount line names the path, so the point counts as unmounted and every field is
        // cleared.
        Reset();
    }

    /// <summary>Asynchronously refresh the Mount Point</summary>
    public async Task RefreshAsync()
    {
        // Mirrors Refresh step for step, so a change to either regex or to the match rule must be
        // made in both.
        var df = await (_adb.UseSu ? _adb.Device.Su.ShellCmdAsync("df") : _adb.ShellCmdAsync("df")).ConfigureAwait(false);
        var mount = await (_adb.UseSu ? _adb.Device.Su.ShellCmdAsync("mount") : _adb.ShellCmdAsync("mount")).ConfigureAwait(false);
        foreach (var mnt in mount)
        {
            var mountGroup = Regex.Match(mnt, @"^\s{0,}(?<NAME>.*?)(\s{1,}(on\s{1,})?(?<PATH>.*?))?(\s{1,}(type\s{1,})?(?<TYPE>.*?))?(\s{1,}(\()?(?<OPTS>.*?)(\))?)?(\s{1,}(?<TRAIL>.*?))?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture).Groups;
            if (!string.IsNullOrEmpty(mountGroup["PATH"].Value) && mountGroup["PATH"].Value == RootDirectory)
            {
                foreach (var dfo in df)
                {
                    var dfGroup = Regex.Match(dfo, @"^(df:\s{1,})?(?<NAME>(.*?))(:)?(\s{1,}(?<SIZE>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}total,)?(\s{1,}(?<USED>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}used,)?(\s{1,}(?<FREE>([0-9]{1,}[a-zA-Z\.]?){1,}))?(\s{1,}available\s{1,}\(block size)?(\s{1,}(?<BLOCKSIZE>[0-9]{1,}(\.[0-9]{1,}[a-zA-Z]{1,})?))?(\))?(\s{1,}(?<USE>[0-9]{1,}(%)?))?(\s{1,}(?<PATH>(.*?)))?$", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture).Groups;
                    if (!string.IsNullOrEmpty(dfGroup["PATH"].Value) && dfGroup["PATH"].Value == RootDirectory || !string.IsNullOrEmpty(dfGroup["NAME"].Value) && dfGroup["NAME"].Value == RootDirectory)
                    {
                        Refresh(mountGroup, dfGroup);
                        return;
                    }
                };
                Refresh(mountGroup, null);
                return;
            }
        }
        Reset();
    }

    /// <summary>Remounts the Mount Point</summary>
    /// <param name="access">The new Mount Access</param>
    public bool Remount(AMountAccess access)
    {
        // Returns true without running anything when the cached Options already hold the requested
        // flag. Those options come from the last refresh and are not updated after a remount, so
        // call Refresh to see the new state. The command always goes through the superuser shell,
        // whatever UseSu says.
        if (IsMounted)
        {
            if (access == AMountAccess.ReadOnly)
                return Options.Contains("ro", StringComparer.OrdinalIgnoreCase) || _adb.Device.Su.ShellCmdHRes($@"mount -o ro,remount {UPath.Quote(RootDirectory, space: false)}") == 0;
            else if (access == AMountAccess.ReadWrite)
                return Options.Contains("rw", StringComparer.OrdinalIgnoreCase) || _adb.Device.Su.ShellCmdHRes($@"mount -o rw,remount {UPath.Quote(RootDirectory, space: false)}") == 0;
        }
        // Reached when the point is not mounted, or when access is neither ReadOnly nor ReadWrite.
        return false;
    }

    /// <summary>Asynchronously remounts the Mount Point</summary>
    /// <param name="access">The new Mount Access</param>
    public async Task<bool> RemountAsync(AMountAccess access)
    {
        // Same cached-Options shortcut and superuser command as Remount.
        if (IsMounted)
        {
            if (access == AMountAccess.ReadOnly)
                return Options.Contains("ro", StringComparer.OrdinalIgnoreCase) || await _adb.Device.Su.ShellCmdHResAsync($@"mount -o ro,remount {UPath.Quote(RootDirectory, space: false)}").ConfigureAwait(false) == 0;
            else if (access == AMountAccess.ReadWrite)
                return Options.Contains("rw", StringComparer.OrdinalIgnoreCase) || await _adb.Device.Su.ShellCmdHResAsync($@"mount -o rw,remount {UPath.Quote(RootDirectory, space: false)}", default).ConfigureAwait(false) == 0;
            }
        return false;
    }

    /// <summary>Unmounts the Mount Point</summary>
    public bool Unmount()
    {
        // Tries umount first and runs unmount only if umount exits non-zero; a zero exit from
        // either counts as success, and IsMounted is left as it was.
        return IsMounted && (_adb.Device.Su.ShellCmdHRes($@"umount {UPath.Quote(RootDirectory, space: false)}") == 0 || _adb.Device.Su.ShellCmdHRes($@"unmount {UPath.Quote(RootDirectory, space: false)}") == 0);
    }

    /// <summary>Asynchronously unmounts the Mount Point</summary>
    public async Task<bool> UnmountAsync()
    {
        if (IsMounted)
        {
            // The second command runs only when this one fails.
            var unmount = await _adb.Device.Su.ShellCmdHResAsync($@"umount {UPath.Quote(RootDirectory, space: false)}").ConfigureAwait(false);
            if (unmount != 0)
                unmount = await _adb.Device.Su.ShellCmdHResAsync($@"unmount {UPath.Quote(RootDirectory, space: false)}").ConfigureAwait(false);
            return unmount == 0;
        }
        return false;
    }

    public bool Equals(AMountPointInfo? obj)
    {
        // Options are compared in order, so the same flags in a different order make the objects
        // unequal.
        return obj is not null && IsMounted == obj.IsMounted && MountFormat == obj.MountFormat && Options.SequenceEqual(obj.Options) && RootDirectory == obj.RootDirectory && Source == obj.Source && TotalFreeSpace == obj.TotalFreeSpace && TotalSize == obj.TotalSize && TotalUsedSize == obj.TotalUsedSize;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as AMountPointInfo);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hash = (7351 * 324) + IsMounted.GetHashCode();
            hash = (hash * 324) + (MountFormat?.GetHashCode(StringComparison.Ordinal) ?? 0);
            // Options are hashed as their comma-joined string, which matches the ordered
            // comparison in Equals.
            hash = (hash * 324) + string.Join(',', Options).GetHashCode(StringComparison.Ordinal);
            hash = (hash * 324) + (RootDirectory?.GetHashCode(StringComparison.Ordinal) ?? 0);
            hash = (hash * 324) + (Source?.GetHashCode(StringComparison.Ordinal) ?? 0);
            return (((((hash * 324) + TotalFreeSpace.GetHashCode()) * 324) + TotalSize.GetHashCode()) * 324) + TotalUsedSize.GetHashCode();
        }
    }

    /// <summary>
    /// Two nulls are equal; a null and a non-null are not.
    /// </summary>
    public static bool operator ==(AMountPointInfo? left, AMountPointInfo? right) => left?.Equals(right) ?? right is null;

    public static bool operator !=(AMountPointInfo? left, AMountPointInfo? right) => !(left == right);


    public override string ToString()
    {
        return ToString(null);
    }

    /// <summary>
    /// A null or unknown format returns RootDirectory. "df" yields "source on path type format
    /// (opts)", and "mount" yields source, total, used, free and usage separated by spaces, with
    /// numbers in invariant format.
    /// </summary>
    public string ToString(string? format)
    {
        string f;
        switch (format)
        {
            case "df":
                f = $@"{Source} on {RootDirectory} type {MountFormat} ({string.Join(',', Options)})";
                break;
            case "mount":
                f = $@"{Source} {TotalSize.ToString(NumberFormatInfo.InvariantInfo)} {TotalUsedSize.ToString(NumberFormatInfo.InvariantInfo)} {TotalFreeSpace.ToString(NumberFormatInfo.InvariantInfo)} {Usage.ToString(NumberFormatInfo.InvariantInfo)} {RootDirectory}";
                break;
            default:
                f = RootDirectory;
                break;
        }
        return f;
    }

    /// <summary>
    /// Converts a df size string to bytes. A trailing letter picks the power of k (1024 by
    /// default); with no letter, or an unlisted one, the number counts as k units. For example,
    /// "1.5G" gives 1.5 × 1024³ = 1610612736 and "2048" gives 2048 × 1024 = 2097152. Null, empty or
    /// unparsable input gives 0.
    /// </summary>
    private static long ParseSize(string size, bool base1024 = true)
    {
        if (!string.IsNullOrEmpty(size))
        {
            size = size.Trim().ToUpperInvariant();
            // After upper-casing, only a final letter A–Z counts as a unit and is cut off before
            // parsing.
            char unit = Regex.IsMatch(size, "[A-Z]$") ? size[^1] : default;
            // Parsed with the invariant culture, so "1.5" reads the same whatever the host locale.
            if (double.TryParse(size[..(unit != default ? ^1 : ^0)], NumberStyles.Float, CultureInfo.InvariantCulture, out var bsize))
            {
                int k = base1024 ? 1024 : 1000;
                return unit switch
                {
                    'K' => (long)(bsize * k),
                    'M' => (long)(bsize * k * k),
                    'G' => (long)(bsize * k * k * k),
                    'T' => (long)(bsize * k * k * k * k),
                    'P' => (long)(bsize * k * k * k * k * k),
                    'E' => (long)(bsize * k * k * k * k * k * k),
                    'Z' => (long)(bsize * k * k * k * k * k * k * k),
                    'Y' => (long)(bsize * k * k * k * k * k * k * k * k),
                    _ => (long)(bsize * k),
                };
            }
        }
        return 0;
    }

    private void Refresh(GroupCollection mount, GroupCollection? df)
    {
        // Repeats the caller's path check; a group for another path resets the object instead of
        // filling it.
        if (mount["PATH"].Value == RootDirectory)
        {
            IsMounted = true;
            MountFormat = mount["TYPE"].Value;
            _opts = mount["OPTS"].Value?.Split(',') ?? [];
            Source = mount["NAME"].Value;
            if (df != null)
            {
                // Sizes change only when the df match names this path. Usage derives from the size
                // fields: 1200 used of 5000 gives 1200 / (5000 / 100) = 24.
                if (df["PATH"].Value == RootDirectory || df["NAME"].Value == RootDirectory)
                {
                    TotalFreeSpace = ParseSize(df["FREE"].Value);
                    TotalSize = ParseSize(df["SIZE"].Value);
                    TotalUsedSize = ParseSize(df["USED"].Value);
                }
            }
        }
        else
            Reset();
    }

    /// <summary>
    /// Returns the object to the unmounted state; RootDirectory is kept so a later Refresh can
    /// search again.
    /// </summary>
    private void Reset()
    {
        IsMounted = false;
        MountFormat = null;
        _opts = [];
        Source = null;
        TotalFreeSpace = 0L;
        TotalSize = 0L;
        TotalUsedSize = 0L;
    }
}
