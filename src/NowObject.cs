/*
 * Maps native context pointers to their .NET wrappers in one static registry shared by every
 * NowObject subclass. Wrappers register in the base constructor, convert implicitly to and from
 * IntPtr, and unregister on Dispose, so native callbacks that receive only a pointer can find the
 * wrapper.
 */
using System;
using System.Collections.Generic;

namespace Daldevel.Wayk.Net
{
    using Daldevel.Wayk.Native;

    internal class NowNativeContextDictionary : Dictionary<IntPtr, NowObject>
    {
        public void Add(NowObject obj)
        {
            Add(obj.Context, obj);
        }
    }

    public abstract class NowObject : IDisposable
    {
        static readonly NowNativeContextDictionary contexts = new NowNativeContextDictionary();
        public IntPtr Context { get; }

        protected NowObject(IntPtr context)
        {
            Context = context;

            // Only the first wrapper for a pointer is registered. If A and then B wrap pointer P,
            // lookups of P return A until A is disposed.
            if (!contexts.ContainsKey(context))
            {
                contexts.Add(this);
            }
        }

        public static implicit operator IntPtr(NowObject obj)
        {
            return obj.Context;
        }

        public static implicit operator NowObject(IntPtr context)
        {
            // Unknown pointers, including ones whose wrapper was disposed, map to null.
            return contexts.TryGetValue(context, out var obj) ? obj : null;
        }

        protected static NowObject GetObject(IntPtr context)
        {
            return context;
        }

        /// <summary>
        /// The conversion back to IntPtr makes Remove use the Context key. Only the registered
        /// wrapper removes the entry.
        /// </summary>
        public virtual void Dispose()
        {
            if (ReferenceEquals(GetObject(this), this))
            {
                contexts.Remove(this);
            }
        }
    }
}
