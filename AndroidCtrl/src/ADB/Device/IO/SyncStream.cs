/*
 * Wraps one file on a device as a forward-only Stream driven over a sync channel. The constructor
 * opens the channel and sends a stat request. It then sends a receive or send request, chosen by
 * the access mode and the channel's advertised features, and every later call relies on that
 * request having been issued. Reads pull DATA chunks into a shared buffer and hand them out
 * piecewise until a DONE or FAIL header arrives, while writes split input into DATA frames of at
 * most MaxChunkLength bytes. Close ends a write with a DONE frame carrying a timestamp and waits
 * for OKAY; the Copy helpers loop Read or Write and can report progress through a TransferMessage.
 */
using AndroidCtrl.Internal;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static AndroidCtrl.Internal.ExFactory;

namespace AndroidCtrl.ADB.Device.IO;

/// <summary>
/// Exposes an adb device <see cref="Stream" /> around a file.
/// </summary>
public sealed class SyncStream : Stream
{
   /// <summary>
   /// Largest payload of one DATA frame, in bytes. Write splits input at this size and Read rejects
   /// any announced chunk above it, so the biggest frame either side handles is 65536 payload bytes
   /// plus an 8-byte header.
   /// </summary>
   public static int MaxChunkLength => 65536;

   /// <summary>
   /// Client and channel are both dropped by Dispose(true); after that, members that dereference
   /// them fail.
   /// </summary>
   private IADBClient?   _adb;
   private IChannel?     _ch;
   /// <summary>
   /// _closed makes Close send its DONE frame and close the channel at most once; _disposed guards
   /// Dispose the same way.
   /// </summary>
   private bool          _closed;
   private bool          _disposed;
   /// <summary>
   /// _l is the count of valid bytes in _d for the current received chunk, and _o is the next
   /// unread offset in it; _o equal to _l means the chunk is used up and a new header must be read.
   /// </summary>
   private int           _l;
   /// <summary>
   /// Receive buffer for one chunk, preallocated at MaxChunkLength bytes. Read replaces it only if
   /// a chunk is announced longer than its current length.
   /// </summary>
   private Memory<byte>  _d = new byte[MaxChunkLength];
   private int           _o;
   /// <summary>
   /// Counts payload bytes passed through Read or Write; Position and progress reports return it.
   /// </summary>
   private long          _pos;
   /// <summary>
   /// _c holds the id of the last frame header Read decoded. Once it is DONE or FAIL, no further
   /// header is requested.
   /// </summary>
   private uint          _c;
   private readonly string _path;

   /// <summary>
   /// Stays -1 for write streams; read streams take it from the stat reply.
   /// </summary>
   public override long          Length { get; } = -1;
   public          override bool CanRead { get; }
   public          override bool CanSeek => false;
   public          override bool CanTimeout => false;
   public          override bool CanWrite { get; }
   /// <summary>
   /// True while the channel has unread bytes. Write uses the same signal to detect a reply from
   /// the device in the middle of a send.
   /// </summary>
   public          bool          DataAvailable => _ch?.DataAvailable == true;
   public override long Position
   {
      get => _pos;
      // The stream is forward-only, so assigning Position always throws.
      set => throw NotSupportedSeek(null, typeof(SyncStream));
   }

   public SyncStream(IADBClient adb, string? filepath, AFileAccess access) : this(adb, filepath, access, CompressionType.None) { }

   /// <summary>
   /// Validation runs before any channel work. The compression check reads the client's feature
   /// list, which is why _adb is assigned inside the first test.
   /// </summary>
   public SyncStream(IADBClient adb, string? filepath, AFileAccess access, CompressionType compression)
   {
      if ((_adb = adb) == null) throw ArgumentNull("adb", typeof(IADBClient));
      if (string.IsNullOrEmpty((_path = filepath!))) throw ArgumentNullOrEmpty("filepath", typeof(string));
      if (_path.Length > UPath.MaxLength) throw ArgumentOutOfRange("filepath", $"The path is too long! Max length is {UPath.MaxLength}.");
      if (CanCompress(compression) == false) throw NotSupported($"The compression type \"{compression}\" is NOT supported by the device!");

      // The channel is requested with -1 and opened on the sync service. If it cannot be opened,
      // the else branch throws IO and no request is sent.
      if ((_ch = _adb.GetChannel(-1))?.Open("sync:") == true)
      {
         int l;
         // One 2048-byte scratch buffer serves every request and the stat reply. A request needs 8
         // to 20 header bytes plus the encoded path, so the path's encoded length must fit in what
         // remains.
         var d = new Span<byte>(new byte[2048]);
         // The path is encoded with the channel's input encoding. Each length field below is this
         // byte count, not the character count.
         var p = _ch.InputEncoding.GetBytes(_path);

         //Write the command...
         if (_ch.Features.Contains("stat_v2"))
         {
            // Request layout: a 4-byte id, a 4-byte little-endian path length, then the path
            // bytes. A 10-byte path gives an 18-byte frame.
            d.SetUInt32LE(0, Message.STA2);
            d.SetUInt32LE(4, (uint)p.Length);

            p.CopyTo(d[8..]);
            _ch.Write(d[..(8 + p.Length)]);

            //Read the response...
            if ((l = _ch.Read(d)) != 72 && d.GetUInt32LE(0) != Message.STA2) throw ExFactory.IO($"Couldn't stat {_path} on {_adb.ID}");
         }
         else
         {
            d.SetUInt32LE(0, Message.STAT);
            d.SetUInt32LE(4, (uint)p.Length);

            p.CopyTo(d[8..]);
            _ch.Write(d[..(8 + p.Length)]);

            //Read the response...
            if ((l = _ch.Read(d)) != 16 && d.GetUInt32LE(0) != Message.STAT) throw ExFactory.IO($"Couldn't stat {_path} on {_adb.ID}");
         }

         // The second request depends on the access mode. The stat reply length l is kept so that
         // Stat parses only the bytes actually read.
         if (access == AFileAccess.Read)
         {
            CanRead = true;
            CanWrite = false;

            // Length comes from the stat reply, so callers know the file size before reading any
            // data.
            var stat = new Stat(d[..l]);
            Length = (long)stat.Size;

            // A version-2 receive appends an options block after the path: the RCV2 id again, then
            // the compression type, for 16 + path bytes in all. Without that feature the plain
            // RECV frame is sent and compression is not transmitted.
            if (_ch.Features.Contains("sendrecv_v2"))
            {
               d.SetUInt32LE(0, Message.RCV2);
               d.SetUInt32LE(4, (uint)p.Length);

               p.CopyTo(d[8..]);
               // The repeated id starts the options block. For a 10-byte path it lands at offset
               // 18 and the compression value at offset 22.
               d.SetUInt32LE(8 + p.Length, Message.RCV2);
               d.SetUInt32LE(12 + p.Length, (uint)compression);
               _ch.Write(d[..(16 + p.Length)]);
            }
            else
            {
               d.SetUInt32LE(0, Message.RECV);
               d.SetUInt32LE(4, (uint)p.Length);

               p.CopyTo(d[8..]);
               _ch.Write(d[..(8 + p.Length)]);
            }
         }
         else if (access == AFileAccess.Write)
         {
            CanRead = false;
            CanWrite = true;

            // A version-2 send carries the id, a mode value and the compression type after the
            // path, 20 + path bytes in total. A legacy send instead appends the mode to the path
            // text itself.
            if (_ch.Features.Contains("sendrecv_v2"))
            {
               d.SetUInt32LE(0, Message.SND2);
               d.SetUInt32LE(4, (uint)p.Length);

               p.CopyTo(d[8..]);
               d.SetUInt32LE(8 + p.Length, Message.SND2);
               d.SetUInt32LE(12 + p.Length, 0x1A4); // 0644
               d.SetUInt32LE(16 + p.Length, (uint)compression);
               _ch.Write(d[..(20 + p.Length)]);
            }
            else
            {
               // The path is re-encoded with the mode suffix, so the length field written next
               // covers both the path and the suffix.
               p = _ch.InputEncoding.GetBytes(_path + ",0644");
               d.SetUInt32LE(0, Message.SEND);
               d.SetUInt32LE(4, (uint)p.Length);

               p.CopyTo(d[8..]);
               _ch.Write(d[..(8 + p.Length)]);
            }
         }
      }
      else throw ExFactory.IO($"The {typeof(IChannel)} on {_adb.ID} for {_path} couldn't be opened!");
   }

   /// <summary>
   /// The finalizer still runs Close, which may write to the channel, but it skips disposing the
   /// channel.
   /// </summary>
   ~SyncStream() => Dispose(false);
   protected override void Dispose(bool disposing)
   {
      // Close runs first and only once, so a written file gets its DONE frame before the channel
      // is released.
      if (_disposed == false)
      {
         Close(DateTime.Now);
         _disposed = true;
      }

      if (disposing == true)
      {
         _ch?.Dispose();
         _ch = null;
         _adb = null;
      }

      base.Dispose(disposing);
   }

   /// <summary>
   /// Stamps the file with the current local time, converted by UPath.ToUnixTime.
   /// </summary>
   public override void Close()
   {
      Close(DateTime.Now);
      base.Close();
   }

   /// <summary>
   /// Only a write stream sends anything here: a DONE frame whose second word is the timestamp,
   /// which the device must answer with OKAY. A read stream just closes the channel.
   /// </summary>
   public void Close(DateTime lastWriteTime)
   {
      if (_closed == false && _ch?.IsConnected == true)
      {
         // The stream is marked closed before the exchange, so a throw from Read or from the OKAY
         // check cannot trigger a second DONE on a later Close or Dispose.
         _closed = true;

         try
         {
            if (CanWrite)
            {
               var d = new Span<byte>(new byte[8]);
               d.SetUInt32LE(0, Message.DONE);
               d.SetUInt32LE(4, (uint)UPath.ToUnixTime(lastWriteTime));

               _ch.Write(d);
               // A reply of 4 bytes or fewer, or any id other than OKAY, throws, and the finally
               // block still closes the channel.
               if (_ch.Read(d) <= 4 || d.GetUInt32LE(0) != Message.OKAY) throw InvalidOperation($"The {typeof(IChannel)} on {_adb!.ID} for {_path} couldn't be closed correctly.");
            }
         }
         finally
         {
            _ch.Close();
         }
      }
   }

   public void CopyFrom(Stream source, CancellationToken cancellationToken = default) => CopyFrom(source, MaxChunkLength, cancellationToken);
   /// <summary>
   /// Pushes source into the device file bufferSize bytes at a time, and each Write may split that
   /// block further at MaxChunkLength. Cancellation is checked before each read, and a cancelled
   /// copy throws after the loop instead of returning quietly.
   /// </summary>
   public void CopyFrom(Stream source, int bufferSize, CancellationToken cancellationToken = default)
   {
      if (source == null) throw ArgumentNull("source", typeof(Stream));
      if (bufferSize <= 0) throw IndexOutOfRange("bufferSize");
      if (CanWrite == false) throw NotSupportedWrite(null, typeof(SyncStream));
      if (source.CanRead == false) throw NotSupportedRead("source", typeof(Stream));

      int i;
      var buf = new Span<byte>(new byte[bufferSize]);
      while (!cancellationToken.IsCancellationRequested && (i = source.Read(buf)) > 0) Write(buf[..i]);
      cancellationToken.ThrowIfCancellationRequested();
   }
   public void CopyFrom(Stream source, TransferMessage transferMessage, CancellationToken cancellationToken = default) => CopyFrom(source, MaxChunkLength, transferMessage, cancellationToken);
   /// <summary>
   /// Same loop, with a progress report after each written block. The final state is reported as
   /// Canceled or Success before the cancellation exception, so listeners see the outcome even when
   /// the method throws.
   /// </summary>
   public void CopyFrom(Stream source, int bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
   {
      if (source == null) throw ArgumentNull("source", typeof(Stream));
      if (transferMessage == null) throw ArgumentNull("transferMessage", typeof(TransferMessage));
      if (bufferSize <= 0) throw IndexOutOfRange("bufferSize");
      if (CanWrite == false) throw NotSupportedWrite(null, typeof(SyncStream));
      if (source.CanRead == false) throw NotSupportedRead("source", typeof(Stream));

      int i;
      var buf = new Span<byte>(new byte[bufferSize]);
      while (!cancellationToken.IsCancellationRequested && (i = source.Read(buf)) > 0)
      {
         Write(buf[..i]);
         transferMessage.UpdateProgress(Position);
      }
      transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
      cancellationToken.ThrowIfCancellationRequested();
   }

   public Task CopyFromAsync(Stream source, CancellationToken cancellationToken = default) => CopyFromAsync(source, MaxChunkLength, cancellationToken);
   /// <summary>
   /// The loop ends when source reports 0 bytes. Cancellation surfaces only through ReadAsync and
   /// WriteAsync, and nothing is thrown after the loop.
   /// </summary>
   public async Task CopyFromAsync(Stream source, int bufferSize, CancellationToken cancellationToken = default)
   {
      if (source == null) throw ArgumentNull("source", typeof(Stream));
      if (bufferSize <= 0) throw IndexOutOfRange("bufferSize");
      if (CanWrite == false) throw NotSupportedWrite(null, typeof(SyncStream));
      if (source.CanRead == false) throw NotSupportedRead("source", typeof(Stream));

      int i;
      var buf = new Memory<byte>(new byte[bufferSize]);
      while ((i = await source.ReadAsync(buf, cancellationToken).ConfigureAwait(false)) > 0) await WriteAsync(buf[..i], cancellationToken).ConfigureAwait(false);
   }
   public Task CopyFromAsync(Stream source, TransferMessage transferMessage, CancellationToken cancellationToken = default) => CopyFromAsync(source, MaxChunkLength, transferMessage, cancellationToken);
   /// <summary>
   /// Reports the state without throwing: Canceled if the token is set when the loop ends,
   /// otherwise Success.
   /// </summary>
   public async Task CopyFromAsync(Stream source, int bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
   {
      if (source == null) throw ArgumentNull("source", typeof(Stream));
      if (transferMessage == null) throw ArgumentNull("transferMessage", typeof(TransferMessage));
      if (bufferSize <= 0) throw IndexOutOfRange("bufferSize");
      if (CanWrite == false) throw NotSupportedWrite(null, typeof(SyncStream));
      if (source.CanRead == false) throw NotSupportedRead("source", typeof(Stream));

      int i;
      var buf = new Memory<byte>(new byte[bufferSize]);
      while ((i = await source.ReadAsync(buf, cancellationToken).ConfigureAwait(false)) > 0)
      {
         await WriteAsync(buf[..i], cancellationToken).ConfigureAwait(false);
         transferMessage.UpdateProgress(Position);
      }
      transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
   }

   public void CopyTo(Stream destination, CancellationToken cancellationToken = default) => CopyTo(destination, MaxChunkLength, cancellationToken);
   /// <summary>
   /// Pulls the device file into destination. The loop ends when Read returns 0, which happens once
   /// DONE has been seen and the buffered chunk is drained.
   /// </summary>
   public void CopyTo(Stream destination, int bufferSize, CancellationToken cancellationToken = default)
   {
      if (destination == null) throw ArgumentNull("destination", typeof(Stream));
      if (bufferSize <= 0) throw IndexOutOfRange("bufferSize");
      if (destination.CanWrite == false) throw NotSupportedWrite("destination", typeof(Stream));
      if (CanRead == false) throw NotSupportedRead(null, typeof(SyncStream));

      int i;
      var buf = new Span<byte>(new byte[bufferSize]);
      while (!cancellationToken.IsCancellationRequested && (i = Read(buf)) > 0) destination.Write(buf[..i]);
      cancellationToken.ThrowIfCancellationRequested();
   }
   public void CopyTo(Stream destination, TransferMessage transferMessage, CancellationToken cancellationToken = default) => CopyTo(destination, MaxChunkLength, transferMessage, cancellationToken);
   /// <summary>
   /// Position here is the number of bytes read from the device so far, which is what each progress
   /// report carries.
   /// </summary>
   public void CopyTo(Stream destination, int bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
   {
      if (destination == null) throw ArgumentNull("destination", typeof(Stream));
      if (transferMessage == null) throw ArgumentNull("transferMessage", typeof(TransferMessage));
      if (bufferSize <= 0) throw IndexOutOfRange("bufferSize");
      if (destination.CanWrite == false) throw NotSupportedWrite("destination", typeof(Stream));
      if (CanRead == false) throw NotSupportedRead(null, typeof(SyncStream));

      int i;
      var buf = new Span<byte>(new byte[bufferSize]);
      while (!cancellationToken.IsCancellationRequested && (i = Read(buf)) > 0)
      {
         destination.Write(buf[..i]);
         transferMessage.UpdateProgress(Position);
      }
      transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
      cancellationToken.ThrowIfCancellationRequested();
   }

   public Task CopyToAsync(Stream destination, TransferMessage transferMessage, CancellationToken cancellationToken = default) => CopyToAsync(destination, MaxChunkLength, transferMessage, cancellationToken);
   /// <summary>
   /// The loop has no token check of its own; it relies on ReadAsync, which returns early when
   /// cancelled, and on destination.WriteAsync.
   /// </summary>
   public async Task CopyToAsync(Stream destination, int bufferSize, TransferMessage transferMessage, CancellationToken cancellationToken = default)
   {
      if (destination == null) throw ArgumentNull("destination", typeof(Stream));
      if (transferMessage == null) throw ArgumentNull("transferMessage", typeof(TransferMessage));
      if (bufferSize <= 0) throw IndexOutOfRange("bufferSize");
      if (destination.CanWrite == false) throw NotSupportedWrite("destination", typeof(Stream));
      if (CanRead == false) throw NotSupportedRead(null, typeof(SyncStream));

      int i;
      var buf = new Memory<byte>(new byte[bufferSize]);
      while ((i = await ReadAsync(buf, cancellationToken).ConfigureAwait(false)) > 0)
      {
         await destination.WriteAsync(buf[..i], cancellationToken).ConfigureAwait(false);
         transferMessage.UpdateProgress(Position);
      }
      transferMessage.UpdateState(cancellationToken.IsCancellationRequested ? TransferState.Canceled : TransferState.Done);
   }

   /// <summary>
   /// There is nothing to flush, because every Write sends its frames straight to the channel.
   /// </summary>
   public override void Flush() { }
   public override Task FlushAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

   /// <summary>
   /// Offset and count are checked here because the span overload never sees them.
   /// </summary>
   public override int Read(byte[] buffer, int offset, int count)
   {
      if (buffer == null) throw ArgumentNull("buffer", typeof(byte[]));
      if (offset < 0 || offset > buffer.Length) throw IndexOutOfRange("offset");
      if (count < 0 || count > buffer.Length - offset) throw IndexOutOfRange("count");
      if (CanRead == false) throw NotSupportedRead(null, typeof(SyncStream));

      return Read(buffer.AsSpan(offset, count));
   }

   /// <summary>
   /// Serves bytes from the current chunk and reads the next frame header only when the chunk is
   /// used up. DATA refills _d, DONE is answered with OKAY and QUIT and ends the loop, and FAIL is
   /// answered the same way and then throws. The method returns 0 once DONE or FAIL is recorded and
   /// the chunk is drained.
   /// </summary>
   public override int Read(Span<byte> buffer)
   {
      if (CanRead == false) throw NotSupportedRead(null, typeof(SyncStream));

      //While the buffer isn't full and there's data to read...
      if (_o < _l || _c != Message.DONE && _c != Message.FAIL)
      {
         // t counts the bytes copied into the caller's buffer during this call.
         int l, t = 0;

         // On each pass the method either copies from the current chunk or, when the chunk is used
         // up, reads one more header first.
         while (t < buffer.Length && _o <= _l)
         {
            //Check if we need to read a new chunk...
            if (_c != Message.DONE && _c != Message.FAIL && _o == _l)
            {
               // The 8-byte header is read into the front of _d, and the chunk body later
               // overwrites it, so the header must be decoded before the body is read.
               if (_ch!.Read(_d[..8].Span) > 4)
               {
                  if ((_c = _d.Span.GetUInt32LE(0)) == Message.DATA)
                  {
                     var n = _d.Span.GetInt32LE(4);
                     // A negative or oversized announced length throws before any body byte is
                     // read.
                     if (n < 0 || n > MaxChunkLength) throw ExFactory.IO($"The {typeof(IChannel)} on {_adb!.ID} for {_path} sent an invalid chunk length ({n}).");
                     if ((_l = n) > _d.Length) _d = new byte[_l];

                     // One channel read may return only part of the body, so reading repeats until
                     // _l bytes arrive or a read returns 0 or less. For example, an announced
                     // 65536 bytes may arrive as 40000 and then 25536.
                     for (int i = 0, o = 0; i < _l; i += o)
                        if ((o = _ch.Read(_d.Slice(i, _l - i).Span)) <= 0) break;

                     // The read cursor resets to the start of the new chunk.
                     _o = 0;
                  }
                  else if (_c == Message.DONE)
                  {
                     // The device's DONE is acknowledged with OKAY followed by QUIT in one 8-byte
                     // frame before leaving the loop.
                     var d = new Span<byte>(new byte[8]);
                     d.SetUInt32LE(0, Message.OKAY);
                     d.SetUInt32LE(4, Message.QUIT);

                     _ch.Write(d);
                     break;
                  }
                  else if (_c == Message.FAIL)
                  {
                     var d = new Span<byte>(new byte[8]);
                     d.SetUInt32LE(0, Message.OKAY);
                     d.SetUInt32LE(4, Message.QUIT);

                     _ch.Write(d);
                     // The method acknowledges the failure and then throws. Because _c stays FAIL,
                     // later reads return 0 without touching the channel.
                     throw InvalidOperation($"The {typeof(IChannel)} on {_adb!.ID} for {_path} reported an error.");
                  }
               }
            }

            //Fill the buffer...
            l = buffer.Length - t > _l - _o ? _l - _o : buffer.Length - t;
            // Copies the smaller of the remaining space and the remaining chunk bytes. With 100
            // bytes of room and 30 left in the chunk, 30 are copied and the next pass fetches a
            // new header.
            _d.Span.Slice(_o, l).CopyTo(buffer.Slice(t, l));
            t += l;
            _o += l;
            // Only delivered bytes advance the position; header bytes are never counted.
            _pos += l;
         }

         return t;
      }

      return 0;
   }

   /// <summary>
   /// Mirrors Read. Cancellation is checked before each pass and between body reads, and it ends
   /// the loop with the count copied so far instead of throwing.
   /// </summary>
   public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
   {
      if (CanRead == false) throw NotSupportedRead(null, typeof(SyncStream));

      //While the buffer isn't full and there's data to read...
      if (_o < _l || _c != Message.DONE && _c != Message.FAIL)
      {
         int l, r = 0;

         while (!cancellationToken.IsCancellationRequested && r < buffer.Length && _o <= _l)
         {
            //Check if we need to read a new chunk...
            if (_c != Message.DONE && _c != Message.FAIL && _o == _l)
            {
               if (await _ch!.ReadAsync(_d[..8], cancellationToken).ConfigureAwait(false) > 4)
               {
                  if ((_c = _d.Span.GetUInt32LE(0)) == Message.DATA)
                  {
                     var n = _d.Span.GetInt32LE(4);
                     if (n < 0 || n > MaxChunkLength) throw ExFactory.IO($"The {typeof(IChannel)} on {_adb!.ID} for {_path} sent an invalid chunk length ({n}).");
                     if ((_l = n) > _d.Length) _d = new byte[_l];

                     // The body-read loop is written as one statement. It stops when the chunk is
                     // full, when cancellation is requested, or when a read returns 0 or less.
                     for (int i = 0, o = 0; !cancellationToken.IsCancellationRequested && i < _l && (o = await _ch.ReadAsync(_d[i.._l], cancellationToken).ConfigureAwait(false)) > 0; i += o);
                     _o = 0;
                  }
                  else if (_c == Message.DONE)
                  {
                     var d = new Memory<byte>(new byte[8]);
                     d.Span.SetUInt32LE(0, Message.OKAY);
                     d.Span.SetUInt32LE(4, Message.QUIT);

                     await _ch.WriteAsync(d, cancellationToken).ConfigureAwait(false);
                     break;
                  }
                  else if (_c == Message.FAIL)
                  {
                     var d = new Memory<byte>(new byte[8]);
                     d.Span.SetUInt32LE(0, Message.OKAY);
                     d.Span.SetUInt32LE(4, Message.QUIT);

                     await _ch.WriteAsync(d, cancellationToken).ConfigureAwait(false);
                     throw InvalidOperation($"The {typeof(IChannel)} on {_adb!.ID} for {_path} reported an error.");
                  }
               }
            }

            //Fill the buffer...
            l = buffer.Length - r > _l - _o ? _l - _o : buffer.Length - r;
            _d.Slice(_o, l).CopyTo(buffer.Slice(r, l));
            r += l;
            _o += l;
            _pos += l;
         }

         return r;
      }

      return 0;
   }

   /// <summary>
   /// Validates the array arguments, then forwards to the Memory overload.
   /// </summary>
   public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
   {
      if (buffer == null) throw ArgumentNull("buffer", typeof(byte[]));
      if (offset < 0 || offset > buffer.Length) throw IndexOutOfRange("offset");
      if (count < 0 || count > buffer.Length - offset) throw IndexOutOfRange("count");
      if (CanRead == false) throw NotSupportedRead(null, typeof(SyncStream));

      return await ReadAsync(buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
   }

   /// <summary>
   /// The stream is forward-only, so seeking and SetLength always throw.
   /// </summary>
   public override long Seek(long offset, SeekOrigin origin) => throw NotSupportedSeek(null, typeof(SyncStream));
   public override void SetLength(long value) => throw NotSupported($"The {typeof(SyncStream)} doesn't support SetLength.");

   /// <summary>
   /// Validates the array arguments and the connection, then forwards to the span overload.
   /// </summary>
   public override void Write(byte[] buffer, int offset, int count)
   {
      if (buffer == null) throw ArgumentNull("buffer", typeof(byte[]));
      if (offset < 0 || offset > buffer.Length) throw IndexOutOfRange("offset");
      if (count < 0 || count > buffer.Length - offset) throw IndexOutOfRange("count");
      if (CanWrite == false) throw NotSupportedWrite(null, typeof(SyncStream));
      if (_ch?.IsConnected != true) throw InvalidOperation($"The underlying {typeof(IChannel)} isn't connected.");

      Write(buffer.AsSpan(offset, count));
   }

   /// <summary>
   /// Frames the input as DATA chunks, each an 8-byte header followed by at most MaxChunkLength
   /// bytes. A 150000-byte buffer goes out as frames carrying 65536, 65536 and 18928 bytes.
   /// </summary>
   public override void Write(ReadOnlySpan<byte> buffer)
   {
      if (CanWrite == false) throw NotSupportedWrite(null, typeof(SyncStream));
      if (_ch?.IsConnected != true) throw InvalidOperation($"The underlying {typeof(IChannel)} isn't connected.");

      int l, t = 0;
      // One frame buffer is reused for every chunk. The DATA id is written once, and only the
      // length field and the payload change between frames.
      var d = new Span<byte>(new byte[MaxChunkLength + 8]);
      d.SetUInt32LE(0, Message.DATA);

      while (t < buffer.Length)
      {
         l = buffer.Length - t > MaxChunkLength ? MaxChunkLength : buffer.Length - t;
         d.SetInt32LE(4, l);

         buffer.Slice(t, l).CopyTo(d[8..]);
         t += l;
         // Position grows by each chunk's payload size; header bytes are not counted.
         _pos += l;

         _ch.Write(d[..(8 + l)]);
         // The device stays silent during a send, so any pending input is treated as its failure
         // reply and stops the transfer.
         if (_ch.DataAvailable) throw InvalidOperation($"The {typeof(IChannel)} on {_adb!.ID} for {_path} reported an error.");
      }
   }

   /// <summary>
   /// Uses the same framing as Write. Cancellation is checked between chunks and ends the loop
   /// without throwing, so the remaining bytes are not sent.
   /// </summary>
   public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
   {
      if (CanWrite == false) throw NotSupportedWrite(null, typeof(SyncStream));
      if (_ch?.IsConnected != true) throw InvalidOperation($"The underlying {typeof(IChannel)} isn't connected.");

      int l, t = 0;
      // A Memory buffer is used here because a Span cannot live across the awaits below.
      var d = new Memory<byte>(new byte[MaxChunkLength + 8]);
      d.Span.SetUInt32LE(0, Message.DATA);

      while (!cancellationToken.IsCancellationRequested && t < buffer.Length)
      {
         l = buffer.Length - t > MaxChunkLength ? MaxChunkLength : buffer.Length - t;
         d.Span.SetInt32LE(4, l);

         buffer.Slice(t, l).CopyTo(d.Slice(8, l));
         t += l;
         _pos += l;

         await _ch.WriteAsync(d[..(8 + l)], cancellationToken).ConfigureAwait(false);
         if (_ch.DataAvailable) throw InvalidOperation($"The {typeof(IChannel)} on {_adb!.ID} for {_path} reported an error.");
      }
   }

   /// <summary>
   /// Validates the array arguments and the connection, then forwards to the ReadOnlyMemory
   /// overload.
   /// </summary>
   public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
   {
      if (buffer == null) throw ArgumentNull("buffer", typeof(byte[]));
      if (offset < 0 || offset > buffer.Length) throw IndexOutOfRange("offset");
      if (count < 0 || count > buffer.Length - offset) throw IndexOutOfRange("count");
      if (CanWrite == false) throw NotSupportedWrite(null, typeof(SyncStream));
      if (_ch?.IsConnected != true) throw InvalidOperation($"The underlying {typeof(IChannel)} isn't connected.");

      await WriteAsync(buffer.AsMemory(offset, count), cancellationToken).ConfigureAwait(false);
   }

   /// <summary>
   /// None always passes, and every other type needs its matching feature on the client. Any other
   /// value is refused, so the constructor throws NotSupported before a channel is opened.
   /// </summary>
   private bool CanCompress(CompressionType compression)
   {
      return compression switch
      {
         CompressionType.None => true,
         CompressionType.Brotli => _adb!.Features.Contains("sendrecv_v2_brotli"),
         CompressionType.LZ4 => _adb!.Features.Contains("sendrecv_v2_lz4"),
         CompressionType.Zstd => _adb!.Features.Contains("sendrecv_v2_zstd"),
         _ => false
      };
   }
}
