/*
 * Declares a managed wrapper for a COM ring-buffer class whose members have no bodies, so every
 * property access, method call and event subscription is carried out by the runtime against the
 * underlying COM object. Its DispIds match those of the _DCVringbuffer dispatch interface it
 * implements. Its events come from the interface named in ComSourceInterfaces.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace CVRINGBUFFERLib
{
    /// <summary>
    /// FCanCreate lets the class be created with new. The ComSourceInterfaces string lists event
    /// interface names, separated and ended by null characters.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("8FE00216-AEB1-4FF8-82A2-3270A7E8360B"), TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl), ComSourceInterfaces("CVRINGBUFFERLib._DCVringbufferEvents\0\0")]
    public class CVringbufferClass : _DCVringbuffer, CVringbuffer, _DCVringbufferEvents_Event
    {
        [DispId(1)]
        public virtual extern int Image { get; set; }
        [DispId(2)]
        public virtual extern int NumBuffers { get; set; }
        [DispId(3)]
        public virtual extern LockMode LockMode { get; set; }
        [DispId(4)]
        public virtual extern int MaxNumBuffers { get; set; }
        public virtual extern event _DCVringbufferEvents_CVCErrorEventHandler CVCError;
        public virtual extern event _DCVringbufferEvents_ImageUpdatedEventHandler ImageUpdated;
        /// <summary>
        /// The buffer index goes straight to the COM object as a plain int; no range check is made
        /// on the managed side.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern double GetTimestamp(int BufferIndex);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern double GetTag(int BufferIndex);
        [DispId(7), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern bool IsLocked(int BufferIndex);
        [DispId(8), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern int GetBufferImage(int BufferIndex);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(9)]
        public virtual extern bool Unlock(int BufferIndex);
        [DispId(10), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern int GetBufferSequence(int SequenceNumber);
        /// <summary>
        /// DispId -552 is the standard OLE dispatch ID for showing an about box.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(-552)]
        public virtual extern void AboutBox();
    }
}
