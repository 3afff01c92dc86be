/*
 * Wraps a native settings object whose properties cover target port, hostname, ID, username and
 * password, quality mode, logging level, three desktop effect switches and login session type. No
 * value is cached in managed code, so every get and set is a single NativeNow call that receives
 * this object. String properties convert in both directions: native UTF-8 is read back through
 * WaykMarshaller, and managed strings are passed as short-lived NativeUtf8String buffers.
 */
using Daldevel.Wayk.Native;
using System;

namespace Daldevel.Wayk.Net
{
	public class NowSettings : NowObject
	{
		/// <summary>
		/// The native object comes from NowSettings_New(0, IntPtr.Zero), and that result goes
		/// straight to the NowObject base constructor.
		/// </summary>
		public NowSettings() : base(NativeNow.NowSettings_New(0, IntPtr.Zero))
		{
		}

		public uint TargetPort
		{
			get
			{
				return NativeNow.NowSettings_GetTargetPort(this);
			}
			set
			{
				NativeNow.NowSettings_SetTargetPort(this, value);
			}
		}

		public string TargetHostname
		{
			get
			{
				// A zero native pointer reads back as null, and a pointer to an empty string reads
				// back as string.Empty, so callers must handle both.
				return WaykMarshaller.GetUtf8String(NativeNow.NowSettings_GetTargetHostname(this));
			}
			set
			{
				// Dispose runs as soon as the native setter returns, so the converted UTF-8 buffer
				// exists only for the length of that call.
				using (var valuePtr = (NativeUtf8String)value)
				{
					NativeNow.NowSettings_SetTargetHostname(this, valuePtr);
				}
			}
		}

		public string TargetID
		{
			get
			{
				return WaykMarshaller.GetUtf8String(NativeNow.NowSettings_GetTargetId(this));
			}
			set
			{
				using (var valuePtr = (NativeUtf8String)value)
				{
					NativeNow.NowSettings_SetTargetId(this, valuePtr);
				}
			}
		}

		public string TargetUsername
		{
			get
			{
				return WaykMarshaller.GetUtf8String(NativeNow.NowSettings_GetTargetUsername(this));
			}
			set
			{
				using (var valuePtr = (NativeUtf8String)value)
				{
					NativeNow.NowSettings_SetTargetUsername(this, valuePtr);
				}
			}
		}

		public string TargetPassword
		{
			get
			{
				return WaykMarshaller.GetUtf8String(NativeNow.NowSettings_GetTargetPassword(this));
			}
			set
			{
				using (var valuePtr = (NativeUtf8String)value)
				{
					NativeNow.NowSettings_SetTargetPassword(this, valuePtr);
				}
			}
		}

		public NowQualityMode QualityMode
		{
			get
			{
				return NativeNow.NowSettings_GetQualityMode(this);
			}
			set
			{
				NativeNow.NowSettings_SetQualityMode(this, value);
			}
		}

		public uint LoggingLevel
		{
			get
			{
				return NativeNow.NowSettings_GetLoggingLevel(this);
			}
			set
			{
				NativeNow.NowSettings_SetLoggingLevel(this, value);
			}
		}

		public bool DisableWallpaper
		{
			get
			{
				return NativeNow.NowSettings_GetDisableWallpaper(this);
			}
			set
			{
				NativeNow.NowSettings_SetDisableWallpaper(this, value);
			}
		}

		public bool DisableFullWindowDrag
		{
			get
			{
				return NativeNow.NowSettings_GetDisableFullWindowDrag(this);
			}
			set
			{
				NativeNow.NowSettings_SetDisableFullWindowDrag(this, value);
			}
		}

		public bool DisableMenuAnimation
		{
			get
			{
				return NativeNow.NowSettings_GetDisableMenuAnimations(this);
			}
			set
			{
				NativeNow.NowSettings_SetDisableMenuAnimations(this, value);
			}
		}

		public NowLoginSessionType LoginSessionType
		{
			get
			{
				return NativeNow.NowSettings_GetPreferredLoginSessionType(this);
			}
			set
			{
				NativeNow.NowSettings_SetPreferredLoginSessionType(this, value);
			}
		}
	}
}
