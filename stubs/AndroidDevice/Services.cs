// Stand-in for an Android device: the device services (shell v1/v2, exec, sync, tcp, reverse).
using System.Buffers.Binary;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AndroidDevice
{
    /// <summary>
    /// Maps adb service names to handlers that run commands through Device, relay TCP connections
    /// and keep a connection's reverse forwards. Shell v1 and exec merge stderr into the stream,
    /// while shell v2 frames stdout, stderr and the exit code. Reverse listeners stop when the
    /// connection ends.
    /// </summary>
    internal static class Services
    {
        /// <summary>The handler of a service name, or null for a service the device refuses.</summary>
        public static Func<AdbStream, Task>? Find(Device d, AdbConnection con, string service)
        {
            if (service.StartsWith("shell:") || service.StartsWith("shell,"))
            {
                // shell[,v2][,TERM=x][,raw|,pty]:cmd; without raw/pty an empty cmd gets a pty.
                int colon = service.IndexOf(':');
                var opts = service[5..colon].Split(',', StringSplitOptions.RemoveEmptyEntries);
                string cmd = service[(colon + 1)..];
                bool pty = opts.Contains("pty") || (!opts.Contains("raw") && cmd.Length == 0);
                string term = opts.FirstOrDefault(o => o.StartsWith("TERM="))?[5..] ?? "dumb";
                return opts.Contains("v2") ? s => ShellV2(d, s, cmd, pty, term) : s => Raw(d, s, cmd.Length == 0 ? null : cmd, pty);
            }
            if (service.StartsWith("exec:")) return s => Raw(d, s, service[5..], false);
            if (service == "sync:") return s => Sync.Serve(d, s);
            if (service.StartsWith("tcp:")) return s => Tcp(service[4..], s);
            if (service.StartsWith("reverse:")) return s => Reverse(d, con, s, service[8..]);
            return DaemonServices.Find(d, service);
        }

        /// <summary>Shell v1 and exec: raw bytes both ways; stderr goes with stdout; the stream closes when the command ends.</summary>
        private static async Task Raw(Device d, AdbStream s, string? cmd, bool pty)
        {
            using var p = d.Start(cmd, pty, mergeStderr: true);
            using var kill = s.Closed.Register(() => Kill(p));
            _ = CopyInput(s, p.StandardInput.BaseStream);
            _ = p.StandardError.BaseStream.CopyToAsync(Stream.Null);
            await p.StandardOutput.BaseStream.CopyToAsync(s);
            await p.WaitForExitAsync();
        }

        /// <summary>
        /// Shell v2: packets [id u8][length u32][data]; in: 0 stdin, 4 close stdin, 5 window
        /// size; out: 1 stdout, 2 stderr, 3 exit code.
        /// </summary>
        private static async Task ShellV2(Device d, AdbStream s, string cmd, bool pty, string term)
        {
            using var p = d.Start(cmd.Length == 0 ? null : cmd, pty, term: term);
            using var kill = s.Closed.Register(() => Kill(p));
            _ = Task.Run(async () =>
            {
                var stdin = p.StandardInput.BaseStream;
                var head = new byte[5];
                while (await s.ReadExactAsync(head))
                {
                    var data = new byte[BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(1))];
                    if (!await s.ReadExactAsync(data)) break;
                    try
                    {
                        if (head[0] == 0) { await stdin.WriteAsync(data); await stdin.FlushAsync(); }
                        else if (head[0] == 4) stdin.Close();
                        else if (head[0] == 5 && pty) Device.Resize(p, Encoding.ASCII.GetString(data));
                    }
                    catch (Exception e) when (e is IOException or ObjectDisposedException or InvalidOperationException) { }
                }
            });
            await Task.WhenAll(Packets(s, p.StandardOutput.BaseStream, 1), Packets(s, p.StandardError.BaseStream, 2));
            await p.WaitForExitAsync();
            await s.WriteAsync(new byte[] { 3, 1, 0, 0, 0, (byte)p.ExitCode });
        }

        private static async Task Packets(AdbStream s, Stream from, byte id)
        {
            var buf = new byte[5 + 32 * 1024];
            for (int n; (n = await from.ReadAsync(buf.AsMemory(5))) > 0;)
            {
                buf[0] = id;
                BinaryPrimitives.WriteInt32LittleEndian(buf.AsSpan(1), n);
                await s.WriteAsync(buf.AsMemory(0, 5 + n));
            }
        }

        private static async Task CopyInput(AdbStream s, Stream stdin)
        {
            try
            {
                await s.CopyToAsync(stdin, 1);
                stdin.Close();
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException) { }
        }

        private static void Kill(Process p)
        {
            try { p.Kill(true); } catch (Exception e) when (e is InvalidOperationException or System.ComponentModel.Win32Exception) { }
        }

        /// <summary>tcp:PORT or tcp:HOST:PORT: a connection from the device to a port of its own network.</summary>
        private static async Task Tcp(string target, AdbStream s)
        {
            int colon = target.LastIndexOf(':');
            using var c = new TcpClient();
            await c.ConnectAsync(colon < 0 ? "127.0.0.1" : target[..colon], int.Parse(target[(colon + 1)..]));
            await Relay(s, c.GetStream());
        }

        private static async Task Relay(AdbStream s, NetworkStream net)
        {
            try { await Task.WhenAny(s.CopyToAsync(net), net.CopyToAsync(s)); }
            catch (Exception e) when (e is IOException or SocketException) { }
        }

        /// <summary>
        /// reverse:forward:[norebind:]LOCAL;REMOTE, killforward:LOCAL, killforward-all,
        /// list-forward (answered with the list alone). A reverse forward listens on the device
        /// (tcp ports on the device's address) and opens REMOTE on the host for each connection.
        /// </summary>
        private static async Task Reverse(Device d, AdbConnection con, AdbStream s, string request)
        {
            string reply = "OKAY";
            if (request == "list-forward")
            {
                string list = string.Concat(con.Reverses.Select(r => $"(reverse) {r.Key} {r.Value.Remote}\n"));
                reply = $"{Encoding.UTF8.GetByteCount(list):x4}{list}";
            }
            else if (request == "killforward-all")
            {
                foreach (var local in con.Reverses.Keys) StopReverse(con, local);
            }
            else if (request.StartsWith("killforward:"))
            {
                if (!StopReverse(con, request[12..])) reply = Fail($"listener '{request[12..]}' not found");
            }
            else if (request.StartsWith("forward:"))
            {
                bool noRebind = request.StartsWith("forward:norebind:");
                var spec = request[(noRebind ? 17 : 8)..].Split(';');
                if (spec.Length != 2 || !spec[0].StartsWith("tcp:") || !int.TryParse(spec[0][4..], out int port)) reply = Fail($"cannot bind listener: unsupported '{request}'");
                else if (con.Reverses.TryGetValue(spec[0], out var r) && noRebind) reply = Fail("cannot rebind existing socket");
                else if (r.Listener is not null) con.Reverses[spec[0]] = (r.Listener, spec[1]);
                else
                {
                    // For tcp:0 the listener takes a free port, but the reply stays a bare OKAY
                    // and the forward is kept under tcp:0, while adb answers with the port it
                    // picked.
                    var listener = new TcpListener(d.Address, port);
                    listener.Start();
                    con.Reverses[spec[0]] = (listener, spec[1]);
                    _ = AcceptReverse(con, spec[0], listener);
                }
            }
            else reply = Fail($"unknown reverse request '{request}'");
            await s.WriteAsync(Encoding.UTF8.GetBytes(reply));
        }

        private static string Fail(string message) => $"FAIL{Encoding.UTF8.GetByteCount(message):x4}{message}";

        private static bool StopReverse(AdbConnection con, string local)
        {
            if (!con.Reverses.TryRemove(local, out var r)) return false;
            r.Listener.Stop();
            return true;
        }

        private static async Task AcceptReverse(AdbConnection con, string local, TcpListener listener)
        {
            using var ended = con.Ended.Token.Register(listener.Stop);
            try
            {
                while (true)
                {
                    var c = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(async () =>
                    {
                        using (c)
                        {
                            if (!con.Reverses.TryGetValue(local, out var r)) return;
                            using var s = await con.OpenAsync(r.Remote);
                            if (s is not null) await Relay(s, c.GetStream());
                        }
                    });
                }
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException) { }
        }
    }
}
