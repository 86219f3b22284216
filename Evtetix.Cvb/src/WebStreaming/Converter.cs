using System;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.WebStreaming
{
  /// <summary>
  /// Base class for drawing and converting image.  
  /// </summary>
    public abstract class Converter : INativeHandle, IDisposable
  {
    #region Construction

    /// <summary>
    /// Creates a new  <see cref="Converter"/>. 
    /// </summary>
    internal Converter(ConverterType converterType)
    {

      IntPtr handle;
      // A negative result means failure. ThrowLastError with its default argument always throws,
      // so _handle is only ever assigned a created handle.
      var result = WebStreamingLib.CreateConverter((int)converterType, out handle);
      if (result < 0)
      {
        SystemInfo.ThrowLastError();
      }
      _handle = new SafeCvbObjectHandle(handle);


    }

    protected virtual void Dispose(bool disposing)
    {
      // The finalizer passes false and never touches _handle, so it also runs cleanly when the
      // constructor threw before assigning it.
      if (disposing)
      {
        _handle.Dispose();
      }
    }

    ~Converter()
    {
      Dispose(false);
    }

    #endregion

    #region INativeHandle

    /// <summary>
    /// Gets the operating system (OS) handle. This handle is unique during the lifetime
    /// of the object.        
    /// </summary>
    public IntPtr Handle
    {
      get
      {
        return _handle.NativeHandle;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the object is disposed. If so, the object is no
    /// longer valid.
    /// </summary>
    public bool IsDisposed
    {
      get
      {
        // Reports true once the underlying handle is no longer valid.
        return _handle.IsInvalid;
      }
    }

    /// <summary>
    /// Occurs before disposing the object.
    /// </summary>
    public event NativeHandleEventDelegate ObjectDisposing;

    #endregion

    #region IDisposable
    
    public void Dispose()
    {
      try
      {
        // Subscribers are notified while Handle is still usable. Their exceptions are swallowed so
        // the release below always runs.
        if (ObjectDisposing != null)
        {
          ObjectDisposing(this);
        }
      }
      catch
      {
      }
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion

    #region Fields

    readonly SafeCvbObjectHandle _handle;

    #endregion
  }
}
