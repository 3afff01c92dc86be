/*
 * Exposes the surface manager held by a native shared context and copies native surface
 * definitions into managed structs. SetSurface records the chosen ID locally and also selects it
 * in native code. Surface later reads the definition for whatever ID was last recorded.
 */
using Daldevel.Wayk.Native;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Daldevel.Wayk.Net 
{
    public class NowSurfaceManager : NowObject
    {
        public int SurfaceCount => NativeNow.NowSurfaceManager_GetSurfaceCount(this);

        /// <summary>
        /// This is a plain managed property. Assigning it directly changes what Surface reads, but
        /// no native selection call is made.
        /// </summary>
        public ushort SurfaceId { get; set; }

        public List<NowSurfaceDefStruct> Surfaces
        {
            get
            {
                List<NowSurfaceDefStruct> allSurfaces = new List<NowSurfaceDefStruct>();
                // The loop index is passed as the surface ID, and SurfaceCount is queried from
                // native code again on every iteration.
                for (int i=0; i< this.SurfaceCount; i++)
                {
                    var ptr = NativeNow.NowSurfaceManager_GetSurface(this, (ushort)i);
                    allSurfaces.Add(Marshal.PtrToStructure<NowSurfaceDefStruct>(ptr));
                }
                return allSurfaces;
            }
        }

        public int SetSurface(ushort id)
        {
            SurfaceId = id;
            return NativeNow.NowSurfaceManager_SelectSurface(this, id);
        }

        public NowSurfaceDefStruct Surface
        {
            get
            {
                return Marshal.PtrToStructure<NowSurfaceDefStruct>(NativeNow.NowSurfaceManager_GetSurface(this, this.SurfaceId));
            }
        }

        public NowSurfaceManager(IntPtr context) : base(NativeNow.NowShared_GetSurfaceManager(context))
        {
            
        }

    }
}
