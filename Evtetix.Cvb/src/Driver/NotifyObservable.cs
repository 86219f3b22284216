/*
 * Wraps one driver notification event of a device. The constructor reads the event's description
 * and event number. The Event accessors register a native callback with the driver when the first
 * handler is added and unregister it when the last one is removed. The driver then calls
 * NotifyObservable_Callback, which converts the raw buffer into a managed value according to its
 * type code and size and passes it to the handlers in a NotifyEventArgs. Dispose unregisters any
 * registration that is still active.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

namespace Evtetix.Cvb.Driver
{
  /// <summary>
  /// IsAvailable is queried from the driver each time the debugger shows this value.
  /// </summary>
  [DebuggerDisplay("IsAvailable = {IsAvailable}", Name = "{ID}")]
  internal sealed class NotifyObservable : DeviceInterfaceBase, INotifyObservable
  {
    /// <summary>
    /// Status codes passed to NOGetStatus; only IsAvailable is used here.
    /// </summary>
    private enum Status
    {
      NumCallbacksRegistered = 0x0, // absolute
      NumCallbacksFired = 0x1, // absolute
      IsAvailable = 0x2, // absolute
    }

    /// <summary>
    /// Type codes the driver passes as bufferType to the callback.
    /// </summary>
    private enum Datatype
    {
      Void = -1,
      Int64 = 0,
      Float64 = 1,
      String = 2,
      Binary = 3,
      Boolean = 4,
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object LockAnchor = new object();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _eventNumber;
    /// <summary>
    /// Cookie returned by NORegister. It is non-zero while a registration is active and is needed
    /// to unregister.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private IntPtr _unregisterCookie;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private EventHandler<NotifyEventArgs> _event;
    /// <summary>
    /// Holding the delegate in a field keeps it from being garbage collected while native code
    /// still holds a pointer to it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly NotifyCallback _callback;

    /// <summary>
    /// Two-call pattern: the first call gets the description length, and the second fills the
    /// buffer. Both calls set _eventNumber, which becomes the ID, so the dictionary is keyed by
    /// event number rather than by eventIndex.
    /// </summary>
    internal NotifyObservable(Device parent, int eventIndex)
      : base(parent)
    {
      // find event description as fast as possible
      var bufferLength = StandardProcessing((out IntPtr length) => DriverLib.NOGetDescription(parent.Handle, new IntPtr(eventIndex), IntPtr.Zero, out length, out _eventNumber));
      var buffer = new StringBuilder(bufferLength.ToInt32());
      StandardProcessing(() => DriverLib.NOGetDescription(parent.Handle, new IntPtr(eventIndex), buffer, ref bufferLength, out _eventNumber));
      Description = buffer.ToString();

      _callback = NotifyObservable_Callback;
    }

    ~NotifyObservable()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      if (!disposing)
        return;

      // Only a registration still active at dispose time is unregistered. The remove accessor
      // already zeroes the cookie.
      if (_unregisterCookie != IntPtr.Zero)
        DriverLib.NOUnregister(Parent.Handle, _unregisterCookie);
    }

    public string Description { get; private set; }

    public bool IsAvailable
    {
      get
      {
        if (Parent.IsDisposed)
          throw new ObjectDisposedException(Parent.GetType().Name);
        return StandardProcessing((out long info) => DriverLib.NOGetStatus(Parent.Handle, ID, (int)Status.IsAvailable, out info)) != 0;
      }
    }

    public int ID => _eventNumber;

    public event EventHandler<NotifyEventArgs> Event
    {
      add
      {
        if (Parent.IsDisposed)
          throw new ObjectDisposedException(Parent.GetType().Name);
        lock (LockAnchor)
        {
          // Only the first handler registers with the driver, so there is at most one native
          // registration per event.
          if (_event == null)
            _unregisterCookie = StandardProcessing((out IntPtr cookie) => DriverLib.NORegister(Parent.Handle, _eventNumber, _callback, IntPtr.Zero, out cookie));
          _event += value;
        }
      }
      remove
      {
        if (Parent.IsDisposed)
          throw new ObjectDisposedException(Parent.GetType().Name);
        _event -= value;

        // After the last handler is removed, the cookie is zeroed so Dispose does not unregister
        // it a second time.
        if (_event == null)
        {
          StandardProcessing(() => DriverLib.NOUnregister(Parent.Handle, _unregisterCookie));
          _unregisterCookie = IntPtr.Zero;
        }
      }
    }

    unsafe private void NotifyObservable_Callback(int eventID, IntPtr pBuffer, IntPtr bufferSize, int bufferType, IntPtr pPrivate)
    {
      object data = null;
      switch ((Datatype)bufferType)
      {
        // A fixed-size type is read directly only when its size matches exactly. For example,
        // Int64 with a size of 4 falls to default and arrives as a 4-byte array.
        case Datatype.Void when bufferSize.ToInt64() <= 0:
          break;
        case Datatype.Int64 when bufferSize.ToInt64() == sizeof(long):
          data = *((long*)pBuffer);
          break;
        case Datatype.Float64 when bufferSize.ToInt64() == sizeof(double):
          data = *((double*)pBuffer);
          break;
        case Datatype.String:
          // Read as ANSI up to the terminating zero, without using bufferSize.
          data = Marshal.PtrToStringAnsi(pBuffer);
          break;
        case Datatype.Boolean when bufferSize.ToInt64() == sizeof(bool):
          data = *((bool*)pBuffer);
          break;
        default:
          // Binary data, unknown type codes and mismatched sizes are all copied out as bytes, so
          // handlers never see the native buffer itself.
          var binaryData = new byte[bufferSize.ToInt64()];
          Marshal.Copy(pBuffer, binaryData, 0, binaryData.Length);
          data = binaryData;
          break;
      }

      // The delegate is copied once, so a handler removed during the call does not cause a null
      // invocation.
      var evt = _event;
      if (evt != null)
      {
        try
        {
          // The sender is this observable, and the event data is the converted value, or null for
          // Void.
          evt(this, new NotifyEventArgs(data));
        }
        catch
        {
          // do not throw exceptions out of events, if handled by user
        }
      }
    }
  }
}
