using System;
using System.Diagnostics;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Utilities
{
  /// <summary>
  /// Allows to measure elapsed time in microseconds.
  /// </summary>
  public class StopWatch : IDisposable
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly SafeIntPtrHandle handle_;
    public StopWatch()
      : this(StopWatchMode.MultiCPU)
    {
    }

    public StopWatch(StopWatchMode mode)
    {
      Mode = mode;
      // Creation runs inside the handle, with TWDestroy as its release. A mode other than the two
      // handled leaves result false and throws.
      handle_ = new SafeIntPtrHandle(

        delegate
        {
          IntPtr handle = IntPtr.Zero;
          bool result = false;

          switch (mode)
          {
            case StopWatchMode.MultiCPU:
              result = UtilitiesLib.TWCreateEx(out handle);
              break;
            case StopWatchMode.SingleCPU:
              result = UtilitiesLib.TWCreate(out handle);
              break;
          }
          if (!result)
          {
            throw new InsufficientMemoryException();
          }

          return handle;
        },
        (handle) => UtilitiesLib.TWDestroy(handle));

      UtilitiesLib.TWSetUnit(handle_.NativeHandle, 1);
      // The watch runs from construction, so TimeSpan is valid immediately.
      Start();
    }

    /// <summary>
    /// Initializes the stop watch to 0 and starts measuring the time span from
    /// this point.
    /// </summary>
    public void Start()
    {
      // Resets to zero. The slot index must match the one read in TimeSpan.
      if (!UtilitiesLib.TWStartStopWatch(handle_.NativeHandle, 0))
      {
        throw new InsufficientMemoryException();
      }
    }

    /// <summary>
    /// Gets the time span that is currently measured.
    /// </summary>
    public UsTimeSpan TimeSpan
    {
      get
      {
        Double result;
        UtilitiesLib.TWReadStopWatch(handle_.NativeHandle, 0, out result);
        // The native reading is taken as milliseconds; RateCounter depends on TotalMilliseconds
        // from this value.
        return UsTimeSpan.FromMilliseconds(result);
      }
    }

    /// <summary>
    /// Gets the accuracy.
    /// </summary>
    internal AccuracyLevel Accuracy
    {
      get
      {
        Int32 accuracy;
        UtilitiesLib.TWGetAccuracyLevel(handle_.NativeHandle, out accuracy);
        try
        {
          return (AccuracyLevel)accuracy;
        }
        catch
        {
          return AccuracyLevel.Unknown;
        }
      }
    }
    public enum AccuracyLevel : int
    {
      Unknown = 0,
      Normal = 1,
      High = 2
    }

    /// <summary>
    /// Gets the stop watch mode.
    /// </summary>
    public StopWatchMode Mode { get; private set; }

    #region Destruction

    /// <summary>
    /// Dispose of instance.
    /// </summary>
    ~StopWatch()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // The null check covers a finalizer running after the constructor threw before handle_ was
      // assigned.
      handle_?.Dispose();
    }
    #endregion
  }
}
