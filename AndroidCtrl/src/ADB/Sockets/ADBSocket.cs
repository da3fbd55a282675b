/*
 * Speaks the ADB packet protocol straight over one TCP connection and multiplexes numbered
 * channels on it. Connect sends a CNXN banner, answers AUTH tokens first with a signature and then
 * with the public key, and on the device's CNXN reply sizes the buffers, parses the device banner
 * and starts ReaderAsync. The reader decodes each header into the shared _p* fields and hands the
 * payload to the Channel slot named by arg1. Outgoing packets are framed into the shared _pT
 * buffer under syncPacket. Disconnect, under syncDisConnect, cancels reads, raises Closing, and
 * disposes every channel and the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using AndroidCtrl.Internal;

namespace AndroidCtrl.ADB.Sockets
{
    public sealed class ADBSocket : IDisposable
    {
        #region PRIVATE CONSTANTS

        /// <summary>
        /// The A_* values are the AUTH packet's arg0 types: token from the device, signature reply,
        /// public-key reply.
        /// </summary>
        private const uint A_TOK = 0x00000001;
        private const uint A_SIG = 0x00000002;
        private const uint A_RSA = 0x00000003;
        private const uint B_MASK = 0xFFFFFFFF;
        /// <summary>
        /// Size of the channel table; ids run 1 to C_MAX - 1 (2047), so slot 0 is never handed out.
        /// </summary>
        private const uint C_MAX = 0x00000800;
        /// <summary>
        /// When the device's CNXN reply carries this value in arg0, payload checksums are enforced
        /// and Version drops to V1.
        /// </summary>
        private const uint TLS_VER = 0x01000000;
        /// <summary>
        /// A header is six little-endian words: command, arg0, arg1, payload length, checksum,
        /// magic.
        /// </summary>
        private const int H_LEN = sizeof(Cmd) * 6;
        private const int T_LEN = sizeof(Cmd) * 5;
        private const int RSA_LEN = 2048;
        private const int RSA_MOD_LEN = RSA_LEN / 8;
        private const int RSA_WRD_LEN = RSA_MOD_LEN / 4;
        /// <summary>
        /// Word count, n0inv, modulus, R^2 and exponent: 4 + 4 + 256 * 2 + 4 = 524 bytes.
        /// </summary>
        private const int PUB_KEY_LEN = 4 + 4 + RSA_MOD_LEN * 2 + 4;

        #endregion PRIVATE CONSTANTS

        #region PRIVATE FIELDS

        /// <summary>
        /// Header buffer shared by ReadPacket and ReadPacketAsync; only one of them runs at a time,
        /// the first during the handshake and the second afterwards.
        /// </summary>
        private readonly byte[]           _pH = new byte[H_LEN];
        /// <summary>
        /// Indexed by local channel id; an entry is null when the id is free.
        /// </summary>
        private readonly Channel[]        _chs = new Channel[C_MAX];
        private readonly RSACryptoServiceProvider _rsaSP = new(RSA_LEN);
        private readonly object           syncChannels = new();
        private readonly object           syncClosing = new();
        private readonly object           syncDisConnect = new();
        private readonly object           syncPacket = new();

        private bool                _disposed;
        /// <summary>
        /// True whenever no session is live; Connected, both read loops and Disconnect all key off
        /// it.
        /// </summary>
        private bool                _exit = true;
        private bool                _open;
        /// <summary>
        /// True while payload checksums are not checked on receipt, and, once the session is open,
        /// not computed on send.
        /// </summary>
        private bool                _skipCrc;

        private CancellationTokenSource _cts;
        private Encoding            _iEnc = Helper.UTF8;
        private Encoding            _oEnc = Helper.UTF8;
        private IPEndPoint          _ipEndPoint;
        private Stream              _stream;
        private RSAPKCS1SignatureFormatter _rsaSF;
        private Task                _reader;
        private TcpClient           _soc;
        /// <summary>
        /// Next id GetChannel tries first.
        /// </summary>
        private uint                _cNID;
        private uint                _chunkSize = 1024 * 1024;
        private uint                _maxData = 1024 * 1024;
        private uint                _pCmd;
        private uint                _pArg0;
        private uint                _pArg1;
        private uint                _pCrc;
        private uint                _pLength;
        private uint                _pMagic;
        private byte[]              _pD;
        /// <summary>
        /// Outgoing frame buffer; Connect resizes it to the device's maximum packet size, which is
        /// why WritePacket serializes its use.
        /// </summary>
        private byte[]              _pT = new byte[1024 * 4];

        #endregion PRIVATE FIELDS

        public static IEnumerable<string> SupportedFeatures { get; } = new string[]
        {
            "abb_exec", "apex", "cmd", "fixed_push_mkdir", "fixed_push_symlink_timestamp",
            "sendrecv_v2", "sendrecv_v2_brotli", "shell_v2", "stat_v2"
        };

        #region DESTRUCTOR, CONSTRUCTORS & DISPOSER

        public ADBSocket(string address, int port) : this(new IPEndPoint(Helper.TryGetIPAddress(address), port)) { }
        public ADBSocket(IPAddress ipAddress, int port) : this(new IPEndPoint(ipAddress, port)) { }
        public ADBSocket(IPEndPoint ipEndPoint)
        {
            _ipEndPoint = ipEndPoint ?? throw ExFactory.ArgumentNull(nameof(ipEndPoint), typeof(IPEndPoint));
            ConfigRSA();
        }

        ~ADBSocket() => Dispose(false);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                Disconnect();
                lock(syncClosing) _closing = null;
                _disposed = true;
            }
            if(disposing)
            {
                _rsaSP?.Dispose();
            }
        }

        #endregion DESTRUCTOR, CONSTRUCTORS & DISPOSER

        public uint ChunkSize
        {
            get => _chunkSize;
            set
            {
                // A value is taken only while disconnected and only while the stored size is at
                // least 4096 bytes.
                if(!Connected && _chunkSize >= (1024 << 2)) _chunkSize = value;
            }
        }

        public bool Connected => (_soc?.Connected ?? false) && !_exit;
        public IDeviceInfo Device { get; private set; }

        public IEnumerable<string> Features
        {
            get;
            private set;
        }

        public Encoding InputEncoding
        {
            get => _iEnc;
            set { if(value != null) _iEnc = value; }
        }

        public IPEndPoint IPEndPoint
        {
            get => _ipEndPoint;
            set { if(!Connected) _ipEndPoint = value; }
        }

        public Encoding OutputEncoding
        {
            get => _oEnc;
            set { if(value != null) _oEnc = value; }
        }

        public ProtocolVersion Version { get; private set; } = ProtocolVersion.V2;

        #region CONNECTION

        /// <summary>
        /// Initiates a connection to the defined ADB endpoint.
        /// </summary>
        /// <returns>Returns true if successful.</returns>
        public bool Connect()
        {
            if(!Connected)
            {
                // The reader of the last connection must be gone, or its Disconnect ends this one;
                // it is awaited outside the lock, which that Disconnect takes.
                _reader?.ContinueWith(static t => { }).Wait();
                // A failed ReadPacket inside the handshake calls Disconnect on this same thread;
                // Monitor locks are re-entrant, so that does not block.
                lock(syncDisConnect)
                {
                    try
                    {
                        // The 15 s timeouts bound the handshake; ReceiveTimeout is cleared to
                        // infinite once the reader takes over.
                        _soc = new TcpClient(_ipEndPoint.AddressFamily)
                        {
                            NoDelay = true,
                            ReceiveTimeout = 15000,
                            SendTimeout = 15000
                        };
                        _soc.Connect(_ipEndPoint);
                    }
                    catch(SocketException e) when(e.SocketErrorCode == SocketError.HostNotFound || e.SocketErrorCode == SocketError.HostUnreachable)
                    {
                        _soc.Dispose();
                        return false;
                    }

                    if(_soc.Connected)
                    {
                        _cNID = 1;
                        _cts = new CancellationTokenSource();
                        _exit = false;
                        // During the handshake incoming checksums are not checked, while
                        // BuildPacket still computes them because _open is false.
                        _skipCrc = true;
                        _stream = _soc.GetStream();
                        Version = ProtocolVersion.V2;
                        // Caps incoming payloads during the handshake to the configured chunk
                        // size; ReadPacket drops the session above it.
                        _maxData = _chunkSize;
                        ReadOnlySpan<byte> bytes = InputEncoding.GetBytes($"host:{System.Reflection.Assembly.GetExecutingAssembly().GetName().Name}-v.{System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}:features={string.Join(',', SupportedFeatures)}\0");
                        // WritePacket reports the payload bytes sent, so a banner longer than
                        // ChunkSize is truncated, fails this comparison and aborts the connect.
                        if(WritePacket(Cmd.CNXN, (uint)Version, _chunkSize, bytes) == bytes.Length)
                        {
                            bool rsaSend = false;
                            // The first token is answered with a signature; if the device sends
                            // another, it has rejected it, so each later token gets the public key
                            // so that the device can accept it.
                            while(Connected && ReadPacket())
                            {
                                if(_pCmd == (uint)Cmd.AUTH && _pArg0 == A_TOK && _pLength == T_LEN)
                                {
                                    if(rsaSend)
                                    {
                                        bytes = InputEncoding.GetBytes($"{Convert.ToBase64String(GetPublicKey())} {Environment.UserName}@{Environment.MachineName}\0");
                                        WritePacket(Cmd.AUTH, A_RSA, 0, bytes);
                                    }
                                    else
                                    {
                                        // The device's token is passed as the hash value to the
                                        // SHA1 PKCS#1 formatter, so it is signed as is.
                                        bytes = _rsaSF.CreateSignature(_pD);
                                        WritePacket(Cmd.AUTH, A_SIG, 0, bytes);
                                        rsaSend = true;
                                    }
                                }
                                else
                                {
                                    if(_pCmd == (uint)Cmd.CLSE)
                                        break;
                                    else if(_pCmd == (uint)Cmd.CNXN)
                                    {
                                        if(_pArg0 == TLS_VER)
                                        {
                                            _skipCrc = false;
                                            Version = ProtocolVersion.V1;
                                        }
                                        _open = true;
                                        // The device's arg1 is its maximum packet size; the chunk
                                        // size is that minus H_LEN so a full header plus chunk
                                        // fits _pT. Example: arg1 4096 gives a chunk of 4096 -
                                        // H_LEN.
                                        _pT = new byte[_pArg1];
                                        _soc.ReceiveTimeout = 0;
                                        _chunkSize = _pArg1 - H_LEN;
                                        // Socket buffers are raised only when the device allows
                                        // packets above 16384 bytes.
                                        if(_pArg1 > 1024 << 4)
                                        {
                                            _soc.ReceiveBufferSize = (int)_pArg1;
                                            _soc.SendBufferSize = (int)_pArg1;
                                        }
                                        Device = ParseDeviceInfo(_pD.AsSpan());
                                        _reader = ReaderAsync();
                                        return true;
                                    }
                                    else if(_pCmd == (uint)Cmd.STLS)
                                        break;
                                }
                            }
                        }

                        // Any handshake failure ends here; _exit is set first so Connected turns
                        // false and a later Disconnect does nothing.
                        _exit = true;
                        _soc.Close();
                        _stream.Dispose();
                        _soc.Dispose();
                        _cts.Dispose();
                    }
                }
            }
            return false;
        }

        public void Disconnect()
        {
            // Runs once per session; the reader, a failed write and Dispose can all reach it.
            if(!_exit)
            {
                lock(syncDisConnect)
                {
                    // Cancelling first makes the reader's pending ReadAtLeastAsync or ReadAsync
                    // end. It also marks the shutdown so that a failing CLSE write below does not
                    // call Disconnect again.
                    _cts.Cancel();
                    // Handlers run before the CLSE packet is sent and the socket is closed.
                    lock(syncClosing) _closing?.Invoke(null, EventArgs.Empty);
                    if(Connected)
                    {
                        // CLSE with arg0 = 0 and arg1 = 0 closes the whole session; it is sent
                        // only once the handshake finished.
                        if(_open) WritePacket(Cmd.CLSE, 0, 0);
                        _soc.Close();
                    }
                    // Set before channels are disposed, so Connected is already false for them.
                    _exit = true;
                    Span<Channel> chs = _chs;
                    for(int i = 0; i < chs.Length; ++i)
                    {
                        chs[i]?.Dispose();
                        chs[i] = null;
                    }
                    _open = false;
                    Device = null;
                    _stream.Dispose();
                    _soc.Dispose();
                    _cts.Dispose();
                }
            }
        }

        #endregion CONNECTION

        public IChannel GetChannel(int timeout = Timeout.Infinite)
        {
            if(Connected)
            {
                lock(syncChannels)
                {
                    // Round-robin search starting at _cNID over ids 1 to C_MAX - 1. Example with
                    // _cNID = 2047: n = 0 gives i = 2046 % 2047 + 1 = 2047, n = 1 wraps to i = 1.
                    // Returns null when not connected and throws when every slot is taken.
                    if(_cNID > (C_MAX - 1)) _cNID = 1;
                    for(uint n = 0; n < C_MAX - 1; ++n)
                    {
                        uint i = (_cNID - 1 + n) % (C_MAX - 1) + 1;
                        if(_chs[i] is null)
                        {
                            _cNID = i + 1;
                            return _chs[i] = new Channel(this, i, timeout);
                        }
                    }

                    throw ExFactory.InvalidOperation(FormattableString.Invariant($"It's not possible to create another {typeof(Channel)}. There're already {C_MAX} assigned. Close one or more to assign a new one."));
                }
            }
            return null;
        }

        private event EventHandler _closing;
        public event EventHandler Closing { add { lock(syncClosing) _closing += value; } remove { if(_closing != null) _closing -= value; } }

        /// <summary>
        /// Loads the private key from ADB.PATH_RSA if it exists; otherwise exports the provider's
        /// freshly created key pair with private parts and saves it there. Both paths parse with
        /// XmlResolver null so no external entities are resolved.
        /// </summary>
        private void ConfigRSA()
        {
            XmlDocument xml = new() { XmlResolver = null };
            if(File.Exists(ADB.PATH_RSA))
            {
                using StreamReader sr = File.OpenText(ADB.PATH_RSA);
                using StringReader sReader = new(sr.ReadToEnd());
                using XmlReader reader = XmlReader.Create(sReader, new XmlReaderSettings { XmlResolver = null });
                xml.Load(reader);
                _rsaSP.FromXmlString(xml.InnerXml);
            }
            else
            {
                using StringReader sReader = new(_rsaSP.ToXmlString(true));
                using XmlReader reader = XmlReader.Create(sReader, new XmlReaderSettings { XmlResolver = null });
                xml.Load(reader);
                xml.Save(ADB.PATH_RSA);
            }
            _rsaSF = new(_rsaSP);
            _rsaSF.SetHashAlgorithm(nameof(SHA1));
        }

        /// <summary>
        /// Builds the binary public key the device expects: modulus word count, n0inv = -(n^-1) mod
        /// 2^32, modulus little-endian, R^2 mod n with R = 2^2048, and the exponent. The result is
        /// base64-encoded in Connect.
        /// </summary>
        private byte[] GetPublicKey()
        {
            if(_rsaSP is null) throw ExFactory.NullReference($"The {typeof(RSACryptoServiceProvider)} hasn't been created!");
            var rsa = _rsaSP.ExportParameters(false);
            if(rsa.Modulus.Length != RSA_MOD_LEN) throw ExFactory.Format(FormattableString.Invariant($"The RSA modulus MUST be {RSA_MOD_LEN} bytes long."));
            // ExportParameters gives the modulus big-endian; reversing it makes it little-endian
            // for BigInteger. The extra zero byte keeps the top bit from being read as a sign.
            var b = new byte[RSA_MOD_LEN + 1]; b.SetBytes(0, rsa.Modulus.Reverse().ToArray());
            var e = new BigInteger(rsa.Exponent.Reverse().ToArray());
            var q = new BigInteger(b);
            var v = BigInteger.One << 32;
            var r = BigInteger.ModPow(BigInteger.One << RSA_LEN, 2, q);
            var n = ModInverse(BigInteger.Remainder(q, v), v);
            byte[] pubKey = new byte[PUB_KEY_LEN];
            pubKey.SetInt32LE(0, RSA_WRD_LEN);
            // B_MASK - x + 1 equals 2^32 - x, the negated inverse mod 2^32. Example: x = 3 stores
            // 0xFFFFFFFD.
            pubKey.SetUInt32LE(sizeof(int), (B_MASK - (uint)((n) & B_MASK)) + 1);
            // Fields are written q, then r, then the exponent. If ToByteArray appends a zero sign
            // byte, that byte lands in the next field's first position and the next write covers
            // it.
            pubKey.SetBytes(8, q.ToByteArray());
            pubKey.SetBytes(8 + RSA_MOD_LEN, r.ToByteArray());
            pubKey.SetUInt32LE((int)(8 + (uint)(RSA_MOD_LEN * 2)), (uint)(e & B_MASK));
            return pubKey;
        }

        /// <summary>
        /// Extended Euclid keeping only the coefficient of a. Example: a = 3, n = 7. The first pass
        /// gives v = 1, d = -2; the second gives v = -2. The result is -2 % 7 = -2, lifted to 5,
        /// and 3 * 5 = 15 ≡ 1 mod 7.
        /// </summary>
        private static BigInteger ModInverse(BigInteger a, BigInteger n)
        {
            BigInteger i = n;
            BigInteger v = 0;
            BigInteger d = 1;

            while(a > 0)
            {
                BigInteger t = i / a;
                BigInteger x = a;
                a = i % x;
                i = x;
                x = d;
                d = v - (t * x);
                v = x;
            }

            BigInteger result = v % n;

            if(result < 0) result = (result + n) % n;

            return result;
        }

        /// <summary>
        /// Reads a banner of the form state:serial:key=value;... into the device info. Example:
        /// device::ro.product.name=foo;features=shell_v2,cmd gives state device, name foo and
        /// features shell_v2 and cmd. Features keeps its earlier value when no features key is
        /// present.
        /// </summary>
        private IDeviceInfo ParseDeviceInfo(ReadOnlySpan<byte> bytes)
        {
            var splitted = _oEnc.GetString(bytes).Split(':');
            var args = new string[] { null, null, null, null, null, string.Empty };

            if(bytes.Length >= 3)
            {
                // A set endpoint replaces the banner's serial field with address:port.
                args[0] = _ipEndPoint != null ? FormattableString.Invariant($"{_ipEndPoint.Address}:{_ipEndPoint.Port}") : splitted[1];
                args[1] = splitted[0];

                var infos = splitted[2].Split(';', StringSplitOptions.RemoveEmptyEntries);
                for(int i = 0; i < infos.Length; ++i)
                {
                    int ix = infos[i].IndexOf('=', StringComparison.Ordinal);
                    if(ix > 0 && ix < infos[i].Length)
                    {
                        var info = infos[i][..ix].Trim();

                        switch(info)
                        {
                            case "ro.product.name":
                                args[2] = infos[i][(ix + 1)..];
                                break;

                            case "ro.product.model":
                                args[3] = infos[i][(ix + 1)..];
                                break;

                            case "ro.product.device":
                                args[4] = infos[i][(ix + 1)..];
                                break;

                            case "features":
                                Features = infos[i][(ix + 1)..].Split(',');
                                break;
                        }
                    }
                }
            }

            // Enum.TryParse ignores case; an unrecognised state becomes DeviceState.Unknown.
            return _ipEndPoint is null ?
                new DeviceInfo(DeviceMode.ADBSocket, args[0], Enum.TryParse(args[1], true, out DeviceState r) ? r : DeviceState.Unknown, args[2], args[3], args[4], -1) :
                new DeviceInfo(DeviceMode.ADBSocket, args[0], Enum.TryParse(args[1], true, out DeviceState s) ? s : DeviceState.Unknown, args[2], args[3], args[4], -1, ip: _ipEndPoint.Address, port: _ipEndPoint.Port);
        }

        /// <summary>
        /// Runs for the life of the session. A CLSE with both arguments zero closes everything; any
        /// other packet goes to the channel whose local id is in arg1, passing the remote id from
        /// arg0. Cancellation from Disconnect escapes ReadPacketAsync as OperationCanceledException
        /// and ends this task; Connect waits on it through a continuation that ignores the outcome.
        /// </summary>
        private async Task ReaderAsync()
        {
            while(await ReadPacketAsync().ConfigureAwait(false))
            {
                if(_pCmd == (uint)Cmd.CLSE && _pArg0 == 0 && _pArg1 == 0)
                {
                    Disconnect();
                    break;
                }
                else if(_pArg1 > 0 && _pArg1 < C_MAX)
                {
                    // The lock keeps RemoveChannel from clearing the slot during delivery. _pD is
                    // reallocated for every packet, so the channel may keep the array.
                    lock(syncChannels) _chs[_pArg1]?.Received(_pArg0, _pCmd, _pD);
                }

                if(_exit) break;
            }
        }

        private bool ReadPacket()
        {
            try
            {
                // With throwOnEndOfStream false a closed stream returns fewer bytes, which drops
                // to Disconnect below.
                if(_stream.ReadAtLeast(_pH, H_LEN, false) == H_LEN)
                {
                    int r;
                    uint crc = 0;
                    uint read = 0;

                    _pCmd = _pH.GetUInt32LE(0);
                    _pArg0 = _pH.GetUInt32LE(sizeof(Cmd));
                    _pArg1 = _pH.GetUInt32LE(sizeof(Cmd) * 2);
                    _pLength = _pH.GetUInt32LE(sizeof(Cmd) * 3);
                    _pCrc = _pH.GetUInt32LE(sizeof(Cmd) * 4);
                    _pMagic = _pH.GetUInt32LE(sizeof(Cmd) * 5);
                    // Length is rejected before the payload buffer is allocated.
                    if(_pLength > _maxData)
                    {
                        Disconnect();
                        return false;
                    }
                    _pD = new byte[_pLength];

                    if(_pLength > 0)
                    {
                        while(!_exit && read < _pLength && (r = _stream.Read(_pD, (int)read, (int)(_pLength - read))) > 0) read += (uint)r;

                        // The checksum is the byte sum mod 2^32. Example: ten bytes of 0x01 give
                        // 10.
                        if(!_skipCrc)
                            for(int i = 0; i < _pLength; ++i)
                                crc = (crc + _pD[i]) & B_MASK;
                    }

                    // The magic must be the command with every bit flipped, so command 1 needs
                    // magic 0xFFFFFFFE; a short payload or checksum mismatch also ends the
                    // session.
                    if(read != _pLength || _pMagic != (_pCmd ^ B_MASK) || (!_skipCrc && _pCrc != crc))
                    {
                        Disconnect();
                        return false;
                    }
                    return !_exit;
                }
            }
            catch(IOException) { } catch(ObjectDisposedException) { }

            Disconnect();
            return false;
        }

        private async Task<bool> ReadPacketAsync()
        {
            try
            {
                if(await _stream.ReadAtLeastAsync(_pH, H_LEN, false, _cts.Token).ConfigureAwait(false) == H_LEN)
                {
                    int r;
                    uint read = 0;
                    uint crc = 0;

                    _pCmd = _pH.GetUInt32LE(0);
                    _pArg0 = _pH.GetUInt32LE(sizeof(uint));
                    _pArg1 = _pH.GetUInt32LE(sizeof(uint) * 2);
                    _pLength = _pH.GetUInt32LE(sizeof(uint) * 3);
                    _pCrc = _pH.GetUInt32LE(sizeof(uint) * 4);
                    _pMagic = _pH.GetUInt32LE(sizeof(uint) * 5);
                    if(_pLength > _maxData)
                    {
                        Disconnect();
                        return false;
                    }
                    _pD = new byte[_pLength];
                    if(_pLength > 0)
                    {
                        while(!_exit && read < _pLength
                            && (r = await _stream.ReadAsync(_pD, (int)read, (int)(_pLength - read), _cts.Token).ConfigureAwait(false)) > 0)
                        {
                            read += (uint)r;
                        }

                        if(!_skipCrc) for(var i = 0; i < _pLength; ++i) crc = (crc + _pD[i]) & B_MASK;
                    }

                    if(read != _pLength || _pMagic != (_pCmd ^ B_MASK) || (!_skipCrc && _pCrc != crc))
                    {
                        Disconnect();
                        return false;
                    }
                    return !_exit;
                }
            }
            catch(IOException) { } catch(ObjectDisposedException) { }

            Disconnect();
            return false;
        }

        /// <summary>
        /// Frames and sends one packet, returning the payload bytes sent or -1 when not connected,
        /// for Cmd.None or on a write failure.
        /// </summary>
        private int WritePacket(Cmd cmd, uint arg1, uint arg2, ReadOnlySpan<byte> buffer = default)
        {
            if(Connected && cmd != Cmd.None)
            {
                lock(syncPacket)
        {
                    int x = BuildPacket(_pT, cmd, arg1, arg2, buffer);
                    // A failure during Disconnect's own CLSE write finds cancellation already
                    // requested, so Disconnect is not re-entered.
                    try { _stream.Write(_pT.AsSpan(0, x)); } catch(Exception e) when(e is ObjectDisposedException or IOException) { if(!_cts.IsCancellationRequested) Disconnect(); return -1; }
                    return x - H_LEN;
                }
            }
            return -1;
        }

        #region INTERNAL METHODS

        /// <summary>
        /// The payload is cut to ChunkSize, and packet needs room for H_LEN plus that length. A
        /// checksum is computed unless the session is open with checks skipped, so handshake
        /// packets and V1 packets always carry one.
        /// </summary>
        internal int BuildPacket(Span<byte> packet, Cmd cmd, uint arg1, uint arg2, ReadOnlySpan<byte> buffer = default)
        {
            uint crc = 0;
            var len = buffer.Length > ChunkSize ? (int)ChunkSize : buffer.Length;
            if(len > 0)
            {
                if(_open && _skipCrc) buffer[..len].CopyTo(packet[H_LEN..(H_LEN + len)]); else
                for(int i = 0; i < len; ++i)
                {
                    crc = (crc + buffer[i]) & B_MASK;
                    packet[H_LEN + i] = buffer[i];
                }
            }
            packet.SetUInt32LE(0, (uint)cmd);
            packet.SetUInt32LE(sizeof(Cmd), arg1);
            packet.SetUInt32LE(sizeof(Cmd) * 2, arg2);
            packet.SetUInt32LE(sizeof(Cmd) * 3, (uint)len);
            packet.SetUInt32LE(sizeof(Cmd) * 4, crc);
            packet.SetUInt32LE(sizeof(Cmd) * 5, (uint)cmd ^ B_MASK);
            return H_LEN + len;
        }

        /// <summary>
        /// Ids outside 1 to C_MAX - 1 are ignored.
        /// </summary>
        internal void RemoveChannel(uint id)
        {
            if(id > 0 && id < C_MAX)
            {
                lock(syncChannels) _chs[id] = null;
            }
        }

        /// <summary>
        /// Sends bytes as given, without framing or the syncPacket lock. An empty buffer throws;
        /// when not connected nothing is written and no error is raised.
        /// </summary>
        internal void Write(ReadOnlySpan<byte> buffer)
        {
            if(buffer.IsEmpty) throw ExFactory.ArgumentNullOrEmpty($"{nameof(buffer)}", typeof(ReadOnlySpan<byte>));
            if(Connected)
            {
                try { _stream.Write(buffer); } catch(Exception e) when(e is ObjectDisposedException or IOException) { if(!_cts.IsCancellationRequested) Disconnect(); }
            }
        }

        /// <summary>
        /// Same rules as Write; a cancelled token surfaces from WriteAsync to the caller.
        /// </summary>
        internal async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            if(buffer.IsEmpty) throw ExFactory.ArgumentNullOrEmpty($"{nameof(buffer)}", typeof(ReadOnlyMemory<byte>));
            if(Connected)
            {
                try { await _stream.WriteAsync(buffer, cancellationToken).ConfigureAwait(false); } catch(Exception e) when(e is ObjectDisposedException or IOException) { if(!_cts.IsCancellationRequested) Disconnect(); }
            }
        }

#endregion
    }
}
