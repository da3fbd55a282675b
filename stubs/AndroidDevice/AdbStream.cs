// Stand-in for an Android device: one adb stream (an OPENed service) seen as a .NET Stream.
using System.Threading.Channels;

namespace AndroidDevice
{
    /// <summary>
    /// Bytes the peer sends (WRTE) are queued for Read; Write sends WRTE packets, one at a time,
    /// each waiting for the peer's OKAY as the adb protocol requires.
    /// </summary>
    internal sealed class AdbStream : Stream
    {
        private readonly AdbConnection _con;
        private readonly Channel<byte[]> _in = Channel.CreateUnbounded<byte[]>();
        private readonly SemaphoreSlim _ack = new(1, 1);
        private readonly SemaphoreSlim _writeLock = new(1, 1);
        private readonly CancellationTokenSource _closed = new();
        private ReadOnlyMemory<byte> _rest;

        public AdbStream(AdbConnection con, uint localId, uint remoteId)
        {
            _con = con;
            LocalId = localId;
            RemoteId = remoteId;
        }

        public uint LocalId { get; }

        /// <summary>The peer's id; 0 until the peer accepts a stream that this side opened.</summary>
        public uint RemoteId { get; private set; }

        /// <summary>Completes with true when the peer accepts a stream opened by this side, false when it refuses.</summary>
        public TaskCompletionSource<bool> Accepted { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>Cancelled once the stream is closed by either side.</summary>
        public CancellationToken Closed => _closed.Token;

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        internal void OnOkay(uint remoteId)
        {
            if (RemoteId == 0)
            {
                RemoteId = remoteId;
                Accepted.TrySetResult(true);
            }
            else if (_ack.CurrentCount == 0)
            {
                _ack.Release();
            }
        }

        internal void OnWrite(byte[] data) => _in.Writer.TryWrite(data);

        /// <summary>The peer closed the stream (or the connection ended).</summary>
        internal void OnClose()
        {
            Accepted.TrySetResult(false);
            _in.Writer.TryComplete();
            _closed.Cancel();
        }

        public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            while (_rest.IsEmpty)
            {
                if (!await _in.Reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false)) return 0;
                if (_in.Reader.TryRead(out var data)) _rest = data;
            }
            int n = Math.Min(buffer.Length, _rest.Length);
            _rest[..n].CopyTo(buffer);
            _rest = _rest[n..];
            return n;
        }

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

        /// <summary>Reads exactly buffer.Length bytes; false if the stream ends first.</summary>
        public async Task<bool> ReadExactAsync(Memory<byte> buffer)
        {
            for (int n = 0, r; n < buffer.Length; n += r)
            {
                if ((r = await ReadAsync(buffer[n..]).ConfigureAwait(false)) == 0) return false;
            }
            return true;
        }

        public override void Write(byte[] buffer, int offset, int count) => WriteAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();

        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                while (!buffer.IsEmpty)
                {
                    await _ack.WaitAsync(Closed).ConfigureAwait(false);
                    int n = Math.Min(buffer.Length, _con.MaxData);
                    _con.Send(AdbConnection.WRTE, LocalId, RemoteId, buffer.Span[..n]);
                    buffer = buffer[n..];
                }
            }
            catch (OperationCanceledException) when (Closed.IsCancellationRequested)
            {
                throw new IOException("The stream is closed.");
            }
            finally
            {
                _writeLock.Release();
            }
        }

        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => WriteAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        /// <summary>Closes the stream from this side: CLSE to the peer, once.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _con.Remove(this))
            {
                _con.Send(AdbConnection.CLSE, LocalId, RemoteId);
                OnClose();
            }
            base.Dispose(disposing);
        }
    }
}
