/*
 * Reads the icon the Windows shell shows for a file, folder, drive root or shortcut. The result is
 * a copy the caller owns (ImgConverter.IconToBitmapImage disposes it), or null when the shell has
 * no icon for the path.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using SharedUI.Internal;

namespace SharedUI.Tools
{
    public static class Icons
    {
        /// <summary>
        /// Gets the shell icon of path.
        /// </summary>
        /// <param name="path">File, folder, drive root or .lnk path.</param>
        /// <param name="useSmallIcon">Small (16 px) icon instead of the large (32 px) one.</param>
        /// <param name="enableOverlay">Adds the shell overlays, such as the shortcut arrow.</param>
        /// <param name="combine">Combines the icon with the system highlight colour, as the shell shows a selected item.</param>
        public static Icon? OfPath(string? path, bool useSmallIcon = true, bool enableOverlay = false, bool combine = false)
        {
            if (string.IsNullOrEmpty(path)) return null;

            uint flags = NativeMethods.SHGFI_ICON | (useSmallIcon ? NativeMethods.SHGFI_SMALLICON : NativeMethods.SHGFI_LARGEICON);
            if (enableOverlay) flags |= NativeMethods.SHGFI_ADDOVERLAYS;
            if (combine) flags |= NativeMethods.SHGFI_SELECTED;

            var info = new NativeMethods.SHFILEINFO();
            NativeMethods.SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), flags);
            if (info.hIcon == System.IntPtr.Zero) return null;

            try
            {
                // FromHandle does not own the handle; the clone does, so the shell's handle can
                // be destroyed here.
                using Icon shellIcon = Icon.FromHandle(info.hIcon);
                return (Icon)shellIcon.Clone();
            }
            finally
            {
                NativeMethods.DestroyIcon(info.hIcon);
            }
        }
    }
}
