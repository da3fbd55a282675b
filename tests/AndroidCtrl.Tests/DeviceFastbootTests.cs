/*
 * Drives a fastboot client against a device process started in its bootloader state, and checks
 * what each command does to the partition files under that device's root folder. Bootloader starts
 * a fresh device under a unique name, optionally unlocks it, and returns the device together with
 * its client. Tests that leave the bootloader then wait in Booted until adb lists the device as
 * online again. Image writes temporary images into the fixture folder.
 */
using System.Security.Cryptography;
using AndroidCtrl.ADB;
using AndroidCtrl.Fastboot;
using BootMode = AndroidCtrl.Fastboot.BootMode;

namespace AndroidCtrl.Tests
{
    /// <summary>FastbootClient runs Debian's fastboot against a stand-in whose bootloader answers fastboot over TCP.</summary>
    [Collection("device")]
    public sealed class DeviceFastbootTests(DeviceFixture f)
    {
        /// <summary>A stand-in started in its bootloader and its fastboot client (serial tcp:ADDRESS:PORT).</summary>
        private (StandIn Device, IFastbootClient Fastboot) Bootloader(string name, bool unlock = false)
        {
            // Each call gets its own device under a Guid-suffixed name, so the flash, format and
            // reboot tests never share partitions or bootloader state with the fixture's modern
            // and legacy devices.
            var d = f.StartDevice($"{name}-{Guid.NewGuid():N}", DeviceFixture.ModernFeatures, "--state=bootloader");
            var fastboot = Fastboot.Fastboot.Instance($"tcp:{d.Serial}")!;
            fastboot.CmdTimeout = 30000;
            // Unlocking is checked only through the output: any line containing FAILED fails the
            // test before the caller gets the client.
            if (unlock) Assert.DoesNotContain(fastboot.Flashing(FlashingMode.Unlock), l => l.Contains("FAILED"));
            return (d, fastboot);
        }

        /// <summary>Waits until the stand-in runs Android (adb answers) again.</summary>
        private void Booted(StandIn d) =>
            DeviceFixture.WaitUntil(() => f.Adb($"connect {d.Serial}").Length > 0 && f.Adb("devices").Contains($"{d.Serial}\tdevice"));

        /// <summary>The lines fastboot printed, without the padding before replies such as "(bootloader) ...".</summary>
        private static IEnumerable<string> Trim(IEnumerable<string> lines) => lines.Select(l => l.Trim());

        /// <summary>
        /// Writes the bytes to a uniquely named .img file in the fixture folder and returns its
        /// path; the fixture's Dispose deletes that folder with everything in it.
        /// </summary>
        private string Image(byte[] data)
        {
            string path = Path.Combine(f.Dir, $"image-{Guid.NewGuid():N}.img");
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void Flashing_UnlocksTheBootloader()
        {
            var (d, fastboot) = Bootloader("flashing", unlock: true);
            Assert.Contains("unlocked: yes", fastboot.GetVar("unlocked"));
        }

        [Fact]
        public void FlashAndErase_WriteThePartition()
        {
            var (d, fastboot) = Bootloader("flash", unlock: true);
            var boot = RandomNumberGenerator.GetBytes(3000);
            fastboot.Flash("boot", Image(boot));
            // The boot partition is a plain file under the device root, so the flashed bytes can
            // be compared exactly, and after an erase the file has zero length.
            Assert.Equal(boot, File.ReadAllBytes(d.Local("/dev/block/by-name/boot")));
            fastboot.Erase("boot");
            Assert.Empty(File.ReadAllBytes(d.Local("/dev/block/by-name/boot")));
        }

        [Fact]
        public void Format_WritesAFileSystem()
        {
            var (d, fastboot) = Bootloader("format", unlock: true);
            // fastboot runs the mke2fs beside its own binary; Debian's has no -E android_sparse, which this one drops.
            string tools = Directory.CreateDirectory(Path.Combine(f.Dir, $"platform-tools-{Guid.NewGuid():N}")).FullName;
            File.Copy("/usr/lib/android-sdk/platform-tools/fastboot", Path.Combine(tools, "fastboot"));
            File.WriteAllText(Path.Combine(tools, "mke2fs"), "#!/bin/sh\nexec /usr/sbin/mke2fs $(echo \"$@\" | sed 's/-E android_sparse//')\n");
            // 0b111_101_101 is rwxr-xr-x, which lets the copied fastboot execute the wrapper
            // script.
            File.SetUnixFileMode(Path.Combine(tools, "mke2fs"), (UnixFileMode)0b111_101_101);
            string debian = Fastboot.Fastboot.PATH_BINARY;
            // PATH_BINARY is static, so it is swapped only around the one Format call and restored
            // in finally; other tests keep the system binary even if Format throws.
            Fastboot.Fastboot.PATH_BINARY = Path.Combine(tools, "fastboot");
            try
            {
                fastboot.Format("cache");
            }
            finally
            {
                Fastboot.Fastboot.PATH_BINARY = debian;
            }
            // Reads the ext superblock magic. The superblock starts at byte 1024 and its magic
            // field sits 56 bytes in, so 0xEF53 there shows that mke2fs wrote an ext file system.
            Assert.Equal(0xEF53, BitConverter.ToUInt16(File.ReadAllBytes(d.Local("/dev/block/by-name/cache")), 1024 + 56));
        }

        [Fact]
        public void Update_FlashesTheImagesOfAZip()
        {
            var (d, fastboot) = Bootloader("update", unlock: true);
            var boot = RandomNumberGenerator.GetBytes(5000);
            // The zip holds an empty android-info.txt beside boot.img, and only the boot partition
            // is checked afterwards.
            fastboot.Update(f.UpdateZip(("android-info.txt", []), ("boot.img", boot)));
            Assert.Equal(boot, File.ReadAllBytes(d.Local("/dev/block/by-name/boot")));
        }

        [Fact]
        public void BootContinueAndReboot_LeaveTheBootloader()
        {
            var (d, fastboot) = Bootloader("boot");
            fastboot.Boot(Image(RandomNumberGenerator.GetBytes(4096)));
            Booted(d);

            // adb sends the running device back into its bootloader so that the next fastboot
            // reboot has a bootloader to answer it.
            Assert.True(d.Back(BridgeMode.Binary).Reboot(ADB.BootMode.Bootloader));
            Assert.True(fastboot.Reboot(BootMode.Bootloader));
            fastboot.Continue();
            Booted(d);

            Assert.True(d.Back(BridgeMode.Binary).Reboot(ADB.BootMode.Bootloader));
            Assert.True(fastboot.Reboot(BootMode.Reboot));
            Booted(d);
        }

        [Fact]
        public void OemBackdoor_ShowsTheBootloaderState()
        {
            var (d, fastboot) = Bootloader("backdoor");
            var backdoor = fastboot.OEM.Backdoor;
            Assert.Contains("(bootloader) unlocked:0", Trim(backdoor.Info()));
            Assert.Contains("(bootloader) unlocked: 0", Trim(backdoor.Get("unlocked")));
            // An empty variable name must be rejected with ArgumentException or a subclass of it,
            // hence ThrowsAny.
            Assert.ThrowsAny<ArgumentException>(() => backdoor.Get(""));
            // End leaves the bootloader, so the test waits for Android to come back before it
            // finishes.
            backdoor.End();
            Booted(d);
        }
    }
}
