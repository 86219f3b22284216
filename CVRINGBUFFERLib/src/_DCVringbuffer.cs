/*
 * Declares the dispatch interface of the ring-buffer object: four read/write properties and
 * per-buffer queries that take an int index. Because it is IDispatch-based, calls are routed by
 * DispId, so the member order here need not match the class. FHidden only hides it from
 * type-library browsers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace CVRINGBUFFERLib
{
    [Guid("D7173A50-C325-46CF-BBC0-68F91642E6BE"), TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DCVringbuffer
    {
        [DispId(1)]
        int Image { get; set; }
        [DispId(2)]
        int NumBuffers { get; set; }
        [DispId(3)]
        LockMode LockMode { get; set; }
        [DispId(4)]
        int MaxNumBuffers { get; set; }
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(5)]
        double GetTimestamp(int BufferIndex);
        /// <summary>
        /// Unlike the other per-buffer calls, this one takes a sequence number rather than a buffer
        /// index.
        /// </summary>
        [DispId(10), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int GetBufferSequence(int SequenceNumber);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(8)]
        int GetBufferImage(int BufferIndex);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(9)]
        bool Unlock(int BufferIndex);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(-552)]
        void AboutBox();
        [DispId(7), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        bool IsLocked(int BufferIndex);
        [DispId(6), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        double GetTag(int BufferIndex);
    }
}
