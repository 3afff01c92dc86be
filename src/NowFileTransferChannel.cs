/*
 * Wraps a native file transfer channel and turns the engine's callbacks into .NET events. Start
 * hands nine static callback delegates to the engine by name and then starts the native channel,
 * and Stop undoes that in reverse order. Each callback maps its native channel and session
 * pointers back to wrappers through the shared context registry in NowObject, builds a session
 * wrapper when none is registered yet, and raises the matching event. Resume, Cancel, Suspend,
 * TryCreate and TryRetry pass the wrapper's context straight to the native channel functions.
 */
namespace Daldevel.Wayk.Net
{
    using System;

    using Daldevel.Wayk.Native;

    public class NowFileTransferChannel : NowChannel
    {
        public delegate void NowFileTransferEventHandler(NowFileTransferChannel sender, NowFileTransferSession session);
        /// <summary>
        /// Raised by both FileTransferOnCancelRsp and FileTransferOnCancelReq, so a handler gets
        /// the same arguments for a cancel response or a cancel request.
        /// </summary>
        public event NowFileTransferEventHandler OnCancel;
        public event NowFileTransferEventHandler OnUpdate;
        public event NowFileTransferEventHandler OnFinish;
        public event NowFileTransferEventHandler OnAbort;
        /// <summary>
        /// Raised by both the resume response callback and the resume request callback.
        /// </summary>
        public event NowFileTransferEventHandler OnResume;
        public event NowFileTransferEventHandler OnRetry;
        public event NowFileTransferEventHandler OnSuspend;

        /// <summary>
        /// Holding the delegates in fields keeps them reachable for as long as the channel is. A
        /// delegate must stay alive while native code holds its function pointer, and SetCallbacks
        /// passes these instances rather than new ones.
        /// </summary>
        readonly fnFileTransferOnUpdate fileTransferOnUpdate = FileTransferOnUpdate;
        readonly fnFileTransferOnFinish fileTransferOnFinish = FileTransferOnFinish;
        readonly fnFileTransferOnCancelRsp fileTransferOnCancelRsp = FileTransferOnCancelRsp;
        readonly fnFileTransferOnCancelReq fileTransferOnCancelReq = FileTransferOnCancelReq;
        readonly fnFileTransferOnAbort fileTransferOnAbort = FileTransferOnAbort;
        readonly fnFileTransferOnResumeRsp fileTransferOnResumeRsp = FileTransferOnResumeRsp;
        readonly fnFileTransferOnResumeReq fileTransferOnResumeReq = FileTransferOnResumeReq;
        readonly fnFileTransferOnRetryRsp fileTransferOnRetryRsp = FileTransferOnRetryRsp;
        readonly fnFileTransferOnSuspendRsp fileTransferOnSuspendRsp = FileTransferOnSuspendRsp;

        /// <summary>
        /// The base constructor registers this wrapper under context; no callbacks are installed
        /// until Start.
        /// </summary>
        public NowFileTransferChannel(IntPtr context) : base(context)
        {
        }
        /// <summary>
        /// Marshals name to a UTF-8 native string and passes the delegate's native address,
        /// returning true only when the engine answers TIE_TRUE.
        /// </summary>
        bool SetCallback(string name, Delegate @delegate)
        {
            using (NativeUtf8String nameString = name)
            {
                return NativeNow.NowTie_SetCallback(this, nameString, WaykMarshaller.GetDelegateAddress(@delegate)) == NowExports.TIE_TRUE;
            }
        }
        /// <summary>
        /// Clears a callback by registering the same name with a null delegate through SetCallback.
        /// </summary>
        bool RemoveCallback(string name)
        {
            return SetCallback(name, null);
        }
        /// <summary>
        /// The static handlers carry MonoPInvokeCallback so Mono can marshal them ahead of time;
        /// state reaches them only through the ctx and session pointers.
        /// </summary>
        [MonoPInvokeCallback(typeof(fnFileTransferOnUpdate))]
        static int FileTransferOnUpdate(IntPtr ctx, IntPtr session)
        {
            // ctx goes through NowObject's IntPtr conversion, which returns the registered wrapper
            // for that pointer or null, and the cast narrows it to a channel.
            var channel = (NowFileTransferChannel)ctx;
            if (channel is null)
            {
                // Without a registered channel there is no event to raise, so the engine gets
                // TIE_FALSE.
                return NowExports.TIE_FALSE;
            }

            var now_session = (NowFileTransferSession)session;
            if (now_session is null)
            {
                // A session pointer not yet wrapped gets a new wrapper here. Its constructor
                // registers it, so later callbacks for the same pointer reuse this one.
                now_session = new NowFileTransferSession(session);
            }
            // With no handler attached, ?. skips the call and the engine still gets TIE_TRUE.
            channel.OnUpdate?.Invoke(channel, now_session);
            return NowExports.TIE_TRUE;
        }
        /// <summary>
        /// Same lookup as FileTransferOnUpdate, ending in OnFinish.
        /// </summary>
        [MonoPInvokeCallback(typeof(fnFileTransferOnFinish))]
        static int FileTransferOnFinish(IntPtr ctx, IntPtr session)
        {
            var channel = (NowFileTransferChannel)ctx;
            if (channel is null)
            {
                return NowExports.TIE_FALSE;
            }

            var now_session = (NowFileTransferSession)session;
            if (now_session is null)
            {
                now_session = new NowFileTransferSession(session);
            }
            channel.OnFinish?.Invoke(channel, now_session);
            return NowExports.TIE_TRUE;
        }

        /// <summary>
        /// The rsp pointer is not read; handlers receive only the channel and the session.
        /// </summary>
        [MonoPInvokeCallback(typeof(fnFileTransferOnCancelRsp))]
        static int FileTransferOnCancelRsp(IntPtr ctx, IntPtr session, IntPtr rsp)
        {
            var channel = (NowFileTransferChannel)ctx;
            if (channel is null)
            {
                return NowExports.TIE_FALSE;
            }

            var now_session = (NowFileTransferSession)session;
            if (now_session is null)
            {
                now_session = new NowFileTransferSession(session);
            }
            channel.OnCancel?.Invoke(channel, now_session);
            return NowExports.TIE_TRUE;
        }

        /// <summary>
        /// Ignores req and raises the same OnCancel event as the response handler.
        /// </summary>
        [MonoPInvokeCallback(typeof(fnFileTransferOnCancelReq))]
        static int FileTransferOnCancelReq(IntPtr ctx, IntPtr session, IntPtr req)
        {
            var channel = (NowFileTransferChannel)ctx;
            if (channel is null)
            {
                return NowExports.TIE_FALSE;
            }

            var now_session = (NowFileTransferSession)session;
            if (now_session is null)
            {
                now_session = new NowFileTransferSession(session);
            }
            channel.OnCancel?.Invoke(channel, now_session);
            return NowExports.TIE_TRUE;
        }

        /// <summary>
        /// Hands each held delegate to the engine under its callback name.
        /// </summary>
        void SetCallbacks()
        {
            // The SetCallback results are not checked here.
            SetCallback("OnUpdate", fileTransferOnUpdate);
            SetCallback("OnFinish", fileTransferOnFinish);
            SetCallback("OnCancelRsp", fileTransferOnCancelRsp);
            SetCallback("OnCancelReq", fileTransferOnCancelReq);
            SetCallback("OnAbort", fileTransferOnAbort);
            SetCallback("OnResumeRsp", fileTransferOnResumeRsp);
            SetCallback("OnResumeReq", fileTransferOnResumeReq);
            SetCallback("OnRetryRsp", fileTransferOnRetryRsp);
            SetCallback("OnSuspendRsp", fileTransferOnSuspendRsp);
        }

        /// <summary>
        /// Clears the same nine names that SetCallbacks installs, so a callback added to one list
        /// needs adding to the other.
        /// </summary>
        void RemoveCallbacks()
        {
            RemoveCallback("OnUpdate");
            RemoveCallback("OnFinish");
            RemoveCallback("OnCancelRsp");
            RemoveCallback("OnCancelReq");
            RemoveCallback("OnAbort");
            RemoveCallback("OnResumeRsp");
            RemoveCallback("OnResumeReq");
            RemoveCallback("OnRetryRsp");
            RemoveCallback("OnSuspendRsp");
        }

        public override void Start()
        {
            // Callbacks go in before the native start, so they are already registered once the
            // channel runs.
            SetCallbacks();
            NativeNow.NowFileTransferChannel_Start(this);
        }

        public override void Stop()
        {
            // Stopping first keeps the callbacks registered while the native channel shuts down;
            // they are cleared only afterwards.
            NativeNow.NowFileTransferChannel_Stop(this);
            RemoveCallbacks();
        }
        /// <summary>
        /// The session converts implicitly to its context pointer, so passing null throws
        /// NullReferenceException before the native call; Cancel and Suspend behave the same way.
        /// </summary>
        public void Resume(NowFileTransferSession session)
        {
            NativeNow.NowFileTransferChannel_Resume(this, session);
        }

        public void Cancel(NowFileTransferSession session)
        {
            NativeNow.NowFileTransferChannel_Cancel(this, session);
        }

        public void Suspend(NowFileTransferSession session)
        {
            NativeNow.NowFileTransferChannel_Suspend(this, session);
        }

        public NowFileTransferSession GetSessionByID(ushort id)
        {
            var session = NativeNow.NowFileTransferChannel_GetSessionById(this, id);
            // Reuses the registered wrapper for the returned pointer or else builds and registers
            // a new one, so this never returns null, whatever pointer comes back.
            return (NowFileTransferSession)session ?? new NowFileTransferSession(session);
        }

        public bool TryCreate(string filename, out NowFileTransferSession session)
        {
            using (NativeUtf8String nameString = filename)
            {
                var status = NativeNow.NowFileTransferChannel_Create(this, out var context, nameString);
                // Any status other than TIE_TRUE counts as failure and leaves session null.
                if (status != NowExports.TIE_TRUE)
                {
                    session = null;
                    return false;
                }

                // Wrapping here registers the session, so the engine's later callbacks for it find
                // this wrapper rather than creating another.
                session = new NowFileTransferSession(context);
                return true;
            }
        }

        /// <summary>
        /// Works like TryCreate, but calls the native retry with sessionID alongside the file name.
        /// </summary>
        public bool TryRetry(string filename, ushort sessionID, out NowFileTransferSession session)
        {
            using (NativeUtf8String nameString = filename)
            {
                var status = NativeNow.NowFileTransferChannel_Retry(this, out var context, nameString, sessionID);
                if (status != NowExports.TIE_TRUE)
                {
                    session = null;
                    return false;
                }

                session = new NowFileTransferSession(context);
                return true;
            }
        }

        /// <summary>
        /// Calls the same native create as TryCreate but ignores its status and returns the raw
        /// context unwrapped; the first callback for that pointer builds the session wrapper.
        /// </summary>
        public IntPtr SendFile(string filename)
        {
            var context = IntPtr.Zero;
            using (NativeUtf8String nameString = filename)
            {
                NativeNow.NowFileTransferChannel_Create(this, out context, nameString);
            }

            return context;
        }

        [MonoPInvokeCallback(typeof(fnFileTransferOnAbort))]
        static int FileTransferOnAbort(IntPtr ctx, IntPtr session, IntPtr req)
        {
            var channel = (NowFileTransferChannel)ctx;
            // Here the session lookup runs before the channel check. Nothing is raised until both
            // are known, so the order changes nothing.
            var now_session = (NowFileTransferSession)session;

            if (channel is null)
            {
                return NowExports.TIE_FALSE;
            }

            if (now_session is null)
            {
                now_session = new NowFileTransferSession(session);
            }

            channel.OnAbort?.Invoke(channel, now_session);

            return NowExports.TIE_TRUE;
        }

        /// <summary>
        /// The resume response and the resume request both end in OnResume; rsp and req are not
        /// read.
        /// </summary>
        [MonoPInvokeCallback(typeof(fnFileTransferOnResumeRsp))]
        static int FileTransferOnResumeRsp(IntPtr ctx, IntPtr session, IntPtr rsp)
        {
            var channel = (NowFileTransferChannel)ctx;
            var now_session = (NowFileTransferSession)session;

            if (channel is null)
            {
                return NowExports.TIE_FALSE;
            }

            if (now_session is null)
            {
                now_session = new NowFileTransferSession(session);
            }

            channel.OnResume?.Invoke(channel, now_session);

            return NowExports.TIE_TRUE;
        }

        [MonoPInvokeCallback(typeof(fnFileTransferOnResumeReq))]
        static int FileTransferOnResumeReq(IntPtr ctx, IntPtr session, IntPtr req)
        {
            var channel = (NowFileTransferChannel)ctx;
            var now_session = (NowFileTransferSession)session;

            if (channel is null)
            {
                return NowExports.TIE_FALSE;
            }

            if (now_session is null)
            {
                now_session = new NowFileTransferSession(session);
            }

            channel.OnResume?.Invoke(channel, now_session);

            return NowExports.TIE_TRUE;
        }

        /// <summary>
        /// Raises OnSuspend; SetCallbacks installs no request-side suspend callback.
        /// </summary>
        [MonoPInvokeCallback(typeof(fnFileTransferOnSuspendRsp))]
        static int FileTransferOnSuspendRsp(IntPtr ctx, IntPtr session, IntPtr rsp)
        {
            var channel = (NowFileTransferChannel)ctx;
            var now_session = (NowFileTransferSession)session;

            if (channel is null)
            {
                return NowExports.TIE_FALSE;
            }

            if (now_session is null)
            {
                now_session = new NowFileTransferSession(session);
            }

            channel.OnSuspend?.Invoke(channel, now_session);

            return NowExports.TIE_TRUE;
        }

        /// <summary>
        /// Raises OnRetry after the usual channel and session lookup; rsp is not read.
        /// </summary>
        [MonoPInvokeCallback(typeof(fnFileTransferOnRetryRsp))]
        static int FileTransferOnRetryRsp(IntPtr ctx, IntPtr session, IntPtr rsp)
        {
            var channel = (NowFileTransferChannel)ctx;
            var now_session = (NowFileTransferSession)session;

            if (channel is null)
            {
                return NowExports.TIE_FALSE;
            }

            if (now_session is null)
            {
                now_session = new NowFileTransferSession(session);
            }

            channel.OnRetry?.Invoke(channel, now_session);

            return NowExports.TIE_TRUE;
        }
    }
}
