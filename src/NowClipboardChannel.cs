/*
 * Links the local Windows clipboard with a remote peer over a native channel, using delayed
 * rendering so that data moves only when an application actually asks for it. Start registers
 * three native receive callbacks and starts a thread that creates a hidden message-only window,
 * which listens for clipboard changes and pumps its messages. A local change sends the peer a
 * format list. A received list maps remote format ids to local ones and advertises them with no
 * data. When an application later requests a format, the window procedure asks the peer and blocks
 * on renderEvent until the response handler stores a global memory handle in hRenderData. Every
 * outgoing message is marshalled into a temporary unmanaged buffer, which is freed once the send
 * returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Wayk.Native;

namespace Daldevel.Wayk.Net
{
    public class NowClipboardChannel : NowChannel
    {
        /// <summary>
        /// Handle of the hidden clipboard window. WndProc sets it during WM_CREATE, and it is
        /// compared with the clipboard owner to ignore changes this window made itself.
        /// </summary>
        private IntPtr windowhWnd = IntPtr.Zero;
        
        /// <summary>
        /// Set by OnStop; ends both the thread loop and any WaitRender in progress.
        /// </summary>
        private IntPtr stopEvent = IntPtr.Zero;
        /// <summary>
        /// Native channel event, refreshed on each pass of the thread loop and also watched by
        /// WaitRender.
        /// </summary>
        private IntPtr channelEvent = IntPtr.Zero;
        /// <summary>
        /// Reset before each data request and set by RecvFormatDataRsp, whether or not data
        /// arrived.
        /// </summary>
        private IntPtr renderEvent = IntPtr.Zero;
        /// <summary>
        /// Global memory holding the most recently received format data. Once SetClipboardData
        /// accepts it, the system owns it and the field is only cleared, not freed.
        /// </summary>
        private IntPtr hRenderData = IntPtr.Zero;

        /// <summary>
        /// True when this channel's own window put the current clipboard contents there.
        /// </summary>
        private bool isClipboardOwner => (windowhWnd == NativeUser32.GetClipboardOwner());

        /// <summary>
        /// Remote-to-local format id table from the last accepted format list; WM_RENDERFORMAT
        /// reads it to translate ids.
        /// </summary>
        private NowClipboardFormatMappings mappings;
        /// <summary>
        /// Sent in outgoing list and data requests; advanced only after a list request is sent.
        /// </summary>
        private ushort sequenceId;
        private Thread thread;

        /// <summary>
        /// The names must match the ones the native side dispatches on; Initialize calls this
        /// before the thread starts.
        /// </summary>
        private void RegisterCallbacks()
        {
            SetCallback("RecvFormatListReq", onRecvFormatListReq);
            SetCallback("RecvFormatDataReq", onRecvFormatDataReq);
            SetCallback("RecvFormatDataRsp", onRecvFormatDataRsp);
        }

        private void RemoveCallbacks()
        {
            RemoveCallback("RecvFormatListReq");
            RemoveCallback("RecvFormatDataReq");
            RemoveCallback("RecvFormatDataRsp");
        }

        #region Native Callbacks

        /// <summary>
        /// Static entry point called by native code; ctx is converted back to the owning channel. A
        /// null result returns 0. Otherwise the struct is read and handled on a pool task, and 1 is
        /// returned before that work finishes.
        /// </summary>
        private static int OnRecvFormatDataReq(IntPtr ctx, IntPtr formatdatareq)
        {
            NowClipboardChannel nowClipboard = (NowClipboardChannel)ctx;

            if (nowClipboard == null)
            {
                return 0;
            }

            Task.Run(async () =>
            {
                NowClipboardFormatDataReqMsg _formatDataReq = Marshal.PtrToStructure<NowClipboardFormatDataReqMsg>(formatdatareq);
                await nowClipboard.RecvFormatDataReqAsync(_formatDataReq);
            });

            return 1;
        }

        /// <summary>
        /// Unlike the two request handlers, this runs synchronously, so hRenderData is stored and
        /// renderEvent signalled before native code regains control.
        /// </summary>
        private static int OnRecvFormatDataRsp(IntPtr ctx, IntPtr formatdatarsp)
        {
            NowClipboardChannel nowClipboard = (NowClipboardChannel)ctx;

            if (nowClipboard == null)
            {
                return 0;
            }

            NowClipboardFormatDataRspMsg _formatDataRsp = Marshal.PtrToStructure<NowClipboardFormatDataRspMsg>(formatdatarsp);

            nowClipboard.RecvFormatDataRsp(_formatDataRsp);

            return 1;
        }

        /// <summary>
        /// Handled on a pool task, like data requests, so the native caller is not blocked by
        /// clipboard calls.
        /// </summary>
        private static int OnRecvFormatListReq(IntPtr ctx, IntPtr formatlistreq)
        {
            NowClipboardChannel nowClipboard = (NowClipboardChannel)ctx;

            if (nowClipboard == null)
            {
                return 0;
            }

            Task.Run(async () =>
            {
                NowClipboardFormatListReqMsg _formatListReq = Marshal.PtrToStructure<NowClipboardFormatListReqMsg>(formatlistreq);
                await nowClipboard.RecvFormatListReqAsync(_formatListReq);
            });

            return 1;
        }
        #endregion

        #region Functions

        /// <summary>
        /// Rebuilds the format mapping from the peer's list and takes clipboard ownership with
        /// delay-rendered entries. It then answers with a list response that carries the request's
        /// sequenceId and sets flags to 128 on any failure.
        /// </summary>
        private async Task RecvFormatListReqAsync(NowClipboardFormatListReqMsg formatListReq)
        {
            await Task.Run(() =>
            {
                NowClipboardFormatListRspMsg formatListRsp = new NowClipboardFormatListRspMsg()
                {
                    subtype = 10,
                    flags = 0,
                    sequenceId = formatListReq.sequenceId
                };

                // Capacity of 256 bounds the number of formats accepted from one request.
                NowClipboardFormatMapping[] _mappings = new NowClipboardFormatMapping[256];

                // Rejects a count above 256, or a nonzero count whose items array is missing or
                // shorter. For example, a count of 3 with 2 items fails: only an error response is
                // sent and mappings keeps its previous contents.
                bool _valid = (formatListReq.formats.count <= _mappings.Length) &&
                    ((formatListReq.formats.count == 0) ||
                     ((formatListReq.formats.items != null) && (formatListReq.formats.count <= formatListReq.formats.items.Length)));

                if (!_valid)
                {
                    formatListRsp.flags = 128;

                    IntPtr errPtr = Marshal.AllocHGlobal(Marshal.SizeOf<NowClipboardFormatListRspMsg>());
                    Marshal.StructureToPtr(formatListRsp, errPtr, false);

                    NativeNow.NowClipboardChannel_SendFormatListRsp(this, errPtr);

                    Free(errPtr);
                    return;
                }

                for (var i = 0; i < formatListReq.formats.count; i++)
                {
                    NowClipboardFormatDef format = formatListReq.formats.items[i];
                    NowClipboardFormatMapping mapping = new NowClipboardFormatMapping()
                    {
                        name = format.name
                    };

                    // remoteId keeps the peer's id so that WM_RENDERFORMAT can ask for this format
                    // in the peer's terms.
                    mapping.remoteId = format.id;

                    using (var fmt = (NativeUtf8String)format.name.ToString())
                    {
                        // Standard formats share ids on both ends, so the remote id is reused.
                        // Other names are registered locally, and Windows returns the same id each
                        // time the same name is registered.
                        if (!NativeNow.NowClipboard_IsStandardFormatName(fmt))
                        {
                            mapping.localId = NativeUser32.RegisterClipboardFormatA(fmt);
                        }
                        else
                        {
                            mapping.localId = mapping.remoteId;
                        }
                    }

                    _mappings[i] = mapping;
                }

                // mappings is replaced only after the full list is built, so a validation failure
                // never leaves it half filled.
                mappings.items = _mappings;
                mappings.count = formatListReq.formats.count;

                // Data is advertised only if the clipboard both opened and emptied. It is closed
                // only if it was opened.
                bool _open = NativeUser32.OpenClipboard(windowhWnd);
                bool _emptied = NativeUser32.EmptyClipboard();

                if (_open && _emptied)
                {
                    for (var i = 0; i < mappings.count; i++)
                    {
                        // A null data handle requests delayed rendering: Windows later sends
                        // WM_RENDERFORMAT to this window when an application first reads the
                        // format.
                        NativeUser32.SetClipboardData(mappings.items[i].localId, IntPtr.Zero);
                    }
                }
                else
                {
                    formatListRsp.flags = 128;
                }

                if (_open)
                {
                    NativeUser32.CloseClipboard();
                }

                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<NowClipboardFormatListRspMsg>());
                Marshal.StructureToPtr(formatListRsp, ptr, false);

                NativeNow.NowClipboardChannel_SendFormatListRsp(this, ptr);

                Free(ptr);
            });
        }

        /// <summary>
        /// Reads the requested format from the local clipboard and sends its bytes back. Any
        /// failure sets flags to 128 in the catch block, and the finally block sends the response
        /// in every case.
        /// </summary>
        private async Task RecvFormatDataReqAsync(NowClipboardFormatDataReqMsg formatDataReq)
        {
            await Task.Run(() =>
            {
                NowClipboardFormatDataRspMsg formatDataRsp = new NowClipboardFormatDataRspMsg()
                {
                    subtype = 12,
                    flags = 0,
                    formatId = formatDataReq.formatId
                };

                bool _open = false;
                IntPtr _clipboardPtr = IntPtr.Zero;
                IntPtr _ptr = IntPtr.Zero;

                try
                {
                    _open = NativeUser32.OpenClipboard(windowhWnd);
                    if (!_open)
                    {
                        // These exceptions only steer control to the catch that sets the error
                        // flag.
                        throw new Exception();
                    }

                    _ptr = NativeUser32.GetClipboardData(formatDataReq.formatId);
                    if (_ptr == IntPtr.Zero)
                    {
                        throw new Exception();
                    }

                    // Locking turns the clipboard's global handle into a readable pointer; it is
                    // unlocked in finally.
                    _clipboardPtr = NativeKernel32.GlobalLock(_ptr);

                    // The whole block size reported by GlobalSize is copied into an unmanaged
                    // buffer this method owns. A zero size sends a response with no data and no
                    // error flag.
                    uint _size = NativeKernel32.GlobalSize(_ptr);

                    if (_size > 0)
                    {
                        formatDataRsp.formatData = Marshal.AllocHGlobal((int)_size);

                        NativeKernel32.CopyMemory(formatDataRsp.formatData, _clipboardPtr, _size);

                        formatDataRsp.formatSize = _size;
                    }
                }
                catch (Exception)
                {
                    formatDataRsp.flags = 128;
                }
                finally
                {
                    // Unlocks only when the lock succeeded, using the handle rather than the
                    // locked pointer.
                    if (_clipboardPtr != IntPtr.Zero)
                    {
                        NativeKernel32.GlobalUnlock(_ptr);
                    }

                    if (_open)
                    {
                        NativeUser32.CloseClipboard();
                    }

                    IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<NowClipboardFormatDataRspMsg>());
                    Marshal.StructureToPtr(formatDataRsp, ptr, false);

                    NativeNow.NowClipboardChannel_SendFormatDataRsp(this, ptr);

                    // Free skips a zero pointer, so a response without data frees only the message
                    // buffer.
                    Free(formatDataRsp.formatData);
                    Free(ptr);
                }
            });
        }

        /// <summary>
        /// Copies received bytes into a new global memory block that replaces any previous
        /// hRenderData. An error flag, zero size or failed lock leaves hRenderData zero.
        /// renderEvent is set in every case so a blocked WaitRender wakes.
        /// </summary>
        private void RecvFormatDataRsp(NowClipboardFormatDataRspMsg formatDataRsp)
        {
            if (((formatDataRsp.flags & 128) == 0) && (formatDataRsp.formatSize > 0))
            {
                uint _size = formatDataRsp.formatSize;

                IntPtr _ptr = NativeKernel32.GlobalAlloc(0x0002, (int)_size);

                IntPtr _clipboardPtr = NativeKernel32.GlobalLock(_ptr);

                if (_clipboardPtr != IntPtr.Zero)
                {
                    NativeKernel32.CopyMemory(_clipboardPtr, formatDataRsp.formatData, _size);
                    NativeKernel32.GlobalUnlock(_ptr);

                    // The previous block is released only after the new one is filled, so
                    // hRenderData never points at freed memory.
                    if (hRenderData != IntPtr.Zero)
                    {
                        NativeKernel32.GlobalFree(hRenderData);
                    }

                    hRenderData = _ptr;
                }
                else if (_ptr != IntPtr.Zero)
                {
                    NativeKernel32.GlobalFree(_ptr);
                    hRenderData = IntPtr.Zero;
                }
            }
            else
            {
                if (hRenderData != IntPtr.Zero)
                {
                    NativeKernel32.GlobalFree(hRenderData);
                }

                hRenderData = IntPtr.Zero;
            }

            NativeNow.WinPR_SetEvent(renderEvent);
        }

        /// <summary>
        /// Enumerates the current local formats, pairs each id with its name, and sends them as a
        /// list request. Returns 1 even when enumeration fails and nothing is sent.
        /// </summary>
        private int SendFormatListReq()
        {
            // On entry sizeFormats gives the capacity, 256. The call overwrites it with the number
            // of formats actually present.
            uint[] formatIds = new uint[256];
            uint sizeFormats = 256;

            bool status = GetUpdatedClipboardFormats(formatIds, ref sizeFormats);

            if (status)
            {
                IntPtr ptr = IntPtr.Zero;

                try
                {
                    NowClipboardFormatList formatList = new NowClipboardFormatList();
                    NowClipboardFormatListReqMsg formatListReq = new NowClipboardFormatListReqMsg();

                    formatList.items = new NowClipboardFormatDef[256];

                    formatListReq.subtype = 9;
                    formatListReq.flags = 0;
                    formatListReq.sequenceId = sequenceId;

                    for (var i = 0; i < sizeFormats; i++)
                    {
                        NowClipboardFormatDef def = new NowClipboardFormatDef()
                        {
                            id = formatIds[i],
                            name = { str = new byte[256] }
                        };

                        // The name buffer is 256 bytes but at most 255 are requested, leaving room
                        // for the terminator; the length fits in a byte.
                        def.name.len = (byte)GetClipboardFormatName(formatIds[i], def.name.str, 255);

                        formatList.items[formatList.count] = def;
                        formatList.count++;
                    }

                    formatListReq.formats = formatList;

                    ptr = Marshal.AllocHGlobal(Marshal.SizeOf<NowClipboardFormatListReqMsg>());
                    Marshal.StructureToPtr(formatListReq, ptr, false);

                    NativeNow.NowClipboardChannel_SendFormatListReq(this, ptr);

                    // Advances after each sent list, wrapping from 65534 back to 0, so 65535 is
                    // never used.
                    sequenceId = (ushort)((sequenceId + 1) % 65535);
                }
                finally
                {
                    Free(ptr);
                }
            }

            return 1;
        }

        /// <summary>
        /// Resets renderEvent before sending so the following WaitRender wakes only for this
        /// request's response. The current sequenceId is sent without advancing it.
        /// </summary>
        private int SendFormatDataReq(uint formatId)
        {
            NativeNow.WinPR_ResetEvent(renderEvent);

            NowClipboardFormatDataReqMsg formatDataReq = new NowClipboardFormatDataReqMsg()
            {
                subtype = 11,
                flags = 0,
                sequenceId = sequenceId,
                formatId = formatId
            };

            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<NowClipboardFormatDataReqMsg>());
            Marshal.StructureToPtr(formatDataReq, ptr, false);

            NativeNow.NowClipboardChannel_SendFormatDataReq(this, ptr);

            Free(ptr);

            return 1;
        }

        private void DestroyWindow()
        {
            NativeUser32.DestroyWindow(windowhWnd);
            windowhWnd = IntPtr.Zero;
        }

        /// <summary>
        /// Stored in a static field so that the delegate whose address becomes the window procedure
        /// stays reachable for the life of the process.
        /// </summary>
        private static NativeUser32.fnWndProc WndProc = new NativeUser32.fnWndProc(WndProc_Callback);

        /// <summary>
        /// Registers the window class and creates the window, passing this instance as the creation
        /// parameter. CreateWindowEx delivers WM_CREATE before it returns, so windowhWnd is already
        /// set when the final check runs.
        /// </summary>
        private unsafe bool CreateWindow()
        {
            IntPtr ptr = IntPtr.Zero;

            try
            {
                // Pinning keeps the class name pointer valid while the native calls use it.
                fixed ( void* clsNamePtr = "WaykClipboardClass" )
                {
                    IntPtr hModule = NativeKernel32.GetModuleHandle(IntPtr.Zero);

                    NativeUser32.WNDCLASSEX wndClass = new NativeUser32.WNDCLASSEX()
                    {
                        cbSize = (uint)Marshal.SizeOf<NativeUser32.WNDCLASSEX>(),
                        style = 0x0020,
                        lpfWndProc = WaykMarshaller.GetDelegateAddress(WndProc),
                        cbClsExtra = 0,
                        cbWndExtra = 0,
                        hInstance = hModule,
                        hIcon = IntPtr.Zero,
                        hCursor = IntPtr.Zero,
                        hbrBackground = IntPtr.Zero,
                        lpszMenuName = IntPtr.Zero,
                        lpszClassName = new IntPtr(clsNamePtr),
                        hIconSm = IntPtr.Zero
                    };

                    ptr = Marshal.AllocHGlobal(Marshal.SizeOf<NativeUser32.WNDCLASSEX>());
                    Marshal.StructureToPtr(wndClass, ptr, false);

                    ushort _ret = NativeUser32.RegisterClassExA(ptr);

                    // Registration failure is tolerated only for error 1410, which Win32 uses when
                    // the class already exists, so a later start reuses the class.
                    if ((_ret == 0) && (Marshal.GetLastWin32Error() != 1410))
                    {
                        return false;
                    }

                    fixed ( void* wndNamePtr = "WaykClipboardWindow" )
                    {
                        // A parent of -3 makes this a message-only window. The returned handle is
                        // not kept here because WM_CREATE already stored it.
                        NativeUser32.CreateWindowExA(0, wndClass.lpszClassName,
                            new IntPtr(wndNamePtr), 0, 0, 0, 0, 0,
                            new IntPtr(-3), IntPtr.Zero, hModule, this);
                    }
                }
            }
            finally
            {
                Free(ptr);
            }

            return windowhWnd != IntPtr.Zero;
        }

        /// <summary>
        /// Static window procedure. The owning instance is recovered from the value stored at
        /// window index -21, which WM_CREATE fills from the creation parameter and WM_DESTROY
        /// clears. Handled messages return zero; all others go to the default procedure.
        /// </summary>
        private static IntPtr WndProc_Callback(IntPtr hWnd, uint message, IntPtr wParam, IntPtr lParam)
        {
            IntPtr ptr = NativeUser32.GetWindowLong((int)hWnd, -21);
            NowClipboardChannel instance = null;

            switch ((NativeUser32.WindowsMessages)message)
            {
                case NativeUser32.WindowsMessages.WM_CREATE:
                    var native = Marshal.PtrToStructure<NativeUser32.CREATESTRUCTA>(lParam);
                    ptr = native.lpCreateParams;

                    NativeUser32.SetWindowLongPtr(hWnd, -21, ptr);
                    instance = (NowClipboardChannel)ptr;

                    if (instance != null)
                    {
                        instance.windowhWnd = hWnd;
                        // Registers the window for WM_CLIPBOARDUPDATE notifications whenever the
                        // clipboard changes.
                        NativeUser32.AddClipboardFormatListener(hWnd);
                    }
                    break;

                case NativeUser32.WindowsMessages.WM_DESTROY:
                    NativeUser32.RemoveClipboardFormatListener(hWnd);
                    NativeUser32.SetWindowLongPtr(hWnd, -21, IntPtr.Zero);
                    break;

                // Changes made by this window are skipped through isClipboardOwner, so installing
                // a remote list does not echo back to the peer. A list is sent only when the
                // native control state is 1.
                case NativeUser32.WindowsMessages.WM_CLIPBOARDUPDATE:
                    instance = (NowClipboardChannel)ptr;

                    if ((instance != null) && !instance.isClipboardOwner)
                    {
                        if (NativeNow.NowClipboardChannel_GetControlState(instance) == 1)
                            instance.SendFormatListReq();
                    }
                    break;

                // Translates the requested local format to the remote id (0 if no mapping
                // matches), asks the peer for it, and blocks this window thread until the response
                // arrives, stop is signalled or the channel ends.
                case NativeUser32.WindowsMessages.WM_RENDERFORMAT:
                    instance = (NowClipboardChannel)ptr;

                    if (instance != null)
                    {
                        uint remote_id = 0;
                        uint local_id = (uint)wParam;

                        var mapping = instance.GetFormatMappingByLocalId(local_id);
                        if (mapping != null)
                            remote_id = ((NowClipboardFormatMapping)mapping).remoteId;

                        instance.SendFormatDataReq(remote_id);
                        // uint.MaxValue is passed as the timeout, so only an event can end the
                        // wait.
                        if (instance.WaitRender(uint.MaxValue) > 0)
                        {
                            if (instance.hRenderData != IntPtr.Zero)
                            {
                                // On success the system owns the memory, so the field is only
                                // cleared. On failure the block is freed here.
                                if (!NativeUser32.SetClipboardData(local_id, instance.hRenderData))
                                {
                                    if (instance.hRenderData != IntPtr.Zero)
                                    {
                                        NativeKernel32.GlobalFree(instance.hRenderData);
                                        instance.hRenderData = IntPtr.Zero;
                                    }
                                }
                                else
                                {
                                    instance.hRenderData = IntPtr.Zero;
                                }
                            }
                            else
                                NativeUser32.EmptyClipboard();
                        }
                    }
                    break;

                // Instead of rendering every pending format, the clipboard is emptied, so remote
                // data is not kept once this window no longer serves it.
                case NativeUser32.WindowsMessages.WM_RENDERALLFORMATS:
                    instance = (NowClipboardChannel)ptr;

                    if (instance != null)
                    {
                        if (NativeUser32.OpenClipboard(instance.windowhWnd))
                        {
                            NativeUser32.EmptyClipboard();
                            NativeUser32.CloseClipboard();
                        }
                    }
                    break;

                default:
                    return NativeUser32.DefWindowProcA(hWnd, message, wParam, lParam);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns the first mapping whose localId matches, or null when no list has been accepted.
        /// </summary>
        private NowClipboardFormatMapping? GetFormatMappingByLocalId(uint localId)
        {
            if(mappings.count == 0)
            {
                return null;
            }

            foreach(var item in mappings.items)
            {
                if(item.localId == localId)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns 1 only when renderEvent is signalled. It returns 0 when stopEvent fires, when
        /// the channel event fires and the native check reports fewer than 1, or when the wait
        /// returns 258, the timeout result.
        /// </summary>
        private int WaitRender(uint timeout)
        {
            int ret = 0;
            uint nCount, status = 0;
            IntPtr[] events = new IntPtr[8];

            do
            {
                nCount = 0;
                events[nCount++] = stopEvent;
                events[nCount++] = channelEvent;
                events[nCount++] = renderEvent;

                status = NativeNow.NowTie_WaitForMultipleObjects(nCount, events, false, timeout);

                if (status == 0)
                    break; /* stopEvent signaled */

                // A signalled channel event whose check is below 1 means the channel has ended, so
                // waiting longer cannot produce data.
                if ((NativeKernel32.WaitForSingleObject(channelEvent, 0) == 0) &&
                    (NativeNow.NowClipboardChannel_CheckEventHandle(this) < 1))
                    break;

                if (NativeKernel32.WaitForSingleObject(renderEvent, 0) == 0)
                {
                    ret = 1;
                    break; /* renderEvent signaled */
                }
            }
            while (status != 258);

            return ret;
        }

        /// <summary>
        /// Both events are created unsignalled and stay set until reset. The thread is started only
        /// after they exist because it waits on them at once.
        /// </summary>
        private void OnStart()
        {
            stopEvent = NativeNow.WinPR_CreateEvent(IntPtr.Zero, true, false, IntPtr.Zero);
            renderEvent = NativeNow.WinPR_CreateEvent(IntPtr.Zero, true, false, IntPtr.Zero);

            thread = new Thread(NowClipboard_Thread);
            thread.Start();
        }

        /// <summary>
        /// Signals stop and joins the thread. The thread destroys the window before exiting, so the
        /// window is gone when this returns.
        /// </summary>
        private void OnStop()
        {
            if (stopEvent != IntPtr.Zero)
            {
                NativeNow.WinPR_SetEvent(stopEvent);
            }

            if (thread != null)
            {
                thread.Join();
            }
        }

        private void Free(IntPtr ptr)
        {
            if (ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Pins the array for the native call; numFormats carries the capacity in and the returned
        /// count out.
        /// </summary>
        private unsafe bool GetUpdatedClipboardFormats(uint[] formatIds, ref uint numFormats)
        {
            fixed ( void* p = formatIds )
                return NativeUser32.GetUpdatedClipboardFormats(new IntPtr(p), numFormats, ref numFormats);
        }

        /// <summary>
        /// Ids below 17 take their name from the native standard-name table, truncated to
        /// cchMaxCount; other ids ask Windows. Either way str[len] is zeroed, which requires str to
        /// be longer than cchMaxCount; the caller uses 256 and 255.
        /// </summary>
        private unsafe int GetClipboardFormatName(uint format, byte[] str, int cchMaxCount)
        {
            fixed ( void* p = str )
            {
                if (format < 17)
                {
                    var ptr = NativeNow.NowClipboard_GetStandardFormatName(format);

                    int len = WaykMarshaller.GetUtf8String(ptr).Length;
                    if (len > cchMaxCount)
                        len = cchMaxCount;

                    Buffer.MemoryCopy(ptr.ToPointer(), p, str.Length, len);
                    str[len] = 0;
                    return len;
                }
                else
                {
                    int len = NativeUser32.GetClipboardFormatNameA(format, new IntPtr(p), cchMaxCount);
                    str[len] = 0;
                    return len;
                }
            }
        }

        private void TranslateMessage(ref NativeUser32.tagMSG tagMsg)
        {
            NativeUser32.TranslateMessage(ref tagMsg);
        }

        private void DispatchMessage(ref NativeUser32.tagMSG tagMsg)
        {
            NativeUser32.DispatchMessage(ref tagMsg);
        }

        /// <summary>
        /// Waits with no timeout for any of the events or for any queued input. A result equal to
        /// nCount means messages are waiting.
        /// </summary>
        private uint NowClipboard_MsgWaitForMultipleObjects(uint nCount, IntPtr[] events)
        {
            uint dwMilliseconds = uint.MaxValue;
            NativeUser32.dwWakeMask dwWakeMask = NativeUser32.dwWakeMask.QS_ALLINPUT;
            NativeUser32.dwFlags dwFlags = NativeUser32.dwFlags.MWMO_INPUTAVAILABLE;

            return NativeUser32.MsgWaitForMultipleObjectsEx(nCount, events, dwMilliseconds, dwWakeMask, dwFlags);
        }

        private bool NowClipboard_PeekMessage(ref NativeUser32.tagMSG tagMsg)
        {
            return NativeUser32.PeekMessageA(ref tagMsg, IntPtr.Zero, 0, 0, NativeUser32.wRemoveMsg.PM_REMOVE);
        }

        /// <summary>
        /// Creates the window on this thread, because its messages are delivered only to the
        /// creating thread, then pumps them until stop or channel end. The loop ends on status 0
        /// (stopEvent) or when the channel event is set and the native check falls below 1. The
        /// window is then destroyed on the same thread.
        /// </summary>
        private void NowClipboard_Thread()
        {
            uint nCount, status;
            IntPtr[] events = new IntPtr[8];
            NativeUser32.tagMSG tagMsg = new NativeUser32.tagMSG();

            if (!CreateWindow())
            {
                return;
            }

            do
            {
                // Fetched again on every pass, so a replaced native event handle is picked up.
                channelEvent = NativeNow.NowClipboardChannel_GetEventHandle(this);

                nCount = 0;
                events[nCount++] = stopEvent;
                events[nCount++] = channelEvent;

                status = NowClipboard_MsgWaitForMultipleObjects(nCount, events);

                if (status == nCount)
                {
                    // Drains every queued message, not just one, because this wait reports new
                    // input only once.
                    while (NowClipboard_PeekMessage(ref tagMsg))
                    {
                        TranslateMessage(ref tagMsg);
                        DispatchMessage(ref tagMsg);
                    }
                }
            }
            while (status != 0  &&
                   (NativeKernel32.WaitForSingleObject(channelEvent, 0) != 0 || NativeNow.NowClipboardChannel_CheckEventHandle(this) >= 1));

            DestroyWindow();
        }

#region Free
        /// <summary>
        /// Closes the two events, zeroing each field only when its close succeeds, and frees any
        /// render data still held. It is meant to run after Stop has joined the thread.
        /// </summary>
        public void NowClipboard_Free()
        {
            if (stopEvent != IntPtr.Zero && NativeNow.WinPR_CloseHandle(stopEvent))
            {
                stopEvent = IntPtr.Zero;
            }

            if (renderEvent != IntPtr.Zero && NativeNow.WinPR_CloseHandle(renderEvent))
            {
                renderEvent = IntPtr.Zero;
            }

            if (hRenderData != IntPtr.Zero)
            {
                NativeKernel32.GlobalFree(hRenderData);
            }
        }

        #endregion

        #endregion

        public NowClipboardChannel(IntPtr context) : base(context)
        {

        }

        /// <summary>
        /// Initialize registers the callbacks and sets onStart, so invoking it starts the thread
        /// only once the native side can deliver messages.
        /// </summary>
        public override void Start()
        {
            Initialize();
            onStart?.Invoke();
        }

        /// <summary>
        /// Uninitialize removes the callbacks before OnStop signals stop and joins the thread.
        /// </summary>
        public override void Stop()
        {
            Uninitialize();
            onStop?.Invoke();
        }

        /// <summary>
        /// Marshals the name to UTF-8 for the duration of the call and passes the delegate's
        /// function pointer. Returns true only when native code returns 1. RemoveCallback uses this
        /// same path with a null delegate.
        /// </summary>
        private bool SetCallback(string name, Delegate @delegate)
        {
            using (var _name = (NativeUtf8String)name)
                return NativeNow.NowTie_SetClipboardCallback(this, _name, WaykMarshaller.GetDelegateAddress(@delegate)) == 1;
        }

        private bool RemoveCallback(string name)
        {
            return SetCallback(name, null);
        }
        
        private int CheckEventHandle()
        {
            return NativeNow.NowClipboardChannel_CheckEventHandle(this);
        }

        private IntPtr GetEventHandle()
        {
            return NativeNow.NowClipboardChannel_GetEventHandle(this);
        }

        /// <summary>
        /// Held in instance fields so the function pointers given to native code stay reachable for
        /// as long as this channel exists.
        /// </summary>
        private readonly fnClipboardRecvFormatDataReq onRecvFormatDataReq = OnRecvFormatDataReq;
        private readonly fnClipboardRecvFormatListReq onRecvFormatListReq = OnRecvFormatListReq;
        private readonly fnClipboardRecvFormatDataRsp onRecvFormatDataRsp = OnRecvFormatDataRsp;

        private delegate void OnChannelHandler();

        private void Initialize()
        {
            RegisterCallbacks();
            onStart = OnStart;
        }

        private void Uninitialize()
        {
            onStop = OnStop;
            RemoveCallbacks();
        }

        /// <summary>
        /// Assigned inside Initialize and Uninitialize; each assignment replaces any earlier
        /// handler rather than adding to it.
        /// </summary>
        private event OnChannelHandler onStart;
        private event OnChannelHandler onStop;
    }
}
