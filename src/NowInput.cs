/*
 * Wraps the input object of a native shared object and registers three static callbacks with it on
 * construction, passing the wrapper itself as the callback context. Each callback maps its input
 * pointer back to the wrapper through the NowObject registry. Only the cursor callback raises an
 * event; the position and state callbacks just report whether a wrapper was found. View-only
 * queries and toggles go straight to native calls.
 */
namespace Daldevel.Wayk.Net
{
    using Daldevel.Wayk.Native;

    public class NowInput : NowObject
    {
        public delegate void OnMouseCursorHandler(System.IntPtr icon);
        public event OnMouseCursorHandler OnMouseCursor;

        readonly fnInputOnMousePosition onMousePosition = NowInputOnMousePosition;
        readonly fnInputOnMouseCursor onMouseCursor = NowInputOnMouseCursor;
        readonly fnInputOnMouseState onMouseState = NowInputOnMouseState;

        public NowInput(System.IntPtr sharee) : base(NativeNow.NowShared_GetInput(sharee))
        {
            RegisterCallbacks();
        }

        void RegisterCallbacks()
        {
            RegisterCallback("OnMousePosition", this.onMousePosition);
            RegisterCallback("OnMouseCursor", this.onMouseCursor);
            RegisterCallback("OnMouseState", this.onMouseState);
        }

        /// <summary>
        /// Unregisters the wrapper before freeing the native object, so the registry no longer maps
        /// the pointer once it is released.
        /// </summary>
        public void Free()
        {
            Dispose();
            NativeNow.NowInput_Free(this);
        }

        /// <summary>
        /// Returns what NowInput_IsEnabled reports.
        /// </summary>
        public bool GetViewOnlyMode()
        {
            return NativeNow.NowInput_IsEnabled(this);
        }

        public void RegisterCallback(string name, System.Delegate function)
        {
            using (NativeUtf8String utf8String = name)
            {
                NativeNow.NowInput_RegisterCallback(this, utf8String, WaykMarshaller.GetDelegateAddress(function), this);
            }
        }

        public bool ToggleViewOnlyMode()
        {
            return NativeNow.NowInput_ToggleViewOnlyMode(this) == NowExports.TIE_TRUE;
        }

        //fnInputOnMousePosition
        [MonoPInvokeCallback(typeof(fnInputOnMousePosition))]
        static int NowInputOnMousePosition(System.IntPtr param, System.IntPtr input, byte flags, short x, short y)
        {
            // The lookup uses the input argument, not param; with no registered wrapper the call
            // returns TIE_FALSE.
            var now_input = (NowInput)input;
            if (now_input == null)
            {
                return NowExports.TIE_FALSE;
            }

            return NowExports.TIE_TRUE;
        }

        //fnInputOnMouseCursor
        [MonoPInvokeCallback(typeof(fnInputOnMouseCursor))]
        static int NowInputOnMouseCursor(System.IntPtr param, System.IntPtr input, System.IntPtr cursor)
        {
            var now_input = (NowInput)input;
            if (now_input == null)
            {
                return NowExports.TIE_FALSE;
            }

            // With no handler attached, ?. also skips the argument, so no cursor handle is
            // created.
            now_input.OnMouseCursor?.Invoke(NativeNow.NowTie_CreateCursorHandle(cursor));

            return NowExports.TIE_TRUE;
        }

        //fnInputOnMouseState
        [MonoPInvokeCallback(typeof(fnInputOnMouseState))]
        static int NowInputOnMouseState(System.IntPtr param, System.IntPtr input, byte state)
        {
            var now_input = (NowInput)input;
            if (now_input == null)
            {
                return NowExports.TIE_FALSE;
            }

            return NowExports.TIE_TRUE;
        }
    }
}
