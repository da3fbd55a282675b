/*
 * Implements one multiplexed stream over a shared ADBSocket. Open sends an OPEN packet carrying
 * the service string built by BuildCmd, then waits for the device's OKAY, which supplies the
 * remote id used on every later packet. The socket delivers incoming packets through Received:
 * WRTE payloads are queued for Read and ReadAsync, OKAY releases the write gate, and CLSE closes
 * the channel. Writers and readers coordinate through two ManualResetEvents. _wWrite allows one
 * unacknowledged outgoing packet at a time, and _wRead wakes a blocked reader when data arrives or
 * the channel closes. Each queued chunk is acknowledged with OKAY when a reader starts consuming
 * it, so the device's sending follows the reader.
 */
using AndroidCtrl.Internal;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Sockets
{
	/// <inheritdoc />
	public sealed class Channel : IChannel
	{
		/// <summary>
		/// Size of the packet header. BuildPacket's returned length includes it, so the payload
		/// bytes in a packet are length - H_LEN.
		/// </summary>
		const int H_LEN = 24;

		/// <summary>
		/// Read position inside _d, the chunk currently being consumed; _o == _d.Length means the
		/// chunk is used up and the next one must be dequeued.
		/// </summary>
		int _o;
		/// <summary>
		/// Remote id taken from the first OKAY in Received. It stays 0 until the device accepts
		/// OPEN, and Open uses that as its success test.
		/// </summary>
		uint _rID;

		/// <summary>
		/// _isClosed is set as soon as Close runs. _closed is set only once the channel is closed
		/// and every buffered byte has been read, or on dispose, so IsConnected stays true while a
		/// reader drains data left after a remote close.
		/// </summary>
		bool _closed;
		bool _isClosed;
		/// <summary>Taken by the first Close, so a close that other threads start as well runs once.</summary>
		int _closeTaken;
		bool _disposed;
		bool _opened;

		byte[] _d = Array.Empty<byte>();

		private event EventHandler? _closing;

		/// <summary>
		/// _pC holds one data packet (chunk plus header). _pCC holds header-only control packets
		/// (OKAY, CLSE), so control packets never reuse the data packet buffer.
		/// </summary>
		readonly Memory<byte> _pC;
		readonly Memory<byte> _pCC;

		/// <summary>
		/// Starts unsignalled, so the first Read blocks until Received or Close sets it.
		/// </summary>
		readonly ManualResetEvent _wRead = new(false);
		/// <summary>
		/// Starts signalled, so the OPEN packet can be sent before any OKAY has arrived.
		/// </summary>
		readonly ManualResetEvent _wWrite = new(true);

		private Timer? _timer;

		readonly ConcurrentQueue<byte[]> _cache = new();

		private ADBSocket? _soc;
		private readonly int _timeout;

		private readonly object syncClosing = new();

		internal Channel(ADBSocket socket, uint localID, int timeout)
		{
			_soc = socket ?? throw ExFactory.ArgumentNull(nameof(socket), typeof(ADBSocket));

			if ((ID = localID) == 0)
				throw ExFactory.ArgumentOutOfRange(nameof(localID), localID, $"1 - {(uint)int.MaxValue}");

			_pCC = new byte[H_LEN];
			_pC = new byte[_soc.ChunkSize + H_LEN];
			// A timeout of 0 becomes Timeout.Infinite (-1), which also keeps Open from starting
			// the auto-close timer.
			_timeout = timeout == 0 ? Timeout.Infinite : timeout;

			InputEncoding = _soc.InputEncoding;
			OutputEncoding = _soc.OutputEncoding;

			// A socket shutdown closes this channel through SocClosing; Close unsubscribes again.
			_soc.Closing += SocClosing;
		}

		~Channel() => Dispose(false);

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				// Close runs on both the dispose and the finalizer path, so an opened channel
				// still sends CLSE and is removed from the socket.
				Close();

				_closed = true;
				_disposed = true;
			}

			if (disposing)
			{
				// The events are left to the finalizer: a Close on another thread may still set them.
				_timer?.Dispose();
				_closing = null;
				_soc = null;
			}
		}

		/// <inheritdoc />
		/// <remarks>Read from the buffers themselves, so a chunk queued while a reader finishes is never hidden.</remarks>
		public bool DataAvailable => _o < _d.Length || !_cache.IsEmpty;

		/// <inheritdoc />
		public string? DeviceID => _soc?.Device?.Serial;

		/// <inheritdoc />
		public IEnumerable<string> Features => _soc?.Features ?? Enumerable.Empty<string>();

		/// <inheritdoc />
		public uint ID { get; }

		/// <inheritdoc />
		public Encoding InputEncoding { get; }

		/// <inheritdoc />
		public bool IsConnected => _opened && !_closed;

		/// <inheritdoc />
		public Encoding OutputEncoding { get; }

		/// <inheritdoc />
		public void Close() => Close(true);

		/// <summary>
		/// writeClosePaket is false when the device itself sent CLSE, so no CLSE is echoed back.
		/// The order is: raise Closing under the lock, send CLSE, mark closed, detach from the
		/// socket, then set both events so blocked readers and writers return. Only the first call
		/// runs it; the socket is read once, as a Dispose on another thread clears _soc.
		/// </summary>
		private void Close(bool writeClosePaket)
		{
			if (Interlocked.Exchange(ref _closeTaken, 1) == 0)
			{
				var soc = _soc!;
				soc.Closing -= SocClosing;

				lock (syncClosing)
					_closing?.Invoke(this, EventArgs.Empty);

				if (_opened && writeClosePaket)
					WriteCmd(Cmd.CLSE);

				_isClosed = true;
				_closed |= !DataAvailable;
				soc.RemoveChannel(ID);
				_wRead.Set();
				_wWrite.Set();
			}
		}

		/// <inheritdoc />
		public bool Open(params string[] args)
		{
			if (args is null || args.Length <= 0)
				throw ExFactory.ArgumentNullOrEmpty(nameof(args), typeof(string));

			if (_isClosed)
				throw ExFactory.InvalidOperation($"The {typeof(Channel)} can't be reopened.");

			if (_opened || _soc is null || !_soc.Connected)
				return false;

			// One-shot timer that closes the channel _timeout ms after opening, whether or not the
			// channel is in use.
			if (_timeout > 0)
				_timer = new Timer(a => Close(), null, _timeout, Timeout.Infinite);

			// OPEN carries the NUL-terminated service string as its payload; sending it resets
			// _wWrite until the device answers.
			Write(Cmd.OPEN, _soc.InputEncoding.GetBytes(BuildCmd(args)));

			// Succeeds only if an OKAY arrives within 10 s and has set _rID. A Close during the
			// wait also sets _wWrite but leaves _rID at 0, so Open returns false.
			if (_wWrite.WaitOne(10000) && _rID > default(int))
				return _opened = true;

			_timer?.Dispose();
			_timer = null;

			return false;
		}

		/// <inheritdoc />
		public async Task<bool> OpenAsync(params string[] args)
		{
			if (args is null || args.Length <= 0)
				throw ExFactory.ArgumentNullOrEmpty(nameof(args), typeof(string));

			if (_isClosed)
				throw ExFactory.InvalidOperation($"The {typeof(Channel)} can't be reopened.");

			if (_opened || _soc is null || !_soc.Connected)
				return false;

			// Same sequence as Open, but it awaits the write and the 10 s wait for OKAY instead of
			// blocking.
			if (_timeout > 0)
				_timer = new Timer(a => Close(), null, _timeout, Timeout.Infinite);

			await WriteAsync(Cmd.OPEN, _soc.InputEncoding.GetBytes(BuildCmd(args))).ConfigureAwait(false);

			if (await _wWrite.WaitOneAsync(TimeSpan.FromMilliseconds(10000)).ConfigureAwait(false) && _rID > default(int))
				return _opened = true;

			if (_timer is not null)
				await _timer.DisposeAsync().ConfigureAwait(false);

			_timer = null;

			return false;
		}

		/// <inheritdoc />
		public int Read(Span<byte> buffer)
		{
			// Blocks until Received queues data or Close releases the wait. A closed channel with
			// nothing buffered returns 0 at once.
			if (!_isClosed && !DataAvailable)
			{
				_wRead.Reset();
				// Checked again after the reset, so a Received or Close that came in between is not missed.
				if (!_isClosed && !DataAvailable) _wRead.WaitOne();
			}

			// A closed channel whose data is all read counts as closed (IsConnected turns false).
			_closed |= _isClosed && !DataAvailable;
			if (!DataAvailable)
				return 0;

			int offset = 0;
			int count = 0;

			// Copies across chunk boundaries until the buffer is full or no buffered bytes remain.
			while (count < buffer.Length && (_o < _d.Length || !_cache.IsEmpty))
			{
				if (_o == _d.Length)
				{
					if (!_cache.TryDequeue(out _d!))
						throw ExFactory.InvalidOperation("There is no (more) data to read.");

					// Each chunk is acknowledged with OKAY as it is taken from the queue, which
					// lets the device send the next one. Once the channel is fully _closed, no
					// OKAY is sent.
					if (!_closed)
						WriteCmd(Cmd.OKAY);

					_o = 0;
				}

				// read = min(space left in buffer, bytes left in chunk). Example: a 10-byte buffer
				// and a 6-byte chunk at _o=2 copy 4 bytes. A new 8-byte chunk then gives 6 more,
				// leaving _o=6 and DataAvailable true.
				int read = buffer.Length - count > _d.Length - _o ? _d.Length - _o : buffer.Length - count;
				_d.AsSpan(_o, read).CopyTo(buffer.Slice(offset, read));

				_o += read;
				offset += read;
				count += read;
			}

			// After a close, the read that empties the last buffered bytes marks the channel
			// _closed, which ends IsConnected.
			if (_isClosed && !DataAvailable)
				_closed = true;

			return count;
		}

		/// <inheritdoc />
		public int Read(byte[] buffer, int offset, int count)
		{
			if (buffer is null)
				throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));

			// offset may equal buffer.Length as long as count is 0, which yields an empty span.
			if (offset < 0 || offset > buffer.Length)
				throw ExFactory.IndexOutOfRange(nameof(offset));

			if (count < 0 || count > buffer.Length - offset)
				throw ExFactory.IndexOutOfRange(nameof(count));

			return Read(buffer.AsSpan(offset, count));
		}

		/// <inheritdoc />
		public async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
		{
			// Same logic as Read, but the wait can be cancelled. Cancellation returns 0, or the
			// bytes copied so far, and leaves the rest queued.
			if (!_isClosed && !DataAvailable)
			{
				_wRead.Reset();
				if (!_isClosed && !DataAvailable) await _wRead.WaitOneAsync(cancellationToken).ConfigureAwait(false);
			}

			_closed |= _isClosed && !DataAvailable;
			if (cancellationToken.IsCancellationRequested || !DataAvailable)
				return 0;

			int offset = 0;
			int count = 0;

			while (!cancellationToken.IsCancellationRequested && count < buffer.Length && (_o < _d.Length || !_cache.IsEmpty))
			{
				if (_o == _d.Length)
				{
					if (!_cache.TryDequeue(out _d!))
						throw ExFactory.InvalidOperation("There is no (more) data to read.");

					if (!_closed)
						await WriteCmdAsync(Cmd.OKAY).ConfigureAwait(false);

					_o = 0;
				}

				int read = buffer.Length - count > _d.Length - _o ? _d.Length - _o : buffer.Length - count;
				_d.AsMemory(_o, read).CopyTo(buffer.Slice(offset, read));

				_o += read;
				offset += read;
				count += read;
			}

			if (_isClosed && !DataAvailable)
				_closed = true;

			return count;
		}

		/// <inheritdoc />
		public async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
		{
			if (buffer is null)
				throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));

			if (offset < 0 || offset > buffer.Length)
				throw ExFactory.IndexOutOfRange(nameof(offset));

			if (count < 0 || count > buffer.Length - offset)
				throw ExFactory.IndexOutOfRange(nameof(count));

			return await ReadAsync(buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
		}

		/// <inheritdoc />
		public void Write(ReadOnlySpan<byte> buffer) => Write(Cmd.WRTE, buffer);

		/// <summary>
		/// Sends the buffer as packets of type cmd. Each pass waits for the previous packet's OKAY
		/// and resets _wWrite before sending, so at most one packet is unacknowledged. The loop
		/// stops early if the channel becomes _closed.
		/// </summary>
		private void Write(Cmd cmd, ReadOnlySpan<byte> buffer)
		{
			if (_isClosed)
				throw ExFactory.InvalidOperation($"The {typeof(Channel)} is not connected.");

			int offset = 0;

			while (!_closed && offset < buffer.Length)
			{
				int length;

				_wWrite.WaitOne();
				_wWrite.Reset();

				length = _soc!.BuildPacket(_pC.Span, cmd, ID, _rID, buffer[offset..]);

				_soc.Write(_pC[..length].Span);

				// length includes the header, so subtracting H_LEN advances offset by the payload
				// bytes BuildPacket placed in the packet.
				offset += length - H_LEN;
			}

			// A shortfall, such as a close in mid-write, throws. An empty buffer sends nothing and
			// returns.
			if (offset != buffer.Length)
				throw ExFactory.InvalidOperation($"The provided {typeof(ReadOnlySpan<byte>)} couldn't be written to the {typeof(Channel)}.");
		}

		/// <inheritdoc />
		public void Write(byte[] buffer, int offset, int count)
		{
			if (_isClosed)
				throw ExFactory.InvalidOperation($"The {typeof(Channel)} is not connected.");

			if (buffer is null)
				throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));

			if (offset < 0 || offset > buffer.Length)
				throw ExFactory.IndexOutOfRange(nameof(offset));

			if (count < 0 || count > buffer.Length - offset)
				throw ExFactory.IndexOutOfRange(nameof(count));

			Write(Cmd.WRTE, buffer.AsSpan(offset, count));
		}

		/// <inheritdoc />
		public ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
			=> WriteAsync(Cmd.WRTE, buffer, cancellationToken);

		/// <summary>
		/// Async form of Write. Cancellation also leaves offset short, which makes it throw.
		/// </summary>
		private async ValueTask WriteAsync(Cmd cmd, ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
		{
			if (_isClosed)
				throw ExFactory.InvalidOperation($"The {typeof(Channel)} is not connected.");

			int offset = 0;

			while (!cancellationToken.IsCancellationRequested && !_closed && offset < buffer.Length)
			{
				int length;

				await _wWrite.WaitOneAsync(cancellationToken).ConfigureAwait(false);
				_wWrite.Reset();

				length = _soc!.BuildPacket(_pC.Span, cmd, ID, _rID, buffer.Span[offset..]);

				await _soc.WriteAsync(_pC[..length], cancellationToken).ConfigureAwait(false);

				offset += length - H_LEN;
			}

			if (offset != buffer.Length)
				throw ExFactory.InvalidOperation($"The provided {typeof(ReadOnlySpan<byte>)} couldn't be written to the {typeof(Channel)}.");
		}

		/// <inheritdoc />
		public async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
		{
			if (_isClosed)
				throw ExFactory.InvalidOperation($"The {typeof(Channel)} is not connected.");

			if (buffer is null)
				throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));

			if (offset < 0 || offset > buffer.Length)
				throw ExFactory.IndexOutOfRange(nameof(offset));

			if (count < 0 || count > buffer.Length - offset)
				throw ExFactory.IndexOutOfRange(nameof(count));

			await WriteAsync(Cmd.WRTE, buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
		}

		/// <inheritdoc />
		public event EventHandler? Closing
		{
			// Handlers are added and removed under syncClosing, the lock Close holds while raising
			// the event.
			add
			{
				lock (syncClosing)
					_closing += value;
			}

			remove
			{
				lock (syncClosing)
				{
					if (_closing is not null)
						_closing -= value;
				}
			}
		}

		/// <summary>
		/// Builds the NUL-terminated service string sent with OPEN. Null and empty arguments are
		/// dropped first, and a lone NUL remains if none are left.
		/// </summary>
		private static string BuildCmd(params string[] args)
		{
			args = args?.WhereNotNullOrEmpty().ToArray() ?? Array.Empty<string>();

			if (args is null || args.Length < 1)
				return "\0";

			string cmd = args[0];

			// abb services get their arguments separated by NUL bytes: ["abb:pm","list"] becomes
			// "abb:pm\0list\0".
			if (cmd.StartsWith("abb:") || cmd.StartsWith("abb_exec:"))
				return string.Join("\0", args) + '\0';

			// For exec: every argument after the service and its command is wrapped in single quotes,
			// and each embedded quote is written as '\'' (so it's becomes 'it'\''s').
			if (cmd.StartsWith("exec:"))
				args = args.Take(1).Concat(args.Skip(1).Select(s => "'" + s.Replace("'", @"'\''") + "'")).ToArray();

			// Otherwise the arguments are joined with spaces: ["shell:ls","-l"] becomes "shell:ls
			// -l\0".
			return string.Join(" ", args) + '\0';
		}

		private void SocClosing(object? sender, EventArgs e) => Close();

		/// <summary>
		/// Header-only control packets built in _pCC. They bypass _wWrite, so OKAY and CLSE go out
		/// even while a data packet awaits its acknowledgement.
		/// </summary>
		private void WriteCmd(Cmd cmd)
		{
			int length = _soc!.BuildPacket(_pCC.Span, cmd, ID, _rID, default);
			_soc.Write(_pCC[..length].Span);
		}

		private async ValueTask WriteCmdAsync(Cmd cmd)
		{
			int length = _soc!.BuildPacket(_pCC.Span, cmd, ID, _rID, default);
			await _soc.WriteAsync(_pCC[..length]).ConfigureAwait(false);
		}

		/// <summary>
		/// Handles a packet for this channel, where rID is the sender's id. Packets are ignored
		/// once the channel is closed, and other commands are dropped.
		/// </summary>
		internal void Received(uint rID, uint cmd, byte[] data)
		{
			if (_isClosed)
				return;

			switch (cmd)
			{
				case (uint)Cmd.CLSE:
					try
					{
						// Exceptions while closing are swallowed, so they don't propagate to the
						// caller of Received.
						Close(false);
					}
					catch { }

					break;

				case (uint)Cmd.OKAY:
					// Only the first OKAY fixes the remote id; later ones just release the next
					// write.
					if (_rID == default)
						_rID = rID;

					_wWrite.Set();
					break;

				case (uint)Cmd.WRTE:
					// The payload is queued whole, and Read slices it.
					_cache.Enqueue(data);
					_wRead.Set();

					break;
			}
		}
	}
}
