/*
 * Reads and writes fixed-width integers at a byte offset in a writable span, in big-endian (BE,
 * most significant byte first) or little-endian (LE, least significant byte first) order, for 16,
 * 24, 32 and 64 bits. Nothing is checked beforehand; the span indexer throws
 * IndexOutOfRangeException for any byte past the end. Getters shift each byte into place and OR
 * the results together. Setters shift the value right and cast to byte, which keeps only the low
 * eight bits. A value written with a Set method reads back unchanged with the Get method of the
 * same type and byte order.
 */
using System;

namespace AndroidCtrl.Internal
{
    internal static class SpanExtensions
    {
        #region Read Methods

        /// <summary>
        /// Each byte is promoted to int before the shift, so no sign bits leak in. The short cast
        /// then reinterprets the low 16 bits: bytes FF FE give 0xFFFE, which is -2.
        /// </summary>
        public static short GetInt16BE(this Span<byte> b, int pos)
        {
            return (short)(b[pos + 0] << 8 | b[pos + 1] << 0);
        }

        public static short GetInt16LE(this Span<byte> b, int pos)
        {
            return (short)(b[pos + 0] << 0 | b[pos + 1] << 8);
        }

        /// <summary>
        /// The 24-bit result is never sign-extended, so its range is 0 to 16777215: bytes FF FF FF
        /// give 16777215, not -1.
        /// </summary>
        public static int GetInt24BE(this Span<byte> b, int pos)
        {
            return b[pos + 0] << 16 | b[pos + 1] << 8 | b[pos + 2] << 0;
        }

        public static int GetInt24LE(this Span<byte> b, int pos)
        {
            return b[pos + 0] << 0 | b[pos + 1] << 8 | b[pos + 2] << 16;
        }

        /// <summary>
        /// Bytes 01 02 03 04 give 0x01020304 = 16909060 here and 0x04030201 = 67305985 in the LE
        /// variant. A first byte of 0x80 or more shifted by 24 sets the sign bit, so the result is
        /// negative.
        /// </summary>
        public static int GetInt32BE(this Span<byte> b, int pos)
        {
            return b[pos + 0] << 24 | b[pos + 1] << 16 | b[pos + 2] << 8 | b[pos + 3] << 0;
        }

        public static int GetInt32LE(this Span<byte> b, int pos)
        {
            return b[pos + 0] << 0 | b[pos + 1] << 8 | b[pos + 2] << 16 | b[pos + 3] << 24;
        }

        /// <summary>
        /// Each byte is cast to long before the shift because an int shift uses only the low five
        /// bits of the count. Without the cast, a shift by 56 would move only 24 places.
        /// </summary>
        public static long GetInt64BE(this Span<byte> b, int pos)
        {
            return (long)b[pos + 0] << 56 | (long)b[pos + 1] << 48 | (long)b[pos + 2] << 40
                 | (long)b[pos + 3] << 32 | (long)b[pos + 4] << 24 | (long)b[pos + 5] << 16
                 | (long)b[pos + 6] << 8  | (long)b[pos + 7] << 0;
        }

        public static long GetInt64LE(this Span<byte> b, int pos)
        {
            return (long)b[pos + 0] << 0 | (long)b[pos + 1] << 8 | (long)b[pos + 2] << 16
                 | (long)b[pos + 3] << 24 | (long)b[pos + 4] << 32 | (long)b[pos + 5] << 40
                 | (long)b[pos + 6] << 48 | (long)b[pos + 7] << 56;
        }

        /// <summary>
        /// Same arithmetic as the signed 16-bit reader, but the ushort cast keeps FF FE as 65534.
        /// </summary>
        public static ushort GetUInt16BE(this Span<byte> b, int pos)
        {
            return (ushort)(b[pos + 0] << 8 | b[pos + 1] << 0);
        }

        public static ushort GetUInt16LE(this Span<byte> b, int pos)
        {
            return (ushort)(b[pos + 0] << 0 | b[pos + 1] << 8);
        }

        public static uint GetUInt24BE(this Span<byte> b, int pos)
        {
            return (uint)(b[pos + 0] << 16 | b[pos + 1] << 8 | b[pos + 2] << 0);
        }

        public static uint GetUInt24LE(this Span<byte> b, int pos)
        {
            return (uint)(b[pos + 0] << 0 | b[pos + 1] << 8 | b[pos + 2] << 16);
        }

        /// <summary>
        /// The OR is computed as an int, so a high first byte makes it negative before the cast. In
        /// the default unchecked context the uint cast keeps the bit pattern: FF FF FF FF gives
        /// 4294967295.
        /// </summary>
        public static uint GetUInt32BE(this Span<byte> b, int pos)
        {
            return (uint)(b[pos + 0] << 24 | b[pos + 1] << 16 | b[pos + 2] << 8 | b[pos + 3] << 0);
        }

        public static uint GetUInt32LE(this Span<byte> b, int pos = 0)
        {
            return (uint)(b[pos + 0] << 0 | b[pos + 1] << 8 | b[pos + 2] << 16 | b[pos + 3] << 24);
        }

        /// <summary>
        /// Casting to ulong before each shift keeps all 64 bits, for the same shift-count reason as
        /// the signed 64-bit reader.
        /// </summary>
        public static ulong GetUInt64BE(this Span<byte> b, int pos)
        {
            return (ulong)b[pos + 0] << 56 | (ulong)b[pos + 1] << 48 | (ulong)b[pos + 2] << 40 | (ulong)b[pos + 3] << 32 |
                   (ulong)b[pos + 4] << 24 | (ulong)b[pos + 5] << 16 | (ulong)b[pos + 6] << 8 |  (ulong)b[pos + 7] << 0;
        }

        public static ulong GetUInt64LE(this Span<byte> b, int pos = 0)
        {
            return (ulong)b[pos + 0] << 0 | (ulong)b[pos + 1] << 8 | (ulong)b[pos + 2] << 16 | (ulong)b[pos + 3] << 24 |
                   (ulong)b[pos + 4] << 32 | (ulong)b[pos + 5] << 40 | (ulong)b[pos + 6] << 48 | (ulong)b[pos + 7] << 56;
        }

        #endregion Read Methods

        #region Write Methods

        /// <summary>
        /// Bytes are written in index order, so on a too-short span the earlier bytes are already
        /// changed when the exception is thrown. SetInt16BE(-2) writes FF FE, because -2 &gt;&gt; 8
        /// is -1, whose low byte is FF.
        /// </summary>
        public static void SetInt16BE(this Span<byte> b, int pos, short val)
        {
            b[pos + 0] = (byte)(val >> 8);
            b[pos + 1] = (byte)(val >> 0);
        }

        public static void SetInt16LE(this Span<byte> b, int pos, short val)
        {
            b[pos + 0] = (byte)(val >> 0);
            b[pos + 1] = (byte)(val >> 8);
        }

        /// <summary>
        /// Bits above the lowest 24 are dropped without error. Writing -1 stores FF FF FF, which
        /// GetInt24BE reads back as 16777215.
        /// </summary>
        public static void SetInt24BE(this Span<byte> b, int pos, int val)
        {
            b[pos + 0] = (byte)(val >> 16);
            b[pos + 1] = (byte)(val >> 8);
            b[pos + 2] = (byte)(val >> 0);
        }

        public static void SetInt24LE(this Span<byte> b, int pos, int val)
        {
            b[pos + 0] = (byte)(val >> 0);
            b[pos + 1] = (byte)(val >> 8);
            b[pos + 2] = (byte)(val >> 16);
        }

        public static void SetInt32BE(this Span<byte> b, int pos, int val)
        {
            b[pos + 0] = (byte)(val >> 24);
            b[pos + 1] = (byte)(val >> 16);
            b[pos + 2] = (byte)(val >> 8);
            b[pos + 3] = (byte)(val >> 0);
        }

        public static void SetInt32LE(this Span<byte> b, int pos, int val)
        {
            b[pos + 0] = (byte)(val >> 0);
            b[pos + 1] = (byte)(val >> 8);
            b[pos + 2] = (byte)(val >> 16);
            b[pos + 3] = (byte)(val >> 24);
        }

        /// <summary>
        /// A right shift of a negative long copies the sign bit, but only the low eight bits of
        /// each shift are stored, so the bytes match val's two's-complement form.
        /// </summary>
        public static void SetInt64BE(this Span<byte> b, int pos, long val)
        {
            b[pos + 0] = (byte)(val >> 56);
            b[pos + 1] = (byte)(val >> 48);
            b[pos + 2] = (byte)(val >> 40);
            b[pos + 3] = (byte)(val >> 32);
            b[pos + 4] = (byte)(val >> 24);
            b[pos + 5] = (byte)(val >> 16);
            b[pos + 6] = (byte)(val >> 8);
            b[pos + 7] = (byte)(val >> 0);
        }

        public static void SetInt64LE(this Span<byte> b, int pos, long val)
        {
            b[pos + 0] = (byte)(val >> 0);
            b[pos + 1] = (byte)(val >> 8);
            b[pos + 2] = (byte)(val >> 16);
            b[pos + 3] = (byte)(val >> 24);
            b[pos + 4] = (byte)(val >> 32);
            b[pos + 5] = (byte)(val >> 40);
            b[pos + 6] = (byte)(val >> 48);
            b[pos + 7] = (byte)(val >> 56);
        }

        public static void SetUInt16BE(this Span<byte> b, int pos, ushort val)
        {
            b[pos + 0] = (byte)(val >> 8);
            b[pos + 1] = (byte)(val >> 0);
        }

        public static void SetUInt16LE(this Span<byte> b, int pos, ushort val)
        {
            b[pos + 0] = (byte)(val >> 0);
            b[pos + 1] = (byte)(val >> 8);
        }

        /// <summary>
        /// Values above 16777215 lose their top byte: 0x01000001 is written as 00 00 01.
        /// </summary>
        public static void SetUInt24BE(this Span<byte> b, int pos, uint val)
        {
            b[pos + 0] = (byte)(val >> 16);
            b[pos + 1] = (byte)(val >> 8);
            b[pos + 2] = (byte)(val >> 0);
        }

        public static void SetUInt24LE(this Span<byte> b, int pos, uint val)
        {
            b[pos + 0] = (byte)(val >> 0);
            b[pos + 1] = (byte)(val >> 8);
            b[pos + 2] = (byte)(val >> 16);
        }

        public static void SetUInt32BE(this Span<byte> b, int pos, uint val)
        {
            b[pos + 0] = (byte)(val >> 24);
            b[pos + 1] = (byte)(val >> 16);
            b[pos + 2] = (byte)(val >> 8);
            b[pos + 3] = (byte)(val >> 0);
        }

        public static void SetUInt32LE(this Span<byte> b, int pos, uint val)
        {
            b[pos + 0] = (byte)(val >> 0);
            b[pos + 1] = (byte)(val >> 8);
            b[pos + 2] = (byte)(val >> 16);
            b[pos + 3] = (byte)(val >> 24);
        }

        public static void SetUInt64BE(this Span<byte> b, int pos, ulong val)
        {
            b[pos + 0] = (byte)(val >> 56);
            b[pos + 1] = (byte)(val >> 48);
            b[pos + 2] = (byte)(val >> 40);
            b[pos + 3] = (byte)(val >> 32);
            b[pos + 4] = (byte)(val >> 24);
            b[pos + 5] = (byte)(val >> 16);
            b[pos + 6] = (byte)(val >> 8);
            b[pos + 7] = (byte)(val >> 0);
        }

        public static void SetUInt64LE(this Span<byte> b, int pos, ulong val)
        {
            b[pos + 0] = (byte)(val >> 0);
            b[pos + 1] = (byte)(val >> 8);
            b[pos + 2] = (byte)(val >> 16);
            b[pos + 3] = (byte)(val >> 24);
            b[pos + 4] = (byte)(val >> 32);
            b[pos + 5] = (byte)(val >> 40);
            b[pos + 6] = (byte)(val >> 48);
            b[pos + 7] = (byte)(val >> 56);
        }

        #endregion Write Methods
    }
}
