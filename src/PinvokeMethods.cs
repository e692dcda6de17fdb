using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace TelePrompter {
    /// <summary>
    /// Thin wrappers over Win32 calls for connection state and window extended styles.
    /// </summary>
    public class PinvokeMethods {
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int WS_EX_LAYERED = 0x00080000;
        /// <summary>
        /// Index -20 selects the extended window style value.
        /// </summary>
        private const int GWL_EXSTYLE = (-20);
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        #region internet connection query
        /// <summary>
        /// The InternetGetConnectedState function returns the connected state of the
        /// local system. If the system is using a local area network (LAN) connection
        /// to access the Internet, the function returns information about the modem used
        /// to access the LAN.
        /// </summary>
        /// <param name="Description">
        /// Pointer to a variable that receives connection description
        /// information. The dwFlags parameter can contain one or more of the following
        /// values and is not guaranteed to be ANSI (system locale-encoded) or
        /// UNICODE. 
        /// Applications that require consistency should use the user-interface
        /// (UI)-based INTERNET_FLAG_RAS_INSTALLED flag to determine whether RAS is
        /// installed, and, if so, call some other Internet function to establish a
        /// connection to the Internet.</param>
        /// <param name="ReservedValue">
        /// Reserved. This parameter can be specified as NULL, but is required if a
        /// value is specified.</param>
        /// <returns>
        /// System.Boolean
        /// If the function succeeds, the return value is TRUE.
        /// 
        /// If the function fails, the return value is FALSE.
        /// To get extended error information, call GetLastError.
        /// </returns>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);
        /// <summary>
        /// True when wininet reports any connection; the description flags are discarded, so this
        /// does not prove a server is reachable.
        /// </summary>
        public static bool ConnectionAvailable() {
            return InternetGetConnectedState(out int _, 0);
        }
        #endregion internet connection query

        #region set window props
        [DllImport("user32.dll")]
        static extern nint GetWindowLong(nint hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        static extern nint SetWindowLongPtr(nint hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        static extern int SetWindowLong32(nint hWnd, int nIndex, int dwNewLong);

        [DllImport("kernel32.dll")]
        public static extern void SetLastError(int dwErrorCode);

        /// <summary>
        /// 32-bit processes call SetWindowLong, 64-bit processes call SetWindowLongPtr, because
        /// 32-bit user32 has no Ptr export. A previous value of zero is legitimate, so the last
        /// error is cleared first and an exception is thrown only when the result is zero and an
        /// error was recorded.
        /// </summary>
        private static nint SetWindowLong(nint hWnd, int nIndex, int dwNewLong) {
            int error = 0;
            nint result = IntPtr.Zero;
            SetLastError(0);
            if (IntPtr.Size == 4) {
                result = new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong));
                error = Marshal.GetLastWin32Error();
            } else {
                result = SetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            if ((result == IntPtr.Zero) && (error != 0)) {
                throw new System.ComponentModel.Win32Exception(error);
            }
            return result;
        }

        private static int IntPtrToInt32(IntPtr intPtr) {
            return (int)intPtr.ToInt64();
        }

        public static void DisableAltTabVisibility(Window window) {
            // The handle is zero until the window has been created, so call this after the
            // window's source is initialized.
            var interop = new WindowInteropHelper(window);
            // Reads the current extended style so the tool-window bit is added without dropping
            // the other bits.
            var exStyle = (int)GetWindowLong(interop.Handle, PinvokeMethods.GWL_EXSTYLE);
            // A tool window is left out of the Alt+Tab list.
            exStyle |= WS_EX_TOOLWINDOW;
            _ = SetWindowLong(interop.Handle, GWL_EXSTYLE, exStyle);
        }
        #endregion
    }
}
