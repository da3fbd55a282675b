// Stand-in for an Android device: its bootloader, answering fastboot over TCP (the handshake "FB01", then
// packets of an 8-byte big-endian length and data; replies OKAY, FAIL, INFO and DATA). Partitions and the
// lock state are the device's own (Partitions.cs).
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace AndroidDevice
{
    internal sealed class Fastboot(Device d, NetworkStream net)
    {
        private const int MAX_DOWNLOAD = 16 << 20;
        /// <summary>Partitions that only an unlock_critical lets fastboot write.</summary>
        private static readonly string[] CRITICAL = ["bootloader"];
        private byte[]? _download;

        /// <summary>Answers commands until the host hangs up or the device leaves the bootloader.</summary>
        public async Task Serve()
        {
            try
            {
                var hello = new byte[4];
                await net.ReadExactlyAsync(hello);
                await net.WriteAsync("FB01"u8.ToArray());
                while (await Read() is byte[] packet)
                {
                    if (packet.Length > 0 && !await Command(Encoding.UTF8.GetString(packet))) break;
                }
            }
            catch (Exception e) when (e is IOException or EndOfStreamException) { }
        }

        /// <summary>Runs one command; false when the device leaves the bootloader.</summary>
        private async Task<bool> Command(string cmd)
        {
            int colon = cmd.IndexOf(':');
            string arg = colon < 0 ? "" : cmd[(colon + 1)..];
            switch (colon < 0 ? cmd : cmd[..colon])
            {
                case "getvar": await GetVar(arg); return true;
                case "download": await Download(arg); return true;
                case "flash": await Done(Unlocked(arg) ?? (_download is null ? "no image downloaded" : d.WritePartition(arg, _download))); return true;
                case "erase": await Done(Unlocked(arg) ?? Erase(arg)); return true;
                case "boot" when _download?.AsSpan().StartsWith("ANDROID!"u8) != true: await Fail("invalid boot image"); return true;
                // Boot checks only the ANDROID! magic and then reboots into the normal device
                // state, so the downloaded image is never run, whereas a real bootloader boots
                // that image without flashing it.
                case "boot" or "continue" or "reboot": return await Leave("device");
                case "reboot-bootloader": return await Leave("bootloader");
                case "reboot-recovery": return await Leave("recovery");
                case "reboot-fastboot": return await Leave("fastboot");
            }
            var words = cmd.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words is ["flashing", var what]) await Flashing(what);
            else if (words is ["oem", "backdoor", ..]) return await Backdoor(words[2..]);
            else await Fail($"unknown command '{cmd}'");
            return true;
        }

        private async Task GetVar(string name)
        {
            var vars = await Variables();
            if (name == "all")
            {
                foreach (var (k, v) in vars) await Reply($"INFO{k}:{v}");
                await Reply("OKAY");
            }
            else if (vars.TryGetValue(name, out var v)) await Reply("OKAY" + v);
            else await Fail("GetVar Variable Not found");
        }

        /// <summary>The bootloader's variables, read from the device's state.</summary>
        private async Task<Dictionary<string, string>> Variables()
        {
            var vars = new Dictionary<string, string>
            {
                ["product"] = Regex.Match(d.Banner, "ro.product.device=([^;]*)").Groups[1].Value,
                ["serialno"] = await d.GetProp("ro.serialno"),
                ["secure"] = d.DevInfo("unlocked") == "1" ? "no" : "yes",
                ["unlocked"] = d.DevInfo("unlocked") == "1" ? "yes" : "no",
                ["max-download-size"] = $"0x{MAX_DOWNLOAD:x}",
                ["is-userspace"] = d.State == "fastboot" ? "yes" : "no",
            };
            foreach (var (p, (size, type)) in Device.PARTITIONS)
            {
                vars[$"partition-size:{p}"] = $"0x{size:x}";
                vars[$"partition-type:{p}"] = type;
                vars[$"has-slot:{p}"] = "no";
                vars[$"is-logical:{p}"] = "no";
            }
            return vars;
        }

        /// <summary>download:SIZE (8 hex digits): DATA, the data in packets, OKAY.</summary>
        private async Task Download(string hex)
        {
            if (!int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int size) || size is <= 0 or > MAX_DOWNLOAD)
            {
                await Fail($"invalid download size '{hex}'");
                return;
            }
            await Reply($"DATA{size:x8}");
            var data = new byte[size];
            var head = new byte[8];
            for (int n = 0, len; n < size; n += len)
            {
                await net.ReadExactlyAsync(head);
                len = (int)Math.Min(BinaryPrimitives.ReadInt64BigEndian(head), size - n);
                await net.ReadExactlyAsync(data.AsMemory(n, len));
            }
            _download = data;
            await Reply("OKAY");
        }

        /// <summary>Why the partition can't be written in the lock state, or null.</summary>
        private string? Unlocked(string partition) =>
            d.DevInfo("unlocked") != "1" ? "Flashing is not allowed in Lock State"
            : CRITICAL.Contains(partition) && d.DevInfo("unlocked_critical") != "1" ? "Flashing critical partitions is not allowed in Lock State"
            : null;

        private string? Erase(string partition)
        {
            if (!Device.PARTITIONS.ContainsKey(partition)) return $"partition '{partition}' does not exist";
            // Erase leaves an empty file in place of the partition instead of clearing its full
            // size, so oem backdoor info then reports 0 bytes for it.
            File.WriteAllBytes(d.PartitionPath(partition), []);
            return null;
        }

        /// <summary>flashing lock|unlock|lock_critical|unlock_critical|lock_bootloader|get_unlock_ability|get_unlock_bootloader_nonce.</summary>
        private async Task Flashing(string what)
        {
            string key = what.EndsWith("_critical") ? "unlocked_critical" : "unlocked";
            switch (what)
            {
                case "unlock" or "unlock_critical" when d.DevInfo("unlock_ability") != "1": await Fail("Flashing Unlock is not allowed"); break;
                case "unlock" or "unlock_critical" when d.DevInfo(key) == "1": await Fail("Device already : unlocked!"); break;
                case "lock" or "lock_critical" when d.DevInfo(key) != "1": await Fail("Device already : locked!"); break;
                // Unlock and lock take effect at once, with no confirmation on the device and no
                // wipe of userdata, while a real bootloader asks on screen and erases user data
                // when the lock state changes.
                case "unlock" or "unlock_critical" or "lock" or "lock_critical":
                    d.SetDevInfo(key, what.StartsWith("unlock") ? "1" : "0");
                    await Reply("OKAY");
                    break;
                case "lock_bootloader":
                    d.SetDevInfo("unlocked", "0");
                    d.SetDevInfo("unlocked_critical", "0");
                    await Reply("OKAY");
                    break;
                case "get_unlock_ability":
                    await Reply($"INFOget_unlock_ability: {d.DevInfo("unlock_ability")}");
                    await Reply("OKAY");
                    break;
                case "get_unlock_bootloader_nonce":
                    d.SetDevInfo("unlock_nonce", Convert.ToHexString(RandomNumberGenerator.GetBytes(16)));
                    await Reply($"INFO{d.DevInfo("unlock_nonce")}");
                    await Reply("OKAY");
                    break;
                default: await Fail($"unknown flashing command '{what}'"); break;
            }
        }

        /// <summary>
        /// oem backdoor info (the lock state and the written partitions), get KEY (a lock state
        /// value), end (leaves the bootloader).
        /// </summary>
        private async Task<bool> Backdoor(string[] args)
        {
            switch (args)
            {
                case ["info"]:
                    foreach (var line in d.DevInfoLines()) await Reply($"INFO{line.Replace('=', ':')}");
                    foreach (var p in Device.PARTITIONS.Keys.Where(p => File.Exists(d.PartitionPath(p)))) await Reply($"INFO{p}: {new FileInfo(d.PartitionPath(p)).Length} bytes");
                    await Reply("OKAY");
                    return true;
                case ["get", var key] when d.DevInfoLines().Any(l => l.StartsWith(key + "=")):
                    await Reply($"INFO{key}: {d.DevInfo(key)}");
                    await Reply("OKAY");
                    return true;
                case ["end"]:
                    return await Leave("device");
                default:
                    await Fail($"unknown backdoor command '{string.Join(' ', args)}'");
                    return true;
            }
        }

        /// <summary>OKAY, then the device boots into a state.</summary>
        private async Task<bool> Leave(string state)
        {
            await Reply("OKAY");
            d.Reboot(state);
            return false;
        }

        private Task Done(string? error) => error is null ? Reply("OKAY") : Fail(error);

        private Task Fail(string why) => Reply("FAIL" + why);

        private async Task Reply(string text)
        {
            var packet = new byte[8 + Encoding.UTF8.GetByteCount(text)];
            BinaryPrimitives.WriteInt64BigEndian(packet, packet.Length - 8);
            Encoding.UTF8.GetBytes(text, packet.AsSpan(8));
            await net.WriteAsync(packet);
        }

        /// <summary>The next command packet; null when the host hangs up.</summary>
        private async Task<byte[]?> Read()
        {
            var head = new byte[8];
            if (await net.ReadAtLeastAsync(head, 8, throwOnEndOfStream: false) < 8) return null;
            long len = BinaryPrimitives.ReadInt64BigEndian(head);
            if (len is < 0 or > 4096) return null;
            var data = new byte[len];
            await net.ReadExactlyAsync(data);
            return data;
        }
    }
}
