/*
 * Windows API declarations used by GlassHelper (desktop window manager blur and frame extension,
 * the accent policy of Windows 8 and later) and by Shell, ShellLink and Icons (shell file
 * operations, ShellExecuteEx, shell icons and the shell link COM object).
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SharedUI.Internal
{
    /// <summary>
    /// Declares the shell32, user32 and dwmapi entry points, with their constants and structs, that
    /// the library's shell and glass code calls through platform invoke. Callers fill a struct,
    /// pass it by ref, and read back any fields the native side writes. Flag constants are combined
    /// with bitwise OR into the struct fields. Because the struct layouts are sequential, field
    /// order and field types must match the native definitions exactly.
    /// </summary>
    internal static class NativeMethods
    {
        #region Shell

        /// <summary>
        /// Verbs handed to ShellExecuteEx; the lower-cased name is the verb string.
        /// </summary>
        internal enum SHEXInfoVerb
        {
            /// <summary>
            /// Shell.Execute never uses the numeric values, so renaming a member changes the verb
            /// that reaches the shell.
            /// </summary>
            OPEN,
            OPENAS,
            PROPERTIES
        }

        /// <summary>
        /// Show commands handed to ShellExecuteEx (SW_* values).
        /// </summary>
        internal enum AW_State
        {
            /// <summary>
            /// Shell.Execute casts this to int for nShow, so only the number matters here, not the
            /// name.
            /// </summary>
            SHOW = 5
        }

        /// <summary>
        /// One of these goes into wFunc: Shell.Copy passes FO_COPY, Shell.Move passes FO_MOVE and
        /// Shell.Delete passes FO_DELETE.
        /// </summary>
        internal const uint FO_MOVE = 0x0001;
        internal const uint FO_COPY = 0x0002;
        internal const uint FO_DELETE = 0x0003;

        /// <summary>
        /// With FOF_MULTIDESTFILES, pTo holds one target for each source, in the same order. This
        /// is why Shell.Transfer adds to both lists together or to neither.
        /// </summary>
        internal const ushort FOF_MULTIDESTFILES = 0x0001;
        internal const ushort FOF_ALLOWUNDO = 0x0040;

        internal const uint SEE_MASK_INVOKEIDLIST = 0x0000000C;

        /// <summary>
        /// SHGFI_LARGEICON is zero, so a large icon is what results whenever SHGFI_SMALLICON is
        /// left out of the flags.
        /// </summary>
        internal const uint SHGFI_ICON = 0x000000100;
        internal const uint SHGFI_LARGEICON = 0x000000000;
        internal const uint SHGFI_SMALLICON = 0x000000001;
        internal const uint SHGFI_SELECTED = 0x000010000;
        internal const uint SHGFI_ADDOVERLAYS = 0x000000020;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            [MarshalAs(UnmanagedType.LPWStr)] public string pFrom;
            [MarshalAs(UnmanagedType.LPWStr)] public string? pTo;
            public ushort fFlags;
            /// <summary>
            /// The native call writes this field back through the ref. Shell treats a result of 0
            /// with this field set as failure.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            [MarshalAs(UnmanagedType.LPWStr)] public string? lpszProgressTitle;
        }

        /// <summary>
        /// Shell.Execute sets cbSize from Marshal.SizeOf of this struct, so adding or reordering
        /// fields changes the size sent.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.LPWStr)] public string? lpVerb;
            [MarshalAs(UnmanagedType.LPWStr)] public string lpFile;
            [MarshalAs(UnmanagedType.LPWStr)] public string? lpParameters;
            [MarshalAs(UnmanagedType.LPWStr)] public string? lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            [MarshalAs(UnmanagedType.LPWStr)] public string? lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// ByValTStr with a Unicode CharSet makes these fixed inline buffers of 260 and 80
            /// characters, which are part of the struct's size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
        }

        /// <summary>
        /// Returns 0 on success. Shell treats any other value as failure.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHFileOperationW")]
        internal static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the reason after a false result.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "ShellExecuteExW", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        /// <summary>
        /// When SHGFI_ICON is in uFlags, the hIcon written into psfi is a new handle that must be
        /// released with DestroyIcon below.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetFileInfoW")]
        internal static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The shell link object (CLSID_ShellLink).
        /// </summary>
        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        internal class CShellLink { }

        /// <summary>
        /// IShellLinkW, declared up to GetPath, its first method; later slots are not called.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
        internal interface IShellLinkW
        {
            /// <summary>
            /// COM calls go by vtable slot, so declaring only the first method is enough for this
            /// call. Adding methods in the wrong order would call the wrong slot. ShellLink passes
            /// a 260-character buffer and zero flags.
            /// </summary>
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
        }

        #endregion Shell

        #region DWM

        [StructLayout(LayoutKind.Sequential)]
        internal struct DWM_MARGINS
        {
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
        }

        /// <summary>
        /// These bits tell DwmEnableBlurBehindWindow which fields of DWM_BLURBEHIND to read.
        /// </summary>
        [Flags]
        internal enum DWM_BB
        {
            ENABLE = 0x1,
            BLURREGION = 0x2,
            TRANSITIONONMAXIMIZED = 0x4
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct DWM_BLURBEHIND
        {
            public DWM_BB dwFlags;
            /// <summary>
            /// Marshalled as a 4-byte BOOL, so the native layout lines up.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] public bool fEnable;
            public IntPtr hRgnBlur;
            [MarshalAs(UnmanagedType.Bool)] public bool fTransitionOnMaximized;
        }

        internal enum AccentState
        {
            ACCENT_ENABLE_BLURBEHIND = 3
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct AccentPolicy
        {
            /// <summary>
            /// Four int-sized fields make this 16 bytes, which is the value to pass as SizeOfData.
            /// </summary>
            public AccentState AccentState;
            public int AccentFlags;
            public int GradientColor;
            public int AnimationId;
        }

        internal enum WindowCompositionAttribute
        {
            WCA_ACCENT_POLICY = 19
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct WindowCompositionAttributeData
        {
            public WindowCompositionAttribute Attribute;
            /// <summary>
            /// Data is a raw pointer, so the AccentPolicy must be copied into unmanaged memory that
            /// stays valid until SetWindowCompositionAttribute returns.
            /// </summary>
            public IntPtr Data;
            public int SizeOfData;
        }

        /// <summary>
        /// The HRESULT is turned into an exception by the marshaller, so the result is the flag.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DwmIsCompositionEnabled();

        /// <summary>
        /// Since PreserveSig keeps its default here, the HRESULT comes back as an int: 0 means
        /// success and negative values mean failure, with no exception thrown.
        /// </summary>
        [DllImport("dwmapi.dll")]
        internal static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref DWM_MARGINS pMarInset);

        [DllImport("dwmapi.dll")]
        internal static extern int DwmEnableBlurBehindWindow(IntPtr hWnd, ref DWM_BLURBEHIND pBlurBehind);

        /// <summary>
        /// Returns a BOOL: zero on failure.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

        #endregion DWM
    }
}
