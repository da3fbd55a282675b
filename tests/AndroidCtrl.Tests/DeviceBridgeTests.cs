using System.Net;
using System.Net.Sockets;
using System.Text;
using AndroidCtrl;
using AndroidCtrl.ADB;
using BinaryADB = AndroidCtrl.ADB.Binary.ADB;

namespace AndroidCtrl.Tests
{
    /// <summary>Bridges, the adb server, device list and monitor, connections and host services.</summary>
    [Collection("device")]
    public sealed class DeviceBridgeTests(DeviceFixture f)
    {
        [Fact]
        public void FindDevice_ChoosesTheBridgeOfTheDevice()
        {
            var device = ADBridge.FindDevice(f.Modern.Serial)!;
            using var bridge = ADBridge.CreateFrom(device)!;
            Assert.Equal(BridgeMode.Binary, bridge.BridgeMode);
            Assert.Equal(f.Modern.Serial, bridge.Instance(device).ID);

            Assert.True(bridge.Switch(BridgeMode.Socket));
            var socketDevice = bridge.Devices().Single(d => d.Serial == f.Modern.Serial);
            Assert.Equal(BridgeMode.Socket, ADBridge.GetBridgeModeOf(bridge.Instance(socketDevice)));
            Assert.Null(ADBridge.FindDevice("127.0.0.2:1"));
        }

        [Fact]
        public void IntegrityVersionCheck_PassesAndVersionsAreRead()
        {
            Assert.True(BinaryADB.IntegrityVersionCheck());
            Assert.StartsWith($"Android Debug Bridge version {BinaryADB.Version.ToString(3)}\n", f.Adb("version"));
            Assert.Equal(0x29u, f.Client(BridgeMode.Binary, f.Modern).Version);
        }

        [Fact]
        public void StartStop_RunsAndEndsAServerOfItsOwn()
        {
            int port = DeviceFixture.FreePort(IPAddress.Loopback);
            try
            {
                BinaryADB.ServerPort = port;
                Assert.Contains("daemon started successfully", string.Join("\n", BinaryADB.Start(port)));
                Assert.True(BinaryADB.IsProcessOwner);
                BinaryADB.Stop();
                Assert.False(BinaryADB.IsProcessOwner);
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port).Dispose());
            }
            finally
            {
                f.Adb($"-P {port} kill-server");
                BinaryADB.ServerPort = f.ServerPort;
            }
        }

        [Theory]
        [InlineData(BridgeMode.Binary)]
        [InlineData(BridgeMode.Socket)]
        public void Devices_ListsBothStandIns(BridgeMode mode)
        {
            using var bridge = new ADBridge(mode);
            var modern = bridge.Devices().Single(d => d.Serial == f.Modern.Serial);
            Assert.Equal(DeviceState.Device, modern.State);
            Assert.Equal("modern", modern.Product);
            Assert.Equal(f.Modern.Port, modern.Port);
            Assert.Contains(bridge.Devices(), d => d.Serial == f.Legacy.Serial && d.Product == "legacy");
        }

        [Theory]
        [InlineData(BridgeMode.Binary)]
        [InlineData(BridgeMode.Socket)]
        public void Monitor_RaisesAddedAndRemoved(BridgeMode mode)
        {
            var extra = f.StartDevice($"monitor-{mode}", DeviceFixture.ModernFeatures);
            using var bridge = new ADBridge(mode);
            var added = new List<string>();
            var removed = new List<string>();
            bridge.Monitor.Added += (s, e) => { lock (added) added.AddRange(e.Devices.Select(d => d.Serial)); };
            bridge.Monitor.Removed += (s, e) => { lock (removed) removed.AddRange(e.Devices.Select(d => d.Serial)); };
            bridge.Monitor.Start();

            Assert.True(bridge.Connect(extra.Address, extra.Port));
            DeviceFixture.WaitUntil(() => { lock (added) return added.Contains(extra.Serial); });
            Assert.True(bridge.Disconnect(extra.Address, extra.Port));
            DeviceFixture.WaitUntil(() => { lock (removed) return removed.Contains(extra.Serial); });
        }

        [Fact]
        public void Monitor_KeepsUpWithABurstOfChanges()
        {
            var extra = f.StartDevice("burst", DeviceFixture.ModernFeatures);
            using var bridge = new ADBridge(BridgeMode.Binary);
            var removed = 0;
            bridge.Monitor.Removed += (s, e) => Interlocked.Add(ref removed, e.Devices.Count(d => d.Serial == extra.Serial));
            bridge.Monitor.Start();
            DeviceFixture.WaitUntil(() => bridge.Monitor.IsStarted);

            // Another program's connects and disconnects: the server sends their lists faster than one an Interval.
            for (int i = 0; i < 15; i++)
            {
                f.Adb($"connect {extra.Serial}");
                f.Adb($"disconnect {extra.Serial}");
            }
            DeviceFixture.WaitUntil(() => Volatile.Read(ref removed) == 15, 10000);
        }

        [Theory]
        [InlineData(BridgeMode.Binary)]
        public void DisconnectAll_ThenConnect_BringsTheDevicesBack(BridgeMode mode)
        {
            using var bridge = new ADBridge(mode);
            Assert.True(bridge.Disconnect());
            DeviceFixture.WaitUntil(() => !bridge.Devices().Any(d => d.Serial == f.Modern.Serial || d.Serial == f.Legacy.Serial));

            Assert.True(bridge.Connect(f.Modern.Address, f.Modern.Port));
            Assert.True(bridge.Connect(f.Legacy.Address, f.Legacy.Port));
            DeviceFixture.WaitUntil(() => bridge.Devices().Count(d => d.State == DeviceState.Device && (d.Serial == f.Modern.Serial || d.Serial == f.Legacy.Serial)) == 2);
        }

        [Fact]
        public void Keygen_WritesAKeyPair_AndPairIsRefusedByThisServer()
        {
            string key = Path.Combine(f.Dir, "keygen", "adbkey");
            Directory.CreateDirectory(Path.GetDirectoryName(key)!);
            Assert.True(BinaryADB.Keygen(key));
            Assert.StartsWith("-----BEGIN PRIVATE KEY-----", File.ReadAllText(key));
            Assert.False(BinaryADB.Pair(f.Modern.Address, f.Modern.Port, "123456"));
        }

        [Fact]
        public void HostFeatures_AreTheServers()
        {
            Assert.Contains("shell_v2", BinaryADB.Features);
            Assert.DoesNotContain("sendrecv_v2", BinaryADB.Features);
        }

        [Theory]
        [InlineData(BridgeMode.Binary)]
        [InlineData(BridgeMode.Socket)]
        public void DeviceFeatures_AreTheBanners(BridgeMode mode)
        {
            Assert.Equal(DeviceFixture.ModernFeatures.Split(',').Order(), f.Client(mode, f.Modern).Features!.Order());
            Assert.Equal(DeviceFixture.LegacyFeatures.Split(',').Order(), f.Client(mode, f.Legacy).Features!.Order());
        }

        [Fact]
        public void StateSerialTransport_AreReadFromTheServer()
        {
            var client = f.Client(BridgeMode.Binary, f.Modern);
            Assert.Equal(DeviceState.Device, client.GetState());
            Assert.Equal(f.Modern.Serial, client.GetSerial());
            Assert.Equal("unknown", client.GetDevPath());
            Assert.Equal(Transport.Local, client.GetTransport());
        }

        [Fact]
        public void WaitForDevice_ReturnsOnlyForAConnectedDevice()
        {
            using var cts = new CancellationTokenSource(15000);
            f.Client(BridgeMode.Binary, f.Modern).WaitForDevice(cts.Token);
            Assert.False(cts.IsCancellationRequested);

            using var absent = new CancellationTokenSource(2000);
            Assert.Throws<OperationCanceledException>(() => BinaryADB.Instance("no-such-device").WaitForDevice(absent.Token));
        }

        [Fact]
        public void Reconnect_DropsTheDeviceUntilItIsConnectedAgain()
        {
            Assert.True(f.Client(BridgeMode.Binary, f.Modern).Reconnect(AndroidCtrl.ADB.Reconnect.Device));
            DeviceFixture.WaitUntil(() => !BinaryADB.Devices().Any(d => d.Serial == f.Modern.Serial));
            Assert.True(BinaryADB.Connect(f.Modern.Address, f.Modern.Port));
            DeviceFixture.WaitUntil(() => BinaryADB.Devices().Any(d => d.Serial == f.Modern.Serial && d.State == DeviceState.Device));
        }

        [Fact]
        public async Task ForwardAndReverse_CarryBytesBothWays()
        {
            var client = f.Client(BridgeMode.Binary, f.Modern);

            // forward: a port of this machine reaches a port of the device's network.
            int local = DeviceFixture.FreePort(IPAddress.Loopback), remote = DeviceFixture.FreePort(IPAddress.Loopback);
            client.Forward(FRPortType.TCP, local.ToString(), FRPortType.TCP, remote.ToString());
            Assert.Equal("forward", await Echo(IPAddress.Loopback, remote, IPAddress.Loopback, local, "forward"));

            // reverse: a port of the device reaches a port of this machine.
            int deviceSide = DeviceFixture.FreePort(IPAddress.Parse(f.Modern.Address)), hostSide = DeviceFixture.FreePort(IPAddress.Loopback);
            client.Reverse(FRPortType.TCP, deviceSide.ToString(), FRPortType.TCP, hostSide.ToString());
            Assert.Equal("reverse", await Echo(IPAddress.Loopback, hostSide, IPAddress.Parse(f.Modern.Address), deviceSide, "reverse"));
            client.Reverse("--remove-all");
            Assert.Throws<SocketException>(() => new TcpClient(f.Modern.Address, deviceSide).Dispose());
        }

        [Fact]
        public async Task SocketConnect_SendsAnAndroidKey_ReadsSplitPackets_AndEndsOnTheDevicesClose()
        {
            // A device of its own: it asks for the key, then sends each packet header in two pieces.
            using var listener = new TcpListener(IPAddress.Parse(f.Modern.Address), 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var sent = new SemaphoreSlim(0);
            var checkedList = new SemaphoreSlim(0);
            var device = Task.Run(async () =>
            {
                using var tcp = await listener.AcceptTcpClientAsync();
                tcp.NoDelay = true;
                var s = tcp.GetStream();
                byte[] Receive()
                {
                    var head = new byte[24];
                    s.ReadExactly(head);
                    var data = new byte[BitConverter.ToInt32(head, 12)];
                    s.ReadExactly(data);
                    return data;
                }
                async Task Send(string cmd, uint arg0, uint arg1, byte[] data)
                {
                    uint c = BitConverter.ToUInt32(Encoding.ASCII.GetBytes(cmd));
                    var packet = new[] { c, arg0, arg1, (uint)data.Length, 0u, ~c }.SelectMany(BitConverter.GetBytes).Concat(data).ToArray();
                    await s.WriteAsync(packet.AsMemory(0, 10));
                    await Task.Delay(200);
                    await s.WriteAsync(packet.AsMemory(10));
                }
                Receive();
                await Send("AUTH", 1, 0, new byte[20]);
                Receive();
                await Send("AUTH", 1, 0, new byte[20]);
                var key = Receive();
                await Send("CNXN", 0x01000001, 4096, Encoding.ASCII.GetBytes("device::ro.product.name=raw;"));
                await Send("OKAY", 1, 5, []);
                await Task.Delay(300);
                sent.Release();
                await checkedList.WaitAsync();
                await Send("CLSE", 0, 0, []);
                return Convert.FromBase64String(Encoding.ASCII.GetString(key).Split(' ')[0]);
            });

            string serial = $"{f.Modern.Address}:{port}";
            try
            {
                Assert.True(AndroidCtrl.ADB.Sockets.ADB.Connect(f.Modern.Address, port));
                await sent.WaitAsync();
                Assert.Contains(AndroidCtrl.ADB.Sockets.ADB.Devices(), d => d.Serial == serial);
                checkedList.Release();
                DeviceFixture.WaitUntil(() => !AndroidCtrl.ADB.Sockets.ADB.Devices().Any(d => d.Serial == serial), 5000);

                // The key is Android's RSAPublicKey: word count, n0inv, n, rr and the exponent at 520.
                var key = await device;
                Assert.Equal((524, 65537u), (key.Length, BitConverter.ToUInt32(key, 520)));
            }
            finally
            {
                AndroidCtrl.ADB.Sockets.ADB.Remove(serial);
            }
        }

        /// <summary>Listens on one end, sends text into the other and returns what arrived.</summary>
        private static async Task<string> Echo(IPAddress listenIP, int listenPort, IPAddress sendIP, int sendPort, string text)
        {
            using var listener = new TcpListener(listenIP, listenPort);
            listener.Start();
            using var sender = new TcpClient();
            await sender.ConnectAsync(sendIP, sendPort);
            await sender.GetStream().WriteAsync(Encoding.ASCII.GetBytes(text));
            using var received = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(15));
            var buffer = new byte[64];
            int n = await received.GetStream().ReadAsync(buffer).AsTask().WaitAsync(TimeSpan.FromSeconds(15));
            return Encoding.ASCII.GetString(buffer, 0, n);
        }
    }
}
