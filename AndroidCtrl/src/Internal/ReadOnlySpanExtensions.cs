/*
 * Reads the same big-endian and little-endian fixed-width integers as the SpanExtensions getters,
 * but from read-only spans, so callers can decode data they must not modify. Each method repeats
 * the matching Span reader's arithmetic and must be kept in step with it, or the two paths will
 * disagree. Reading past the end throws IndexOutOfRangeException from the span indexer.
 */
using System;

namespace AndroidCtrl.Internal
{
    internal static class ReadOnlySpanExtensions
    {
        #region ReadOnly Methods

        /// <summary>
        /// Bytes 80 00 give -32768, because the short cast reinterprets the low 16 bits of the int
        /// 0x8000.
        /// </summary>
        public static short GetInt16BE(this ReadOnlySpan<byte> b, int pos)
        {
            return (short)(b[pos + 0] << 8 | b[pos + 1] << 0);
        }

        public static short GetInt16LE(this ReadOnlySpan<byte> b, int pos)
        {
            return (short)(b[pos + 0] << 0 | b[pos + 1] << 8);
        }

        /// <summary>
        /// Never sign-extended, so results range from 0 to 16777215.
        /// </summary>
        public static int GetInt24BE(this ReadOnlySpan<byte> b, int pos)
        {
            return b[pos + 0] << 16 | b[pos + 1] << 8 | b[pos + 2] << 0;
        }

        public static int GetInt24LE(this ReadOnlySpan<byte> b, int pos)
        {
            return b[pos + 0] << 0 | b[pos + 1] << 8 | b[pos + 2] << 16;
        }

        /// <summary>
        /// Bytes 00 00 01 00 give 256 here, and the LE reader gives 65536 for the same bytes.
        /// </summary>
        public static int GetInt32BE(this ReadOnlySpan<byte> b, int pos)
        {
            return b[pos + 0] << 24 | b[pos + 1] << 16 | b[pos + 2] << 8 | b[pos + 3] << 0;
        }

        public static int GetInt32LE(this ReadOnlySpan<byte> b, int pos)
        {
            return b[pos + 0] << 0 | b[pos + 1] << 8 | b[pos + 2] << 16 | b[pos + 3] << 24;
        }

        /// <summary>
        /// The long casts come before the shifts. An int shifted by 56 would move only 24 places,
        /// since an int shift uses the low five bits of the count.
        /// </summary>
        public static long GetInt64BE(this ReadOnlySpan<byte> b, int pos)
        {
            return (long)b[pos + 0] << 56 | (long)b[pos + 1] << 48 | (long)b[pos + 2] << 40
                 | (long)b[pos + 3] << 32 | (long)b[pos + 4] << 24 | (long)b[pos + 5] << 16
                 | (long)b[pos + 6] << 8 | (long)b[pos + 7] << 0;
        }

        public static long GetInt64LE(this ReadOnlySpan<byte> b, int pos)
        {
            return (long)b[pos + 0] << 0 | (long)b[pos + 1] << 8 | (long)b[pos + 2] << 16
                 | (long)b[pos + 3] << 24 | (long)b[pos + 4] << 32 | (long)b[pos + 5] << 40
                 | (long)b[pos + 6] << 48 | (long)b[pos + 7] << 56;
        }

        public static ushort GetUInt16BE(this ReadOnlySpan<byte> b, int pos)
        {
            return (ushort)(b[pos + 0] << 8 | b[pos + 1] << 0);
        }

        public static ushort GetUInt16LE(this ReadOnlySpan<byte> b, int pos)
        {
            return (ushort)(b[pos + 0] << 0 | b[pos + 1] << 8);
        }

        public static uint GetUInt24BE(this ReadOnlySpan<byte> b, int pos)
        {
            return (uint)(b[pos + 0] << 16 | b[pos + 1] << 8 | b[pos + 2] << 0);
        }

        public static uint GetUInt24LE(this ReadOnlySpan<byte> b, int pos)
        {
            return (uint)(b[pos + 0] << 0 | b[pos + 1] << 8 | b[pos + 2] << 16);
        }

        /// <summary>
        /// The int OR is negative when the first byte is 0x80 or more. The uint cast then keeps the
        /// bit pattern, so 80 00 00 00 gives 2147483648.
        /// </summary>
        public static uint GetUInt32BE(this ReadOnlySpan<byte> b, int pos)
        {
            return (uint)(b[pos + 0] << 24 | b[pos + 1] << 16 | b[pos + 2] << 8 | b[pos + 3] << 0);
        }

        public static uint GetUInt32LE(this ReadOnlySpan<byte> b, int pos)
        {
            return (uint)(b[pos + 0] << 0 | b[pos + 1] << 8 | b[pos + 2] << 16 | b[pos + 3] << 24);
        }

        public static ulong GetUInt64BE(this ReadOnlySpan<byte> b, int pos)
        {
            return (ulong)b[pos + 0] << 56 | (ulong)b[pos + 1] << 48 | (ulong)b[pos + 2] << 40 | (ulong)b[pos + 3] << 32 |
                   (ulong)b[pos + 4] << 24 | (ulong)b[pos + 5] << 16 | (ulong)b[pos + 6] << 8 | (ulong)b[pos + 7] << 0;
        }

        /// <summary>
        /// Bytes 01 00 00 00 00 00 00 00 give 1 here and 72057594037927936 in the BE variant.
        /// </summary>
        public static ulong GetUInt64LE(this ReadOnlySpan<byte> b, int pos)
        {
            return (ulong)b[pos + 0] << 0 | (ulong)b[pos + 1] << 8 | (ulong)b[pos + 2] << 16 | (ulong)b[pos + 3] << 24 | (ulong)b[pos + 4] << 32 | (ulong)b[pos + 5] << 40 | (ulong)b[pos + 6] << 48 | (ulong)b[pos + 7] << 56;
        }

        #endregion ReadOnly Methods
    }
}
