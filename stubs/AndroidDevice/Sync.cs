// Stand-in for an Android device: the sync: service (STAT/STA2/LST2, RECV/RCV2, SEND/SND2, DATA, DONE, QUIT; Brotli).
using System.Buffers.Binary;
using System.IO.Compression;
using System.IO.Pipelines;
using System.Text;

namespace AndroidDevice
{
    /// <summary>
    /// Requests are [id][length u32][payload], all little-endian. Files are read, written and
    /// stat'ed by toybox inside the device root as the shell user, so the device's own
    /// permissions and symlinks apply.
    /// </summary>
    internal static class Sync
    {
        private const int DATA_MAX = 64 * 1024;
        private const uint BROTLI = 1;
        private const string STAT_FORMAT = "'%d %i %f %h %u %g %s %X %Y %Z'";

        public static async Task Serve(Device d, AdbStream s)
        {
            var head = new byte[8];
            while (await s.ReadExactAsync(head))
            {
                string id = Encoding.ASCII.GetString(head, 0, 4);
                uint len = BinaryPrimitives.ReadUInt32LittleEndian(head.AsSpan(4));
                // "OKAY" + "QUIT" is how some hosts end a session after a pull's DONE.
                if (id is "QUIT" or "OKAY") return;
                if (len > 1024)
                {
                    await Fail(s, "path too long");
                    return;
                }
                var path = new byte[len];
                if (!await s.ReadExactAsync(path)) return;
                string p = Encoding.UTF8.GetString(path);
                var opt = new byte[id == "SND2" ? 12 : id == "RCV2" ? 8 : 0];
                if (!await s.ReadExactAsync(opt)) return;
                switch (id)
                {
                    case "STAT": await StatV1(d, s, p); break;
                    case "STA2": case "LST2": await StatV2(d, s, p, id); break;
                    case "RECV": case "RCV2": if (!await Recv(d, s, p, opt.Length > 0 ? Get(opt, 4) : 0)) return; break;
                    case "SEND": if (!await Send(d, s, p[..Math.Max(0, p.LastIndexOf(','))], ParseMode(p[(p.LastIndexOf(',') + 1)..]), 0)) return; break;
                    case "SND2": if (!await Send(d, s, p, Get(opt, 4), Get(opt, 8))) return; break;
                    default: await Fail(s, $"unknown sync request '{id}'"); return;
                }
            }
        }

        /// <summary>Fields dev ino mode nlink uid gid size atime mtime ctime, or an errno.</summary>
        private static async Task<(long[] Fields, int Errno)> Stat(Device d, string path, bool follow)
        {
            var (code, output, error) = await d.RunAsync($"exec stat {(follow ? "-L " : "")}-c {STAT_FORMAT} -- \"$1\"", path);
            // Any error whose message is not a missing file, denied access or a non-directory is
            // reported as errno 5 (EIO) here, while adbd sends the errno its own stat call got.
            if (code != 0) return ([], Errno(error));
            var f = output.Split(' ', StringSplitOptions.TrimEntries);
            return (f.Select((v, i) => i == 2 ? Convert.ToInt64(v, 16) : long.Parse(v)).ToArray(), 0);
        }

        private static async Task StatV1(Device d, AdbStream s, string path)
        {
            var (f, errno) = await Stat(d, path, false);
            var r = new byte[16];
            Set(r, 0, "STAT");
            if (errno == 0)
            {
                Set(r, 4, (uint)f[2]);
                Set(r, 8, (uint)f[6]);
                Set(r, 12, (uint)f[8]);
            }
            await s.WriteAsync(r);
        }

        private static async Task StatV2(Device d, AdbStream s, string path, string id)
        {
            var (f, errno) = await Stat(d, path, id == "STA2");
            var r = new byte[72];
            Set(r, 0, id);
            Set(r, 4, (uint)errno);
            if (errno == 0)
            {
                var span = r.AsSpan();
                BinaryPrimitives.WriteUInt64LittleEndian(span[8..], (ulong)f[0]);
                BinaryPrimitives.WriteUInt64LittleEndian(span[16..], (ulong)f[1]);
                for (int i = 2; i < 6; ++i) Set(r, 24 + (i - 2) * 4, (uint)f[i]);
                for (int i = 6; i < 10; ++i) BinaryPrimitives.WriteInt64LittleEndian(span[(40 + (i - 6) * 8)..], f[i]);
            }
            await s.WriteAsync(r);
        }

        /// <summary>Sends the file as DATA chunks and DONE, or FAIL; false when the session has to end.</summary>
        private static async Task<bool> Recv(Device d, AdbStream s, string path, uint compression)
        {
            // Only Brotli (1) is decoded here, so an RCV2 asking for LZ4 or Zstd, which adbd also
            // accepts, is answered with FAIL.
            if (compression > BROTLI) return await Fail(s, $"compression {compression} is not supported");
            using var p = d.Start("exec cat -- \"$1\"", cmdArgs: path);
            p.StandardInput.Close();
            var error = p.StandardError.ReadToEndAsync();
            var data = new DataWriter(s);
            await using (var to = compression == BROTLI ? new BrotliStream(data, CompressionLevel.Fastest, true) : (Stream)data)
            {
                await p.StandardOutput.BaseStream.CopyToAsync(to, DATA_MAX);
            }
            await p.WaitForExitAsync();
            if (p.ExitCode != 0) return await Fail(s, (await error).Trim());
            var done = new byte[8];
            Set(done, 0, "DONE");
            await s.WriteAsync(done);
            return true;
        }

        /// <summary>
        /// Makes the parent folders, writes the DATA chunks to the file, sets its mode and, on
        /// DONE, its mtime; answers OKAY or FAIL.
        /// </summary>
        private static async Task<bool> Send(Device d, AdbStream s, string path, uint mode, uint compression)
        {
            // Only the permission bits of the mode reach chmod, so a SEND whose mode marks a
            // symlink writes a regular file holding the link target, whereas adbd creates the
            // symlink.
            using var p = d.Start("d=${1%/*}; [ -z \"$d\" ] || mkdir -p \"$d\" && cat > \"$1\" && chmod \"$2\" \"$1\"",
                cmdArgs: [path, Convert.ToString(mode & 0x1FF, 8)]);
            var error = p.StandardError.ReadToEndAsync();
            var pipe = new Pipe(new PipeOptions(pauseWriterThreshold: 0));
            // A flag other than 0 or 1, such as adbd's LZ4 or Zstd flag, leaves no reader. The
            // upload is still read up to DONE and then answered with FAIL, and is never
            // decompressed.
            var from = compression switch
            {
                0 => pipe.Reader.AsStream(),
                BROTLI => new BrotliStream(pipe.Reader.AsStream(), CompressionMode.Decompress),
                _ => null,
            };
            var copy = CopyToStdin(from, p.StandardInput.BaseStream);
            var head = new byte[8];
            while (await s.ReadExactAsync(head))
            {
                string id = Encoding.ASCII.GetString(head, 0, 4);
                uint len = Get(head, 4);
                if (id == "DATA" && len <= DATA_MAX)
                {
                    var data = new byte[len];
                    if (!await s.ReadExactAsync(data)) break;
                    await pipe.Writer.WriteAsync(data);
                }
                else if (id == "DONE")
                {
                    await pipe.Writer.CompleteAsync();
                    bool copied = await copy;
                    await p.WaitForExitAsync();
                    if (p.ExitCode != 0) return await Fail(s, (await error).Trim());
                    if (!copied) return await Fail(s, $"the data could not be decompressed (compression {compression})");
                    var touch = await d.RunAsync("exec touch -d \"@$2\" -- \"$1\"", path, len.ToString());
                    if (touch.Code != 0) return await Fail(s, touch.Error.Trim());
                    var okay = new byte[8];
                    Set(okay, 0, "OKAY");
                    await s.WriteAsync(okay);
                    return true;
                }
                else return await Fail(s, $"invalid data message '{id}'");
            }
            p.Kill(true);
            return false;
        }

        /// <summary>Feeds the received data to the writing process; false if it cannot be read (unknown compression or bad compressed data).</summary>
        private static async Task<bool> CopyToStdin(Stream? from, Stream stdin)
        {
            try
            {
                if (from is not null) await from.CopyToAsync(stdin);
                return from is not null;
            }
            catch (InvalidDataException) { return false; }
            catch (IOException) { return true; }
            finally
            {
                try { stdin.Close(); } catch (IOException) { }
            }
        }

        private static async Task<bool> Fail(AdbStream s, string message)
        {
            var text = Encoding.UTF8.GetBytes(message);
            var r = new byte[8 + text.Length];
            Set(r, 0, "FAIL");
            Set(r, 4, (uint)text.Length);
            text.CopyTo(r, 8);
            await s.WriteAsync(r);
            return false;
        }

        /// <summary>The errno of a toybox error message.</summary>
        private static int Errno(string error) =>
            error.Contains("No such file") ? 2 : error.Contains("Permission denied") ? 13 : error.Contains("Not a directory") ? 20 : 5;

        /// <summary>The mode after the comma of SEND: octal with a leading 0, hex with 0x, else decimal (as strtoul with base 0).</summary>
        private static uint ParseMode(string mode) =>
            mode.StartsWith("0x") ? Convert.ToUInt32(mode[2..], 16) : mode.StartsWith('0') ? Convert.ToUInt32(mode, 8) : uint.Parse(mode);

        /// <summary>Writes everything given to it as DATA chunks of at most 64 KiB.</summary>
        private sealed class DataWriter(AdbStream s) : Stream
        {
            public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
            {
                for (int n; !buffer.IsEmpty; buffer = buffer[n..])
                {
                    n = Math.Min(buffer.Length, DATA_MAX);
                    var chunk = new byte[8 + n];
                    Set(chunk, 0, "DATA");
                    Set(chunk, 4, (uint)n);
                    buffer[..n].CopyTo(chunk.AsMemory(8));
                    await s.WriteAsync(chunk, cancellationToken);
                }
            }

            public override void Write(byte[] buffer, int offset, int count) => WriteAsync(buffer.AsMemory(offset, count)).AsTask().GetAwaiter().GetResult();
            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }

        private static uint Get(byte[] b, int pos) => BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(pos));
        private static void Set(byte[] b, int pos, uint v) => BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(pos), v);
        private static void Set(byte[] b, int pos, string id) => Encoding.ASCII.GetBytes(id, 0, 4, b, pos);
    }
}
