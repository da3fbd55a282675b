using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Screen;
using BootMode = AndroidCtrl.ADB.BootMode;
using FastbootBootMode = AndroidCtrl.Fastboot.BootMode;

namespace AndroidCtrl.Tests
{
    /// <summary>Stand-ins of a test's own, for the jobs that restart adbd or reboot the device.</summary>
    internal static class OwnDevice
    {
        /// <summary>Starts a stand-in and connects it to the adb server.</summary>
        public static StandIn Start(this DeviceFixture f, string name, params string[] options)
        {
            var d = f.StartDevice($"{name}-{Guid.NewGuid():N}", DeviceFixture.ModernFeatures, options);
            DeviceFixture.WaitUntil(() => f.Adb($"connect {d.Serial}").Length > 0 && f.Adb("devices").Contains($"{d.Serial}\tdevice"));
            return d;
        }

        /// <summary>
        /// The client of a stand-in once the bridge lists it in the given state (the Socket bridge
        /// connects again) and it is ready, as the program gets it after adbd restarted or the device rebooted.
        /// </summary>
        public static IADBClient Back(this StandIn d, BridgeMode mode, DeviceState state = DeviceState.Device, Func<IADBClient, bool>? ready = null)
        {
            using var bridge = new ADBridge(mode);
            IADBClient? client = null;
            DeviceFixture.WaitUntil(() =>
            {
                if (mode == BridgeMode.Socket) ADB.Sockets.ADB.Connect(IPAddress.Parse(d.Address), d.Port);
                var info = bridge.Devices().FirstOrDefault(i => i.Serial == d.Serial && i.State == state);
                if (info is null) return false;
                bridge.Update(info);
                client = bridge.Instance(info);
                try { return ready?.Invoke(client) ?? true; }
                catch (Exception e) when (e is IOException or InvalidOperationException or ObjectDisposedException) { return false; }
            });
            return client!;
        }

        /// <summary>A zip of partition images (NAME.img), as sideload, rescue-install and fastboot update take it.</summary>
        public static string UpdateZip(this DeviceFixture f, params (string Name, byte[] Data)[] entries)
        {
            string path = Path.Combine(f.Dir, $"update-{Guid.NewGuid():N}.zip");
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            foreach (var (name, data) in entries)
            {
                using var s = zip.CreateEntry(name).Open();
                s.Write(data);
            }
            return path;
        }
    }

    /// <summary>Framebuffer, adbd's mode switches, reboot, remount and verity, sideload and rescue, backup and restore, JDWP.</summary>
    [Collection("device")]
    public sealed class DeviceDaemonTests(DeviceFixture f)
    {
        [Theory]
        [InlineData(BridgeMode.Binary, false)]
        [InlineData(BridgeMode.Socket, false)]
        [InlineData(BridgeMode.Binary, true)]
        public void Framebuffer_StreamsTheScreen(BridgeMode mode, bool root)
        {
            StandIn d = f.Modern;
            var client = f.Client(mode, d);
            if (root)
            {
                d = f.Start("framebuffer");
                Assert.True(d.Back(mode).Root());
                client = d.Back(mode, ready: c => c.IsRoot);
            }
            using var fb = client.GetFramebuffer()!;
            using var updated = new ManualResetEventSlim();
            fb.Updated += (s, e) => updated.Set();
            Assert.True(fb.Start());
            Assert.True(updated.Wait(20000));
            fb.Close();

            Assert.Equal(File.ReadAllText(d.Local("/data/system/fb.size")).Trim(), $"{fb.BufferInfo.Width}x{fb.BufferInfo.Height}");
            Assert.Equal(root ? ColorFormat.RGBX8888 : ColorFormat.RGBA8888, fb.BufferInfo.ColorFormat);
            var pixels = new byte[fb.BufferInfo.Size];
            fb.CopyPixelBuffer(pixels, false);
            Assert.Equal(File.ReadAllBytes(d.Local("/dev/graphics/fb0")), pixels);
        }

        [Theory]
        [InlineData(BridgeMode.Binary)]
        [InlineData(BridgeMode.Socket)]
        public void RootAndUnRoot_RestartAdbd(BridgeMode mode)
        {
            var d = f.Start("root");
            Assert.True(d.Back(mode).Root());
            var client = d.Back(mode, ready: c => c.IsRoot);
            Assert.Equal("0", client.ShellCmd("id -u").Single());
            Assert.False(client.Root());

            Assert.True(client.UnRoot());
            Assert.False(d.Back(mode, ready: c => c.ShellCmd("id -u").SingleOrDefault() == "2000").UnRoot());
        }

        [Fact]
        public void TcpIpAndUsb_OpenAndCloseAPort()
        {
            var d = f.Start("tcpip");
            int port = DeviceFixture.FreePort(IPAddress.Parse(d.Address));
            Assert.True(d.Back(BridgeMode.Binary).TcpIp(port));
            var tcp = d with { Port = port };
            DeviceFixture.WaitUntil(() => f.Adb($"connect {tcp.Serial}").StartsWith("connected"));
            Assert.Equal(port.ToString(), tcp.Back(BridgeMode.Binary).Device.BuildProperties.Get("service.adb.tcp.port"));

            Assert.True(tcp.Back(BridgeMode.Binary).Usb());
            DeviceFixture.WaitUntil(() =>
            {
                try { new TcpClient(d.Address, port).Dispose(); return false; }
                catch (SocketException) { return true; }
            });
            Assert.Equal("0", d.Back(BridgeMode.Binary).Device.BuildProperties.Get("service.adb.tcp.port"));
            Assert.False(d.Back(BridgeMode.Binary).TcpIp(-1));
        }

        [Fact]
        public void Reboot_GoesIntoEachBootMode()
        {
            var d = f.Start("reboot");
            var state = DeviceState.Device;
            foreach (var (mode, next) in new[] { (BootMode.Recovery, DeviceState.Recovery), (BootMode.Sideload, DeviceState.Sideload),
                (BootMode.Rescue, DeviceState.Rescue), (BootMode.SideloadAutoReboot, DeviceState.Sideload), (BootMode.Reboot, DeviceState.Device) })
            {
                Assert.True(d.Back(BridgeMode.Binary, state).Reboot(mode));
                state = next;
            }
            foreach (var (mode, userspace) in new[] { (BootMode.Bootloader, "no"), (BootMode.Fastboot, "yes") })
            {
                Assert.True(d.Back(BridgeMode.Binary).Reboot(mode));
                var fastboot = Fastboot.Fastboot.Instance($"tcp:{d.Serial}")!;
                fastboot.CmdTimeout = 20000;
                Assert.Contains($"is-userspace: {userspace}", fastboot.GetVar("is-userspace"));
                Assert.True(fastboot.Reboot(FastbootBootMode.Reboot));
            }
            d.Back(BridgeMode.Binary);
        }

        [Fact]
        public void Reboot_IntoDownloadModeLeavesAdb()
        {
            var d = f.Start("download");
            // The Socket bridge drops the device that went away, also while one of its channels is open.
            using var shell = d.Back(BridgeMode.Socket).GetShell()!;
            Assert.True(shell.Start());
            Assert.True(d.Back(BridgeMode.Binary).Reboot(BootMode.Download));
            DeviceFixture.WaitUntil(() => !ADB.Sockets.ADB.Devices().Any(i => i.Serial == d.Serial));
            // Once adbd is down, a new connection waits for the boot; in download mode nothing answers it.
            DeviceFixture.WaitUntil(() => !f.Adb("devices").Contains($"{d.Serial}\tdevice"));
            Assert.False(ADB.Sockets.ADB.Connect(IPAddress.Parse(d.Address), d.Port));
        }

        [Fact]
        public void Remount_NeedsRootAndVerityOffSinceBoot()
        {
            var d = f.Start("remount");
            var client = d.Back(BridgeMode.Binary);
            Assert.False(client.Remount());
            Assert.True(client.Root());
            client = d.Back(BridgeMode.Binary, ready: c => c.IsRoot);
            Assert.False(client.Remount());
            Assert.NotEmpty(client.Verity(DMVerity.Disable)!);
            Assert.False(client.Remount());

            Assert.True(client.Reboot(BootMode.Reboot));
            Assert.True(d.Back(BridgeMode.Binary, ready: c => c.ShellCmd("id -u").SingleOrDefault() == "2000").Root());
            client = d.Back(BridgeMode.Binary, ready: c => c.IsRoot);
            Assert.True(client.Remount());
            Assert.Contains(client.ShellCmd("mount"), l => l.StartsWith("/dev/block/dm-0 on /system type ext4 (rw,"));
        }

        [Fact]
        public void Sideload_InstallsThePackageInRecovery()
        {
            var d = f.Start("sideload");
            var boot = RandomNumberGenerator.GetBytes(150_000);
            string zip = f.UpdateZip(("boot.img", boot));
            Assert.True(d.Back(BridgeMode.Binary).Reboot(BootMode.Sideload));
            Assert.True(d.Back(BridgeMode.Binary, DeviceState.Sideload).Sideload(zip));
            Assert.Equal(boot, File.ReadAllBytes(d.Local("/dev/block/by-name/boot")));
            Assert.Equal(["/sideload/package.zip", "1"], File.ReadAllLines(d.Local("/cache/recovery/last_install")));

            Assert.True(d.Back(BridgeMode.Binary, DeviceState.Recovery).Reboot(BootMode.Sideload));
            Assert.True(d.Back(BridgeMode.Binary, DeviceState.Sideload).SideloadLegacy(f.UpdateZip(("system.img", boot))));
            Assert.Equal(boot, File.ReadAllBytes(d.Local("/dev/block/by-name/system")));

            Assert.True(d.Back(BridgeMode.Binary, DeviceState.Recovery).Reboot(BootMode.Sideload));
            string notZip = Path.Combine(f.Dir, "not-a-zip.zip");
            File.WriteAllBytes(notZip, boot);
            Assert.False(d.Back(BridgeMode.Binary, DeviceState.Sideload).Sideload(notZip));
            Assert.Equal(["/sideload/package.zip", "0"], File.ReadAllLines(d.Local("/cache/recovery/last_install")));
        }

        [Fact]
        public void Rescue_GetsPropertiesInstallsAndWipes()
        {
            var d = f.Start("rescue");
            Assert.True(d.Back(BridgeMode.Binary).Reboot(BootMode.Rescue));
            var client = d.Back(BridgeMode.Binary, DeviceState.Rescue);
            string fingerprint = File.ReadLines(d.Local("/system/build.prop")).Single(l => l.StartsWith("ro.build.fingerprint="))[21..];
            Assert.Equal([fingerprint], client.RescueGetProp("ro.build.fingerprint")!);
            Assert.Empty(client.RescueGetProp("ro.serialno")!);

            var vendor = RandomNumberGenerator.GetBytes(70_000);
            Assert.True(client.RescueInstall(f.UpdateZip(("vendor.img", vendor))));
            Assert.Equal(vendor, File.ReadAllBytes(d.Local("/dev/block/by-name/vendor")));
            Assert.False(client.RescueInstall(f.UpdateZip(("nosuch.img", vendor))));

            File.WriteAllText(d.Local("/data/local/tmp/before-wipe"), "data");
            Assert.False(client.RescueWipe("system"));
            Assert.True(client.RescueWipe("userdata"));
            Assert.False(File.Exists(d.Local("/data/local/tmp/before-wipe")));
            Assert.True(Directory.Exists(d.Local("/data/local/tmp")));
        }

        [Fact]
        public void BackupAndRestore_TakeAppDataAndPutItBack()
        {
            const string Package = "com.standin.backup";
            var client = f.Client(BridgeMode.Binary, f.Modern);
            string state = f.Modern.Local($"/data/data/{Package}/files/state.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(state)!);
            File.WriteAllText(state, "kept\n");
            string backup = Path.Combine(f.Dir, $"backup-{Guid.NewGuid():N}.ab");
            Assert.True(client.Backup(backup, Package));
            Assert.StartsWith("ANDROID BACKUP\n5\n1\nnone\n", Encoding.ASCII.GetString(File.ReadAllBytes(backup)));

            Directory.Delete(Path.GetDirectoryName(state)!, true);
            Assert.True(client.Restore(backup));
            Assert.Equal("kept\n", File.ReadAllText(state));

            Assert.Throws<FileNotFoundException>(() => client.Restore(Path.Combine(f.Dir, "missing.ab")));
            Assert.ThrowsAny<ArgumentException>(() => client.Backup(backup, ""));
        }

        [Fact]
        public void Jdwp_ListsTheJavaProcesses()
        {
            var client = f.Client(BridgeMode.Binary, f.Modern);
            string pid = client.ShellCmd("ps system_server").Last().Split(' ', StringSplitOptions.RemoveEmptyEntries)[1];
            Assert.Equal([pid], client.JDWP()!);
            using var cts = new CancellationTokenSource();
            using var tracked = client.JDWP(true, cts.Token)!.GetEnumerator();
            Assert.True(tracked.MoveNext());
            Assert.Equal(pid, tracked.Current);
            cts.CancelAfter(500);
            Assert.True(Task.Run(tracked.MoveNext).Wait(5000));
        }
    }
}
