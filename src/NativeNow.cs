/*
 * Declares the engine's C exports for events and waits, settings, licenses, localization,
 * invitations, input and surfaces, the virtual clipboard, and the file-transfer and clipboard
 * channels. The calls pass opaque IntPtr handles, so callers carry a handle from one export into
 * the next. For example, a file-transfer session from Create goes into Resume, Cancel or Suspend.
 * Every import uses Cdecl, and enum parameters and results cross as their int values.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Native
{
    /// <summary>
    /// The native engine's exports. Strings go in and come back as UTF-8 pointers, booleans cross
    /// as 4-byte BOOLs.
    /// </summary>
    internal static class NativeNow
    {
        const string LibName = "NowNative.dll";

        /// <summary>
        /// The parameters follow the Win32 CreateEvent order: attributes, manual reset, initial
        /// state, then name.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr WinPR_CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, IntPtr lpName);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool WinPR_SetEvent(IntPtr hEvent);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool WinPR_ResetEvent(IntPtr hEvent);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool WinPR_CloseHandle(IntPtr hObject);

        /// <summary>
        /// nCount tells the native side how many entries of lpHandles to read, so it must not
        /// exceed the array's length. The array marshals as a C array of handles.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint NowTie_WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles, bool bWaitAll, uint dwMilliseconds);

        /// <summary>
        /// Takes a C-style argument count and argv pointer, and returns the settings handle that
        /// every NowSettings_ accessor below takes.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowSettings_New(int argc, IntPtr argv);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint NowSettings_GetTargetPort(IntPtr settings);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowSettings_SetTargetPort(IntPtr settings, uint value);

        /// <summary>
        /// Like the other string getters, this returns a pointer, not a string, so the caller
        /// decodes it, for example with Marshal.PtrToStringUTF8.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowSettings_GetTargetHostname(IntPtr settings);

        /// <summary>
        /// Like the other string setters, value must point to UTF-8 bytes that the caller keeps
        /// allocated at least until the call returns. A .NET string needs converting first, for
        /// example with Marshal.StringToCoTaskMemUTF8.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowSettings_SetTargetHostname(IntPtr settings, IntPtr value);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowSettings_GetTargetId(IntPtr settings);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowSettings_SetTargetId(IntPtr settings, IntPtr value);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowSettings_GetTargetUsername(IntPtr settings);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowSettings_SetTargetUsername(IntPtr settings, IntPtr value);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowSettings_GetTargetPassword(IntPtr settings);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowSettings_SetTargetPassword(IntPtr settings, IntPtr value);

        /// <summary>
        /// The enum crosses as its int value, so a native value other than Low, Medium or High
        /// still comes back, just without a name.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NowQualityMode NowSettings_GetQualityMode(IntPtr settings);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowSettings_SetQualityMode(IntPtr settings, NowQualityMode value);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint NowSettings_GetLoggingLevel(IntPtr settings);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowSettings_SetLoggingLevel(IntPtr settings, uint value);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowSettings_GetDisableWallpaper(IntPtr settings);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowSettings_SetDisableWallpaper(IntPtr settings, bool value);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowSettings_GetDisableFullWindowDrag(IntPtr settings);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowSettings_SetDisableFullWindowDrag(IntPtr settings, bool value);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowSettings_GetDisableMenuAnimations(IntPtr settings);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowSettings_SetDisableMenuAnimations(IntPtr settings, bool value);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern NowLoginSessionType NowSettings_GetPreferredLoginSessionType(IntPtr settings);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowSettings_SetPreferredLoginSessionType(IntPtr settings, NowLoginSessionType value);

        /// <summary>
        /// Returns the license handle that Parse, the getters below and NowLicense_Free take.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowLicense_New();

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowLicense_Free(IntPtr license);

        /// <summary>
        /// serial is a UTF-8 string pointer, read during the call.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowLicense_Parse(IntPtr license, IntPtr serial);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowLicense_GetCount(IntPtr license);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowLicense_IsExpired(IntPtr license);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowLicense_IsTrial(IntPtr license);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowLicense_IsLegacy(IntPtr license);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern LicoriceProduct NowLicense_GetProduct(IntPtr license);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern LicoriceFlags NowLicense_GetFlags(IntPtr license);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern LicoriceType NowLicense_GetType(IntPtr license);

        /// <summary>
        /// The outs arrive in day, month, year order, not year first. Read them only when the bool
        /// result is true.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowLicense_GetExpirationDate(IntPtr license, out int day, out int month, out int year);

        /// <summary>
        /// create is a flag for the native side. The returned pointer is the handle that
        /// SetLanguage and Init take.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowI18n_Get(bool create);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowI18n_SetLanguage(IntPtr i18n, IntPtr language);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowI18n_Init(IntPtr i18n);

        /// <summary>
        /// Takes no handle, so it acts on state the native side keeps rather than on a pointer from
        /// NowI18n_Get.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowI18n_Release();

        /// <summary>
        /// Returns the invitation handle that the setter, the getters and OpenLink below take.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowInvitation_New();

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowInvitation_SetWaykLink(IntPtr invitation, IntPtr link);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowInvitation_GetDenUrl(IntPtr invitation);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowInvitation_GetTargetId(IntPtr invitation);

        /// <summary>
        /// link is a UTF-8 string pointer, and the int result is passed back unchanged.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowInvitation_OpenLink(IntPtr invitation, IntPtr link);

        /// <summary>
        /// Both shared getters take the same sharee handle. They return the handles that the
        /// NowInput_ and NowSurfaceManager_ calls take.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowShared_GetInput(IntPtr sharee);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowShared_GetSurfaceManager(IntPtr sharee);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowInput_Free(IntPtr input);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowInput_IsEnabled(IntPtr input);

        /// <summary>
        /// name is a UTF-8 string pointer and fn is a function pointer, usually from
        /// Marshal.GetFunctionPointerForDelegate. The delegate must stay referenced while the
        /// engine can call it, because the garbage collector does not see the native copy.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowInput_RegisterCallback(IntPtr input, IntPtr name, IntPtr fn, IntPtr param);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowInput_ToggleViewOnlyMode(IntPtr input);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowTie_CreateCursorHandle(IntPtr cursor);

        /// <summary>
        /// This returns an int, while the getter below takes a ushort index, so positions above
        /// 65535 cannot be requested.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowSurfaceManager_GetSurfaceCount(IntPtr surfaceManager);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowSurfaceManager_GetSurface(IntPtr surfaceManager, ushort index);

        /// <summary>
        /// Takes a surface id, like NowSurfaceDefStruct.surfaceId, not a position, and the id need
        /// not equal the surface's index.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowSurfaceManager_SelectSurface(IntPtr surfaceManager, ushort surfaceId);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowPfp_SetFriendlyName(IntPtr pfp, IntPtr name);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowPfp_SetFriendlyText(IntPtr pfp, IntPtr text);

        /// <summary>
        /// Returns the clipboard handle that each NowVirtualClipboard_ call below takes until
        /// NowVirtualClipboard_Free.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowVirtualClipboard_New();

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowVirtualClipboard_Free(IntPtr clipboard);

        /// <summary>
        /// Lock and Unlock return nothing, so every Lock needs a matching Unlock on every path, for
        /// example in a finally block.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowVirtualClipboard_Lock(IntPtr clipboard);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowVirtualClipboard_Unlock(IntPtr clipboard);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint NowVirtualClipboard_GetSequenceNumber(IntPtr clipboard);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowVirtualClipboard_SetSequenceNumber(IntPtr clipboard, uint sequenceNumber);

        /// <summary>
        /// formatIds must point to room for maxFormats 4-byte ids, for example 64 bytes for 16. The
        /// result is a uint count.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint NowVirtualClipboard_GetRegisteredFormats(IntPtr clipboard, IntPtr formatIds, uint maxFormats);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint NowVirtualClipboard_RegisterFormat(IntPtr clipboard, IntPtr formatName);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint NowVirtualClipboard_RegisterFormatAlias(IntPtr clipboard, IntPtr formatName, IntPtr aliasName);

        /// <summary>
        /// Registers a function pointer for a pair of format ids. Its delegate must stay referenced
        /// for as long as the engine may call it.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowVirtualClipboard_RegisterSynthesizer(IntPtr clipboard, uint formatId, uint syntheticId, IntPtr fn);

        /// <summary>
        /// Same as the id form, but it names both formats with UTF-8 string pointers.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowVirtualClipboard_RegisterSynthesizerByName(IntPtr clipboard, IntPtr formatName, IntPtr syntheticName, IntPtr fn);

        /// <summary>
        /// GetFormatId and GetFormatName map between a name and its id, in opposite directions.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint NowVirtualClipboard_GetFormatId(IntPtr clipboard, IntPtr formatName);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowVirtualClipboard_GetFormatName(IntPtr clipboard, uint formatId);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowVirtualClipboard_Empty(IntPtr clipboard);

        /// <summary>
        /// formatIds points to count 4-byte ids, so a count of 3 means 12 bytes are read.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowVirtualClipboard_SetDataFormats(IntPtr clipboard, IntPtr formatIds, uint count);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint NowVirtualClipboard_GetDataFormats(IntPtr clipboard, IntPtr formatIds, uint maxFormats);

        /// <summary>
        /// ref passes the addresses of dstData and dstSize, so the native side can write both and
        /// the marshaler copies them back into the caller's variables.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint NowVirtualClipboard_ConvertDataFormat(IntPtr clipboard, uint formatId, IntPtr srcData, uint srcSize, ref IntPtr dstData, ref uint dstSize);

        /// <summary>
        /// Registers fn under a UTF-8 callback name on a channel. The delegate behind fn must stay
        /// referenced while it is registered.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowTie_SetCallback(IntPtr channel, IntPtr name, IntPtr fn);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowFileTransferChannel_Start(IntPtr channel);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void NowFileTransferChannel_Stop(IntPtr channel);

        /// <summary>
        /// On return, session holds the native session handle that Resume, Cancel and Suspend take.
        /// filename is a UTF-8 string pointer.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowFileTransferChannel_Create(IntPtr channel, out IntPtr session, IntPtr filename);

        /// <summary>
        /// Takes the filename again plus the ushort id that NowFileTransferSessionContext_GetId
        /// returns, and passes a session handle back through out.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowFileTransferChannel_Retry(IntPtr channel, out IntPtr session, IntPtr filename, ushort sessionId);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowFileTransferChannel_Resume(IntPtr channel, IntPtr session);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowFileTransferChannel_Cancel(IntPtr channel, IntPtr session);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowFileTransferChannel_Suspend(IntPtr channel, IntPtr session);

        /// <summary>
        /// Maps a ushort session id back to its session handle, the reverse of
        /// NowFileTransferSessionContext_GetId.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowFileTransferChannel_GetSessionById(IntPtr channel, ushort sessionId);

        /// <summary>
        /// Sizes are 64-bit, so files above 4 GiB fit. A percentage such as 512 * 100 / 2048 = 25
        /// must guard against a file size of 0, because ulong division by zero throws.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong NowFileTransferSessionContext_GetFileSize(IntPtr session);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ulong NowFileTransferSessionContext_GetTransferSize(IntPtr session);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowFileTransferSessionContext_GetFileName(IntPtr session);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort NowFileTransferSessionContext_GetId(IntPtr session);

        /// <summary>
        /// This is the clipboard-channel counterpart of NowTie_SetCallback, and the same rule about
        /// keeping the delegate referenced applies.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowTie_SetClipboardCallback(IntPtr channel, IntPtr name, IntPtr fn);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowClipboardChannel_GetEventHandle(IntPtr channel);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowClipboardChannel_CheckEventHandle(IntPtr channel);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowClipboardChannel_GetControlState(IntPtr channel);

        /// <summary>
        /// Each Send takes a pointer to the message already marshaled into unmanaged memory, for
        /// example with Marshal.StructureToPtr. That memory must stay valid until the call returns.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowClipboardChannel_SendFormatListReq(IntPtr channel, IntPtr formatListReq);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowClipboardChannel_SendFormatListRsp(IntPtr channel, IntPtr formatListRsp);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowClipboardChannel_SendFormatDataReq(IntPtr channel, IntPtr formatDataReq);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int NowClipboardChannel_SendFormatDataRsp(IntPtr channel, IntPtr formatDataRsp);

        /// <summary>
        /// These are static lookups that take no channel or clipboard handle, and the name comes
        /// back as a UTF-8 pointer.
        /// </summary>
        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NowClipboard_GetStandardFormatName(uint formatId);

        [DllImport(LibName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool NowClipboard_IsStandardFormatName(IntPtr formatName);
    }
}
