/*
 * Exercises the library's file transfer and file-system classes on the fixture's modern and legacy
 * devices through both bridges. Every result is checked against the device's files as seen from
 * this machine through StandIn.Local. Use gives each test a folder under /data/local/tmp named
 * after the test and the bridge mode, removed with rm -rf before mkdir so that reruns start empty.
 * Bridges is reused from the shell tests, so each theory covers the same mode and device pairs.
 */
using System.Security.Cryptography;
using AndroidCtrl.ADB;
using AndroidCtrl.ADB.Device.IO;

namespace AndroidCtrl.Tests
{
    /// <summary>Push, pull and file streams, device-to-device copy, file info and listing, file operations.</summary>
    [Collection("device")]
    public sealed class DeviceFileTests(DeviceFixture f)
    {
        public static TheoryData<BridgeMode, bool> Bridges => DeviceShellTests.Bridges;

        private (IADBClient Client, StandIn Device, string Dir) Use(BridgeMode mode, bool modern, string name)
        {
            var device = modern ? f.Modern : f.Legacy;
            var client = f.Client(mode, device);
            string dir = $"/data/local/tmp/{name}-{mode}";
            // Asserting exit code 0 stops the test at a failed setup instead of letting it fail
            // later on a confusing check.
            Assert.Equal(0, client.ShellCmdHRes($"rm -rf {dir}; mkdir {dir}"));
            return (client, device, dir);
        }

        [Theory]
        [MemberData(nameof(Bridges))]
        public void PushPull_CopyAFileBothWays(BridgeMode mode, bool modern)
        {
            var (client, device, dir) = Use(mode, modern, "push");
            // Random bytes make any truncation or corruption in either direction show up in the
            // byte comparison.
            var data = RandomNumberGenerator.GetBytes(200_000);
            string local = Path.Combine(f.Dir, $"push-{mode}-{modern}.bin");
            File.WriteAllBytes(local, data);

            Assert.True(client.Push(local, dir + "/file.bin"));
            Assert.Equal(data, File.ReadAllBytes(device.Local(dir + "/file.bin")));
            // The pushed file must land with mode rw-r--r--.
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead,
                File.GetUnixFileMode(device.Local(dir + "/file.bin")));

            Assert.True(client.Pull(dir + "/file.bin", local + ".back"));
            Assert.Equal(data, File.ReadAllBytes(local + ".back"));

            var remote = new AFileInfo(client, dir + "/file.bin");
            // Holding the local file open with FileShare.None makes reading it fail, so PushFrom
            // must return false and the device copy must keep the bytes pushed before.
            using (new FileStream(local, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.False(remote.PushFrom(new FileInfo(local)));
            Assert.Equal(data, File.ReadAllBytes(device.Local(dir + "/file.bin")));
        }

        [Theory]
        [MemberData(nameof(Bridges))]
        public void FileStreams_WriteAndReadADeviceFile(BridgeMode mode, bool modern)
        {
            var (client, device, dir) = Use(mode, modern, "stream");
            var file = new AFileInfo(client, dir + "/text.txt");
            // The writer is disposed at the end of the using block, and only then is the device
            // file compared.
            using (var writer = file.CreateText())
            {
                writer.Write("line one\nline two\n");
            }
            Assert.Equal("line one\nline two\n", File.ReadAllText(device.Local(dir + "/text.txt")));
            using var reader = file.OpenText();
            Assert.Equal("line one\nline two\n", reader.ReadToEnd());
        }

        [Theory]
        [InlineData(BridgeMode.Binary)]
        [InlineData(BridgeMode.Socket)]
        public void Copy_FromOneDeviceToTheOther(BridgeMode mode)
        {
            var (client, _, dir) = Use(mode, true, "across");
            Assert.Equal(0, client.ShellCmdHRes($"echo across > {dir}/a.txt"));
            using var bridge = new ADBridge(mode);
            // The target device is looked up on a second bridge of the same mode by the legacy
            // device's serial.
            var legacy = bridge.Devices().Single(d => d.Serial == f.Legacy.Serial);

            // Copy sends the modern device's file to the legacy device, and the result is read
            // from the legacy device's folder.
            Assert.True(client.Copy(dir + "/a.txt", legacy, $"/data/local/tmp/across-{mode}.txt"));
            Assert.Equal("across\n", File.ReadAllText(f.Legacy.Local($"/data/local/tmp/across-{mode}.txt")));
        }

        [Theory]
        [MemberData(nameof(Bridges))]
        public void FileInfoAndListing_ReadTheDevicesFiles(BridgeMode mode, bool modern)
        {
            var (client, _, dir) = Use(mode, modern, "list");
            // Creates one file, one folder and a symbolic link to that folder, and sets the file's
            // modification time to a fixed Unix time.
            Assert.Equal(0, client.ShellCmdHRes($"mkdir {dir}/sub && ln -s sub {dir}/lnkdir && echo hello > {dir}/a.txt && touch -d @1700000000 {dir}/a.txt"));

            var folder = new ADirectoryInfo(client, dir);
            Assert.True(folder.Exists);
            Assert.Equal(["a.txt"], folder.GetFiles().Select(x => x.Name));
            // The link is listed among the directories and sorts before sub.
            Assert.Equal(["lnkdir", "sub"], folder.GetDirectories().Select(x => x.Name));
            // First() is the link, whose SymbolicPath resolves to the sub folder with a trailing
            // slash.
            Assert.Equal(dir + "/sub/", folder.GetDirectories().First().SymbolicPath);

            var file = new AFileInfo(client, dir + "/a.txt");
            Assert.True(file.Exists);
            // The size is 6: the five bytes of hello plus the newline that echo adds.
            Assert.Equal(6, file.Size);
            Assert.Equal("shell", file.Owner);
            // LastWriteTime must equal the Unix time given to touch, read in UTC.
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), file.LastWriteTime);
        }

        [Theory]
        [MemberData(nameof(Bridges))]
        public void DirectoryCreateAndDelete_ChangeTheDevice(BridgeMode mode, bool modern)
        {
            var (client, device, dir) = Use(mode, modern, "mkdir");
            // The folder name holds an apostrophe, double quotes, spaces and $HOME, so the
            // library's quoting must keep the device shell from splitting the name or expanding
            // the variable.
            string odd = dir + "/it's \"a\" $HOME";
            var folder = new ADirectoryInfo(client, odd + "/b");
            Assert.True(folder.Create(true));
            Assert.True(Directory.Exists(device.Local(odd + "/b")));
            // The recursive delete of the parent also removes the nested b folder.
            Assert.True(new ADirectoryInfo(client, odd).Delete(true));
            Assert.False(Directory.Exists(device.Local(odd)));
        }

        [Theory]
        [MemberData(nameof(Bridges))]
        public void FileAppendCopyMoveRename_ChangeTheDevice(BridgeMode mode, bool modern)
        {
            var (client, device, dir) = Use(mode, modern, "ops");
            var file = new AFileInfo(client, dir + "/a.txt");
            // Append returns false while the file does not exist; after touch, Refresh re-reads
            // the file's state so that the next Append finds it.
            Assert.False(file.Append("only to an existing file"));
            Assert.Equal(0, client.ShellCmdHRes($"touch {dir}/a.txt"));
            file.Refresh();
            Assert.True(file.Append("it's"));
            Assert.True(file.Append(["second's", "third"]));
            // Each appended string becomes one line ending in a newline, and the apostrophes pass
            // through the shell unchanged.
            Assert.Equal("it's\nsecond's\nthird\n", File.ReadAllText(device.Local(dir + "/a.txt")));

            Assert.True(file.CopyTo(dir + "/copy.txt"));
            Assert.True(new AFileInfo(client, dir + "/copy.txt").MoveTo(dir + "/moved.txt"));
            Assert.True(new AFileInfo(client, dir + "/moved.txt").Rename("renamed.txt"));
            // After the copy, move and rename, only the original and the renamed file remain;
            // Order makes the check independent of listing order.
            Assert.Equal(["a.txt", "renamed.txt"], Directory.GetFiles(device.Local(dir)).Select(Path.GetFileName).Order());
            Assert.True(file.Delete());
            Assert.False(File.Exists(device.Local(dir + "/a.txt")));
        }

        [Theory]
        [MemberData(nameof(Bridges))]
        public void FileChmodChownLink_ChangeTheDevice(BridgeMode mode, bool modern)
        {
            var (client, device, dir) = Use(mode, modern, "attr");
            Assert.Equal(0, client.ShellCmdHRes($"echo x > {dir}/a.txt"));
            var file = new AFileInfo(client, dir + "/a.txt");

            Assert.True(file.Chmod("rwxr-x---"));
            // The symbolic mode must read back locally as owner rwx, group r-x and no bits for
            // others.
            Assert.Equal((UnixFileMode)0b111_101_000, File.GetUnixFileMode(device.Local(dir + "/a.txt")));
            Assert.True(file.LinkTo(dir + "/link"));
            // The link stores the file's absolute device path, not a path on this machine.
            Assert.Equal(dir + "/a.txt", new FileInfo(device.Local(dir + "/link")).LinkTarget);
            Assert.True(file.Chown("system", "system"));
            // Ownership is read with ls -l on the device, not from the local file.
            Assert.Contains(client.ShellCmd($"ls -l {dir}/a.txt")!, l => l.Contains("system system"));
        }

        [Theory]
        [InlineData(BridgeMode.Binary)]
        [InlineData(BridgeMode.Socket)]
        public void MissingFile_IsNotPulledAndDoesNotExist(BridgeMode mode)
        {
            var client = f.Client(mode, f.Modern);
            // A failed pull throws IOException and leaves no local file behind, while Exists
            // simply reports false.
            Assert.Throws<IOException>(() => client.Pull("/data/local/tmp/no-such-file", Path.Combine(f.Dir, "never")));
            Assert.False(File.Exists(Path.Combine(f.Dir, "never")));
            Assert.False(new AFileInfo(client, "/data/local/tmp/no-such-file").Exists);
        }

        [Theory]
        [InlineData(BridgeMode.Binary)]
        [InlineData(BridgeMode.Socket)]
        public void PushIntoAReadOnlyFolder_Fails(BridgeMode mode)
        {
            string local = Path.Combine(f.Dir, "denied.txt");
            File.WriteAllText(local, "denied");
            // Pushing under /system must return false, and no file may appear in the device's
            // system folder.
            Assert.False(f.Client(mode, f.Modern).Push(local, "/system/denied.txt"));
            Assert.False(File.Exists(f.Modern.Local("/system/denied.txt")));
        }
    }
}
