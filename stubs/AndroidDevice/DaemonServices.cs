// Stand-in for an Android device: adbd's services beyond shell and sync: framebuffer, root/unroot, tcpip/usb,
// reboot, remount, verity, sideload and rescue, backup/restore, jdwp and abb_exec.
using System.Buffers.Binary;
using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace AndroidDevice
{
    internal static class DaemonServices
    {
        /// <summary>The properties that rescue-getprop gives.</summary>
        private static readonly string[] RESCUE_PROPS =
        [
            "ro.build.date.utc", "ro.build.fingerprint", "ro.build.flavor", "ro.build.id", "ro.build.product",
            "ro.build.tags", "ro.build.version.incremental", "ro.product.device", "ro.product.vendor.device",
        ];

        /// <summary>The handler of one of these services, or null.</summary>
        public static Func<AdbStream, Task>? Find(Device d, string service)
        {
            string arg = service[(service.IndexOf(':') + 1)..];
            bool Is(string prefix, string state = "") => service.StartsWith(prefix) && (state.Length == 0 || d.State == state);
            return service switch
            {
                "framebuffer:" => s => Framebuffer(d, s),
                "root:" or "unroot:" => s => Root(d, s, service == "root:"),
                "usb:" => s => TcpIp(d, s, "0"),
                "remount:" => s => Remount(d, s),
                "enable-verity:" or "disable-verity:" => s => Verity(d, s, service == "enable-verity:"),
                "restore:" => s => Restore(d, s),
                "jdwp" or "track-jdwp" => s => Jdwp(d, s, service == "track-jdwp"),
                _ when Is("tcpip:") => s => TcpIp(d, s, arg),
                _ when Is("reboot:") => s => Reboot(d, arg),
                _ when Is("sideload-host:", "sideload") || Is("rescue-install:", "rescue") => s => SideloadHost(d, s, arg),
                _ when Is("sideload:", "sideload") => s => Sideload(d, s, arg),
                _ when Is("rescue-getprop:", "rescue") => s => RescueGetProp(d, s, arg),
                _ when Is("rescue-wipe:", "rescue") => s => RescueWipe(d, s, arg),
                _ when Is("backup:") => s => Backup(d, s, arg),
                _ when Is("abb_exec:") => s => AbbExec(d, s, arg.Split('\0')),
                _ => null,
            };
        }

        /// <summary>
        /// One frame: a version 2 header (version, bpp, colour space, size, width, height and the
        /// offset/length of red, blue, green, alpha), then the pixels of /dev/graphics/fb0 (RGBA).
        /// </summary>
        private static async Task Framebuffer(Device d, AdbStream s)
        {
            var size = (await File.ReadAllTextAsync(Path.Combine(d.Root, "data/system/fb.size"))).Trim().Split('x');
            uint width = uint.Parse(size[0]), height = uint.Parse(size[1]);
            var pixels = new byte[width * height * 4];
            await using (var fb = File.OpenRead(Path.Combine(d.Root, "dev/graphics/fb0"))) await fb.ReadAtLeastAsync(pixels, pixels.Length, false);
            uint[] fields = [2, 32, 1, (uint)pixels.Length, width, height, 0, 8, 16, 8, 8, 8, 24, 8];
            var head = new byte[fields.Length * 4];
            for (int i = 0; i < fields.Length; ++i) BinaryPrimitives.WriteUInt32LittleEndian(head.AsSpan(i * 4), fields[i]);
            await s.WriteAsync(head);
            await s.WriteAsync(pixels);
        }

        private static async Task Root(Device d, AdbStream s, bool root)
        {
            string reply = root == d.AdbdRoot ? (root ? "adbd is already running as root\n" : "adbd not running as root\n")
                : root && await d.GetProp("ro.debuggable") != "1" ? "adbd cannot run as root in production builds\n"
                : root ? "restarting adbd as root\n" : "restarting adbd as non root\n";
            if (reply.StartsWith("restarting")) await d.SetProp("service.adb.root", root ? "1" : "0");
            await Write(s, reply);
            if (reply.StartsWith("restarting")) d.RestartAdbd();
        }

        /// <summary>tcpip:PORT, or usb: (port 0): adbd restarts listening on that TCP port as well, or on USB only.</summary>
        private static async Task TcpIp(Device d, AdbStream s, string port)
        {
            if (!int.TryParse(port, out int p) || p < 0 || p > 65535)
            {
                await Write(s, $"invalid port {port}\n");
                return;
            }
            await d.SetProp("service.adb.tcp.port", port);
            await Write(s, p > 0 ? $"restarting in TCP mode port: {p}\n" : "restarting in USB mode\n");
            d.RestartAdbd();
        }

        /// <summary>reboot:[bootloader|fastboot|recovery|rescue|sideload|sideload-auto-reboot|dfu|download]; anything else boots Android.</summary>
        private static Task Reboot(Device d, string mode)
        {
            d.SideloadAutoReboot = mode == "sideload-auto-reboot";
            d.Reboot(mode switch
            {
                "bootloader" or "fastboot" or "recovery" or "rescue" or "sideload" or "dfu" or "download" => mode,
                "sideload-auto-reboot" => "sideload",
                _ => "device",
            });
            return Task.CompletedTask;
        }

        /// <summary>Remounts /system (and /vendor) read-write: needs adbd as root and dm-verity off since boot.</summary>
        private static async Task Remount(Device d, AdbStream s)
        {
            if (!d.AdbdRoot) await Write(s, "Not running as root. Try \"adb root\" first.\nremount failed\n");
            else if (d.VerityActive) await Write(s, "dm-verity is enabled on /system. Use \"adb disable-verity\" and reboot.\nremount failed\n");
            else
            {
                var (code, output, error) = await d.RemountSystem("rw");
                await Write(s, output + error + (code == 0 ? "remount succeeded\n" : "remount failed\n"));
            }
        }

        /// <summary>enable-verity:/disable-verity: set the flags of the vbmeta image; they take effect at the next boot.</summary>
        private static async Task Verity(Device d, AdbStream s, bool on)
        {
            string word = on ? "enabled" : "disabled";
            await Write(s, !d.AdbdRoot ? "Error getting verity state. Try adb root first?\n"
                : d.Verity() == on ? $"verity is already {word}\n"
                : !d.SetVerity(on) ? "Error setting verity\n"
                : $"Successfully {word} verity\nNow reboot your device for settings to take effect\n");
        }

        /// <summary>
        /// sideload-host:SIZE:BLOCK / rescue-install:SIZE:BLOCK: the device asks for each block by
        /// its number (8 digits), installs the package, then answers DONEDONE or FAILFAIL.
        /// </summary>
        private static async Task SideloadHost(Device d, AdbStream s, string arg)
        {
            var a = arg.Split(':');
            if (a.Length != 2 || !long.TryParse(a[0], out long size) || !int.TryParse(a[1], out int block) || size <= 0 || block <= 0)
            {
                await Write(s, "FAILFAIL");
                return;
            }
            string package = Package(d);
            await using (var f = File.Create(package))
            {
                for (long n = 0; n * block < size; ++n)
                {
                    await Write(s, $"{n:D8}");
                    var data = new byte[Math.Min(block, size - n * block)];
                    if (!await s.ReadExactAsync(data)) return;
                    await f.WriteAsync(data);
                }
            }
            await Install(d, s, package, "DONEDONE", "FAILFAIL");
        }

        /// <summary>sideload:SIZE (before sideload-host): the whole package, then OKAY or FAIL.</summary>
        private static async Task Sideload(Device d, AdbStream s, string arg)
        {
            if (!int.TryParse(arg, out int size) || size <= 0)
            {
                await Write(s, "FAIL");
                return;
            }
            var data = new byte[size];
            if (!await s.ReadExactAsync(data)) return;
            string package = Package(d);
            await File.WriteAllBytesAsync(package, data);
            await Install(d, s, package, "OKAY", "FAIL");
        }

        private static string Package(Device d)
        {
            Directory.CreateDirectory(Path.Combine(d.Root, "sideload"));
            return Path.Combine(d.Root, "sideload/package.zip");
        }

        /// <summary>Installs a received package; after a sideload recovery shows its menu again (or Android boots).</summary>
        private static async Task Install(Device d, AdbStream s, string package, string done, string fail)
        {
            string? error = d.InstallPackage(package, "/sideload/package.zip");
            if (error is not null) Console.WriteLine($"install: {error}");
            await Write(s, error is null ? done : fail);
            if (d.State == "sideload") d.Reboot(d.SideloadAutoReboot ? "device" : "recovery");
        }

        /// <summary>rescue-getprop:NAME, or all of them as [name]: [value] lines with an empty NAME.</summary>
        private static async Task RescueGetProp(Device d, AdbStream s, string name)
        {
            if (name.Length > 0) await Write(s, RESCUE_PROPS.Contains(name) ? await d.GetProp(name) + "\n" : "");
            else foreach (var p in RESCUE_PROPS) await Write(s, $"[{p}]: [{await d.GetProp(p)}]\n");
        }

        /// <summary>rescue-wipe:userdata:8: a factory reset (/data emptied and made afresh), then DONEDONE.</summary>
        private static async Task RescueWipe(Device d, AdbStream s, string arg)
        {
            var a = arg.Split(':');
            bool ok = a.Length == 2 && a[0] == "userdata";
            if (ok)
            {
                var data = new DirectoryInfo(Path.Combine(d.Root, "data"));
                foreach (var e in data.EnumerateFileSystemInfos())
                {
                    if (e is DirectoryInfo dir && e.LinkTarget is null) dir.Delete(true);
                    else e.Delete();
                }
                d.Prepare();
            }
            await Write(s, ok ? "DONEDONE" : "FAILFAIL");
        }

        /// <summary>
        /// backup:ARGS ([-apk] [-shared] [-all] [PACKAGE...]): the backup file: "ANDROID BACKUP",
        /// version, compressed, encryption, then a zlib-compressed tar of apps/PACKAGE/r/... (the
        /// app's data folder) and shared/0/... (the shared storage), read in the device as root.
        /// </summary>
        private static async Task Backup(Device d, AdbStream s, string args)
        {
            var (_, list, _) = await d.RunAsync("eval \"set -- $1\"; for a; do print -r -- \"$a\"; done", args);
            var argv = list.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var packages = argv.Contains("-all")
                ? Directory.GetDirectories(Path.Combine(d.Root, "data/data")).Select(Path.GetFileName).OfType<string>().Order().ToArray()
                : argv.Where(a => !a.StartsWith('-')).ToArray();
            await s.WriteAsync("ANDROID BACKUP\n5\n1\nnone\n"u8.ToArray());
            await using var z = new ZLibStream(s, CompressionLevel.Fastest, leaveOpen: true);
            await using var tar = new TarWriter(z, TarEntryFormat.Pax, leaveOpen: true);
            foreach (var p in packages) await Archive(d, $"/data/data/{p}", $"apps/{p}/r/", tar);
            if (argv.Contains("-shared")) await Archive(d, "/storage/emulated/0", "shared/0/", tar);
        }

        private static async Task Archive(Device d, string dir, string prefix, TarWriter to)
        {
            using var p = d.Start("cd \"$1\" && exec busybox tar -c -f - .", root: true, cmdArgs: dir);
            p.StandardInput.Close();
            _ = p.StandardError.ReadToEndAsync();
            var from = new TarReader(p.StandardOutput.BaseStream);
            while (await from.GetNextEntryAsync(copyData: true) is TarEntry e)
            {
                string name = e.Name.StartsWith("./") ? e.Name[2..] : e.Name;
                if (name.Length > 0) await to.WriteEntryAsync(new PaxTarEntry(e) { Name = prefix + name });
            }
            await p.WaitForExitAsync();
        }

        /// <summary>restore: a backup file as backup: writes it; its entries go back into place in the device (as root).</summary>
        private static async Task Restore(Device d, AdbStream s)
        {
            var head = new string[4];
            for (int i = 0; i < head.Length; ++i) head[i] = await ReadLine(s);
            if (head[0] != "ANDROID BACKUP" || head[3] != "none") return;
            Stream body = head[2] == "1" ? new ZLibStream(s, CompressionMode.Decompress, leaveOpen: true) : s;
            using var p = d.Start("exec busybox tar -x -f - -C /", root: true);
            _ = p.StandardOutput.ReadToEndAsync();
            _ = p.StandardError.ReadToEndAsync();
            await using (var to = new TarWriter(p.StandardInput.BaseStream, TarEntryFormat.Pax))
            {
                var from = new TarReader(body);
                while (await from.GetNextEntryAsync(copyData: true) is TarEntry e)
                {
                    var m = Regex.Match(e.Name, "^(apps/(?<pkg>[^/]+)/r|shared/0)/(?<path>.+)$");
                    if (m.Success) await to.WriteEntryAsync(new PaxTarEntry(e) { Name = (m.Groups["pkg"].Success ? $"data/data/{m.Groups["pkg"].Value}/" : "storage/emulated/0/") + m.Groups["path"].Value });
                }
            }
            await p.WaitForExitAsync();
        }

        /// <summary>
        /// jdwp: the pids of the Java processes (those zygote forked: system_server and the apps, as
        /// ps shows them), then the stream closes; track-jdwp: the list with a 4-digit hex length,
        /// again on every change.
        /// </summary>
        private static async Task Jdwp(Device d, AdbStream s, bool track)
        {
            for (string last = "\0"; !s.Closed.IsCancellationRequested; await Task.Delay(500))
            {
                var (_, ps, _) = await d.RunAsync("exec ps");
                string pids = string.Concat(ps.Split('\n').Skip(1).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    .Where(f => f.Length == 3 && (f[2] == "system_server" || f[2].Contains('.') && !f[2].Contains('/'))).Select(f => f[1] + "\n"));
                if (!track)
                {
                    await Write(s, pids);
                    return;
                }
                if (pids != last) await Write(s, $"{Encoding.UTF8.GetByteCount(pids):x4}{pids}");
                last = pids;
            }
        }

        /// <summary>abb_exec:SERVICE\0ARG...: the service's command (cmd SERVICE ARG...) with the stream as stdin and its output.</summary>
        private static async Task AbbExec(Device d, AdbStream s, string[] argv)
        {
            using var p = d.Start("exec cmd \"$@\"", mergeStderr: true, cmdArgs: argv);
            using var kill = s.Closed.Register(() => { try { p.Kill(true); } catch (InvalidOperationException) { } });
            _ = Task.Run(async () =>
            {
                try
                {
                    await s.CopyToAsync(p.StandardInput.BaseStream);
                    p.StandardInput.Close();
                }
                catch (Exception e) when (e is IOException or ObjectDisposedException) { }
            });
            _ = p.StandardError.BaseStream.CopyToAsync(Stream.Null);
            await p.StandardOutput.BaseStream.CopyToAsync(s);
            await p.WaitForExitAsync();
        }

        private static async Task<string> ReadLine(AdbStream s)
        {
            var line = new List<byte>();
            var b = new byte[1];
            while (await s.ReadExactAsync(b) && b[0] != '\n') line.Add(b[0]);
            return Encoding.UTF8.GetString(line.ToArray());
        }

        private static Task Write(AdbStream s, string text) => s.WriteAsync(Encoding.UTF8.GetBytes(text)).AsTask();
    }
}
