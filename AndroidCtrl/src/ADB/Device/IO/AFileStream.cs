/*
 * Wraps a file transfer with a connected device in a forward-only Stream. The constructor checks
 * the path, picks Brotli or no compression from the features the client reports, and builds a
 * SyncStream, wrapped in a BrotliStream when compressing. Reads, writes and flushes go through the
 * outer stream (_cStream). Capability flags, length and the final close with a timestamp come from
 * the inner SyncStream (_sStream). Position is a running count of uncompressed bytes kept by this
 * class, and the CopyFrom/CopyTo helpers move fixed-size chunks, can report that count to a
 * TransferMessage, and stop on cancellation.
 */
using AndroidCtrl.Internal;
using System.IO.Compression;

namespace AndroidCtrl.ADB.Device.IO
{
    /// <summary>
    /// Supports one direction per instance, chosen by the AFileAccess passed in. After construction
    /// _compression is always either Brotli or None, because only those two values survive
    /// CanCompress and GetCompression.
    /// </summary>
    public sealed class AFileStream : Stream
    {
        /// <summary>
        /// Set by the first Close so that the outer and inner streams are closed only once, whether
        /// Close is called directly or through Dispose.
        /// </summary>
        private bool _closed;
        /// <summary>
        /// Guards the Close call inside Dispose so that a second Dispose does not try to close
        /// again.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Counts uncompressed bytes handed to or returned from _cStream, not bytes on the wire;
        /// with Brotli the two differ.
        /// </summary>
        private long _pos;

        private IADBClient _adb;
        /// <summary>
        /// The stream all data passes through: a BrotliStream over _sStream when compressing,
        /// otherwise the same object as _sStream.
        /// </summary>
        private Stream? _cStream;
        /// <summary>
        /// The connection-level stream; it answers CanRead, CanWrite, Length and DataAvailable and
        /// receives the timestamp on close.
        /// </summary>
        private SyncStream? _sStream;

        /// <summary>
        /// May differ from the compression the caller asked for, since the constructor falls back
        /// when the device does not support it.
        /// </summary>
        private readonly CompressionType _compression;

        /// <summary>
        /// Asks for Brotli by default; the other constructor drops to no compression if the client
        /// lacks the Brotli feature.
        /// </summary>
        public AFileStream(IADBClient adb, string filepath, AFileAccess access)
            : this(adb, filepath, access, CompressionType.Brotli) { }

        public AFileStream(IADBClient adb, string filepath, AFileAccess access, CompressionType compression)
        {
            _adb = adb ?? throw ExFactory.ArgumentNull(nameof(adb), typeof(IADBClient));
            
            // Empty and null paths both fail here, before any connection work is done.
            if (string.IsNullOrEmpty(filepath))
            {
                throw ExFactory.ArgumentNullOrEmpty(nameof(filepath), typeof(string));
            }
            // The length check is only an upper bound; the path's content is passed on unchanged.
            if (filepath.Length > UPath.MaxLength)
            {
                throw ExFactory.ArgumentOutOfRange(
                    nameof(filepath),
                    $"The path is too long! Max length is {UPath.MaxLength}.");
            }

            _compression = compression;
            // The fallback is GetCompression, not None: asking for LZ4 or Zstd on a client that
            // reports the Brotli feature ends up with Brotli, not with no compression.
            if (!CanCompress(_compression))
            {
                _compression = GetCompression();
            }

            if (_compression == CompressionType.Brotli)
            {
                // The SyncStream is told the compression type so both ends agree on the transfer
                // format; the BrotliStream on top does the actual packing.
                _sStream = new SyncStream(_adb, filepath, access, _compression);
                if (access == AFileAccess.Read)
                {
                    // leaveOpen is true so that closing or disposing the BrotliStream leaves
                    // _sStream open; the final close of _sStream, with its timestamp, happens
                    // separately in Close.
                    _cStream = new BrotliStream(_sStream, CompressionMode.Decompress, true);
                }
                else
                {
                    // Fastest level keeps compression cost low per chunk; in write mode the
                    // BrotliStream only compresses, so reading from this instance fails through
                    // CanRead.
                    _cStream = new BrotliStream(_sStream, CompressionLevel.Fastest, true);
                }
            }
            else
            {
                // Without compression both fields point at one object, which is why Close and
                // Dispose skip _cStream when _compression is None, so it is not closed or disposed
                // twice.
                _cStream = _sStream = new SyncStream(adb, filepath, access);
            }
        }

        /// <summary>
        /// Runs Dispose(false), which still calls Close if Dispose has not run, but leaves the
        /// stream fields set.
        /// </summary>
        ~AFileStream()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Close comes before disposal so that, with Brotli, the outer stream writes its
                // remaining data into _sStream before _sStream is closed; Close uses the current
                // time as the file timestamp.
                Close(DateTime.Now);
                _disposed = true;
            }

            if (disposing)
            {
                // Skipped when uncompressed, since _cStream is then the same object as _sStream,
                // which is disposed next.
                if (_compression != CompressionType.None)
                {
                    _cStream?.Dispose();
                }
                _sStream?.Dispose();
            
                // Clearing the fields makes the capability properties report false and Length
                // report -1 from now on.
                _adb = null;
                _cStream = null;
                _sStream = null;
            }

            base.Dispose(disposing);
        }

        public override bool CanRead => _sStream?.CanRead ?? false;
        public override bool CanSeek => _sStream?.CanSeek ?? false;
        public override bool CanTimeout => _sStream?.CanTimeout ?? false;
        public override bool CanWrite => _sStream?.CanWrite ?? false;
        public bool DataAvailable => _sStream?.DataAvailable ?? false;
        /// <summary>
        /// Comes from the inner stream, so with Brotli it is not tied to the uncompressed count
        /// that Position returns.
        /// </summary>
        public override long Length => _sStream?.Length ?? -1;
        /// <summary>
        /// Position only reports how many uncompressed bytes have passed; setting it always throws,
        /// since the stream cannot seek.
        /// </summary>
        public override long Position
        {
            get => _pos;
            set => throw ExFactory.NotSupportedSeek(default, typeof(AFileStream));
        }

        public override void Close()
        {
            // Uses the local current time as the file timestamp; call Close(DateTime) to set a
            // different one.
            Close(DateTime.Now);
            base.Close();
        }

        /// <summary>
        /// The outer stream is closed first so that a BrotliStream in write mode can push its final
        /// compressed bytes into the still-open _sStream; _sStream is then closed with the given
        /// time. Calls after the first do nothing.
        /// </summary>
        public void Close(DateTime lastWriteTime)
        {
            if (!_closed)
            {
                if (_compression != CompressionType.None)
                {
                    _cStream?.Close();
                }
                _sStream?.Close(lastWriteTime);
                _closed = true;
            }
        }

        public void CopyFrom(Stream source, CancellationToken cancellationToken = default)
        {
            // Uses SyncStream.MaxChunkLength as the chunk size, so each read from the source fills
            // at most one chunk.
            CopyFrom(source, SyncStream.MaxChunkLength, cancellationToken);
        }

        public void CopyFrom(Stream source, int bufferSize, CancellationToken cancellationToken = default)
        {
            if (source is null)
            {
                throw ExFactory.ArgumentNull(nameof(source), typeof(Stream));
            }
            // A zero or negative size would leave no room to read into, so it is rejected before
            // any data moves.
            if (bufferSize <= 0)
            {
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));
            }
            if (!CanWrite)
            {
                throw ExFactory.NotSupportedWrite(default, typeof(AFileStream));
            }
            if (!source.CanRead)
            {
                throw ExFactory.NotSupportedRead(nameof(source), typeof(Stream));
            }

            int length;
            // One buffer is allocated per call and reused for every chunk.
            Span<byte> buffer = new byte[bufferSize];

            // Cancellation is checked before each read, so a chunk already read is always written
            // in full; a source read returning 0 ends the copy normally.
            while (!cancellationToken.IsCancellationRequested && (length = source.Read(buffer)) > 0)
            {
                // Writes only the bytes actually read; for example, a 100-byte source with a
                // 64-byte buffer gives two writes of 64 and 36 bytes.
                Write(buffer[..length]);
            }

            // Turns a stop caused by the token into an OperationCanceledException, while a copy
            // that reached the end of the source returns normally.
            cancellationToken.ThrowIfCancellationRequested();
        }

        public void CopyFrom(Stream source, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            CopyFrom(source, SyncStream.MaxChunkLength, transferMessage, cancellationToken);
        }

        public void CopyFrom(Stream source, int bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            if (source is null)
            {
                throw ExFactory.ArgumentNull(nameof(source), typeof(Stream));
            }
            if (transferMessage is null)
            {
                throw ExFactory.ArgumentNull(nameof(transferMessage), typeof(TransferMessage));
            }
            if (bufferSize <= 0)
            {
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));
            }
            if (!CanWrite)
            {
                throw ExFactory.NotSupportedWrite(default, typeof(AFileStream));
            }
            if (!source.CanRead)
            {
                throw ExFactory.NotSupportedRead(nameof(source), typeof(Stream));
            }

            int length;
            Span<byte> buffer = new byte[bufferSize];
            while (!cancellationToken.IsCancellationRequested
                && (length = source.Read(buffer)) > 0)
            {
                Write(buffer[..length]);
                // Position is the running uncompressed total for this stream, so with a 64-byte
                // buffer and a 100-byte source the reported values are 64 and then 100.
                transferMessage.UpdateProgress(Position);
            }

            // The final state is recorded before the cancellation exception is thrown, so the
            // TransferMessage always shows Cancelled or Completed once the loop ends.
            transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
            cancellationToken.ThrowIfCancellationRequested();
        }

        public Task CopyFromAsync(Stream source, CancellationToken cancellationToken = default)
        {
            return CopyFromAsync(source, SyncStream.MaxChunkLength, cancellationToken);
        }

        public async Task CopyFromAsync(Stream source, int bufferSize, CancellationToken cancellationToken = default)
        {
            if (source is null)
            {
                throw ExFactory.ArgumentNull(nameof(source), typeof(Stream));
            }
            if (bufferSize <= 0)
            {
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));
            }
            if (!CanWrite)
            {
                throw ExFactory.NotSupportedWrite(default, typeof(AFileStream));
            }
            if (!source.CanRead)
            {
                throw ExFactory.NotSupportedRead(nameof(source), typeof(Stream));
            }

            int length;
            Memory<byte> buffer = new byte[bufferSize];

            // The loop does not poll the token itself; it is passed to ReadAsync and WriteAsync,
            // and the method returns normally once the source is exhausted.
            while ((length = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await WriteAsync(buffer[..length], cancellationToken).ConfigureAwait(false);
            }
        }

        public Task CopyFromAsync(Stream source, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            return CopyFromAsync(source, SyncStream.MaxChunkLength, transferMessage, cancellationToken);
        }

        public async Task CopyFromAsync(Stream source, int bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            if (source is null)
            {
                throw ExFactory.ArgumentNull(nameof(source), typeof(Stream));
            }
            if (transferMessage is null)
            {
                throw ExFactory.ArgumentNull(nameof(transferMessage), typeof(TransferMessage));
            }
            if (bufferSize <= 0)
            {
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));
            }
            if (!CanWrite)
            {
                throw ExFactory.NotSupportedWrite(default, typeof(AFileStream));
            }
            if (!source.CanRead)
            {
                throw ExFactory.NotSupportedRead(nameof(source), typeof(Stream));
            }

            int length;
            Memory<byte> buffer = new byte[bufferSize];

            // Cancellation depends on ReadAsync or WriteAsync honouring the token; UpdateState
            // below runs only if the loop ends without an exception.
            while ((length = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await WriteAsync(buffer[..length], cancellationToken).ConfigureAwait(false);
                // Progress is read after the awaited write, and WriteAsync has already added the
                // chunk length to Position, so each report includes the chunk just sent.
                transferMessage.UpdateProgress(Position);
            }

            transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
        }

        public void CopyTo(Stream destination, CancellationToken cancellationToken = default)
        {
            CopyTo(destination, SyncStream.MaxChunkLength, cancellationToken);
        }

        public void CopyTo(Stream destination, int bufferSize, CancellationToken cancellationToken = default)
        {
            if (destination is null)
            {
                throw ExFactory.ArgumentNull(nameof(destination), typeof(Stream));
            }
            if (bufferSize <= 0)
            {
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));
            }
            if (!destination.CanWrite)
            {
                throw ExFactory.NotSupportedWrite(nameof(destination), typeof(Stream));
            }
            if (!CanRead)
            {
                throw ExFactory.NotSupportedRead(default, typeof(AFileStream));
            }

            int length;
            Span<byte> buffer = new byte[bufferSize];

            // As in CopyFrom, the token is checked before each read from this stream; a read of 0
            // means the device file is exhausted.
            while (!cancellationToken.IsCancellationRequested
                && (length = Read(buffer)) > 0)
            {
                destination.Write(buffer[..length]);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        public void CopyTo(Stream destination, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            CopyTo(destination, SyncStream.MaxChunkLength, transferMessage, cancellationToken);
        }

        public void CopyTo(Stream destination, int bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            if (destination is null)
            {
                throw ExFactory.ArgumentNull(nameof(destination), typeof(Stream));
            }
            if (transferMessage is null)
            {
                throw ExFactory.ArgumentNull(nameof(transferMessage), typeof(TransferMessage));
            }
            if (bufferSize <= 0)
            {
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));
            }
            if (!destination.CanWrite)
            {
                throw ExFactory.NotSupportedWrite(nameof(destination), typeof(Stream));
            }
            if (!CanRead)
            {
                throw ExFactory.NotSupportedRead(default, typeof(AFileStream));
            }

            int length;
            Span<byte> buffer = new byte[bufferSize];
            while (!cancellationToken.IsCancellationRequested
                && (length = Read(buffer)) > 0)
            {
                destination.Write(buffer[..length]);
                // With Brotli, Position counts decompressed bytes, so progress reaches the size of
                // the file's content, not the number of bytes received.
                transferMessage.UpdateProgress(Position);
            }

            transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
            cancellationToken.ThrowIfCancellationRequested();
        }

        public Task CopyToAsync(Stream destination, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            return CopyToAsync(destination, SyncStream.MaxChunkLength, transferMessage, cancellationToken);
        }

        public async Task CopyToAsync(Stream destination, int bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
        {
            if (destination is null)
            {
                throw ExFactory.ArgumentNull(nameof(destination), typeof(Stream));
            }
            if (transferMessage is null)
            {
                throw ExFactory.ArgumentNull(nameof(transferMessage), typeof(TransferMessage));
            }
            if (bufferSize <= 0)
            {
                throw ExFactory.IndexOutOfRange(nameof(bufferSize));
            }
            if (!destination.CanWrite)
            {
                throw ExFactory.NotSupportedWrite(nameof(destination), typeof(Stream));
            }
            if (!CanRead)
            {
                throw ExFactory.NotSupportedRead(default, typeof(AFileStream));
            }

            int length;
            Memory<byte> buffer = new byte[bufferSize];

            // Reads go through this class's ReadAsync, so Position grows by each chunk before it
            // is reported.
            while ((length = await ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer[..length], cancellationToken).ConfigureAwait(false);
                transferMessage.UpdateProgress(Position);
            }

            transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
        }

        public override void Flush()
        {
            // With Brotli this flushes the compressor into _sStream; without compression it
            // flushes _sStream directly.
            _cStream?.Flush();
        }

        public override Task FlushAsync(CancellationToken cancellationToken = default)
        {
            return _cStream?.FlushAsync(cancellationToken)!;
        }

        public override int Read(Span<byte> buffer)
        {
            if (!CanRead)
            {
                throw ExFactory.NotSupportedRead(default, typeof(AFileStream));
            }

            // Returns whatever the outer stream yields; with Brotli these are decompressed bytes,
            // and 0 means end of data.
            int res = _cStream!.Read(buffer);
            _pos += res;
            return res;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer is null)
            {
                throw ExFactory.ArgumentNull(nameof(buffer), typeof(byte[]));
            }
            // offset may equal the buffer length as long as count is 0; for example, with a
            // 10-byte buffer, offset 8 and count 3 is rejected because only 2 bytes remain.
            if (offset < 0 || offset > buffer.Length)
            {
                throw ExFactory.IndexOutOfRange(nameof(offset));
            }
            if (count < 0 || count > buffer.Length - offset)
            {
                throw ExFactory.IndexOutOfRange(nameof(count));
            }
            if (!CanRead)
            {
                throw ExFactory.NotSupportedRead(default, typeof(AFileStream));
            }

            return Read(buffer.AsSpan(offset, count));
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            if (!CanRead)
            {
                throw ExFactory.NotSupportedRead(default, typeof(AFileStream));
            }

            // Position is updated only after the read finishes, by the number of bytes it
            // returned.
            int res = await _cStream!.ReadAsync(buffer, cancellationToken).ConfigureAwait(false);
            _pos += res;
            return res;
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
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
            if (!CanRead)
            {
                throw ExFactory.NotSupportedRead(default, typeof(AFileStream));
            }

            return await ReadAsync(buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Seeking is rejected because data flows through a one-way transfer and, with Brotli,
        /// through a compressor.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw ExFactory.NotSupportedSeek(default, typeof(AFileStream));
        }

        public override void SetLength(long value)
        {
            throw ExFactory.NotSupported($"The {typeof(AFileStream)} doesn't support SetLength.");
        }

        public override void Write(ReadOnlySpan<byte> buffer)
        {
            if (!CanWrite)
            {
                throw ExFactory.NotSupportedWrite(default, typeof(AFileStream));
            }

            _cStream!.Write(buffer);
            // The full span length is added, since Stream.Write writes the whole buffer or throws.
            _pos += buffer.Length;
        }

        public override void Write(byte[] buffer, int offset, int count)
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
            if (!CanWrite)
            {
                throw ExFactory.NotSupportedWrite(default, typeof(AFileStream));
            }

            Write(buffer.AsSpan(offset, count));
        }

        public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            if (!CanWrite)
            {
                throw ExFactory.NotSupportedWrite(default, typeof(AFileStream));
            }

            // Position is increased before the write starts, so it already includes this chunk
            // while the returned task is still running.
            _pos += buffer.Length;
            return _cStream!.WriteAsync(buffer, cancellationToken);
        }

        public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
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
            if (!CanWrite)
            {
                throw ExFactory.NotSupportedWrite(default, typeof(AFileStream));
            }

            await WriteAsync(buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Brotli is allowed only when the client lists the sendrecv_v2_brotli feature; None is
        /// always allowed; LZ4, Zstd and any other value are refused, sending the constructor to
        /// GetCompression.
        /// </summary>
        private bool CanCompress(CompressionType compression)
        {
            return compression switch
            {
                CompressionType.Brotli => _adb.Features.Contains("sendrecv_v2_brotli"),
                CompressionType.LZ4 => false,
                CompressionType.None => true,
                CompressionType.Zstd => false,
                _ => false,
            };
        }

        /// <summary>
        /// Prefers Brotli whenever the client reports it, and otherwise uses no compression; it
        /// never returns LZ4 or Zstd.
        /// </summary>
        private CompressionType GetCompression()
        {
            if (_adb.Features.Contains("sendrecv_v2_brotli"))
            {
                return CompressionType.Brotli;
            }
            return CompressionType.None;
        }
    }
}
