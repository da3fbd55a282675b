/*
 * Holds one TCP connection to the bridge server, performs the request handshake and then exposes
 * the raw stream for reads and writes. Open connects, writes length-prefixed requests through the
 * WriteHexChunk extensions and checks each four-byte status reply. In Tunnel mode it first binds
 * the connection to the device and then sends the service request. An optional one-shot timer
 * closes the connection a fixed time after connecting, whatever is in progress. Close raises the
 * channel's own Closing event once, and disposal unsubscribes from the owning client's Closing
 * event, which otherwise disposes this channel when the device goes offline.
 */
using AndroidCtrl.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Binary;

/// <summary>Represent a connection via a socket to an <b>adb</b> device.</summary>
public sealed class Channel : IChannel
{
    /// <param name="adb">Instance of <see cref="ADBClient" />.</param>
    /// <param name="timeout">Timeout in milliseconds to close the channel.</param>
    internal Channel(ADBClient adb, int timeout)
    {
        _adb = adb;
        // The socket takes the address family of the server address, so an IPv6 server address
        // gets an IPv6 socket. A receive timeout of 0 leaves reads blocking without limit, so
        // only the close timer bounds them; TcpClient hands -1 on to the socket, which Linux refuses.
        _soc = new(ADB.ServerIP.AddressFamily) { ReceiveTimeout = 0 };
        // 0 becomes -1, meaning no close timer. Any value that is not positive disables the timer,
        // since it is created only for _timeout > 0.
        _timeout = timeout == 0 ? -1 : timeout;
        if (_adb is not null)
        {
            // When the client goes offline it raises Closing, and this channel disposes itself
            // through SocClosing.
            _adb.Closing += SocClosing;
        }
    }

    #region Dispose
    /// <inheritdoc/>
    ~Channel()
    {
        // On the finalizer path the channel closes and unsubscribes, but leaves the managed
        // objects alone.
        Dispose(false);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    private bool _disposed;
    private void Dispose(bool disposing)
    {
        // Only the first call closes the connection and unsubscribes from the client; later calls
        // skip this part.
        if (!_disposed)
        {
            Close();
            if (_adb is not null)
            {
                _adb.Closing -= SocClosing;
            }

            _disposed = true;
        }

        // Managed members are disposed only on an explicit Dispose, not from the finalizer.
        if (!disposing) { return; }

        _soc?.Dispose();
        _timer?.Dispose();
        _stream?.Dispose();
        _timer = null;
        _soc = null;
        _adb = null;
    }
    #endregion

    #region Properties
    /// <summary>Gets a value indicating whether data is available on the <see cref="Channel" />. <b>true</b> if data is available on the <see cref="Channel" />; otherwise, <b>false</b>.</summary>
    public bool DataAvailable => _stream?.DataAvailable ?? false;

    /// <summary>Gets the device identifier.</summary>
    public string DeviceID => _adb?.ID;

    /// <summary>Gets a list of supported features of this device.</summary>
    public IEnumerable<string> Features => _adb?.Features ?? Enumerable.Empty<string>();

    /// <summary>Gets the protocol identifier.</summary>
    public uint ID => 0;

    /// <summary>Gets a value indicating whether the <see cref="Channel" /> is connected to an <b>adb</b> device.</summary>
    /// <value><b>true</b> if connected; otherwise, <b>false</b>.</value>
    public bool IsConnected => _soc?.Connected ?? false;

    /// <summary>Gets the type of encoding for standard input.</summary>
    /// <value>Returns the encoding for standard input.</value>
    public Encoding InputEncoding { get; } = Helper.UTF8;

    /// <summary>Gets the type of encoding for standard output.</summary>
    /// <value>Returns the encoding for standard output.</value>
    public Encoding OutputEncoding { get; } = Helper.UTF8;
    #endregion

    #region Methods

    /// <summary>Close the channel.</summary>
    public void Close()
    {
        // Acts only while the socket is connected, so calls after the first do nothing. It is
        // called from Dispose and from the timer's thread-pool callback.
        if (IsConnected)
        {
            lock (syncClosing)
            {
                // Handlers run and are then cleared under the same lock that guards subscription,
                // so each one registered before the close is notified at most once.
                _closing?.Invoke(this, EventArgs.Empty);
                _closing = null;
            }

            _soc?.Close();
            _stream?.Close();
        }
    }

    /// <summary>Opens the channel as tunnel.</summary>
    /// <param name="args">The arguments.</param>
    /// <returns>Returns <b>true</b> if the connection is established, otherwise, <b>false</b>.</returns>
    public bool Open(params string[] args)
        => Open(ChannelMode.Tunnel, args);

    /// <summary>Opens the channel according to the mode.</summary>
    /// <param name="mode">The <see cref="ChannelMode" />.</param>
    /// <param name="args">The arguments that are used only for <see cref="ChannelMode.Host" /> or <see cref="ChannelMode.HostSerial" />.</param>
    /// <returns>Returns <b>true</b> if the connection is established, otherwise, <b>false</b>.</returns>
    public bool Open(ChannelMode mode, params string[] args)
    {
        // At least one argument is required in every mode.
        if (args is null || args.Length < 1)
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(args), typeof(string));
        }

        if (_disposed)
        {
            throw ExFactory.ObjectDisposed($"The {typeof(Channel)} has already been disposed.");
        }

        // Returns false without touching the socket when the server is stopped, the channel is
        // already connected, or it has been disposed (which nulls _soc).
        if (!ADB.IsStarted || IsConnected || _soc is null)
        {
            return false;
        }

        // Connect is outside the try below, so a refused connection reaches the caller as a
        // SocketException.
        _soc.Connect(ADB.ServerIP, ADB.ServerPort);
        if (!_soc.Connected)
        {
            return false;
        }

        _stream = _soc.GetStream();
        // The timer fires once, _timeout ms after connecting, and closes the channel whether or
        // not the handshake or a later transfer has finished; activity does not restart it. With
        // Version's 5000, the channel is closed 5 seconds after connecting.
        if (_timeout > 0)
        {
            _timer = new(a =>
            {
                Close();
            }, null, _timeout, Timeout.Infinite);
        }

        // The status reply must arrive as four bytes in one Read; a short read counts as refusal.
        Span<byte> buffer = new byte[4];
        try
        {
            switch (mode)
            {
                case ChannelMode.Host:
                    // The request goes out as one length-prefixed chunk. The reply's four bytes
                    // are read as a little-endian unsigned integer and compared with OKAY.
                    this.WriteHexChunk($"host:{BuildCmd(args)}");
                    return Read(buffer) is 4 && buffer.GetUInt32LE(0) == OKAY;
                case ChannelMode.HostSerial:
                    // Targets one device by its serial without switching the connection to it.
                    // DeviceID is null for a channel made without a client.
                    this.WriteHexChunk($"host-serial:{DeviceID}:{BuildCmd(args)}");
                    return Read(buffer) is 4 && buffer.GetUInt32LE(0) == OKAY;
                case ChannelMode.Tunnel:
                    // Tunnel mode makes two requests on the same connection. First the connection
                    // is bound to the device, and only after that is accepted is the service
                    // command from args sent. If BuildCmd returns an empty string, the second
                    // WriteHexChunk throws.
                    this.WriteHexChunk($"host:transport:{DeviceID}");
                    if (Read(buffer) is 4 && buffer.GetUInt32LE(0) == OKAY)
                    {
                        this.WriteHexChunk(BuildCmd(args));
                        return Read(buffer) is 4 && buffer.GetUInt32LE(0) == OKAY;
                    }
                    break;
            }
        }
        catch (SocketException soc)
        {
            // Reset and aborted connections become a false return; any other socket error
            // propagates.
            if (soc.SocketErrorCode
                is not SocketError.ConnectionReset
                and not SocketError.ConnectionAborted)
            {
                throw;
            }
        }

        // Reached only when the tunnel's transport request is refused or the connection was reset
        // or aborted. The stream and timer are released and cleared.
        _stream.Dispose();
        _timer?.Dispose();
        _stream = null;
        _timer = null;
        return false;
    }

    /// <summary>Opens the channel as tunnel as an asynchronous operation.</summary>
    /// <param name="args">The arguments.</param>
    /// <returns>Returns <b>true</b> if the connection is established, otherwise, <b>false</b>.</returns>
    public Task<bool> OpenAsync(params string[] args)
        => OpenAsync(ChannelMode.Tunnel, args);

    /// <summary>Opens the channel according to the mode as an asynchronous operation.</summary>
    /// <param name="mode">The <see cref="ChannelMode" />.</param>
    /// <param name="args">The arguments that are used only for <see cref="ChannelMode.Host" /> or <see cref="ChannelMode.HostSerial" />.</param>
    /// <returns>Returns <b>true</b> if the connection is established, otherwise, <b>false</b>.</returns>
    public async Task<bool> OpenAsync(ChannelMode mode, params string[] args)
    {
        // Follows Open step for step, but has no try/catch, so reset or aborted connections
        // surface as exceptions instead of false.
        if (args is null || args.Length < 1)
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(args), typeof(string));
        }

        if (_disposed)
        {
            throw ExFactory.ObjectDisposed($"The {typeof(Channel)} has already been disposed.");
        }

        if (!ADB.IsStarted || IsConnected || _soc is null)
        {
            return false;
        }

        // A refused connection surfaces here as an exception, as in Open.
        await _soc.ConnectAsync(ADB.ServerIP, ADB.ServerPort).ConfigureAwait(false);
        if (!_soc.Connected)
        {
            return false;
        }

        _stream = _soc.GetStream();
        if (_timeout > 0)
        {
            _timer = new(a =>
            {
                Close();
            }, null, _timeout, Timeout.Infinite);
        }

        Memory<byte> buffer = new byte[4];
        switch (mode)
        {
            case ChannelMode.Host:
                await this.WriteHexChunkAsync($"host:{BuildCmd(args)}").ConfigureAwait(false);
                return await ReadAsync(buffer).ConfigureAwait(false) is 4 && buffer.Span.GetUInt32LE(0) == OKAY;
            case ChannelMode.HostSerial:
                await this.WriteHexChunkAsync($"host-serial:{DeviceID}:{BuildCmd(args)}").ConfigureAwait(false);
                return await ReadAsync(buffer).ConfigureAwait(false) is 4 && buffer.Span.GetUInt32LE(0) == OKAY;
            case ChannelMode.Tunnel:
                await this.WriteHexChunkAsync($"host:transport:{DeviceID}").ConfigureAwait(false);
                if (await ReadAsync(buffer).ConfigureAwait(false) is 4 && buffer.Span.GetUInt32LE(0) == OKAY)
                {
                    await this.WriteHexChunkAsync(BuildCmd(args)).ConfigureAwait(false);
                    return await ReadAsync(buffer).ConfigureAwait(false) is 4 && buffer.Span.GetUInt32LE(0) == OKAY;
                }
                break;
        }

        // Reached only when the tunnel's transport request is refused.
        await _stream.DisposeAsync().ConfigureAwait(false);
        if (_timer is not null)
        {
            await _timer.DisposeAsync().ConfigureAwait(false);
        }

        _stream = null;
        _timer = null;
        return false;
    }

    /// <summary>Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.</summary>
    /// <param name="buffer">When this method returns, contains the specified byte array with the values between <paramref name="offset" /> and (<paramref name="offset" /> + <paramref name="count" />-1) replaced by the bytes read from the current source.</param>
    /// <returns>Returns the total number of bytes written into the buffer. This can be less than the number of bytes requested if that number of bytes are not currently available, or zero if the end of the stream is reached.</returns>
    public int Read(Span<byte> buffer) =>
         _stream.Read(buffer);

    /// <summary>Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.</summary>
    /// <param name="buffer">When this method returns, contains the specified byte array with the values between <paramref name="offset" /> and (<paramref name="offset" /> + <paramref name="count" />-1) replaced by the bytes read from the current source.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin storing the data read from the current stream.</param>
    /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
    /// <returns>
    ///   Returns the total number of bytes written into the buffer. This can be less than the number of bytes requested if that number of bytes are not currently available, or zero if the end of the stream is reached.</returns>
    public int Read(byte[] buffer, int offset, int count)
    {
        if (buffer is null)
        {
            throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));
        }

        // offset may equal buffer.Length, which together with count 0 is an empty read.
        if (offset < 0 || offset > buffer.Length)
        {
            throw ExFactory.IndexOutOfRange(nameof(offset));
        }

        // Written as buffer.Length - offset so the check cannot overflow the way offset + count
        // could.
        if (count < 0 || count > buffer.Length - offset)
        {
            throw ExFactory.IndexOutOfRange(nameof(count));
        }

        // Requires a successful Open, since only Open sets the stream. It returns however many
        // bytes arrive, which may be fewer than count; callers needing exact lengths loop, as
        // ReadText does.
        return _stream.Read(buffer.AsSpan(offset, count));
    }

    /// <summary>Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read. This method does not block the calling thread.</summary>
    /// <param name="buffer">A region of memory. When this method returns, contains the specified byte array with the values between offset and (offset + count -1) replaced by the bytes read from the current source.</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A task that represents the asynchronous read operation. This read operation does not block the calling thread. The value of the TResult parameter contains the total number of bytes read into the buffer. The result value can be less than the number of bytes requested if the number of bytes currently available is less than the requested number, or it can be 0 (zero) if the end of the stream has been reached.</returns>
    public ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) =>
         _stream.ReadAsync(buffer, cancellationToken);

    /// <summary>Reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read. This method does not block the calling thread.</summary>
    /// <param name="buffer">When this method returns, contains the specified byte array with the values between offset and (offset + count -1) replaced by the bytes read from the current source.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> at which to begin storing the data read from the current stream.</param>
    /// <param name="count">The maximum number of bytes to read.</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>A task that represents the asynchronous read operation. This read operation does not block the calling thread. The value of the TResult parameter contains the total number of bytes read into the buffer. The result value can be less than the number of bytes requested if the number of bytes currently available is less than the requested number, or it can be 0 (zero) if the end of the stream has been reached.</returns>
    public async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
    {
        if (buffer is null)
        {
            throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));
        }

        if (offset < 0 || offset > buffer.Length)
        {
            throw ExFactory.IndexOutOfRange(nameof(offset));
        }

        if (count < 0 || count > buffer.Length - offset)
        {
            throw ExFactory.IndexOutOfRange(nameof(count));
        }

        // Same bounds rules and short-read behaviour as the synchronous Read.
        return await _stream.ReadAsync(buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.</summary>
    /// <param name="buffer">The byte array from which to copy <paramref name="count" /> bytes to the current stream.</param>
    public void Write(ReadOnlySpan<byte> buffer) =>
        _stream.Write(buffer);

    /// <summary>Writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.</summary>
    /// <param name="buffer">The buffer to write data from.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> from which to begin copying bytes to the stream.</param>
    /// <param name="count">The maximum number of bytes to write.</param>
    public void Write(byte[] buffer, int offset, int count)
    {
        if (buffer is null)
        {
            throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));
        }

        if (offset < 0 || offset > buffer.Length)
        {
            throw ExFactory.IndexOutOfRange(nameof(offset));
        }

        if (count < 0 || count > buffer.Length - offset)
        {
            throw ExFactory.IndexOutOfRange(nameof(count));
        }

        // Requires a successful Open, since the stream is set only there.
        _stream.Write(buffer.AsSpan(offset, count));
    }

    /// <summary>Asynchronously writes a sequence of bytes to the current stream, advances the current position within this stream by the number of bytes written, and monitors cancellation requests.</summary>
    /// <param name="buffer">The byte array from which to copy <paramref name="count" /> bytes to the current stream.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
    public ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default) =>
        _stream.WriteAsync(buffer, cancellationToken);

    /// <summary>Asynchronously writes a sequence of bytes to the current stream, advances the current position within this stream by the number of bytes written, and monitors cancellation requests.</summary>
    /// <param name="buffer">The byte array from which to copy <paramref name="count" /> bytes to the current stream.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> from which to begin copying bytes to the stream.</param>
    /// <param name="count">The maximum number of bytes to write.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
    public async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
    {
        if (buffer is null)
        {
            throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));
        }

        if (offset < 0 || offset > buffer.Length)
        {
            throw ExFactory.IndexOutOfRange(nameof(offset));
        }

        if (count < 0 || count > buffer.Length - offset)
        {
            throw ExFactory.IndexOutOfRange(nameof(count));
        }

        // Same bounds rules and Open requirement as the synchronous Write.
        await _stream.WriteAsync(buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
    }
    #endregion

    #region Privates
    /// <summary>
    /// The expected status word: the first four bytes of every reply, read little-endian, are
    /// compared with it.
    /// </summary>
    private const uint OKAY = 0x59414B4F;

    private static string BuildCmd(params string[] args)
    {
        // Null or empty pieces are dropped first, so ["shell:ls", "", "-l"] becomes "shell:ls -l".
        // If none remain, the result is an empty string.
        args = args?.WhereNotNullOrEmpty().ToArray() ?? Array.Empty<string>();
        if (args is null || args.Length < 1)
        {
            return string.Empty;
        }

        // Arguments of commands starting with abb: or abb_exec: are joined with NUL characters
        // instead of spaces.
        if (args[0].StartsWith("abb:") || args[0].StartsWith("abb_exec:"))
        {
            return string.Join("\0", args);
        }

        if (args[0].StartsWith("exec:"))
        {
            // Every argument after the service and its command is wrapped in single quotes, and a
            // quote inside becomes '\'', so it's becomes 'it'\''s'.
            args = args.Take(1).Concat(args.Skip(1).Select(s => "'" + s.Replace("'", @"'\''") + "'")).ToArray();
        }

        return string.Join(" ", args);
    }

    /// <summary>
    /// Handler for the owning client's Closing event, which SetOffline raises. The full Dispose
    /// also unsubscribes this handler.
    /// </summary>
    private void SocClosing(object sender, EventArgs e)
    {
        Dispose();
    }
    #endregion

    #region Friends
    /// <summary>
    /// Handlers for this channel's own Closing event; only Close invokes them.
    /// </summary>
    private EventHandler _closing;
    /// <summary>Occurs when the channel is closing.</summary>
    public event EventHandler Closing { add { lock (syncClosing) _closing += value; } remove { lock (syncClosing) if (_closing is not null) _closing -= value; } }
    /// <summary>
    /// Owning client. It is null for server-wide channels such as the one behind the client's
    /// Version property; DeviceID is then null and Features is empty.
    /// </summary>
    private ADBClient _adb;
    /// <summary>
    /// One-shot timer that calls Close. It is null when _timeout is not positive or after a failed
    /// handshake.
    /// </summary>
    private Timer _timer;
    private TcpClient _soc;
    /// <summary>
    /// Set by a successful connect in Open and null before that. Read and Write dereference it
    /// directly.
    /// </summary>
    private NetworkStream _stream;
    /// <summary>
    /// Close-after time in milliseconds; -1 means no timer.
    /// </summary>
    private readonly int _timeout;

    /// <summary>
    /// Serializes raising and clearing _closing against handlers being added or removed.
    /// </summary>
    private readonly object syncClosing = new();
    #endregion
}
