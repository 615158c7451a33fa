/*
 * Declares the user32 and shell32 entry points and message constants for driving other processes'
 * windows. It finds windows, reads their class and text, and moves them. It clicks or closes them
 * and sends keys. It also resolves shell display names.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PanConnectionCS
{
    /// <summary>
    /// The user32 and shell32 functions and constants that Window uses.
    /// </summary>
    public static class WinAPI
    {
        /// <summary>
        /// WM_CLOSE asks the window to close, like its close button does.
        /// </summary>
        public const uint WM_CLOSE = 0x0010;
        public const uint WM_KEYDOWN = 0x0100;
        public const uint WM_KEYUP = 0x0101;
        /// <summary>
        /// BM_CLICK makes a button act as if clicked.
        /// </summary>
        public const uint BM_CLICK = 0x00F5;
        /// <summary>
        /// SIGDN_NORMALDISPLAY asks for the name as the shell shows it.
        /// </summary>
        public const uint SIGDN_NORMALDISPLAY = 0;

        /// <summary>
        /// Passed as wParam of WM_KEYDOWN and WM_KEYUP.
        /// </summary>
        public enum VirtualKeyCode : ushort
        {
            RETURN = 0x0D,
            DOWN = 0x28,
        }

        /// <summary>
        /// Sequential layout keeps the fields in the native RECT order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Returning false stops the enumeration. The delegate must stay referenced for the whole
        /// call.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// CharSet.Unicode binds the wide-character entry points.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// The length excludes the terminating null, so a buffer for GetWindowText needs length +
        /// 1.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// SendMessage waits until the window has handled the message; PostMessage only queues it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Returns an HRESULT, negative on failure. The shell allocates the returned PIDL, and the
        /// caller frees it with CoTaskMemFree.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

        /// <summary>
        /// The marshaller copies the LPWStr into a string and frees the native buffer with
        /// CoTaskMemFree.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetNameFromIDList(IntPtr pidl, uint sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
    }
}
