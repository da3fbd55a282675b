// Stand-in for an Android device: the device side of one adb connection (24-byte packets, CNXN, AUTH, streams).
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace AndroidDevice
{
    internal sealed class AdbConnection
    {
        public const uint CNXN = 0x4e584e43, AUTH = 0x48545541, OPEN = 0x4e45504f, OKAY = 0x59414b4f, WRTE = 0x45545257, CLSE = 0x45534c43;
        private const uint A_VERSION = 0x01000001, MAX_DATA = 256 * 1024;
        private const uint TOKEN = 1, SIGNATURE = 2, RSAPUBLICKEY = 3;

        private readonly Device _device;
        private readonly NetworkStream _net;
        private readonly object _sendLock = new();
        private readonly ConcurrentDictionary<uint, AdbStream> _streams = new();
        private readonly byte[] _token = new byte[20];
        private bool _online;
        private int _nextId;

        public AdbConnection(Device device, TcpClient client)
        {
            _device = device;
            _net = client.GetStream();
        }

        /// <summary>Largest payload the peer takes (the smaller of both sides' maxdata).</summary>
        public int MaxData { get; private set; } = (int)MAX_DATA;

        /// <summary>Cancelled when the connection ends.</summary>
        public CancellationTokenSource Ended { get; } = new();

        /// <summary>Reverse forwards of this connection: device-side spec (tcp:PORT) to listener and host-side spec.</summary>
        public ConcurrentDictionary<string, (TcpListener Listener, string Remote)> Reverses { get; } = new();

        public async Task RunAsync()
        {
            var header = new byte[24];
            try
            {
                while (true)
                {
                    await _net.ReadExactlyAsync(header);
                    uint cmd = Get(header, 0), arg0 = Get(header, 4), arg1 = Get(header, 8), len = Get(header, 12);
                    if (Get(header, 20) != (cmd ^ 0xFFFFFFFF) || len > 1024 * 1024) break;
                    var data = new byte[len];
                    await _net.ReadExactlyAsync(data);

                    if (cmd == CNXN)
                    {
                        MaxData = (int)Math.Min(arg1, MAX_DATA);
                        if (_device.Auth) SendToken(); else SendBanner();
                    }
                    else if (cmd == AUTH) OnAuth(arg0, data);
                    else if (!_online) continue;
                    else if (cmd == OPEN) Open(arg0, Encoding.UTF8.GetString(data).TrimEnd('\0'));
                    else if (cmd == OKAY && _streams.TryGetValue(arg1, out var s)) s.OnOkay(arg0);
                    else if (cmd == WRTE && _streams.TryGetValue(arg1, out s))
                    {
                        s.OnWrite(data);
                        // The OKAY goes back as soon as the data is queued, however little the
                        // service has read so far. Android's adbd holds the OKAY back while its
                        // service cannot take more data. So here a host is never slowed down by a
                        // slow service, and the unread data keeps piling up in the stream.
                        Send(OKAY, arg1, arg0);
                    }
                    else if (cmd == CLSE && _streams.TryRemove(arg1, out s)) s.OnClose();
                }
            }
            catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException) { }
            finally
            {
                Ended.Cancel();
                foreach (var s in _streams.Values) s.OnClose();
                _streams.Clear();
                _net.Dispose();
            }
        }

        public void Send(uint cmd, uint arg0, uint arg1, ReadOnlySpan<byte> data = default)
        {
            var packet = new byte[24 + data.Length];
            uint sum = 0;
            foreach (var b in data) sum += b;
            Set(packet, 0, cmd); Set(packet, 4, arg0); Set(packet, 8, arg1);
            Set(packet, 12, (uint)data.Length); Set(packet, 16, sum); Set(packet, 20, cmd ^ 0xFFFFFFFF);
            data.CopyTo(packet.AsSpan(24));
            lock (_sendLock)
            {
                try { _net.Write(packet); } catch (Exception e) when (e is IOException or ObjectDisposedException) { }
            }
        }

        /// <summary>Opens a stream from this side (reverse forwarding); null if the peer refuses it.</summary>
        public async Task<AdbStream?> OpenAsync(string service)
        {
            var s = Add(0);
            Send(OPEN, s.LocalId, 0, Encoding.UTF8.GetBytes(service + "\0"));
            if (await s.Accepted.Task) return s;
            _streams.TryRemove(s.LocalId, out _);
            return null;
        }

        internal bool Remove(AdbStream s) => _streams.TryRemove(s.LocalId, out _);

        private AdbStream Add(uint remoteId)
        {
            var s = new AdbStream(this, (uint)Interlocked.Increment(ref _nextId), remoteId);
            _streams[s.LocalId] = s;
            return s;
        }

        private void Open(uint remoteId, string service)
        {
            var serve = Services.Find(_device, this, service);
            if (serve is null)
            {
                Console.WriteLine($"refused: {service}");
                Send(CLSE, 0, remoteId);
                return;
            }
            var s = Add(remoteId);
            Send(OKAY, s.LocalId, remoteId);
            _ = Task.Run(async () =>
            {
                try { await serve(s); }
                catch (Exception e) { Console.WriteLine($"{service}: {e.Message}"); }
                finally { s.Dispose(); }
            });
        }

        private void SendBanner()
        {
            _online = true;
            Send(CNXN, A_VERSION, MAX_DATA, Encoding.UTF8.GetBytes(_device.Banner));
        }

        private void SendToken()
        {
            RandomNumberGenerator.Fill(_token);
            Send(AUTH, TOKEN, 0, _token);
        }

        /// <summary>
        /// A signature made with a key listed in /data/misc/adb/adb_keys lets the host in; an
        /// unknown signature gets a new token; a public key is taken into adb_keys (as a user
        /// would allow it on the device) and lets the host in.
        /// </summary>
        private void OnAuth(uint type, byte[] data)
        {
            if (type == SIGNATURE && _device.AdbKeys().Any(k => Verify(k, data))) SendBanner();
            else if (type == SIGNATURE) SendToken();
            else if (type == RSAPUBLICKEY)
            {
                _device.AddAdbKey(Encoding.UTF8.GetString(data).TrimEnd('\0'));
                SendBanner();
            }
        }

        /// <summary>Checks a token signature with an Android RSA public key (base64 of: words, n0inv, n[], rr[], e; little-endian).</summary>
        private bool Verify(string key, byte[] signature)
        {
            try
            {
                var raw = Convert.FromBase64String(key.Split(' ')[0]);
                int words = (int)Get(raw, 0);
                using var rsa = RSA.Create();
                rsa.ImportParameters(new RSAParameters
                {
                    Modulus = raw.AsSpan(8, words * 4).ToArray().Reverse().ToArray(),
                    Exponent = BitConverter.GetBytes(Get(raw, 8 + words * 8)).Reverse().SkipWhile(b => b == 0).ToArray(),
                });
                return rsa.VerifyHash(_token, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
            catch (Exception e) when (e is FormatException or CryptographicException or ArgumentException) { return false; }
        }

        private static uint Get(byte[] b, int pos) => BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(pos));
        private static void Set(byte[] b, int pos, uint v) => BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(pos), v);
    }
}
