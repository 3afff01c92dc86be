/*
 * Wraps a native virtual clipboard that holds a registry of named formats with aliases and
 * synthesizer callbacks, the list of formats that currently hold data, format conversion, locking
 * and a sequence number. Names go in as temporary NativeUtf8String buffers and come back through
 * WaykMarshaller. Arrays are pinned only for the length of each native call.
 */
using Daldevel.Wayk.Native;
using System;

namespace Daldevel.Wayk.Net
{
    public class NowVirtualClipboard : NowObject
    {
        public uint SequenceNumber
        {
            get { return NativeNow.NowVirtualClipboard_GetSequenceNumber(this); }
            set { NativeNow.NowVirtualClipboard_SetSequenceNumber(this, value); }
        }

        public NowVirtualClipboard() : base(NativeNow.NowVirtualClipboard_New())
        {

        }

        /// <summary>
        /// Lock and Unlock only forward to native code; nothing here counts the calls or pairs
        /// them.
        /// </summary>
        public void Lock()
        {
            NativeNow.NowVirtualClipboard_Lock(this);
        }

        public void Unlock()
        {
            NativeNow.NowVirtualClipboard_Unlock(this);
        }

        /// <summary>
        /// formatIds must point to caller-owned memory with room for maxFormats entries, because no
        /// bounds check happens here.
        /// </summary>
        public uint GetRegisteredFormats(IntPtr formatIds, uint maxFormats)
        {
            return NativeNow.NowVirtualClipboard_GetRegisteredFormats(this, formatIds, maxFormats);
        }

        public uint RegisterFormat(string formatName)
        {
            using (NativeUtf8String formatPtr = formatName)
            {
                return NativeNow.NowVirtualClipboard_RegisterFormat(this, formatPtr);
            }
        }

        public uint RegisterFormatAlias(string formatName, string aliasName)
        {
            using (NativeUtf8String formatNamePtr = formatName)
            using (NativeUtf8String aliasNamePtr = aliasName)
            {
                return NativeNow.NowVirtualClipboard_RegisterFormatAlias(this, formatNamePtr, aliasNamePtr);
            }
        }

        /// <summary>
        /// A null delegate becomes a zero pointer. The function pointer stays valid only while the
        /// delegate is alive, and this method keeps no reference to it. The caller must therefore
        /// hold synthesizeFunc for as long as native code may call it.
        /// </summary>
        public bool RegisterSynthesizer(uint formatId, uint syntheticId, fnNowClipboardSynthesize synthesizeFunc)
        {
            return NativeNow.NowVirtualClipboard_RegisterSynthesizer(this, formatId, syntheticId, WaykMarshaller.GetDelegateAddress(synthesizeFunc));
        }

        public bool RegisterSynthesizerByName(string formatName, string syntheticName, fnNowClipboardSynthesize synthesizeFunc)
        {
            using (NativeUtf8String formatNamePtr = formatName)
            using (NativeUtf8String syntheticNamePtr = syntheticName)
            {
                return NativeNow.NowVirtualClipboard_RegisterSynthesizerByName(this, formatNamePtr, syntheticNamePtr, WaykMarshaller.GetDelegateAddress(synthesizeFunc));
            }
        }

        public uint GetFormatId(string formatName)
        {
            using (NativeUtf8String formatNamePtr = formatName)
            {
                return NativeNow.NowVirtualClipboard_GetFormatId(this, formatNamePtr);
            }
        }

        /// <summary>
        /// Takes a name pointer that is already native, so no UTF-8 conversion is done.
        /// </summary>
        public uint GetFormatId(IntPtr pformatName)
        {
            return NativeNow.NowVirtualClipboard_GetFormatId(this, pformatName);
        }

        public string GetFormatName(uint formatId)
        {
            return WaykMarshaller.GetUtf8String(NativeNow.NowVirtualClipboard_GetFormatName(this, formatId));
        }

        public bool Empty()
        {
            return NativeNow.NowVirtualClipboard_Empty(this);
        }

        public unsafe bool SetDataFormats(uint[] formatIds)
        {
            // Pinning keeps the array from moving during the native call. An empty array pins to a
            // null pointer, so new uint[0] sends IntPtr.Zero with a count of 0.
            fixed (void* formatIdsPtr = formatIds)
            {
                return NativeNow.NowVirtualClipboard_SetDataFormats(this, new IntPtr(formatIdsPtr), (uint)formatIds.Length);
            }
        }

        /// <summary>
        /// maxFormat is forwarded as given and is never compared with formatIds.Length, so it must
        /// not exceed the array's length.
        /// </summary>
        public unsafe uint GetDataFormats(uint[] formatIds, uint maxFormat)
        {
            fixed (void* formatIdsPtr = formatIds)
            {
                return NativeNow.NowVirtualClipboard_GetDataFormats(this, new IntPtr(formatIdsPtr), maxFormat);
            }
        }

        /// <summary>
        /// dstData and dstSize are passed by reference so that the native conversion can write the
        /// output pointer and size back.
        /// </summary>
        public uint ConvertDataFormat(uint formatid, IntPtr srcData, uint srcSize, ref IntPtr dstData, ref uint dstSize)
        {
            return NativeNow.NowVirtualClipboard_ConvertDataFormat(this, formatid, srcData, srcSize, ref dstData, ref dstSize);
        }

        /// <summary>
        /// Dispose is called first, and then the native free function is called with this object.
        /// </summary>
        public void Free()
        {
            Dispose();
            NativeNow.NowVirtualClipboard_Free(this);
        }
    }
}
