/*
 * Stand-in for the outside FtpCtrl library: conversions between plain strings and SecureString.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace FtpCtrl.Tools
{
    /// <summary>
    /// Small helpers.
    /// </summary>
    public static class ToolBox
    {
        /// <summary>
        /// Copies a string into a read-only <see cref="SecureString"/>; null gives an empty one.
        /// </summary>
        public static SecureString SecureStringConverter(string value)
        {
            var secure = new SecureString();
            foreach (char c in value ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// Reads a <see cref="SecureString"/> back into a string; null gives an empty string.
        /// </summary>
        public static string SecureStringConverter(SecureString value)
        {
            if (value == null || value.Length == 0)
            {
                return string.Empty;
            }
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(ptr, value.Length);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
