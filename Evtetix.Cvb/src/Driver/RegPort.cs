/*
 * Gives register and memory access to a device through the driver's RP functions. Each call first
 * checks that the parent device is not disposed. Read(long) and Write(long, int) move one 32-bit
 * register value and reinterpret it between int and uint. The byte-array overloads pin the array
 * and forward its address and length to the pointer overloads.
 */
using System;
using System.Diagnostics;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Driver
{
  [DebuggerDisplay("")]
  internal class RegPort : IRegPort
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Device _parent;

    public RegPort(Device device)
    {
      _parent = device;
    }

    public Device Parent => _parent;

    public int Read(long address)
    {
      if (Parent.IsDisposed)
        throw new ObjectDisposedException(Parent.GetType().Name);
      // The unsigned register value is reinterpreted as int, so 0xFFFFFFFF is returned as -1.
      return (int)StandardProcessing((out uint value) => DriverLib.RPReadReg(Parent.Handle, address, out value));
    }

    public void Read(long address, IntPtr bufferPointer, long bufferLength)
    {
      if (Parent.IsDisposed)
        throw new ObjectDisposedException(Parent.GetType().Name);
      StandardProcessing(() => DriverLib.RPReadMem(Parent.Handle, address, bufferPointer, new IntPtr(bufferLength)));
    }

    /// <summary>
    /// Pinning stops the GC from moving the array while native code writes into it. An empty array
    /// pins to a null pointer with length 0.
    /// </summary>
    unsafe public void Read(long address, byte[] buffer)
    {
      fixed (byte* d = buffer)
        Read(address, new IntPtr(d), buffer.Length);
    }

    public void Write(long address, int value)
    {
      if (Parent.IsDisposed)
        throw new ObjectDisposedException(Parent.GetType().Name);
      // The reverse reinterpretation: -1 is written as 0xFFFFFFFF.
      StandardProcessing(() => DriverLib.RPWriteReg(Parent.Handle,address, (uint)value));
    }

    unsafe public void Write(long address, byte[] buffer)
    {
      fixed (byte* d = buffer)
        Write(address, new IntPtr(d), buffer.Length);
    }

    public void Write(long address, IntPtr bufferPointer, long bufferLength)
    {
      if (Parent.IsDisposed)
        throw new ObjectDisposedException(Parent.GetType().Name);
      StandardProcessing(() => DriverLib.RPWriteMem(Parent.Handle, address, bufferPointer, new IntPtr(bufferLength)));
    }
  }
}
