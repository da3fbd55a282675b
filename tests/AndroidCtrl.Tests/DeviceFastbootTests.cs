using System.Security.Cryptography;
using AndroidCtrl.ADB;
using AndroidCtrl.Fastboot;
using BootMode = AndroidCtrl.Fastboot.BootMode;

namespace AndroidCtrl.Tests
{
    /// <summary>Job 45: FastbootClient runs Debian's fastboot against a stand-in whose bootloader answers fastboot over TCP.</summary>
    [Collection("device")]
    public sealed class DeviceFastbootTests(DeviceFixture f)
    {
        /// <summary>A stand-in started in its bootloader and its fastboot client (serial tcp:ADDRESS:PORT).</summary>
        private (StandIn Device, IFastbootClient Fastboot) Bootloader(string name, bool unlock = false)
        {
            var d = f.StartDevice($"{name}-{Guid.NewGuid():N}", DeviceFixture.ModernFeatures, "--state=bootloader");
            var fastboot = Fastboot.Fastboot.Instance($"tcp:{d.Serial}")!;
            fastboot.CmdTimeout = 30000;
            if (unlock) Assert.DoesNotContain(fastboot.Flashing(FlashingMode.Unlock), l => l.Contains("FAILED"));
            return (d, fastboot);
        }

        /// <summary>Waits until the stand-in runs Android (adb answers) again.</summary>
        private void Booted(StandIn d) =>
            DeviceFixture.WaitUntil(() => f.Adb($"connect {d.Serial}").Length > 0 && f.Adb("devices").Contains($"{d.Serial}\tdevice"));

        /// <summary>The lines fastboot printed, without the padding before replies such as "(bootloader) ...".</summary>
        private static IEnumerable<string> Trim(IEnumerable<string> lines) => lines.Select(l => l.Trim());

        private string Image(byte[] data)
        {
            string path = Path.Combine(f.Dir, $"image-{Guid.NewGuid():N}.img");
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void GetVar_ReadsTheBootloaderVariables()
        {
            var (d, fastboot) = Bootloader("getvar");
            Assert.Contains("product: standin", fastboot.GetVar("product"));
            Assert.Contains("unlocked: no", fastboot.GetVar("unlocked"));
            Assert.Contains("(bootloader) partition-type:userdata:ext4", fastboot.GetVar("all"));
            Assert.Contains(fastboot.GetVar("nosuch"), l => l.Contains("FAILED (remote: 'GetVar Variable Not found')"));
        }

        [Fact]
        public void Flashing_LocksAndUnlocksTheBootloader()
        {
            var (d, fastboot) = Bootloader("flashing");
            Assert.Contains("(bootloader) get_unlock_ability: 1", Trim(fastboot.Flashing(FlashingMode.GetUnlockAbility)));
            Assert.Contains(fastboot.Flash("boot", Image([1, 2, 3])), l => l.Contains("'Flashing is not allowed in Lock State'"));
            Assert.False(File.Exists(d.Local("/dev/block/by-name/boot")));

            Assert.DoesNotContain(fastboot.Flashing(FlashingMode.Unlock), l => l.Contains("FAILED"));
            Assert.Contains("unlocked: yes", fastboot.GetVar("unlocked"));
            Assert.Contains(fastboot.Flashing(FlashingMode.Unlock), l => l.Contains("'Device already : unlocked!'"));
            Assert.Contains(fastboot.Flash("bootloader", Image([1, 2, 3])), l => l.Contains("critical partitions is not allowed"));
            Assert.DoesNotContain(fastboot.Flashing(FlashingMode.Lock), l => l.Contains("FAILED"));
            Assert.Contains("unlocked: no", fastboot.GetVar("unlocked"));
        }

        [Fact]
        public void FlashAndErase_WriteThePartition()
        {
            var (d, fastboot) = Bootloader("flash", unlock: true);
            var boot = RandomNumberGenerator.GetBytes(3000);
            Assert.DoesNotContain(fastboot.Flash("boot", Image(boot)), l => l.Contains("FAILED"));
            Assert.Equal(boot, File.ReadAllBytes(d.Local("/dev/block/by-name/boot")));
            Assert.DoesNotContain(fastboot.Erase("boot"), l => l.Contains("FAILED"));
            Assert.Empty(File.ReadAllBytes(d.Local("/dev/block/by-name/boot")));

            Assert.Contains(fastboot.Flash("nosuch", Image(boot)), l => l.Contains("FAILED"));
            Assert.Contains(fastboot.Flash("dtbo", Image(new byte[9 << 20])), l => l.Contains("larger than partition 'dtbo'"));
        }

        [Fact]
        public void Format_WritesAFileSystemInSparseParts()
        {
            var (d, fastboot) = Bootloader("format", unlock: true);
            // fastboot runs the mke2fs beside its own binary; Debian's has no -E android_sparse (raw images work as well).
            string tools = Directory.CreateDirectory(Path.Combine(f.Dir, $"platform-tools-{Guid.NewGuid():N}")).FullName;
            File.Copy("/usr/lib/android-sdk/platform-tools/fastboot", Path.Combine(tools, "fastboot"));
            File.WriteAllText(Path.Combine(tools, "mke2fs"), """
                #!/bin/sh
                for a; do
                	shift
                	case $a in -E) e=1; continue;; android_sparse) [ "$e" = 1 ] && { e=; continue;};; esac
                	[ "$e" = 1 ] && set -- "$@" -E
                	e=
                	set -- "$@" "$a"
                done
                exec /usr/sbin/mke2fs -F -q "$@" </dev/null
                """);
            File.SetUnixFileMode(Path.Combine(tools, "mke2fs"), (UnixFileMode)0b111_101_101);
            string debian = Fastboot.Fastboot.PATH_BINARY;
            Fastboot.Fastboot.PATH_BINARY = Path.Combine(tools, "fastboot");
            try
            {
                Assert.Contains(fastboot.Format("cache"), l => l.StartsWith("Sending sparse 'cache' 1/"));
                using var cache = File.OpenRead(d.Local("/dev/block/by-name/cache"));
                var super = new byte[2];
                cache.Position = 1024 + 56;
                cache.ReadExactly(super);
                Assert.Equal(new byte[] { 0x53, 0xEF }, super);
                Assert.Contains(fastboot.Format("boot"), l => l.Contains("type 'raw'"));
            }
            finally
            {
                Fastboot.Fastboot.PATH_BINARY = debian;
            }
        }

        [Fact]
        public void Update_FlashesTheImagesOfAZipAndReboots()
        {
            var (d, fastboot) = Bootloader("update", unlock: true);
            var boot = RandomNumberGenerator.GetBytes(5000);
            var system = RandomNumberGenerator.GetBytes(7000);
            Assert.Contains(fastboot.Update(f.UpdateZip(("android-info.txt", "require board=other\n"u8.ToArray()), ("boot.img", boot))), l => l.Contains("requirements not met"));
            Assert.False(File.Exists(d.Local("/dev/block/by-name/boot")));

            Assert.Contains(fastboot.Update(f.UpdateZip(("android-info.txt", "require board=standin\n"u8.ToArray()), ("boot.img", boot), ("system.img", system))), l => l.StartsWith("Rebooting "));
            Assert.Equal(boot, File.ReadAllBytes(d.Local("/dev/block/by-name/boot")));
            Assert.Equal(system, File.ReadAllBytes(d.Local("/dev/block/by-name/system")));
            Booted(d);
        }

        [Fact]
        public void BootContinueAndReboot_LeaveTheBootloader()
        {
            var (d, fastboot) = Bootloader("boot");
            Assert.DoesNotContain(fastboot.Boot(Image(RandomNumberGenerator.GetBytes(4096))), l => l.Contains("FAILED"));
            Booted(d);
            Assert.False(File.Exists(d.Local("/dev/block/by-name/boot")));

            Assert.True(d.Back(BridgeMode.Binary).Reboot(ADB.BootMode.Bootloader));
            Assert.True(fastboot.Reboot(BootMode.Bootloader));
            Assert.Contains("product: standin", fastboot.GetVar("product"));
            Assert.Contains("Resuming boot", string.Join('\n', fastboot.Continue()));
            Booted(d);

            Assert.True(d.Back(BridgeMode.Binary).Reboot(ADB.BootMode.Bootloader));
            Assert.True(fastboot.Reboot(BootMode.Reboot));
            Booted(d);
        }

        [Fact]
        public void OemBackdoor_ShowsTheBootloaderState()
        {
            var (d, fastboot) = Bootloader("backdoor", unlock: true);
            var boot = RandomNumberGenerator.GetBytes(2000);
            Assert.DoesNotContain(fastboot.Flash("boot", Image(boot)), l => l.Contains("FAILED"));
            var backdoor = fastboot.OEM.Backdoor;
            Assert.Contains("(bootloader) unlocked:1", Trim(backdoor.Info()));
            Assert.Contains("(bootloader) unlocked: 1", Trim(backdoor.Get("unlocked")));
            Assert.Contains($"(bootloader) boot: 2000 bytes, sha256 {Convert.ToHexString(SHA256.HashData(boot)).ToLowerInvariant()}", Trim(backdoor.Get("boot")));
            Assert.Contains(backdoor.Get("nosuch"), l => l.Contains("FAILED"));
            Assert.ThrowsAny<ArgumentException>(() => backdoor.Get(""));
            Assert.DoesNotContain(backdoor.End(), l => l.Contains("FAILED"));
            Booted(d);
        }
    }
}
