/*
 * Builds small APK files on the host and checks the device's package manager against them.
 * TestApk.Make runs an awk script through busybox to turn manifest elements into
 * AndroidManifest.xml and zips it. Push uploads such an APK to one fixed device path, so each test
 * installs from /data/local/tmp/sample.apk right after pushing. The tests then install, query,
 * change and remove packages, and confirm the effect through the package manager's lists, dumpsys
 * output or the device's host-side files.
 */
using System.Diagnostics;
using System.IO.Compression;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Dumpsys;
using AndroidCtrl.ADB.Device.Manager;

namespace AndroidCtrl.Tests
{
    /// <summary>
    /// A small APK: a zip whose AndroidManifest.xml the stand-in's mkaxml.awk writes from the given elements
    /// (NAME, then TAB-separated attribute=value; the first the manifest, the others its children).
    /// </summary>
    internal static class TestApk
    {
        /// <summary>
        /// Returns the path it was given, so a caller can pass the result straight on; each element
        /// becomes one input line of the script, with a final newline.
        /// </summary>
        public static string Make(string path, params string[] elements)
        {
            // busybox must be on the PATH and the script is taken from the test binaries'
            // directory; both streams are redirected so elements go in and manifest bytes come
            // out.
            using var awk = Process.Start(new ProcessStartInfo("busybox", ["awk", "-f", Path.Combine(AppContext.BaseDirectory, "system/etc/mkaxml.awk")])
                { RedirectStandardInput = true, RedirectStandardOutput = true })!;
            awk.StandardInput.Write(string.Join('\n', elements) + "\n");
            // Closing stdin ends awk's input, so it can finish and its output reaches end of
            // stream for the copy below.
            awk.StandardInput.Close();
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            // The entry stream is closed at the end of its block, before the archive is disposed
            // at the end of the method.
            using (var xml = zip.CreateEntry("AndroidManifest.xml").Open()) awk.StandardOutput.BaseStream.CopyTo(xml);
            return path;
        }
    }

    /// <summary>pm install of an APK on the device, the package manager's queries and actions.</summary>
    [Collection("device")]
    public sealed class DevicePackageTests(DeviceFixture f)
    {
        /// <summary>Pushes an APK of a package (with an instrumentation) to /data/local/tmp/sample.apk.</summary>
        private PackageManager Push(IADBClient client, string package, int versionCode)
        {
            // The manifest gets versionName 1.<versionCode> and an instrumentation .Runner aimed
            // at the package itself. Each push overwrites the same device file, so a test installs
            // before pushing the next version.
            string apk = TestApk.Make(Path.Combine(f.Dir, $"sample-{Guid.NewGuid():N}.apk"),
                $"manifest\tpackage={package}\tversionCode={versionCode}\tversionName=1.{versionCode}", $"instrumentation\tname=.Runner\ttargetPackage={package}");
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

            // ThirdParty with Installer lists the package with its path and installer, and the
            // installer is expected to be null here.
            var package = Assert.Single(pm.ListPackages(Sample, PackageListArgs.ThirdParty | PackageListArgs.Installer));
            Assert.Equal(($"/data/app/{Sample}-1/base.apk", Sample, null), (package.Path, package.Name, package.Installer));
            Assert.True(File.Exists(f.Modern.Local(package.Path)));
            Assert.Equal(package.Path, Assert.Single(pm.Path(Sample)).FullName);
            // Dump returns dumpsys lines for the package, from which the helpers read versionCode
            // 7 and versionName 1.7 as Push set them.
            Assert.Equal(7, DumpsysExtensions.GetInstalledPackageVersionCode(pm.Dump(Sample)));
            Assert.Equal("1.7", DumpsysExtensions.GetInstalledPackageVersionName(pm.Dump(Sample)));
            // The runner's activity is the package, a slash and the full class name, as .Runner is
            // resolved against the package.
            var runner = Assert.Single(pm.ListInstrumentation(Sample));
            Assert.Equal((package.Path, $"{Sample}/{Sample}.Runner", Sample), (runner.Path, runner.Activity, runner.Package));
        }

        [Fact]
        public void Install_DowngradeNeedsItsFlag()
        {
            const string Sample = "com.standin.downgrade";
            var client = f.Client(BridgeMode.Socket, f.Legacy);
            var pm = Push(client, Sample, 9);
            // With version 9 installed, version 3 is refused as a downgrade; only the Downgrade
            // flag lets it in, and the dump then reports 3.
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
            // Text in an .apk file fails the install with false, while a path not ending in .apk
            // throws ArgumentException.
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
            // The file is made through su in the app's data directory, and Clear must remove it,
            // as its host-side copy shows.
            Assert.Equal(0, client.Device.Su.ShellCmdHRes($"touch /data/data/{Sample}/state"));
            Assert.True(pm.Clear(Sample));
            Assert.False(File.Exists(f.Modern.Local($"/data/data/{Sample}/state")));

            // Disable is expected to fail for this package while DisableUser succeeds; Enable with
            // user 0 brings it back.
            Assert.False(pm.Disable(Sample));
            Assert.True(pm.DisableUser(Sample));
            Assert.Contains(pm.ListPackages(PackageListArgs.Disabled), p => p.Name == Sample);
            Assert.True(pm.Enable(Sample, "0"));
            Assert.Contains(pm.ListPackages(PackageListArgs.Enabled), p => p.Name == Sample);
            // DisableUntilUsed runs with UseSu on, and finally resets the flag so the rest of the
            // test uses the plain shell.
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

            // Uninstall with keepData hides the package from the normal list but keeps it among
            // the uninstalled ones and keeps its data directory; a full Uninstall then removes it
            // and its /data/app directory. The system package Settings can't be uninstalled.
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
            // The legacy device's lists must contain these feature, library and permission-group
            // names, and ListPermissions gives the CAMERA permission its package, label and
            // protection level.
            var pm = f.Client(BridgeMode.Binary, f.Legacy).Device.Manager.PackageManager;
            Assert.Contains("android.hardware.touchscreen", pm.ListFeatures());
            Assert.Contains("android.test.runner", pm.ListLibraries());
            Assert.Contains("android.permission-group.CAMERA", pm.ListPermissionGroups());
            var camera = Assert.Single(pm.ListPermissions(), p => p.Name == "android.permission.CAMERA");
            Assert.Equal(("android", "take pictures and videos", "dangerous"), (camera.Package, camera.Label, camera.ProtectionLevel));
            // Settings must be a system package under /system/priv-app, and no system package may
            // have a path under /data/.
            Assert.Contains(pm.ListPackages(PackageListArgs.System), p => p.Name == "com.android.settings" && p.Path == "/system/priv-app/Settings/Settings.apk");
            Assert.DoesNotContain(pm.ListPackages(PackageListArgs.System), p => p.Path.StartsWith("/data/"));
        }

        [Fact]
        public void InstallLocation_IsSetAndRead()
        {
            var pm = f.Client(BridgeMode.Socket, f.Legacy).Device.Manager.PackageManager;
            // The default location is Auto; finally restores it so later tests see the default,
            // and setting the Error value is refused.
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
            // Every action on a package that doesn't exist reports false or an empty list, while
            // an empty name throws ArgumentException.
            var pm = f.Client(BridgeMode.Binary, f.Modern).Device.Manager.PackageManager;
            Assert.False(pm.Uninstall("com.standin.none"));
            Assert.False(pm.Clear("com.standin.none"));
            Assert.False(pm.Enable("com.standin.none"));
            Assert.Empty(pm.Path("com.standin.none"));
            Assert.ThrowsAny<ArgumentException>(() => pm.Uninstall(""));
        }
    }
}
