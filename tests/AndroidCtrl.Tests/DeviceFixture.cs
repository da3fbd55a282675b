using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using AndroidCtrl;
using AndroidCtrl.ADB;

namespace AndroidCtrl.Tests
{
    /// <summary>
    /// Debian's adb server on a port of its own and two stand-in devices (stubs/AndroidDevice):
    /// "modern" advertises shell_v2/stat_v2/sendrecv_v2, "legacy" none of them and asks for
    /// RSA authentication. Both are connected to the server (Binary bridge) and straight
    /// (Socket bridge). Everything is ended by process id.
    /// </summary>
    public sealed class DeviceFixture : IDisposable
    {
        public const string ModernFeatures = "shell_v2,cmd,abb_exec,apex,stat_v2,ls_v2,fixed_push_mkdir,fixed_push_symlink_timestamp,sendrecv_v2,sendrecv_v2_brotli";
        public const string LegacyFeatures = "cmd";

        private readonly List<Process> _processes = [];
        private readonly string? _home = Environment.GetEnvironmentVariable("HOME");

        public DeviceFixture()
        {
            Dir = Directory.CreateTempSubdirectory("androidctrl-device-").FullName;
            ServerPort = FreePort(IPAddress.Loopback);
            // The adb processes the library runs find this server; a server it starts keeps its key here.
            Environment.SetEnvironmentVariable("ANDROID_ADB_SERVER_PORT", ServerPort.ToString());
            Environment.SetEnvironmentVariable("HOME", Dir);
            AndroidCtrl.ADB.Binary.ADB.ServerPort = ServerPort;
            AndroidCtrl.ADB.Sockets.ADB.PATH_RSA = Path.Combine(Dir, "AndroidCtrl_RSA.xml");

            try
            {
                var server = Start("adb", $"-P {ServerPort} nodaemon server", Dir);
                server.StartInfo.Environment["TMPDIR"] = Dir;
                server.Start();
                _processes.Add(server);
                Drain(server);
                WaitUntil(() => Adb("devices").StartsWith("List of devices"));

                Modern = StartDevice("modern", ModernFeatures);
                Legacy = StartDevice("legacy", LegacyFeatures, "--auth");
                foreach (var device in new[] { Modern, Legacy })
                {
                    // The legacy device first answers with AUTH: "failed to authenticate", then it takes the key.
                    WaitUntil(() => Adb($"connect {device.Serial}").Length > 0 && Adb("devices").Contains($"{device.Serial}\tdevice"));
                    Assert.True(AndroidCtrl.ADB.Sockets.ADB.Connect(device.Address, device.Port));
                }
            }
            catch
            {
                // xunit does not dispose a fixture whose constructor failed.
                Dispose();
                throw;
            }
        }

        public string Dir { get; }
        public int ServerPort { get; }
        public StandIn Modern { get; }
        public StandIn Legacy { get; }

        /// <summary>The client of a stand-in through the given bridge, as the program gets it.</summary>
        public IADBClient Client(BridgeMode mode, StandIn device)
        {
            using var bridge = new ADBridge(mode);
            return bridge.Instance(bridge.Devices().First(d => d.Serial == device.Serial));
        }

        /// <summary>Starts another stand-in device (not connected).</summary>
        public StandIn StartDevice(string name, string features, params string[] options)
        {
            var p = Start("dotnet", "", Dir);
            p.StartInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AndroidDevice.dll"));
            foreach (var arg in new[] { "127.0.0.2", "0", Path.Combine(Dir, name), $"--features={features}", $"--product={name}" }.Concat(options))
            {
                p.StartInfo.ArgumentList.Add(arg);
            }
            p.Start();
            _processes.Add(p);
            string line = p.StandardOutput.ReadLine() ?? throw new InvalidOperationException(p.StandardError.ReadToEnd());
            Drain(p);
            var endPoint = IPEndPoint.Parse(line["listening on ".Length..]);
            return new StandIn(Path.Combine(Dir, name), endPoint.Address.ToString(), endPoint.Port, p);
        }

        /// <summary>Runs Debian's adb against the fixture's server.</summary>
        public string Adb(string args)
        {
            using var p = Start("adb", $"-P {ServerPort} {args}", Dir);
            p.Start();
            string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        public static int FreePort(IPAddress address)
        {
            using var l = new TcpListener(address, 0);
            l.Start();
            return ((IPEndPoint)l.LocalEndpoint).Port;
        }

        public static void WaitUntil(Func<bool> condition, int milliseconds = 20000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > milliseconds) throw new TimeoutException("The condition was not met in time.");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", _home);
            Environment.SetEnvironmentVariable("ANDROID_ADB_SERVER_PORT", null);
            AndroidCtrl.ADB.Sockets.ADB.Destroy();
            AndroidCtrl.ADB.Binary.ADB.Monitor.Close();
            foreach (var p in _processes)
            {
                if (!p.HasExited) p.Kill(true);
                p.WaitForExit();
                p.Dispose();
            }
            try { Directory.Delete(Dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static void Drain(Process p)
        {
            _ = p.StandardOutput.ReadToEndAsync();
            _ = p.StandardError.ReadToEndAsync();
        }

        private static Process Start(string file, string args, string dir) => new()
        {
            StartInfo = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = dir,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            },
        };
    }

    /// <summary>One running stand-in device: its root folder (the device's "/") and address.</summary>
    public sealed record StandIn(string Root, string Address, int Port, Process Process)
    {
        public string Serial => $"{Address}:{Port}";

        /// <summary>The path on this machine of a device path.</summary>
        public string Local(string devicePath) => Path.Combine(Root, devicePath.TrimStart('/'));
    }

    [CollectionDefinition("device")]
    public sealed class DeviceCollection : ICollectionFixture<DeviceFixture> { }
}
