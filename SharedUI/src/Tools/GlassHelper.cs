/*
 * Gives a window a translucent, blurred backdrop through the desktop window manager, and picks the
 * method by operating-system version. AttachTo resolves a window handle. On major version 6 with
 * minor 0 or 1, it clears the WPF background, hooks the window's message loop and extends the
 * frame over the whole client area. On 6.2 and later, or major 10, it sets a blur-behind accent
 * policy instead. A failing native call shows a localized warning and yields false, and any other
 * version gets no effect and false.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using SharedUI.Internal;
using SharedUI.Tools;

namespace SharedUI.Tools
{
    public static class GlassHelper
    {
        private const int WM_DWMCOMPOSITIONCHANGED = 0x031E;

        /// <summary>
        /// The handle stays zero until WPF has created the window's native source. Calling this
        /// before that point, such as from a constructor rather than after SourceInitialized, makes
        /// the handle overload throw.
        /// </summary>
        public static bool AttachTo(Window window)
        {
            if (window == null)
            {
                throw ExFactory.ArgumentNull(nameof(window), typeof(Window));
            }
            return AttachTo(new WindowInteropHelper(window).Handle);
        }

        public static bool AttachTo(IntPtr window)
        {
            if (window == IntPtr.Zero)
            {
                throw ExFactory.ArgumentNull(nameof(window), typeof(IntPtr));
            }
            // The hook is added before Glass7 runs, so a later composition change re-applies the
            // glass even when the first attempt finds composition off and returns false.
            if (IsWindowsVistaTo7)
            {
                HwndSource src = HwndSource.FromHwnd(window);
                // A fully transparent render background lets the extended frame show through
                // instead of being painted over by WPF.
                src.CompositionTarget.BackgroundColor = System.Windows.Media.Color.FromArgb(0x00, 0x00, 0x00, 0x00);
                src.AddHook(new HwndSourceHook(WndProc));
                return Glass7(window);
            }
            // Short-circuits to false on any version matched by neither property, so nothing is
            // changed there.
            return IsWindows8To10 && Glass8(window);
        }

        public static bool IsWindowsVistaTo7 => (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor <= 1);

        public static bool IsWindows8To10    => (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2 || Environment.OSVersion.Version.Major == 10);

        private static bool Glass7(IntPtr hwnd)
        {
            if (NativeMethods.DwmIsCompositionEnabled())
            {
                NativeMethods.DWM_MARGINS margins;
                HwndSource src = HwndSource.FromHwnd(hwnd);

                // Margins of -1 on every side ask the window manager to extend the frame across
                // the entire client area.
                margins = new NativeMethods.DWM_MARGINS() { cxLeftWidth = -1, cyTopHeight = -1, cxRightWidth = -1, cyBottomHeight = -1 };

                src.CompositionTarget.BackgroundColor = System.Windows.Media.Color.FromArgb(0x00, 0x00, 0x00, 0x00);

                // A negative result is a failing HRESULT, and both native calls share the same
                // warning-and-false path.
                if (NativeMethods.DwmExtendFrameIntoClientArea(src.Handle, ref margins) < 0)
                {
                    MessageBox.Show(Helper.GetString("error_aero_glass"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                NativeMethods.DWM_BLURBEHIND blurBehind = new NativeMethods.DWM_BLURBEHIND() { fEnable = true, dwFlags = NativeMethods.DWM_BB.ENABLE };

                if (NativeMethods.DwmEnableBlurBehindWindow(hwnd, ref blurBehind) < 0)
                {
                    MessageBox.Show(Helper.GetString("error_aero_glass"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                return true;
            }
            return false;
        }

        private static bool Glass8(IntPtr hwnd)
        {
            var accent = new NativeMethods.AccentPolicy { AccentState = NativeMethods.AccentState.ACCENT_ENABLE_BLURBEHIND };
            // The accent structure is copied into unmanaged memory because the attribute data
            // carries only a pointer and a size. The buffer is freed right after the call and
            // before the result is checked, so it is released on both outcomes.
            int accentStructSize = System.Runtime.InteropServices.Marshal.SizeOf(accent);
            IntPtr accentPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(accentStructSize);
            System.Runtime.InteropServices.Marshal.StructureToPtr(accent, accentPtr, false);

            var data = new NativeMethods.WindowCompositionAttributeData() { Attribute = NativeMethods.WindowCompositionAttribute.WCA_ACCENT_POLICY, SizeOfData = accentStructSize, Data = accentPtr };

            int result = NativeMethods.SetWindowCompositionAttribute(hwnd, ref data);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(accentPtr);
            if (result == 0)
            {
                MessageBox.Show(Helper.GetString("error_aero_glass"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_DWMCOMPOSITIONCHANGED:
                    Glass7(hwnd);
                    // Leaving handled false lets the message go on to default processing after the
                    // glass is re-applied.
                    handled = false;
                    break;
            }
            return IntPtr.Zero;
        }
    }
}
