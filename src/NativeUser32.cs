/*
 * Declares user32 calls for registering a window class, creating a window, pumping its messages
 * alongside waitable handles, and reading or filling the clipboard. Entry points are named
 * explicitly, with the A variants chosen where text crosses, so strings passed as IntPtr must be
 * ANSI bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// The user32 windows, message queue and clipboard calls that the clipboard channel makes.
    /// </summary>
    internal static class NativeUser32
    {
        const string LibName = "user32.dll";

        public enum WindowsMessages : uint
        {
            /// <summary>
            /// WM_CREATE's lParam points to a CREATESTRUCTA whose lpCreateParams is the lpParam
            /// given to CreateWindowExA.
            /// </summary>
            WM_CREATE = 0x0001,
            WM_DESTROY = 0x0002,
            /// <summary>
            /// Sent to the clipboard owner when a program asks for a format the owner placed with a
            /// null handle. wParam is that format id.
            /// </summary>
            WM_RENDERFORMAT = 0x0305,
            /// <summary>
            /// Sent to the owner before it is destroyed while delayed formats are still pending, so
            /// it can render them all.
            /// </summary>
            WM_RENDERALLFORMATS = 0x0306,
            /// <summary>
            /// Reaches only windows registered with AddClipboardFormatListener, after the clipboard
            /// content changes.
            /// </summary>
            WM_CLIPBOARDUPDATE = 0x031D,
        }

        public enum dwWakeMask : uint
        {
            /// <summary>
            /// Wakes the wait on any kind of queued input, messages included.
            /// </summary>
            QS_ALLINPUT = 0x04FF,
        }

        public enum dwFlags : uint
        {
            /// <summary>
            /// Lets the wait return for input already in the queue, even if an earlier peek has
            /// seen it.
            /// </summary>
            MWMO_INPUTAVAILABLE = 0x0004,
        }

        public enum wRemoveMsg : uint
        {
            PM_REMOVE = 0x0001,
        }

        /// <summary>
        /// The delegate passed as lpfWndProc must stay referenced for the window's lifetime, or the
        /// pointer outlives its target.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate IntPtr fnWndProc(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        public struct WNDCLASSEX
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf of the struct, which is 48 bytes in a 32-bit process
            /// and 80 in a 64-bit one.
            /// </summary>
            public uint cbSize;
            public uint style;
            public IntPtr lpfWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public IntPtr lpszMenuName;
            public IntPtr lpszClassName;
            public IntPtr hIconSm;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CREATESTRUCTA
        {
            public IntPtr lpCreateParams;
            public IntPtr hInstance;
            public IntPtr hMenu;
            public IntPtr hwndParent;
            /// <summary>
            /// Win32 orders size and position as cy, cx, y, x, so these fields are not in x, y,
            /// width, height order.
            /// </summary>
            public int cy;
            public int cx;
            public int y;
            public int x;
            public int style;
            public IntPtr lpszName;
            public IntPtr lpszClass;
            public uint dwExStyle;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct tagMSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            /// <summary>
            /// These are the message point's coordinates, split from a POINT into two ints with the
            /// same layout.
            /// </summary>
            public int ptX;
            public int ptY;
        }

        /// <summary>
        /// A result of 0 means failure. SetLastError lets Marshal.GetLastWin32Error read the
        /// reason.
        /// </summary>
        [DllImport(LibName, EntryPoint = "RegisterClassExA", SetLastError = true)]
        public static extern ushort RegisterClassExA(IntPtr lpwcx);

        [DllImport(LibName, EntryPoint = "CreateWindowExA")]
        public static extern IntPtr CreateWindowExA(uint dwExStyle, IntPtr lpClassName, IntPtr lpWindowName, uint dwStyle,
            int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport(LibName, EntryPoint = "DestroyWindow")]
        public static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport(LibName, EntryPoint = "GetWindowLongPtrA")]
        public static extern IntPtr GetWindowLong(int hWnd, int nIndex);

        [DllImport(LibName, EntryPoint = "SetWindowLongPtrA")]
        public static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport(LibName, EntryPoint = "DefWindowProcA")]
        public static extern IntPtr DefWindowProcA(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport(LibName, EntryPoint = "TranslateMessage")]
        public static extern bool TranslateMessage(ref tagMSG lpMsg);

        [DllImport(LibName, EntryPoint = "DispatchMessageA")]
        public static extern IntPtr DispatchMessage(ref tagMSG lpMsg);

        [DllImport(LibName, EntryPoint = "PeekMessageA")]
        public static extern bool PeekMessageA(ref tagMSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, wRemoveMsg wRemoveMsg);

        /// <summary>
        /// With nCount handles, a result of nCount means input arrived rather than a handle
        /// signaling. For example, it is 1 with a single handle.
        /// </summary>
        [DllImport(LibName, EntryPoint = "MsgWaitForMultipleObjectsEx")]
        public static extern uint MsgWaitForMultipleObjectsEx(uint nCount, IntPtr[] pHandles, uint dwMilliseconds, dwWakeMask dwWakeMask, dwFlags dwFlags);

        /// <summary>
        /// Only one window can hold the clipboard open, so each successful OpenClipboard needs a
        /// CloseClipboard.
        /// </summary>
        [DllImport(LibName, EntryPoint = "OpenClipboard")]
        public static extern bool OpenClipboard(IntPtr hWndNewOwner);

        /// <summary>
        /// Makes the window that opened the clipboard its owner, which is where WM_RENDERFORMAT
        /// then goes.
        /// </summary>
        [DllImport(LibName, EntryPoint = "EmptyClipboard")]
        public static extern bool EmptyClipboard();

        [DllImport(LibName, EntryPoint = "CloseClipboard")]
        public static extern bool CloseClipboard();

        /// <summary>
        /// Returns the data's handle, read here as success or failure.
        /// </summary>
        [DllImport(LibName, EntryPoint = "SetClipboardData")]
        public static extern bool SetClipboardData(uint uFormat, IntPtr hMem);

        [DllImport(LibName, EntryPoint = "GetClipboardData")]
        public static extern IntPtr GetClipboardData(uint uFormat);

        [DllImport(LibName, EntryPoint = "GetClipboardOwner")]
        public static extern IntPtr GetClipboardOwner();

        [DllImport(LibName, EntryPoint = "AddClipboardFormatListener")]
        public static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport(LibName, EntryPoint = "RemoveClipboardFormatListener")]
        public static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

        /// <summary>
        /// lpuiFormats must have room for cFormats uints. pcFormatsOut receives the number of
        /// formats on the clipboard.
        /// </summary>
        [DllImport(LibName, EntryPoint = "GetUpdatedClipboardFormats")]
        public static extern bool GetUpdatedClipboardFormats(IntPtr lpuiFormats, uint cFormats, ref uint pcFormatsOut);

        /// <summary>
        /// lpszFormat is ANSI text. The result is a registered id from 0xC000 to 0xFFFF, or 0 on
        /// failure.
        /// </summary>
        [DllImport(LibName, EntryPoint = "RegisterClipboardFormatA")]
        public static extern uint RegisterClipboardFormatA(IntPtr lpszFormat);

        /// <summary>
        /// cchMaxCount counts the terminator. The result is the number of characters copied, and 0
        /// for predefined formats that have no registered name.
        /// </summary>
        [DllImport(LibName, EntryPoint = "GetClipboardFormatNameA")]
        public static extern int GetClipboardFormatNameA(uint format, IntPtr lpszFormatName, int cchMaxCount);
    }
}
