/*
 * Runs one-shot commands, command stacks, interactive shells, su, and raw service channels over
 * each bridge mode on both the modern and the legacy device. Most tests are theories over Bridges,
 * so every case runs in all four mode and device combinations. The last test drives a socket
 * channel directly, streaming a large random buffer into a remote md5sum and comparing the digest.
 * The channel must also report that it is disconnected once the device closes it.
 */
using System.Security.Cryptography;
using System.Text;
using AndroidCtrl.ADB;

namespace AndroidCtrl.Tests
{
    /// <summary>Shell commands, the interactive shell and su, on shell v2 (modern) and v1 (legacy) devices.</summary>
    [Collection("device")]
    public sealed class DeviceShellTests(DeviceFixture f)
    {
        /// <summary>
        /// The four combinations of bridge mode and device, where true selects Modern and false
        /// selects Legacy.
        /// </summary>
        public static TheoryData<BridgeMode, bool> Bridges => new()
        {
            { BridgeMode.Binary, true }, { BridgeMode.Binary, false }, { BridgeMode.Socket, true }, { BridgeMode.Socket, false },
        };

        private IADBClient Client(BridgeMode mode, bool modern) => f.Client(mode, modern ? f.Modern : f.Legacy);

        [Theory]
        [MemberData(nameof(Bridges))]
        public void ShellCmd_ReturnsOutputAndExitCode(BridgeMode mode, bool modern)
        {
            var client = Client(mode, modern);
            // Both commands' outputs come back as separate lines; the uid 2000 line also shows the
            // client is not running as root.
            Assert.Equal(["uid=2000(shell) gid=2000(shell) groups=2000(shell)", "42"], client.ShellCmd("id; echo $((6*7))"));
            // ls exits with 1 for a missing path, and ShellCmdHRes returns that exit code.
            Assert.Equal(1, client.ShellCmdHRes("ls /no-such-file"));
            // Output without a trailing newline must not hide the exit code.
            Assert.Equal(0, client.ShellCmdHRes("printf no-newline"));
            using var cts = new CancellationTokenSource(1500);
            // The token fires after 1.5 s, during the 6 s sleep. The result is then empty, even
            // though "start" was already printed.
            Assert.Empty(client.ShellCmd("echo start; sleep 6; echo end", cts.Token)!);
            Assert.False(client.IsRoot);
        }

        [Theory]
        [MemberData(nameof(Bridges))]
        public void ShellCmdStack_RunsTheCommandsInOneShell(BridgeMode mode, bool modern)
        {
            // All four commands run in one shell, so the cd carries over: cat finds stack.txt in
            // /data/local/tmp and pwd prints that folder.
            var output = Client(mode, modern).ShellCmdStack(["cd /data/local/tmp", "echo stack > stack.txt", "cat stack.txt", "pwd"])!;
            Assert.Contains("stack", output);
            Assert.Contains("/data/local/tmp", output);
        }

        [Theory]
        [MemberData(nameof(Bridges))]
        public void InteractiveShell_AnswersAtItsPrompt(BridgeMode mode, bool modern)
        {
            using var shell = Client(mode, modern).GetShell()!;
            var output = new StringBuilder();
            // Output events may arrive on another thread, so appends and the final read share a
            // lock on the builder.
            shell.OutputEventHandler += (s, e) => { lock (output) output.Append(e.Data); };
            Assert.True(shell.Start());
            shell.WriteLine("echo $((6*7))");
            shell.WriteLine("exit");
            DeviceFixture.WaitUntil(() => shell.HasExited);
            lock (output) Assert.Contains("42", output.ToString());

            using var killed = Client(mode, modern).GetShell()!;
            bool closed = false;
            killed.ClosedEventHandler += (s, e) => closed = true;
            Assert.True(killed.Start());
            // Kill must raise ClosedEventHandler, which sets the flag within 5 s.
            killed.Kill();
            DeviceFixture.WaitUntil(() => closed, 5000);
        }

        [Theory]
        [MemberData(nameof(Bridges))]
        public void Su_RunsCommandsAsRoot(BridgeMode mode, bool modern)
        {
            var su = Client(mode, modern).Device.Su;
            Assert.True(su.Exists);
            // The su on the fixture devices reports a BusyBox version string.
            Assert.StartsWith("BusyBox", su.Version);
            // Only the last output line is checked, so any extra lines su prints before it are
            // ignored.
            Assert.Equal("0", su.ShellCmd("id -u").Last());
            // /data is not writable for the shell user.
            Assert.Equal(0, su.ShellCmdHRes($"touch /data/su-{mode}"));
            // The file created as root in /data is checked on the host, named after the mode so
            // each run of the theory makes its own.
            Assert.True(File.Exists((modern ? f.Modern : f.Legacy).Local($"/data/su-{mode}")));
        }

        [Theory]
        [InlineData(BridgeMode.Binary)]
        public void ShellCmd_WithAnEmptyCommand_Throws(BridgeMode mode)
        {
            // An empty command is rejected with ArgumentException or a subtype before anything
            // runs.
            Assert.ThrowsAny<ArgumentException>(() => f.Client(mode, f.Modern).ShellCmd(""));
        }

        [Theory]
        [InlineData(BridgeMode.Binary)]
        [InlineData(BridgeMode.Socket)]
        public void UnknownService_IsRefused(BridgeMode mode)
        {
            using var channel = f.Client(mode, f.Modern).GetChannel(-1)!;
            // Open returns false when the device refuses the service name.
            Assert.False(channel.Open("no-such-service:"));
        }

        [Fact]
        public async Task SocketChannel_SplitsLargeWritesIntoPackets_AndEndsWithTheRemote()
        {
            var client = f.Client(BridgeMode.Socket, f.Modern);
            // 600 KiB in one call is larger than a single packet, so Write and WriteAsync must
            // split it.
            var data = RandomNumberGenerator.GetBytes(600 * 1024);
            foreach (bool async in new[] { false, true })
            {
                using var channel = client.GetChannel(-1)!;
                // head -c reads exactly data.Length bytes and then lets md5sum finish, so the
                // remote side ends without the host closing its write side.
                Assert.True(channel.Open($"exec:head -c {data.Length} | md5sum"));
                if (async) await channel.WriteAsync(data); else channel.Write(data, 0, data.Length);
                var output = new byte[64];
                int read = 0, n;
                while ((n = channel.Read(output.AsSpan(read))) > 0) read += n;
                // md5sum prints the lowercase hex digest followed by a file name, so only the
                // start of its output is compared.
                Assert.StartsWith(Convert.ToHexStringLower(MD5.HashData(data)), Encoding.ASCII.GetString(output, 0, read));
            }

            // A channel that the device closes with nothing left to read is no longer connected.
            using var closed = client.GetChannel(-1)!;
            Assert.True(closed.Open("exec:true"));
            // exec:true exits at once, leaving the channel nothing to read.
            DeviceFixture.WaitUntil(() => !closed.IsConnected, 5000);
        }
    }
}
