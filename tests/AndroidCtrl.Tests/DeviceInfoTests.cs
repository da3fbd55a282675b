/*
 * Exercises the device-information side of the ADB client against the two devices of the shared
 * fixture: build properties, dumpsys, logcat, the adbd daemon, bug reports and kernel and network
 * diagnostics. Each test picks a device and bridge mode through f.Client and drives the library.
 * It checks the result through the library's own readers or through the host-side file that Local
 * maps a device path to. Tests that change device state (battery, adbd, su options) undo it in a
 * finally block, because the tests of the "device" collection share one fixture and don't run in
 * parallel.
 */
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Dumpsys;

namespace AndroidCtrl.Tests
{
    /// <summary>dumpsys, logcat, build properties and device info, adbd's shell side, diagnostics.</summary>
    [Collection("device")]
    public sealed class DeviceInfoTests(DeviceFixture f)
    {
        [Fact]
        public void BuildProperties_AreReadAndSet()
        {
            // Info() gathers the properties in one object, so GetSDK must agree with its
            // BuildVersionSDK and busybox must list tar among its tools.
            var device = f.Client(BridgeMode.Binary, f.Modern).Device;
            var info = device.Info();
            Assert.Equal("modern", info.ProductName);
            Assert.Equal("29", info.BuildVersionSDK);
            Assert.True(info.BusyBoxExist && info.SUExist);
            Assert.Contains("tar", info.BusyBoxTools!);
            Assert.Equal(29, device.GetSDK());
            // IsBooted is read on a fresh client for the same device, not through the device
            // object above.
            Assert.True(f.Client(BridgeMode.Binary, f.Modern).IsBooted);

            // Setting the same key twice shows that a second Set overwrites the first; a debug.
            // key accepts writes, unlike the ro. key of the next test.
            Assert.True(device.BuildProperties.Set("debug.framework.test", "one"));
            Assert.True(device.BuildProperties.Set("debug.framework.test", "two"));
            // Both forms of Get, the default one and the one with false, must see the new value.
            Assert.Equal("two", device.BuildProperties.Get("debug.framework.test"));
            Assert.Equal("two", device.BuildProperties.Get("debug.framework.test", false));
            // Refresh reloads the property table, after which the GetProperties dictionary holds
            // the value set above.
            device.BuildProperties.Refresh();
            Assert.Equal("two", device.BuildProperties.GetProperties["debug.framework.test"]);
        }

        [Fact]
        public void BuildProperties_ReadOnlyPropertyIsNotSet()
        {
            // An ro. property refuses Set with false, and both forms of Get still return the
            // original product name.
            var properties = f.Client(BridgeMode.Socket, f.Legacy).Device.BuildProperties;
            Assert.False(properties.Set("ro.product.name", "other"));
            Assert.Equal("legacy", properties.Get("ro.product.name"));
            Assert.Equal("legacy", properties.Get("ro.product.name", false));
        }

        [Fact]
        public void Dumpsys_BatteryFollowsTheBatteryService()
        {
            var client = f.Client(BridgeMode.Socket, f.Modern);
            try
            {
                // dumpsys battery set and unplug override the battery service's values;
                // ShellCmdHRes must give 0, so the whole && chain has to succeed.
                Assert.Equal(0, client.ShellCmdHRes("dumpsys battery set level 42 && dumpsys battery unplug"));
                var battery = client.Device.Dumpsys.Battery()!;
                Assert.Equal(42, battery.Level);
                // After unplug neither the USB nor the AC flag may be set, while voltage and
                // technology keep the service's values.
                Assert.False(battery.USB || battery.AC);
                Assert.Equal(4.123, battery.Voltage);
                Assert.Equal("Li-ion", battery.Technology);
            }
            finally
            {
                // reset undoes set and unplug even when an assert fails, so later tests see normal
                // power; the check after the block proves USB is reported again.
                client.ShellCmdHRes("dumpsys battery reset");
            }
            Assert.True(client.Device.Dumpsys.Battery()!.USB);
        }

        [Fact]
        public void Dumpsys_RawDumpOfAPackage()
        {
            // RawDump returns the dumpsys output as lines; index 1 holds the package header, and
            // the version helpers read versionCode 29 and versionName 10 from the same lines.
            var dump = f.Client(BridgeMode.Binary, f.Legacy).Device.Dumpsys.RawDump("package com.android.settings").ToList();
            Assert.Contains("  Package [com.android.settings] (", dump[1]);
            Assert.Equal(29, DumpsysExtensions.GetInstalledPackageVersionCode(dump));
            Assert.Equal("10", DumpsysExtensions.GetInstalledPackageVersionName(dump));
            // An unknown service yields a single line with dumpsys's error text rather than an
            // exception.
            Assert.Equal(["Can't find service: nosuch"], f.Client(BridgeMode.Binary, f.Legacy).Device.Dumpsys.RawDump("nosuch"));
        }

        [Fact]
        public void Logcat_DumpsAndParsesTheLog()
        {
            var client = f.Client(BridgeMode.Binary, f.Modern);
            // log writes a warning entry tagged FrameworkTest, which every parse below must find
            // as the last entry.
            Assert.Equal(0, client.ShellCmdHRes("log -p w -t FrameworkTest 'dumped entry'"));
            var logcat = client.Device.Logcat;

            // RawLog(false) and ParseLog(..., false) use the brief format; the default form also
            // yields process and thread ids, which the test expects to match for this entry.
            var brief = logcat.ParseLog(logcat.RawLog(false), false).Last();
            Assert.Equal(("W", "FrameworkTest", "dumped entry"), (brief.Type, brief.Name, brief.Info));
            var entry = logcat.ParseLog(logcat.RawLog()).Last();
            Assert.Equal(("W", "FrameworkTest", "dumped entry"), (entry.Type, entry.Name, entry.Info));
            Assert.Equal(entry.PID, entry.TID);

            // ToLocalFile copies the log to the host and ParseLogFile reads it back; ToRemoteFile
            // writes it on the device, and its host-side copy must contain the W/FrameworkTest
            // header.
            string local = Path.Combine(f.Dir, "logcat.txt");
            Assert.True(logcat.ToLocalFile(local));
            Assert.Equal("dumped entry", logcat.ParseLogFile(local, true).Last().Info);
            Assert.True(logcat.ToRemoteFile("/data/local/tmp/logcat.txt"));
            Assert.Contains("W/FrameworkTest ]", File.ReadAllText(f.Modern.Local("/data/local/tmp/logcat.txt")));
        }

        [Fact]
        public void Logcat_RealTimeShowsNewEntries()
        {
            var client = f.Client(BridgeMode.Binary, f.Modern);
            var output = new StringBuilder();
            // RealTime starts a streaming logcat shell with the filter LiveTest:E *:S, which keeps
            // only error entries of LiveTest and silences all other tags; disposing it ends the
            // stream.
            using var shell = client.Device.Logcat.RealTime("LiveTest:E *:S")!;
            // The handler runs on another thread, so every access to the builder takes its lock.
            shell.OutputEventHandler += (s, e) => { lock (output) output.Append(e.Data); };
            // The pause lets the stream start before the entries are written, so they fall inside
            // it.
            Thread.Sleep(500);
            Assert.Equal(0, client.ShellCmdHRes("log -p i -t LiveTest hidden; log -p e -t LiveTest shown"));
            // Waiting for the error entry, written after the info entry, gives the info entry time
            // to appear; the filter must still have dropped it.
            DeviceFixture.WaitUntil(() => { lock (output) return output.ToString().Contains("LiveTest: shown"); });
            lock (output) Assert.DoesNotContain("hidden", output.ToString());
        }

        [Fact]
        public void Daemon_RootAndUnRootRestartAdbd()
        {
            // Root and UnRoot restart adbd and report success, and IsRoot follows the daemon's
            // state from its non-root start on the legacy device.
            var daemon = f.Client(BridgeMode.Binary, f.Legacy).Device.Daemon;
            Assert.False(daemon.IsRoot);
            Assert.True(daemon.Root());
            Assert.True(daemon.IsRoot);
            Assert.True(daemon.UnRoot());
            Assert.False(daemon.IsRoot);
        }

        [Fact]
        public void Daemon_AddBuildPropEntries_AppendsTheAdbdSettings()
        {
            // AddBuildPropEntries changes /system/build.prop, so su and its SingleArgument option
            // are switched on first; only SingleArgument is put back in finally.
            var client = f.Client(BridgeMode.Binary, f.Modern);
            client.Device.Su.SingleArgument = true;
            client.UseSu = true;
            try
            {
                Assert.True(client.Device.Daemon.AddBuildPropEntries());
            }
            finally
            {
                client.Device.Su.SingleArgument = false;
            }
            // The entry must land in the host-side build.prop and read back as 1, and /system must
            // be read-only again afterwards.
            Assert.Contains("ro.adb.secure=1", File.ReadAllLines(f.Modern.Local("/system/build.prop")));
            Assert.Equal("1", client.Device.BuildProperties.Get("ro.adb.secure", false));
            Assert.False(client.Device.IO.Mount.IsReadWrite("/system"));
        }

        [Fact]
        public void Daemon_StopEndsAdbd()
        {
            // Stop is checked by no ps line ending in /sbin/adbd; the finally block starts adbd
            // again so the rest of the collection still has a daemon.
            var client = f.Client(BridgeMode.Socket, f.Legacy);
            try
            {
                client.Device.Daemon.Stop();
                Assert.DoesNotContain(client.ShellCmd("ps"), l => l.EndsWith("/sbin/adbd"));
            }
            finally
            {
                client.ShellCmd("start adbd");
            }
        }

        [Fact]
        public void BugReport_TextAndZip()
        {
            var client = f.Client(BridgeMode.Binary, f.Modern);
            // Without a path BugReport returns the text report with the device's build line; with
            // a path it writes a zip and answers with OK: and that path.
            Assert.Contains("Build: modern-userdebug 10 STANDIN.200101.001 eng.standin test-keys", client.BugReport());
            Assert.Contains("OK:/sdcard/bugreport.zip", client.BugReport("/sdcard/bugreport.zip"));
            using var zip = ZipFile.OpenRead(f.Modern.Local("/storage/emulated/0/bugreport.zip"));
            using var entry = new StreamReader(zip.GetEntry("main_entry.txt")!.Open());
            Assert.StartsWith("== dumpstate:", new StreamReader(zip.GetEntry(entry.ReadToEnd())!.Open()).ReadToEnd().Split('\n')[1]);
        }

        [Fact]
        public void Diagnostics_KernelLogUptimeAndIPs()
        {
            var device = f.Client(BridgeMode.Socket, f.Modern).Device;
            // Dmesg without an argument returns the kernel log; with a path it writes a device
            // file, and Kmsg must write the same content. The paths hold a space, so each must
            // reach the shell as one argument.
            Assert.Contains(device.Dmesg(), l => l.Contains("] Linux version"));
            Assert.True(device.Dmesg("/data/local/tmp/my dmesg.txt"));
            Assert.True(device.Kmsg("/data/local/tmp/my kmsg.txt"));
            Assert.Equal(File.ReadAllText(f.Modern.Local("/data/local/tmp/my dmesg.txt")), File.ReadAllText(f.Modern.Local("/data/local/tmp/my kmsg.txt")));

            // Time is either hours:minutes or a count of minutes, as the pattern allows, and Users
            // may be zero.
            var uptime = device.Uptime()!;
            Assert.Matches(@"^([0-9]{1,2}:[0-9]{2}|[0-9]{1,2} min)$", uptime.Time);
            Assert.True(uptime.Users >= 0);

            // machine maps each host interface name to its unicast addresses, rebuilt from their
            // bytes so that IPv6 scope ids drop out of the comparison.
            var machine = NetworkInterface.GetAllNetworkInterfaces().ToDictionary(
                n => n.Name, n => n.GetIPProperties().UnicastAddresses.Select(a => new IPAddress(a.Address.GetAddressBytes())).ToHashSet());
            var ips = device.GetIPs().ToList();
            // The device is expected to report the host's own interfaces: a name may carry an @
            // suffix, so only the part before it is matched, each address set must be a subset of
            // the host's, and the names must equal the host interfaces that are up, not loopback
            // and hold an address.
            Assert.All(ips, ip => Assert.Subset(machine[ip.Item1.Split('@')[0]], ip.Item2.ToHashSet()));
            Assert.Equal(NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetIPProperties().UnicastAddresses.Count > 0)
                .Select(n => n.Name).Order(), ips.Select(ip => ip.Item1.Split('@')[0]).Order());
        }
    }
}
