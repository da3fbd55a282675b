/*
 * Reads and writes 16-, 24-, 32- and 64-bit integers, signed and unsigned, at a given offset in a
 * byte array. Each comes in big-endian order (most significant byte first) or little-endian order.
 * Readers build the value by shifting each byte into place and OR-ing the results. Writers take
 * each byte by shifting the value right and truncating with a byte cast. No method checks bounds
 * itself: a position too close to the end throws IndexOutOfRangeException from the array access,
 * and a writer that overruns has already stored the bytes before the failing index.
 */
using System.Runtime.CompilerServices;


namespace AndroidCtrl.Internal
{
    /// <summary>
    /// Extensions to byte arrays for reading and writing integers in big and little endian order
    /// </summary>
    internal static class ByteArrayExtensions
    {
        #region Methods (34)

        /// <summary>
        /// The int expression is cast down to short, so the top bit of the high byte becomes the
        /// sign: bytes FF FE give -2, while 12 34 give 4660 (0x1234).
        /// </summary>
        public static short GetInt16BE(this byte[] b, int pos) =>
            (short) ((b[pos] << 8) | b[pos + 1]);
        public static short GetInt16LE(this byte[] b, int pos) =>
            (short) (b[pos] | (b[pos + 1] << 8));

        /// <summary>
        /// Three bytes make at most 0xFFFFFF and nothing is sign-extended, so the result is always
        /// 0 to 16777215: bytes FF FF FF give 16777215, not -1. The LE form behaves the same.
        /// </summary>
        public static int GetInt24BE(this byte[] b, int pos) =>
            (b[pos] << 16) | (b[pos + 1] << 8) | b[pos + 2];
        public static int GetInt24LE(this byte[] b, int pos) =>
            b[pos] | (b[pos + 1] << 8) | (b[pos + 2] << 16);

        /// <summary>
        /// Shifting the first byte left by 24 puts its top bit in the int sign bit, so bytes 80 00
        /// 00 00 read as int.MinValue and FF FF FF FF as -1.
        /// </summary>
        public static int GetInt32BE(this byte[] b, int pos) =>
            (b[pos] << 24) | (b[pos + 1] << 16) | (b[pos + 2] << 8) | b[pos + 3];
        public static int GetInt32LE(this byte[] b, int pos) =>
            b[pos] | (b[pos + 1] << 8) | (b[pos + 2] << 16) | (b[pos + 3] << 24);

        /// <summary>
        /// Each byte is widened to long before shifting, because an int shift by 32 or more would
        /// use only the low five bits of the count and put bytes in the wrong place.
        /// </summary>
        public static long GetInt64BE(this byte[] b, int pos) =>
            ((long) b[pos] << 56) | ((long) b[pos + 1] << 48) | ((long) b[pos + 2] << 40) | ((long) b[pos + 3] << 32) |
            ((long) b[pos + 4] << 24) | ((long) b[pos + 5] << 16) | ((long) b[pos + 6] << 8) | b[pos + 7];
        public static long GetInt64LE(this byte[] b, int pos) =>
            b[pos] | ((long) b[pos + 1] << 8) | ((long) b[pos + 2] << 16) | ((long) b[pos + 3] << 24) |
            ((long) b[pos + 4] << 32) | ((long) b[pos + 5] << 40) | ((long) b[pos + 6] << 48) | ((long) b[pos + 7] << 56);

        /// <summary>
        /// Same bit layout as GetInt16BE, but the cast to ushort keeps the value non-negative: FF
        /// FE gives 65534.
        /// </summary>
        public static ushort GetUInt16BE(this byte[] b, int pos) =>
            (ushort) ((b[pos] << 8) | b[pos + 1]);
        public static ushort GetUInt16LE(this byte[] b, int pos) =>
            (ushort) (b[pos] | (b[pos + 1] << 8));

        /// <summary>
        /// The cast to uint only changes the type here, since a 24-bit value never reaches the int
        /// sign bit.
        /// </summary>
        public static uint GetUInt24BE(this byte[] b, int pos) =>
            (uint) ((b[pos] << 16) | (b[pos + 1] << 8) | b[pos + 2]);
        public static uint GetUInt24LE(this byte[] b, int pos) =>
            (uint) (b[pos] | (b[pos + 1] << 8) | (b[pos + 2] << 16));

        public static uint GetUInt32BE(this byte[] b, int pos) =>
            (uint) ((b[pos] << 24) | (b[pos + 1] << 16) | (b[pos + 2] << 8) | b[pos + 3]);
        public static uint GetUInt32LE(this byte[] b, int pos) =>
            (uint) (b[pos] | (b[pos + 1] << 8) | (b[pos + 2] << 16) | (b[pos + 3] << 24));

        /// <summary>
        /// The last byte needs no cast because a byte converts to ulong implicitly before the OR.
        /// </summary>
        public static ulong GetUInt64BE(this byte[] b, int pos) =>
            ((ulong) b[pos] << 56) | ((ulong) b[pos + 1] << 48) | ((ulong) b[pos + 2] << 40) | ((ulong) b[pos + 3] << 32) |
            ((ulong) b[pos + 4] << 24) | ((ulong) b[pos + 5] << 16) | ((ulong) b[pos + 6] << 8) | b[pos + 7];
        public static ulong GetUInt64LE(this byte[] b, int pos) =>
            b[pos] | ((ulong) b[pos + 1] << 8) | ((ulong) b[pos + 2] << 16) | ((ulong) b[pos + 3] << 24) |
            ((ulong) b[pos + 4] << 32) | ((ulong) b[pos + 5] << 40) | ((ulong) b[pos + 6] << 48) | ((ulong) b[pos + 7] << 56);

        /// <summary>
        /// Copies the whole of arr; a null arr throws at arr.Length before anything is written.
        /// </summary>
        public static void SetBytes(this byte[] b, int pos, byte[] arr)
        => b.SetBytes(pos, arr, 0, arr.Length);
        /// <summary>
        /// Copies arrCount bytes, one at a time, from arr starting at arrOffset into b starting at
        /// pos; an arrCount of 0 or less copies nothing. Example: pos 4, arrOffset 1 and arrCount 2
        /// copy arr[1] and arr[2] into b[4] and b[5].
        /// </summary>
        public static void SetBytes(this byte[] b, int pos, byte[] arr, int arrOffset, int arrCount)
        {
            for (int i = 0; i < arrCount; i++)
            {
                b[pos + i] = arr[arrOffset + i];
            }
        }

        /// <summary>
        /// Only the low byte of each shift is kept, so -2 is written as FF FE, which GetInt16BE
        /// reads back as -2.
        /// </summary>
        public static void SetInt16BE(this byte[] b, int pos, short val)
        {
            b[pos] = (byte) (val >> 8);
            b[pos + 1] = (byte) val;
        }
        public static void SetInt16LE(this byte[] b, int pos, short val)
        {
            b[pos] = (byte) val;
            b[pos + 1] = (byte) (val >> 8);
        }

        /// <summary>
        /// Only the low 24 bits of val are stored and higher bits are dropped. A negative value
        /// such as -1 is stored as FF FF FF, which GetInt24BE reads back as 16777215.
        /// </summary>
        public static void SetInt24BE(this byte[] b, int pos, int val)
        {
            b[pos] = (byte) (val >> 16);
            b[pos + 1] = (byte) (val >> 8);
            b[pos + 2] = (byte) val;
        }
        public static void SetInt24LE(this byte[] b, int pos, int val)
        {
            b[pos] = (byte) val;
            b[pos + 1] = (byte) (val >> 8);
            b[pos + 2] = (byte) (val >> 16);
        }

        public static void SetInt32BE(this byte[] b, int pos, int val)
        {
            b[pos] = (byte) (val >> 24);
            b[pos + 1] = (byte) (val >> 16);
            b[pos + 2] = (byte) (val >> 8);
            b[pos + 3] = (byte) val;
        }
        /// <summary>
        /// Least significant byte first: 0x12345678 is written as 78 56 34 12.
        /// </summary>
        public static void SetInt32LE(this byte[] b, int pos, int val)
        {
            b[pos] = (byte) val;
            b[pos + 1] = (byte) (val >> 8);
            b[pos + 2] = (byte) (val >> 16);
            b[pos + 3] = (byte) (val >> 24);
        }

        /// <summary>
        /// val &gt;&gt; 56 yields the top byte; the last line stores val itself truncated to its
        /// lowest byte.
        /// </summary>
        public static void SetInt64BE(this byte[] b, int pos, long val)
        {
            b[pos] = (byte) (val >> 56);
            b[pos + 1] = (byte) (val >> 48);
            b[pos + 2] = (byte) (val >> 40);
            b[pos + 3] = (byte) (val >> 32);
            b[pos + 4] = (byte) (val >> 24);
            b[pos + 5] = (byte) (val >> 16);
            b[pos + 6] = (byte) (val >> 8);
            b[pos + 7] = (byte) val;
        }
        public static void SetInt64LE(this byte[] b, int pos, long val)
        {
            b[pos] = (byte) val;
            b[pos + 1] = (byte) (val >> 8);
            b[pos + 2] = (byte) (val >> 16);
            b[pos + 3] = (byte) (val >> 24);
            b[pos + 4] = (byte) (val >> 32);
            b[pos + 5] = (byte) (val >> 40);
            b[pos + 6] = (byte) (val >> 48);
            b[pos + 7] = (byte) (val >> 56);
        }

        public static void SetUInt16BE(this byte[] b, int pos, ushort val)
        {
            b[pos] = (byte) (val >> 8);
            b[pos + 1] = (byte) val;
        }
        public static void SetUInt16LE(this byte[] b, int pos, ushort val)
        {
            b[pos] = (byte) val;
            b[pos + 1] = (byte) (val >> 8);
        }

        /// <summary>
        /// Bits of val above the low 24 are discarded, so 0x01000000 stores 00 00 00.
        /// </summary>
        public static void SetUInt24BE(this byte[] b, int pos, uint val)
        {
            b[pos] = (byte) (val >> 16);
            b[pos + 1] = (byte) (val >> 8);
            b[pos + 2] = (byte) val;
        }
        public static void SetUInt24LE(this byte[] b, int pos, uint val)
        {
            b[pos] = (byte) val;
            b[pos + 1] = (byte) (val >> 8);
            b[pos + 2] = (byte) (val >> 16);
        }

        public static void SetUInt32BE(this byte[] b, int pos, uint val)
        {
            b[pos] = (byte) (val >> 24);
            b[pos + 1] = (byte) (val >> 16);
            b[pos + 2] = (byte) (val >> 8);
            b[pos + 3] = (byte) val;
        }
        public static void SetUInt32LE(this byte[] b, int pos, uint val)
        {
            b[pos] = (byte) val;
            b[pos + 1] = (byte) (val >> 8);
            b[pos + 2] = (byte) (val >> 16);
            b[pos + 3] = (byte) (val >> 24);
        }

        public static void SetUInt64BE(this byte[] b, int pos, ulong val)
        {
            b[pos] = (byte) (val >> 56);
            b[pos + 1] = (byte) (val >> 48);
            b[pos + 2] = (byte) (val >> 40);
            b[pos + 3] = (byte) (val >> 32);
            b[pos + 4] = (byte) (val >> 24);
            b[pos + 5] = (byte) (val >> 16);
            b[pos + 6] = (byte) (val >> 8);
            b[pos + 7] = (byte) val;
        }
        public static void SetUInt64LE(this byte[] b, int pos, ulong val)
        {
            b[pos] = (byte) val;
            b[pos + 1] = (byte) (val >> 8);
            b[pos + 2] = (byte) (val >> 16);
            b[pos + 3] = (byte) (val >> 24);
            b[pos + 4] = (byte) (val >> 32);
            b[pos + 5] = (byte) (val >> 40);
            b[pos + 6] = (byte) (val >> 48);
            b[pos + 7] = (byte) (val >> 56);
        }

        #endregion Methods
    }
}
