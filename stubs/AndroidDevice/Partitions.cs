// Stand-in for an Android device: its partitions (files under dev/block/by-name), the bootloader's lock
// state (devinfo), dm-verity (the flags of the vbmeta image) and the mount state of /system and /vendor.
using System.Buffers.Binary;
using System.IO.Compression;

namespace AndroidDevice
{
    internal sealed partial class Device
    {
        /// <summary>The partition table: name, size in bytes, file system (what fastboot's partition-type gives).</summary>
        public static readonly Dictionary<string, (long Size, string Type)> PARTITIONS = new()
        {
            ["bootloader"] = (8L << 20, "raw"),
            ["boot"] = (64L << 20, "raw"),
            ["recovery"] = (64L << 20, "raw"),
            ["dtbo"] = (8L << 20, "raw"),
            ["vbmeta"] = (64L << 10, "raw"),
            ["misc"] = (1L << 20, "raw"),
            ["system"] = (2L << 30, "ext4"),
            ["vendor"] = (512L << 20, "ext4"),
            ["cache"] = (64L << 20, "ext4"),
            ["userdata"] = (4L << 30, "ext4"),
        };

        private const uint SPARSE_MAGIC = 0xED26FF3A;
        private const int AVB_FLAGS = 120, AVB_VERIFICATION_DISABLED = 2;

        private string DevInfoPath => Path.Combine(Root, "dev/block/by-name/devinfo");

        /// <summary>dm-verity as it was at boot; disable-verity/enable-verity take effect at the next boot.</summary>
        public bool VerityActive { get; private set; }

        /// <summary>Completes the device root with the partitions' folder, the lock state and the vbmeta image (verity on).</summary>
        public void PrepareStorage()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DevInfoPath)!);
            if (!File.Exists(DevInfoPath)) File.WriteAllText(DevInfoPath, "unlocked=0\nunlocked_critical=0\nunlock_ability=1\n");
            if (!File.Exists(PartitionPath("vbmeta")))
            {
                var avb = new byte[256];
                "AVB0"u8.CopyTo(avb);
                BinaryPrimitives.WriteUInt32BigEndian(avb.AsSpan(4), 1);
                File.WriteAllBytes(PartitionPath("vbmeta"), avb);
            }
            VerityActive = Verity();
        }

        public string PartitionPath(string name) => Path.Combine(Root, "dev/block/by-name", name);

        /// <summary>A value of the bootloader's lock state (unlocked, unlocked_critical, unlock_ability...).</summary>
        public string DevInfo(string key) =>
            File.ReadLines(DevInfoPath).Where(l => l.StartsWith(key + "=")).Select(l => l[(key.Length + 1)..]).LastOrDefault() ?? "";

        public IEnumerable<string> DevInfoLines() => File.ReadLines(DevInfoPath);

        public void SetDevInfo(string key, string value) =>
            File.WriteAllLines(DevInfoPath, File.ReadLines(DevInfoPath).Where(l => !l.StartsWith(key + "=")).Append($"{key}={value}").ToList());

        /// <summary>Writes a raw or Android sparse image to a partition; null when done, else why not.</summary>
        public string? WritePartition(string name, byte[] image)
        {
            if (!PARTITIONS.TryGetValue(name, out var p)) return $"partition '{name}' does not exist";
            var img = image.AsSpan();
            bool sparse = img.Length >= 28 && BinaryPrimitives.ReadUInt32LittleEndian(img) == SPARSE_MAGIC;
            long size = sparse ? (long)BinaryPrimitives.ReadUInt32LittleEndian(img[12..]) * BinaryPrimitives.ReadUInt32LittleEndian(img[16..]) : img.Length;
            if (size > p.Size) return $"image of {size} bytes is larger than partition '{name}'";
            using var f = new FileStream(PartitionPath(name), FileMode.OpenOrCreate);
            if (!sparse)
            {
                f.SetLength(0);
                f.Write(img);
                return null;
            }
            // Chunks: type u16, reserved u16, blocks u32, bytes u32 (with the header); raw, fill, don't care, crc32.
            int blockSize = (int)BinaryPrimitives.ReadUInt32LittleEndian(img[12..]), chunkHeader = BinaryPrimitives.ReadUInt16LittleEndian(img[10..]);
            int at = BinaryPrimitives.ReadUInt16LittleEndian(img[8..]);
            long pos = 0;
            for (uint i = 0, chunks = BinaryPrimitives.ReadUInt32LittleEndian(img[20..]); i < chunks; ++i)
            {
                ushort type = BinaryPrimitives.ReadUInt16LittleEndian(img[at..]);
                long bytes = BinaryPrimitives.ReadUInt32LittleEndian(img[(at + 4)..]) * blockSize;
                var body = img.Slice(at + chunkHeader, (int)BinaryPrimitives.ReadUInt32LittleEndian(img[(at + 8)..]) - chunkHeader);
                f.Position = pos;
                if (type == 0xCAC1) f.Write(body[..(int)bytes]);
                else if (type == 0xCAC2) for (long n = 0; n < bytes; n += 4) f.Write(body[..4]);
                pos += bytes;
                at += chunkHeader + body.Length;
            }
            return null;
        }

        /// <summary>
        /// Installs an update package as recovery does: each NAME.img of the zip goes to partition
        /// NAME; the outcome is recorded in /cache/recovery/last_install. Null when done, else why not.
        /// </summary>
        public string? InstallPackage(string zipPath, string shownPath)
        {
            string? error;
            try
            {
                using var zip = ZipFile.OpenRead(zipPath);
                var images = zip.Entries.Where(e => e.FullName.EndsWith(".img")).ToDictionary(e => e.FullName[..^4]);
                error = images.Count == 0 ? "no images in the package" : images.Keys.FirstOrDefault(k => !PARTITIONS.ContainsKey(k)) is string bad ? $"partition '{bad}' does not exist" : null;
                foreach (var (name, entry) in error is null ? images : [])
                {
                    using var data = new MemoryStream();
                    using (var s = entry.Open()) s.CopyTo(data);
                    error ??= WritePartition(name, data.ToArray());
                }
            }
            catch (InvalidDataException e)
            {
                error = $"not a zip package: {e.Message}";
            }
            Directory.CreateDirectory(Path.Combine(Root, "cache/recovery"));
            File.WriteAllText(Path.Combine(Root, "cache/recovery/last_install"), $"{shownPath}\n{(error is null ? 1 : 0)}\n");
            return error;
        }

        /// <summary>Whether the vbmeta image asks for verification (its flags lack VERIFICATION_DISABLED).</summary>
        public bool Verity()
        {
            var avb = File.ReadAllBytes(PartitionPath("vbmeta"));
            return avb.Length < AVB_FLAGS + 4 || (BinaryPrimitives.ReadUInt32BigEndian(avb.AsSpan(AVB_FLAGS)) & AVB_VERIFICATION_DISABLED) == 0;
        }

        /// <summary>Sets the flags of the vbmeta image; false when it is no AVB image.</summary>
        public bool SetVerity(bool on)
        {
            var avb = File.ReadAllBytes(PartitionPath("vbmeta"));
            if (avb.Length < AVB_FLAGS + 4 || !avb.AsSpan(0, 4).SequenceEqual("AVB0"u8)) return false;
            BinaryPrimitives.WriteUInt32BigEndian(avb.AsSpan(AVB_FLAGS), on ? 0u : 3u);
            File.WriteAllBytes(PartitionPath("vbmeta"), avb);
            return true;
        }
    }
}
