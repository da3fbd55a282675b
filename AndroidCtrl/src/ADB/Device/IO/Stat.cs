/*
 * Decodes a sync stat response into read-only properties. The first four bytes, read
 * little-endian, select the layout: STA2 needs at least 72 bytes and fills every field at fixed
 * offsets, while STAT needs 16 bytes and fills only mode, size and one timestamp. A span with any
 * other ID or too few bytes throws.
 */
using AndroidCtrl.Internal;
using System;

namespace AndroidCtrl.ADB.Device.IO
{
    public class Stat
    {
        public Stat(ReadOnlySpan<byte> bytes)
        {
            uint val;

            if (bytes.Length == 0)
                throw ExFactory.ArgumentNullOrEmpty(nameof(bytes), typeof(ReadOnlySpan<byte>));

            val = bytes.GetUInt32LE(0);
            // STA2 layout: ID, error, then dev and inode as 64-bit values, four 32-bit fields from
            // offset 24, size at 40 and three 64-bit times ending at byte 72.
            if (val == (uint)SyncCmd.STA2 && bytes.Length >= 72)
            {
                ID= SyncCmd.STA2;
                Error = bytes.GetUInt32LE(4);
                Dev = bytes.GetUInt64LE(8);
                INode = bytes.GetUInt64LE(16);
                Mode = bytes.GetUInt32LE(24);
                NLink = bytes.GetUInt32LE(28);
                UID = bytes.GetUInt32LE(32);
                GID = bytes.GetUInt32LE(36);
                Size = bytes.GetUInt64LE(40);
                ATime = bytes.GetInt64LE(48);
                MTime = bytes.GetInt64LE(56);
                CTime = bytes.GetInt64LE(64);
            }
            else if (val == (uint)SyncCmd.STAT && bytes.Length >= 16)
            {
                ID = SyncCmd.STAT;
                Mode = bytes.GetUInt32LE(4);
                Size = bytes.GetUInt32LE(8);
                // STAT carries one 32-bit time, copied into all three times; Error, Dev, INode,
                // NLink, UID and GID stay 0.
                ulong mt = bytes.GetUInt32LE(12);
                CTime = ATime = MTime = (long)mt;
            }
            else
                throw ExFactory.Argument(nameof(bytes), $"The provided {typeof(ReadOnlySpan<byte>)} is no valid {SyncCmd.STAT} or {SyncCmd.STA2} response.");
        }


        /// <summary>
        /// Tells callers which layout was decoded, and so which fields hold real values.
        /// </summary>
        public SyncCmd ID { get; }


        public uint Error { get; }


        public ulong Dev { get; }


        public ulong INode { get; }


        public uint Mode { get; }


        public uint NLink { get; }


        public uint UID { get; }


        public uint GID { get; }


        public ulong Size { get; }


        public long ATime { get; }


        public long MTime { get; }


        public long CTime { get; }
    }
}
