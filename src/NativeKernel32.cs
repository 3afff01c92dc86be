/*
 * Declares kernel32 imports for waiting on a handle, getting a module handle, and allocating,
 * locking, sizing, copying, unlocking and freeing global memory blocks. Global memory follows the
 * Win32 order: GlobalAlloc returns a handle, GlobalLock turns it into a pointer that stays valid
 * until GlobalUnlock, and GlobalFree releases the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Net
{
    internal static class NativeKernel32
    {
        const string LibName = "kernel32.dll";

        [DllImport(LibName, EntryPoint = "WaitForSingleObject")]
        public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport(LibName, EntryPoint = "GlobalFree")]
        public static extern IntPtr GlobalFree(IntPtr hmem);

        [DllImport(LibName, EntryPoint = "GetModuleHandle")]
        public static extern IntPtr GetModuleHandle(IntPtr lpModuleName);

        [DllImport(LibName, EntryPoint = "GlobalLock")]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport(LibName, EntryPoint = "GlobalSize")]
        public static extern uint GlobalSize(IntPtr hMem);

        [DllImport(LibName, EntryPoint = "GlobalUnlock")]
        public static extern bool GlobalUnlock(IntPtr hMem);

        /// <summary>
        /// The kernel32 export RtlMoveMemory is bound here under the managed name CopyMemory.
        /// </summary>
        [DllImport(LibName, EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);

        [DllImport(LibName, EntryPoint = "GlobalAlloc")]
        public static extern IntPtr GlobalAlloc(uint uFlags, int dwBytes);
    }
}
