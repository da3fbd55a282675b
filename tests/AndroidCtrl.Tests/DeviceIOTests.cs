/*
 * Checks the device IO helpers (the mount table, remounts and loop mounts, dd and media scanning),
 * the BusyBox tools and the wipe helpers against the fixture devices. Effects are read back
 * through each device's local root folder or through its shell. Each test uses one fixed bridge
 * and device, so both bridges and both device kinds are covered across the file. The wipe test
 * starts and connects a device of its own because it empties /data, and its finally block
 * disconnects that device even if an assertion fails.
 */
using System.Security.Cryptography;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.BusyBox;
using AndroidCtrl.ADB.Device.IO;

namespace AndroidCtrl.Tests
{
    /// <summary>Mounts, dd, media scan, BusyBox with tar and find, wipe.</summary>
    [Collection("device")]
    public sealed class DeviceIOTests(DeviceFixture f)
    {
        [Fact]
        public void MountPoints_ListTheMountTableWithSizes()
        {
            var client = f.Client(BridgeMode.Binary, f.Modern);
            // Single fails unless /data appears exactly once in the mount table.
            var data = Assert.Single(client.Device.IO.GetMountPoints(), m => m.RootDirectory == "/data");
            Assert.Equal(("/dev/block/by-name/userdata", "ext4", true), (data.Source, data.MountFormat, data.IsReadWrite));
            var drive = new DriveInfo(f.Modern.Local("/data"));
            // Total size may differ by 1 percent from the host's reading of the same folder, while
            // free space gets 10 percent, because it can move between the two readings.
            Assert.InRange(data.TotalSize, drive.TotalSize * 0.99, drive.TotalSize * 1.01);
            Assert.InRange(data.TotalFreeSpace, drive.AvailableFreeSpace * 0.9, drive.AvailableFreeSpace * 1.1);
            var system = client.Device.IO.MountPointInfo("/system");
            Assert.False(system.IsReadWrite);
            // Two readings of one mount point are equal once no other write moves its free space between them.
            DeviceFixture.WaitUntil(() => client.Device.IO.MountPointInfo("/system") is var again && again.Equals(system) && again.GetHashCode() == system.GetHashCode(), 5000);
        }

        [Fact]
        public void Remount_SwitchesReadOnlyAndReadWrite()
        {
            var io = f.Client(BridgeMode.Socket, f.Legacy).Device.IO;
            var system = io.MountPointInfo("/system");
            // The state is switched through the mount point and then through Mount, and the
            // following query confirms each change. The test ends with both / and /system
            // read-only for the other tests.
            Assert.True(system.Remount(AMountAccess.ReadWrite));
            Assert.True(io.Mount.IsReadWrite("/system"));
            Assert.True(io.Mount.ReadOnly("/system"));
            Assert.False(io.Mount.IsReadWrite("/system"));
            Assert.True(io.Mount.RootRW());
            Assert.True(io.Mount.IsRootRW());
            Assert.True(io.Mount.RootRO());
            Assert.False(io.MountPointInfo("/").IsReadWrite);
        }

        [Fact]
        public void Loop_MountsAnImageAndUnmountsIt()
        {
            var client = f.Client(BridgeMode.Binary, f.Legacy);
            // Creates the mount folder and a zero-filled image of 64 blocks of 1024 bytes, 64 KiB
            // in all.
            Assert.Equal(0, client.ShellCmdHRes("mkdir -p /data/local/tmp/loop && dd if=/dev/zero of=/data/local/tmp/disk.img bs=1024 count=64"));
            var mount = client.Device.IO.Mount;
            Assert.True(mount.Loop("ext4", "/data/local/tmp/disk.img", "/data/local/tmp/loop"));
            var loop = client.Device.IO.MountPointInfo("/data/local/tmp/loop");
            Assert.True(loop.IsMounted);
            // The new mount must report ext4 and be backed by a loop block device.
            Assert.Equal(("ext4", true), (loop.MountFormat, loop.Source.StartsWith("/dev/block/loop")));
            Assert.True(loop.Unmount());
            Assert.False(client.Device.IO.MountPointInfo("/data/local/tmp/loop").IsMounted);
            // Unmounting a second time and loop-mounting a missing image both return false rather
            // than throwing.
            Assert.False(mount.UnMount("/data/local/tmp/loop"));
            Assert.False(mount.Loop("ext4", "/data/local/tmp/missing.img", "/data/local/tmp/loop"));
        }

        [Fact]
        public void DD_CopiesBlocks()
        {
            var client = f.Client(BridgeMode.Socket, f.Modern);
            var data = RandomNumberGenerator.GetBytes(4096);
            File.WriteAllBytes(Path.Combine(f.Dir, "dd.bin"), data);
            Assert.True(client.Push(Path.Combine(f.Dir, "dd.bin"), "/data/local/tmp/dd-in.bin"));
            // bs=512 count=3 copies 3 × 512 = 1536 bytes, so only the first 1536 of the 4096
            // pushed bytes may arrive.
            Assert.True(client.Device.IO.DD("/data/local/tmp/dd-in.bin", "/data/local/tmp/dd-out.bin", "bs=512 count=3"));
            Assert.Equal(data[..1536], File.ReadAllBytes(f.Modern.Local("/data/local/tmp/dd-out.bin")));
            // With a missing input file, DD returns false.
            Assert.False(client.Device.IO.DD("/data/local/tmp/dd-missing.bin", "/data/local/tmp/dd-out.bin"));
        }

        [Fact]
        public void MediaScanner_PutsFilesIntoTheMediaStore()
        {
            var client = f.Client(BridgeMode.Binary, f.Modern);
            // Creates files directly on /sdcard, in nested /sdcard/Music folders and under
            // /data/local/tmp/media.
            Assert.Equal(0, client.ShellCmdHRes("mkdir -p /sdcard/Music/album /data/local/tmp/media && echo a > /sdcard/DCIM.jpg && echo b > /sdcard/Music/one.mp3 && echo c > /sdcard/Music/album/two.mp3 && echo d > /data/local/tmp/media/x.png"));
            var scanner = client.Device.IO.MediaScanner;
            scanner.ScanFile("/sdcard/DCIM.jpg", MediaScanMode.Media);
            scanner.ScanDirectory("/sdcard/Music", MediaScanMode.All);
            scanner.ScanDirectory("/data/local/tmp/media", MediaScanMode.Media);
            // Reads the media store database with sqlite3, one path|mime type line per row, sorted
            // by path.
            var store = client.ShellCmd("sqlite3 /data/data/com.android.providers.media/databases/external.db 'SELECT _data, mime_type FROM files ORDER BY _data'");
            // Only the three /sdcard files may be in the store; x.png under /data/local/tmp/media
            // must be absent.
            Assert.Equal(["/sdcard/DCIM.jpg|image/jpeg", "/sdcard/Music/album/two.mp3|audio/mpeg", "/sdcard/Music/one.mp3|audio/mpeg"], store);
        }

        [Fact]
        public void BusyBox_AppletsHashAndHexDump()
        {
            var client = f.Client(BridgeMode.Binary, f.Legacy);
            var busybox = client.Device.BusyBox;
            Assert.True(busybox.Exists);
            // busybox.Version must match the version in the banner printed by the busybox that
            // LocalProcessTests.Shell runs.
            Assert.StartsWith($"BusyBox {busybox.Version} (", LocalProcessTests.Shell("busybox"));
            Assert.Contains("find", busybox.Tools());
            var data = RandomNumberGenerator.GetBytes(1000);
            File.WriteAllBytes(Path.Combine(f.Dir, "hash.bin"), data);
            Assert.True(client.Push(Path.Combine(f.Dir, "hash.bin"), "/data/local/tmp/hash.bin"));
            // HashFile returns lowercase hex: SHA256 when asked for it and MD5 by default, both
            // compared with hashes computed here over the same bytes.
            Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(data)), busybox.HashFile("/data/local/tmp/hash.bin", HashMode.SHA256));
            Assert.Equal(Convert.ToHexStringLower(MD5.HashData(data)), busybox.HashFile("/data/local/tmp/hash.bin"));
            // The first hexdump line shows offset 0000000 and eight 16-bit words, and each word
            // prints its second byte first; for example, the bytes 0x12 0x34 appear as 3412.
            Assert.StartsWith("0000000 " + string.Join(' ', Enumerable.Range(0, 8).Select(i => $"{data[2 * i + 1]:x2}{data[2 * i]:x2}")), busybox.HexDump("/data/local/tmp/hash.bin").First());
            // A missing file yields null instead of a hash.
            Assert.Null(busybox.HashFile("/data/local/tmp/hash-missing.bin"));
        }

        [Fact]
        public void Tar_CreatesListsAndExtracts()
        {
            var client = f.Client(BridgeMode.Socket, f.Legacy);
            Assert.Equal(0, client.ShellCmdHRes("rm -rf /data/local/tmp/tar && mkdir -p /data/local/tmp/tar/docs/sub && echo alpha > /data/local/tmp/tar/docs/a.txt && echo beta > /data/local/tmp/tar/docs/sub/b.txt"));
            var tar = client.Device.BusyBox.Tar;
            // CreateFromDirectory writes docs.tar beside the docs folder, and List returns entries
            // whose directories end in a slash.
            Assert.True(tar.CreateFromDirectory("/data/local/tmp/tar/docs", CompressionTar.TAR));
            Assert.Equal(["docs/", "docs/a.txt", "docs/sub/", "docs/sub/b.txt"], tar.List("/data/local/tmp/tar/docs.tar").Order());
            // CreateFromFile with GZIP names the archive after the file plus .tar.gz in the file's
            // own folder, and Extract puts b.txt directly into out.
            Assert.True(tar.CreateFromFile("/data/local/tmp/tar/docs/sub/b.txt", CompressionTar.GZIP));
            Assert.True(tar.Extract("/data/local/tmp/tar/docs/sub/b.txt.tar.gz", CompressionTar.GZIP, "/data/local/tmp/tar/out"));
            Assert.Equal("beta\n", File.ReadAllText(f.Legacy.Local("/data/local/tmp/tar/out/b.txt")));
            // Extracting an archive that does not exist returns false.
            Assert.False(tar.Extract("/data/local/tmp/tar/none.tar", CompressionTar.TAR));
        }

        [Fact]
        public void Find_LooksUpByNameAndType()
        {
            var client = f.Client(BridgeMode.Binary, f.Modern);
            Assert.Equal(0, client.ShellCmdHRes("rm -rf /data/local/tmp/find && mkdir -p /data/local/tmp/find/Report.d && echo x > /data/local/tmp/find/report.txt && echo y > /data/local/tmp/find/Report.d/REPORT.TXT"));
            var find = client.Device.BusyBox.Find;
            // All matches the name regardless of case and searches subfolders, so both report.txt
            // and REPORT.TXT are found.
            Assert.Equal(["/data/local/tmp/find/Report.d/REPORT.TXT", "/data/local/tmp/find/report.txt"], find.All("/data/local/tmp/find", "report.txt").Order());
            // Directory with the pattern report* returns only the Report.d folder, not report.txt.
            Assert.Equal(["/data/local/tmp/find/Report.d"], find.Directory("/data/local/tmp/find", "report*"));
            // A start folder that does not exist gives an empty result.
            Assert.Empty(find.File("/data/local/tmp/find-none", "report.txt"));
        }

        [Fact]
        public void Wipe_EmptiesCacheDalvikTmpAndData()
        {
            // A device of its own keeps the wipe of /data away from the shared fixture devices.
            var device = f.StartDevice("wipe", DeviceFixture.ModernFeatures);
            Assert.True(AndroidCtrl.ADB.Sockets.ADB.Connect(device.Address, device.Port));
            try
            {
                var client = f.Client(BridgeMode.Socket, device);
                // SingleArgument is switched on before Su writes into /data/dalvik-cache/x86_64.
                client.Device.Su.SingleArgument = true;
                Assert.Equal(0, client.ShellCmdHRes("echo x > /data/local/tmp/left"));
                Assert.Equal(0, client.Device.Su.ShellCmdHRes("echo x > /data/dalvik-cache/x86_64/left.dex"));
                var wipe = client.Device.Wipe;
                Assert.True(wipe.Cache());
                Assert.True(wipe.Dalvik());
                Assert.True(wipe.Tmp());
                Assert.Empty(Directory.GetFileSystemEntries(device.Local("/cache")));
                Assert.Empty(Directory.GetFileSystemEntries(device.Local("/data/dalvik-cache")));
                Assert.Empty(Directory.GetFileSystemEntries(device.Local("/data/local/tmp")));
                // Wiping the already empty cache a second time returns false.
                Assert.False(wipe.Cache());
                // Data is wiped last because it empties all of /data, including the folders
                // checked above.
                Assert.True(wipe.Data());
                Assert.Empty(Directory.GetFileSystemEntries(device.Local("/data")));
            }
            finally
            {
                // Only the connection ends here; the device process stays until the fixture's
                // Dispose kills it.
                AndroidCtrl.ADB.Sockets.ADB.Disconnect(device.Address, device.Port);
            }
        }
    }
}
