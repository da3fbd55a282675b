using System.IO.Compression;
using System.Text;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Dumpsys;
using AndroidCtrl.ADB.Device.Manager;

namespace AndroidCtrl.Tests
{
    /// <summary>
    /// A small APK: a zip whose AndroidManifest.xml is Android's binary XML (UTF-16 string pool) holding the
    /// given elements (the first the manifest, the others its children; int values are typed integers).
    /// </summary>
    internal static class TestApk
    {
        public static string Make(string path, params (string Element, (string Name, object Value)[] Attributes)[] elements)
        {
            var strings = new List<string>();
            int Id(string s)
            {
                if (!strings.Contains(s)) strings.Add(s);
                return strings.IndexOf(s);
            }
            var nodes = new BinaryWriter(new MemoryStream());
            void Start(int line, (string Element, (string Name, object Value)[] Attributes) e)
            {
                nodes.Write((ushort)0x102); nodes.Write((ushort)16); nodes.Write(36 + 20 * e.Attributes.Length); nodes.Write(line); nodes.Write(-1);
                nodes.Write(-1); nodes.Write(Id(e.Element)); nodes.Write((ushort)20); nodes.Write((ushort)20); nodes.Write((ushort)e.Attributes.Length); nodes.Write(0); nodes.Write((ushort)0);
                foreach (var (name, value) in e.Attributes)
                {
                    nodes.Write(-1); nodes.Write(Id(name));
                    int s = value is string text ? Id(text) : -1;
                    nodes.Write(s); nodes.Write((ushort)8); nodes.Write((byte)0); nodes.Write((byte)(s < 0 ? 0x10 : 0x03)); nodes.Write(s < 0 ? (int)value : s);
                }
            }
            void End(int line, string element)
            {
                nodes.Write((ushort)0x103); nodes.Write((ushort)16); nodes.Write(24); nodes.Write(line); nodes.Write(-1); nodes.Write(-1); nodes.Write(Id(element));
            }
            Start(1, elements[0]);
            for (int i = 1; i < elements.Length; ++i)
            {
                Start(i + 1, elements[i]);
                End(i + 1, elements[i].Element);
            }
            End(1, elements[0].Element);

            var data = new MemoryStream();
            var offsets = new List<int>();
            foreach (var s in strings)
            {
                offsets.Add((int)data.Length);
                data.Write(BitConverter.GetBytes((ushort)s.Length));
                data.Write(Encoding.Unicode.GetBytes(s + "\0"));
            }
            while (data.Length % 4 != 0) data.WriteByte(0);
            int pool = 28 + 4 * strings.Count + (int)data.Length;

            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            using (var xml = new BinaryWriter(zip.CreateEntry("AndroidManifest.xml").Open()))
            {
                xml.Write((ushort)3); xml.Write((ushort)8); xml.Write(8 + pool + (int)nodes.BaseStream.Length);
                xml.Write((ushort)1); xml.Write((ushort)28); xml.Write(pool); xml.Write(strings.Count); xml.Write(0); xml.Write(0); xml.Write(28 + 4 * strings.Count); xml.Write(0);
                offsets.ForEach(xml.Write);
                xml.Write(data.ToArray());
                xml.Write(((MemoryStream)nodes.BaseStream).ToArray());
            }
            using (var dex = zip.CreateEntry("classes.dex").Open()) dex.Write("dex\n035\0"u8);
            return path;
        }
    }

    /// <summary>Jobs 23 and 24: pm install of an APK on the device, the package manager's queries and actions.</summary>
    [Collection("device")]
    public sealed class DevicePackageTests(DeviceFixture f)
    {
        /// <summary>Pushes an APK of a package (with an instrumentation) to /data/local/tmp/sample.apk.</summary>
        private PackageManager Push(IADBClient client, string package, int versionCode)
        {
            string apk = TestApk.Make(Path.Combine(f.Dir, $"sample-{Guid.NewGuid():N}.apk"),
                ("manifest", [("package", package), ("versionCode", versionCode), ("versionName", $"1.{versionCode}")]),
                ("instrumentation", [("name", ".Runner"), ("targetPackage", package)]));
            Assert.True(client.Push(apk, "/data/local/tmp/sample.apk"));
            return client.Device.Manager.PackageManager;
        }

        [Fact]
        public void Install_ReadsThePackageFromTheApk()
        {
            const string Sample = "com.standin.install";
            var client = f.Client(BridgeMode.Binary, f.Modern);
            var pm = Push(client, Sample, 7);
            Assert.True(pm.Install("/data/local/tmp/sample.apk"));

            var package = Assert.Single(pm.ListPackages(Sample, PackageListArgs.ThirdParty | PackageListArgs.Installer));
            Assert.Equal(($"/data/app/{Sample}-1/base.apk", Sample, (string?)null), (package.Path, package.Name, package.Installer));
            Assert.True(File.Exists(f.Modern.Local(package.Path)));
            Assert.Equal(package.Path, Assert.Single(pm.Path(Sample)).FullName);
            Assert.Equal(7, DumpsysExtensions.GetInstalledPackageVersionCode(pm.Dump(Sample)));
            Assert.Equal("1.7", DumpsysExtensions.GetInstalledPackageVersionName(pm.Dump(Sample)));
            var runner = Assert.Single(pm.ListInstrumentation(Sample));
            Assert.Equal((package.Path, $"{Sample}/{Sample}.Runner", Sample), (runner.Path, runner.Activity, runner.Package));
        }

        [Fact]
        public void Install_DowngradeNeedsItsFlag()
        {
            const string Sample = "com.standin.downgrade";
            var client = f.Client(BridgeMode.Socket, f.Legacy);
            var pm = Push(client, Sample, 9);
            Assert.True(pm.Install("/data/local/tmp/sample.apk"));
            Push(client, Sample, 3);
            Assert.False(pm.Install("/data/local/tmp/sample.apk"));
            Assert.True(pm.Install("/data/local/tmp/sample.apk", PackageInstallArgs.Downgrade));
            Assert.Equal(3, DumpsysExtensions.GetInstalledPackageVersionCode(pm.Dump(Sample)));
        }

        [Fact]
        public void Install_OfAFileThatIsNoApkFails()
        {
            var client = f.Client(BridgeMode.Binary, f.Legacy);
            Assert.Equal(0, client.ShellCmdHRes("echo text > /data/local/tmp/broken.apk"));
            Assert.False(client.Device.Manager.PackageManager.Install("/data/local/tmp/broken.apk"));
            Assert.ThrowsAny<ArgumentException>(() => client.Device.Manager.PackageManager.Install("/data/local/tmp/sample.zip"));
        }

        [Fact]
        public void Actions_ClearDisableEnableAndUninstall()
        {
            const string Sample = "com.standin.actions";
            var client = f.Client(BridgeMode.Socket, f.Modern);
            var pm = Push(client, Sample, 2);
            Assert.True(pm.Install("/data/local/tmp/sample.apk"));
            Assert.Equal(0, client.Device.Su.ShellCmdHRes($"touch /data/data/{Sample}/state"));
            Assert.True(pm.Clear(Sample));
            Assert.False(File.Exists(f.Modern.Local($"/data/data/{Sample}/state")));

            Assert.False(pm.Disable(Sample));
            Assert.True(pm.DisableUser(Sample));
            Assert.Contains(pm.ListPackages(PackageListArgs.Disabled), p => p.Name == Sample);
            Assert.True(pm.Enable(Sample, "0"));
            Assert.Contains(pm.ListPackages(PackageListArgs.Enabled), p => p.Name == Sample);
            client.UseSu = true;
            try
            {
                Assert.True(pm.DisableUntilUsed(Sample));
            }
            finally
            {
                client.UseSu = false;
            }
            Assert.Contains(pm.ListPackages(PackageListArgs.Disabled), p => p.Name == Sample);

            Assert.True(client.Uninstall(Sample, keepData: true));
            Assert.Empty(pm.ListPackages(Sample));
            Assert.Single(pm.ListPackages(Sample, PackageListArgs.Uninstalled));
            Assert.True(Directory.Exists(f.Modern.Local($"/data/data/{Sample}")));
            Assert.True(pm.Uninstall(Sample));
            Assert.Empty(pm.ListPackages(Sample, PackageListArgs.Uninstalled));
            Assert.False(Directory.Exists(f.Modern.Local($"/data/app/{Sample}-1")));
            Assert.False(pm.Uninstall("com.android.settings"));
        }

        [Fact]
        public void Queries_PlatformFeaturesLibrariesAndPermissions()
        {
            var pm = f.Client(BridgeMode.Binary, f.Legacy).Device.Manager.PackageManager;
            Assert.Contains("android.hardware.touchscreen", pm.ListFeatures());
            Assert.Contains("android.test.runner", pm.ListLibraries());
            Assert.Contains("android.permission-group.CAMERA", pm.ListPermissionGroups());
            var camera = Assert.Single(pm.ListPermissions(), p => p.Name == "android.permission.CAMERA");
            Assert.Equal(("android", "take pictures and videos", "dangerous"), (camera.Package, camera.Label, camera.ProtectionLevel));
            Assert.Contains(pm.ListPackages(PackageListArgs.System), p => p.Name == "com.android.settings" && p.Path == "/system/priv-app/Settings/Settings.apk");
            Assert.DoesNotContain(pm.ListPackages(PackageListArgs.System), p => p.Path.StartsWith("/data/"));
        }

        [Fact]
        public void InstallLocation_IsSetAndRead()
        {
            var pm = f.Client(BridgeMode.Socket, f.Legacy).Device.Manager.PackageManager;
            Assert.Equal(InstallLocation.Auto, pm.GetInstallLocation());
            try
            {
                Assert.True(pm.SetInstallLocation(InstallLocation.External));
                Assert.Equal(InstallLocation.External, pm.GetInstallLocation());
                Assert.False(pm.SetInstallLocation(InstallLocation.Error));
            }
            finally
            {
                pm.SetInstallLocation(InstallLocation.Auto);
            }
        }

        [Fact]
        public void UnknownPackage_IsRefused()
        {
            var pm = f.Client(BridgeMode.Binary, f.Modern).Device.Manager.PackageManager;
            Assert.False(pm.Uninstall("com.standin.none"));
            Assert.False(pm.Clear("com.standin.none"));
            Assert.False(pm.Enable("com.standin.none"));
            Assert.Empty(pm.Path("com.standin.none"));
            Assert.ThrowsAny<ArgumentException>(() => pm.Uninstall(""));
        }
    }
}
