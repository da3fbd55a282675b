/*
 * Tests the host-side install calls that stream APK files from the host to the package service, on
 * both devices. Apk builds a throwaway APK in the fixture directory with TestApk.Make, Client
 * picks the modern or legacy device over the binary bridge, and Paths reads the installed file
 * paths back through the package manager. Each case installs and compares those paths with the
 * base.apk and split_ names the package service gives.
 */
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.Manager;

namespace AndroidCtrl.Tests
{
    /// <summary>
    /// Installs streamed to the package service, through abb_exec:package (modern, which
    /// has abb_exec) or exec:cmd package (legacy), with the install-create/-write/-commit/-abandon sessions.
    /// </summary>
    [Collection("device")]
    public sealed class DeviceInstallTests(DeviceFixture f)
    {
        /// <summary>
        /// The file name joins package, split and a fresh GUID so runs don't collide, and it holds
        /// an apostrophe, so every path sent to the install contains a quote. The manifest has
        /// versionCode=1 and gets split= only for a split APK.
        /// </summary>
        private string Apk(string package, string? split = null) =>
            TestApk.Make(Path.Combine(f.Dir, $"{package}-{split}-{Guid.NewGuid():N}'s.apk"),
                $"manifest\tpackage={package}\tversionCode=1{(split is null ? "" : $"\tsplit={split}")}");

        private IADBClient Client(bool modern) => f.Client(BridgeMode.Binary, modern ? f.Modern : f.Legacy);

        private static IEnumerable<string> Paths(IADBClient client, string package) =>
            client.Device.Manager.PackageManager.Path(package).Select(p => p.FullName);

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Install_StreamsTheApk(bool modern)
        {
            var client = Client(modern);
            // The name differs per device so the two theory rows don't install over each other; a
            // single APK lands at /data/app/<package>-1/base.apk.
            string package = $"com.standin.single{(modern ? "abb" : "exec")}";
            Assert.True(client.Install(Apk(package)));
            Assert.Equal([$"/data/app/{package}-1/base.apk"], Paths(client, package));

            // A file that is no zip is refused with false, while a path without the .apk extension
            // throws ArgumentException.
            string broken = Path.Combine(f.Dir, $"broken-{Guid.NewGuid():N}.apk");
            File.WriteAllText(broken, "no zip");
            Assert.False(client.Install(broken));
            Assert.ThrowsAny<ArgumentException>(() => client.Install(Path.ChangeExtension(broken, ".txt")));
        }

        [Theory]
        [InlineData(true, PackageInstallArgs.None)]
        [InlineData(false, PackageInstallArgs.None)]
        [InlineData(true, PackageInstallArgs.NoStreaming)]
        public void InstallMultiple_WritesTheSplitsInOneSession(bool modern, PackageInstallArgs args)
        {
            var client = Client(modern);
            // The numeric value of args is part of the name, so each theory row has its own
            // package, and NoStreaming must give the same result.
            string package = $"com.standin.split{(modern ? "abb" : "exec")}{(int)args}";
            Assert.True(client.InstallMultiple([Apk(package), Apk(package, "config.xx")], args));
            // Order sorts the paths, as the listing order is not fixed; the split config.xx is
            // stored as split_config.xx.apk.
            Assert.Equal([$"/data/app/{package}-1/base.apk", $"/data/app/{package}-1/split_config.xx.apk"], Paths(client, package).Order());
        }

        [Fact]
        public void InstallMultiPackage_CommitsTheChildSessionsTogether()
        {
            var client = Client(true);
            // Each inner array is one package with its base and splits; one call must install
            // both, with package b holding base and split.
            Assert.True(client.InstallMultiPackage([[Apk("com.standin.multi.a")], [Apk("com.standin.multi.b"), Apk("com.standin.multi.b", "config.xx")]]));
            Assert.Single(Paths(client, "com.standin.multi.a"));
            Assert.Equal(2, Paths(client, "com.standin.multi.b").Count());
        }

        [Fact]
        public void InstallMultiple_OfTwoPackages_AbandonsTheSession()
        {
            var client = Client(true);
            // Splits of two packages can't share a session: the call throws, nothing of the first
            // package stays installed, and the abandoned session leaves install_sessions empty.
            Assert.ThrowsAny<InvalidOperationException>(() => client.InstallMultiple([Apk("com.standin.mixed.a"), Apk("com.standin.mixed.b", "config.xx")]));
            Assert.Empty(Paths(client, "com.standin.mixed.a"));
            Assert.Empty(Directory.EnumerateFileSystemEntries(f.Modern.Local("/data/system/install_sessions")));
        }
    }
}
