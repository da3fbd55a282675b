/*
 * Implements the bridge server's framing on top of IChannel: a request is four hexadecimal
 * characters giving the payload length, followed by that many payload bytes, and text replies use
 * the same framing. The write helpers validate their input, encode strings with the channel's
 * InputEncoding and send prefix and payload in one write. The read helpers take the four-character
 * length, then loop until exactly that many bytes have arrived and decode them with
 * OutputEncoding. When the stream ends early, reading returns -1 or null instead of throwing.
 */
using AndroidCtrl.Internal;
using AndroidCtrl.Tools;
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

namespace AndroidCtrl.ADB.Binary;

/// <summary>Provides extended methods that represent a connection to an <b>adb</b> device.</summary>
public static class ChannelExtensions
{
    /// <summary>Writes a string to the current stream, advances the current position within this stream by the number of characters written.</summary>
    /// <param name="channel">The <see cref="IChannel" />.</param>
    /// <param name="cmd">The command.</param>
    public static void WriteHexChunk(this IChannel channel, string cmd)
    {
        if (channel is null)
        {
            throw ExFactory.ArgumentNull(nameof(channel), typeof(IChannel));
        }

        if (string.IsNullOrEmpty(cmd))
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
        }

        // The prefix counts encoded bytes, not characters, so a string with multi-byte characters
        // gets a length larger than its character count.
        Span<byte> buffer = channel.InputEncoding.GetBytes(cmd);
        WriteHexChunk(channel, buffer);
    }

    /// <summary>Writes a sequence of bytes to the current stream, advances the current position within this stream by the number of bytes written.</summary>
    /// <param name="channel">The <see cref="IChannel" />.</param>
    /// <param name="buffer">The byte array from which to copy <paramref name="buffer.Length" /> bytes to the current stream.</param>
    public static void WriteHexChunk(this IChannel channel, ReadOnlySpan<byte> buffer)
    {
        if (channel is null)
        {
            throw ExFactory.ArgumentNull(nameof(channel), typeof(IChannel));
        }

        // Prefix and payload are copied into one buffer so they leave in a single Write call. The
        // 12-byte request "host:version" becomes "000C" followed by those 12 bytes.
        Span<byte> data = new byte[4 + buffer.Length];
        // X4 pads to at least four uppercase hex digits. A payload over 65535 bytes yields five
        // digits, which do not fit the four-byte slot and make CopyTo throw, so payloads are
        // limited to that size.
        Encoding.ASCII.GetBytes(buffer.Length.ToString("X4", CultureInfo.InvariantCulture)).AsSpan().CopyTo(data[..4]);
        buffer.CopyTo(data.Slice(4, buffer.Length));
        try
        {
            channel.Write(data);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>Writes a sequence of bytes to the current stream, advances the current position within this stream by the number of bytes written.</summary>
    /// <param name="channel">The <see cref="IChannel" />.</param>
    /// <param name="buffer">The buffer to write data from.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> from which to begin copying bytes to the stream.</param>
    /// <param name="count">The maximum number of bytes to write.</param>
    public static void WriteHexChunk(this IChannel channel, byte[] buffer, int offset, int count)
    {
        if (channel is null)
        {
            throw ExFactory.ArgumentNull(nameof(channel), typeof(IChannel));
        }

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

        // Only checks the range, then frames the slice exactly as the span overload does.
        WriteHexChunk(channel, buffer.AsSpan(offset, count));
    }

    /// <summary>Asynchronously writes a string to the current stream, advances the current position within this stream by the number of strings written, and monitors cancellation requests.</summary>
    /// <param name="channel">The <see cref="IChannel" />.</param>
    /// <param name="cmd">The command.</param>
    public static async Task WriteHexChunkAsync(this IChannel channel, string cmd)
    {
        if (channel is null)
        {
            throw ExFactory.ArgumentNull(nameof(channel), typeof(IChannel));
        }

        if (string.IsNullOrEmpty(cmd))
        {
            throw ExFactory.ArgumentNullOrEmpty(nameof(cmd), typeof(string));
        }

        // The same byte-count rule as the synchronous string overload applies.
        Memory<byte> buffer = channel.InputEncoding.GetBytes(cmd);
        await WriteHexChunkAsync(channel, buffer).ConfigureAwait(false);
    }

    /// <summary>Asynchronously writes a sequence of bytes to the current stream, advances the current position within this stream by the number of bytes written, and monitors cancellation requests.</summary>
    /// <param name="channel">The <see cref="IChannel" />.</param>
    /// <param name="buffer">The byte array from which to copy <paramref name="buffer.Length" /> bytes to the current stream.</param>
    public static async ValueTask WriteHexChunkAsync(this IChannel channel, ReadOnlyMemory<byte> buffer)
    {
        if (channel is null)
        {
            throw ExFactory.ArgumentNull(nameof(channel), typeof(IChannel));
        }

        // Uses the same single-buffer layout as the synchronous version, sent with one WriteAsync.
        Memory<byte> data = new byte[4 + buffer.Length];
        Encoding.ASCII.GetBytes(buffer.Length.ToString("X4", CultureInfo.InvariantCulture)).AsMemory().CopyTo(data[..4]);
        buffer.CopyTo(data[4..(4 + buffer.Length)]);
        try
        {
            await channel.WriteAsync(data).ConfigureAwait(false);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>Asynchronously writes a sequence of bytes to the current stream, advances the current position within this stream by the number of bytes written, and monitors cancellation requests.</summary>
    /// <param name="channel">The <see cref="IChannel" />.</param>
    /// <param name="buffer">The buffer to write data from.</param>
    /// <param name="offset">The zero-based byte offset in <paramref name="buffer" /> from which to begin copying bytes to the stream.</param>
    /// <param name="count">The maximum number of bytes to write.</param>
    public static async Task WriteHexChunkAsync(this IChannel channel, byte[] buffer, int offset, int count)
    {
        if (channel is null)
        {
            throw ExFactory.ArgumentNull(nameof(channel), typeof(IChannel));
        }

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

        await WriteHexChunkAsync(channel, buffer.AsMemory(offset, count)).ConfigureAwait(false);
    }

    /// <summary>Reads the length of the sequence of bytes.</summary>
    /// <param name="channel">The <see cref="IChannel" />.</param>
    public static int ReadHexLength(this IChannel channel)
    {
        if (channel is null)
        {
            throw ExFactory.ArgumentNull(nameof(channel), typeof(IChannel));
        }

        Span<byte> length = new byte[4];
        int read;
        int totalRead = 0;
        while (totalRead < 4 && (read = channel.Read(length[totalRead..4])) > 0)
        {
            totalRead += read;
        }

        // Reads repeat until all four characters are in; a stream that ends sooner returns -1. The
        // characters are converted with ToBytes and the first two resulting bytes are read
        // big-endian, so a successful result lies in 0..65535.
        return totalRead is 4
            ? Encoding.ASCII.GetString(length).ToBytes().GetUInt16BE(0)
            : -1;
    }

    /// <summary>Reads the length of the sequence of bytes.</summary>
    /// <param name="channel">The <see cref="IChannel" />.</param>
    public static async Task<int> ReadHexLengthAsync(this IChannel channel)
    {
        if (channel is null)
        {
            throw ExFactory.ArgumentNull(nameof(channel), typeof(IChannel));
        }

        Memory<byte> length = new byte[4];
        int read;
        var totalRead = 0;
        while (totalRead < 4 && (read = await channel.ReadAsync(length[totalRead..4]).ConfigureAwait(false)) > 0)
        {
            totalRead += read;
        }

        // Same rule as ReadHexLength: a stream that ends before four characters gives -1.
        return totalRead is 4
            ? Encoding.ASCII.GetString(length.Span).ToBytes().GetUInt16BE(0)
            : -1;
    }

    /// <summary>Reads a line of characters from the current stream and returns the data as a string.</summary>
    /// <param name="channel">The <see cref="IChannel" />.</param>
    public static string ReadText(this IChannel channel)
    {
        if (channel is null)
        {
            throw ExFactory.ArgumentNull(nameof(channel), typeof(IChannel));
        }

        int length;
        // A length of 0 or -1 both return null, so an empty reply cannot be told apart from a
        // failed read.
        if ((length = channel.ReadHexLength()) > 0)
        {
            int read;
            int totalRead = 0;
            Span<byte> buffer = new byte[length];
            // Stream reads may return only part of the payload, so this loops until length bytes
            // are in. For length 20, a read of 8 and then one of 12 gives totalRead 20. A read of
            // 0 means the stream ended and stops the loop.
            while (totalRead < length && (read = channel.Read(buffer[totalRead..length])) > 0)
            {
                totalRead += read;
            }

            // A payload cut short returns null rather than partial text.
            return totalRead == length
                ? channel.OutputEncoding.GetString(buffer)
                : null;
        }
        return null;
    }

    /// <summary>Asynchronously reads a line of characters from the current stream and returns the data as a string.</summary>
    /// <param name="channel">The <see cref="IChannel" />.</param>
    public static async Task<string> ReadTextAsync(this IChannel channel)
    {
        if (channel is null)
        {
            throw ExFactory.ArgumentNull(nameof(channel), typeof(IChannel));
        }

        int length;
        // Same rules as ReadText: a length of 0 or -1 returns null.
        if ((length = await channel.ReadHexLengthAsync().ConfigureAwait(false)) > 0)
        {
            int read;
            var totalRead = 0;
            Memory<byte> buffer = new byte[length];
            // Loops over partial reads exactly like ReadText; buffer[totalRead..length] always
            // asks only for the bytes still missing.
            while (totalRead < length && (read = await channel.ReadAsync(buffer[totalRead..length]).ConfigureAwait(false)) > 0)
            {
                totalRead += read;
            }

            return totalRead == length
                ? channel.OutputEncoding.GetString(buffer.Span)
                : null;
        }
        return null;
    }
}
