using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.Utilities
{
  /// <summary>
  /// Allows to measure the rate at which events are occurring as events per second.
  /// </summary>
  public class RateCounter
  {
    #region Constants

    /// <summary>
    /// Twenty-five intervals are averaged. The bounds below are checked in the WindowSize setter.
    /// </summary>
    public const int DefaultWindowSize = 25;

    public const int MinimumWindowSize = 1;

    public const int MaximumWindowSize = 65535;

    #endregion

    #region Fields

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly LinkedList<double> _measurements;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly StopWatch _stopWatch;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private double? _lastReading;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long _numSteps;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int _windowSize;

    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance <see cref="RateCounter"/> class.
    /// </summary>
    /// <param name="windowSize">
    /// The number of measurements kept in order to calculate the event rate.
    /// </param>
    /// <param name="mode">The stop watch mode.</param>
    public RateCounter(int windowSize, StopWatchMode mode)
    {
      // The list must exist before WindowSize is assigned, because the setter trims it.
      _measurements = new LinkedList<double>();
      // The watch is restarted on the first Step, so time before that step is never counted.
      _stopWatch = new StopWatch(mode);

      Mode = mode;
      WindowSize = windowSize;
    }

    /// <summary>
    /// Initializes a new instance <see cref="RateCounter"/> class.
    /// </summary>
    /// <param name="windowSize">
    /// The number of measurements kept in order to calculate the event rate.
    /// </param>
    public RateCounter(int windowSize)
      : this(windowSize, StopWatchMode.MultiCPU)
    {
    }

    /// <summary>
    /// Initializes a new instance <see cref="RateCounter"/> class with the default settings.
    /// </summary>
    public RateCounter()
      : this(DefaultWindowSize)
    {
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets the stop watch mode.
    /// </summary>
    public StopWatchMode Mode { get; private set; }

    /// <summary>
    /// Gets or sets the number of measurements kept in order to calculate the event rate.
    /// <para>
    /// Note: Changing the window size will reset the current statistics.
    /// </para>
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">
    /// The value that is assigned to <see cref="WindowSize"/> is not valid.
    /// </exception>        
    public int WindowSize
    {
      get
      {
        return _windowSize;
      }
      set
      {
        if (value == _windowSize)
        {
          return;
        }
        if (value < MinimumWindowSize | value > MaximumWindowSize)
        {
          throw new ArgumentOutOfRangeException("WindowSize", string.Format(
            Messages.ValueOutOfRange, "WindowSize", MinimumWindowSize, MaximumWindowSize));
        }

        _windowSize = value;

        // Drops the oldest intervals first, so the window always holds the most recent ones.
        while (_measurements.Count > _windowSize)
        {
          _measurements.RemoveFirst();
        }
      }
    }

    /// <summary>
    /// Gets the current average time span of all measured alarms.
    /// </summary>       
    public UsTimeSpan AverageTimeSpan
    {
      get
      {
        double sum;
        Int32 count;
        lock (this)
        {
          sum = _measurements.Sum();
          count = _measurements.Count();
        }
        if (count == 0)
        {
          return UsTimeSpan.Zero;
        }

        // Intervals are stored in milliseconds, and multiplying by 1000 turns the mean into
        // microseconds. Example: 100 ms over 4 intervals gives 25000 µs.
        return UsTimeSpan.FromMicroseconds(Math.Round(sum * 1000 / count));
      }
    }

    /// <summary>
    /// Gets the current rate of calls measured. Value is NaN while fewer than two measurements exist.
    /// </summary>
    public double Rate
    {
      get
      {
        lock (this)
        {
          // One Step only starts the watch, so at least three Step calls are needed to get two
          // intervals.
          if (_measurements.Count < 2)
          {
            return double.NaN;
          }

          // AverageTimeSpan locks the same object again; Monitor locks are reentrant, so this does
          // not block.
          var averageTimeSpan = AverageTimeSpan;
          // Example: an average of 40000 µs gives 25 events per second. A zero average gives
          // infinity.
          return 1d / averageTimeSpan.TotalSeconds;
        }
      }
    }

    /// <summary>
    /// Gets the total number of measured event.
    /// </summary>
    public long NumSteps => _numSteps;

    /// <summary>
    /// Resets the rate counter.
    /// </summary>
    public void Reset()
    {
      lock (this)
      {
        _measurements.Clear();
        _lastReading = null;
        _numSteps = 0;
      }
    }

    /// <summary>
    /// Marks an event step.
    /// </summary>
    public void Step()
    {
      lock (this)
      {
        // The first Step records no interval and does not count, so NumSteps is one less than the
        // number of calls.
        if (_lastReading == null)
        {
          _lastReading = 0;
          _stopWatch.Start();
          return;
        }
        // The reading is elapsed milliseconds since the first Step, and the interval is its
        // difference from the previous reading.
        double reading = _stopWatch.TimeSpan.TotalMilliseconds;
        _measurements.AddLast(reading - (double)_lastReading);
        _lastReading = reading;
        _numSteps++;

        while (_measurements.Count > _windowSize)
        {
          _measurements.RemoveFirst();
        }
      }
    }
    #endregion
  }

}
