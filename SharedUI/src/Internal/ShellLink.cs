/*
 * Reads the target path of a Windows shortcut (.lnk) file through the shell link COM object.
 * Path is null when the file cannot be loaded or has no file-system target.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace SharedUI.Internal
{
    internal sealed class ShellLink : IDisposable
    {
        private const int STGM_READ = 0x00000000;
        private const int MAX_PATH = 260;

        private object? _link;

        public ShellLink(string lnkPath)
        {
            try
            {
                _link = new NativeMethods.CShellLink();
                ((IPersistFile)_link).Load(lnkPath, STGM_READ);

                var sb = new StringBuilder(MAX_PATH);
                ((NativeMethods.IShellLinkW)_link).GetPath(sb, sb.Capacity, IntPtr.Zero, 0);
                Path = sb.Length > 0 ? sb.ToString() : null;
            }
            catch (COMException) { Path = null; }
            catch (IOException) { Path = null; }
            catch (UnauthorizedAccessException) { Path = null; }
            catch (ArgumentException) { Path = null; }
        }

        /// <summary>
        /// Resolved target of the shortcut, or null.
        /// </summary>
        public string? Path { get; }

        public void Dispose()
        {
            if (_link != null)
            {
                Marshal.FinalReleaseComObject(_link);
                _link = null;
            }
        }
    }
}
