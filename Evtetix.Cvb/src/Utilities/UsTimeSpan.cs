using System;
using System.Diagnostics;
using Evtetix.Cvb.Properties;

namespace Evtetix.Cvb.Utilities
{
  /// <summary>
  /// Defines time intervals up to microsecond precision. 
  /// For microsecond level accuracy use the <see cref="StopWatch"/> class. 
  /// </summary>
  public struct UsTimeSpan : IComparable, IComparable<UsTimeSpan>, IEquatable<UsTimeSpan>
  {
    /// <summary>
    /// Ticks are 100 ns, as in TimeSpan. One microsecond is 10 ticks.
    /// </summary>
    public const Int64 TicksPerDay = 864000000000;
    public const Int64 TicksPerHour = 36000000000;
    public const Int64 TicksPerMillisecond = 10000;
    public const Int64 TicksPerMinute = 600000000;
    public const Int64 TicksPerMicrosecond = 10;
    public const Int64 TicksPerSecond = 10000000;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly Int64 _ticks;

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="UsTimeSpan"/> class.
    /// </summary>
    /// <param name="ticks">The ticks.</param>
    public UsTimeSpan(Int64 ticks)
    {
      _ticks = ticks;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UsTimeSpan"/> class.
    /// </summary>
    /// <param name="days">The days.</param>
    /// <param name="hours">The hours.</param>
    /// <param name="minutes">The minutes.</param>
    /// <param name="seconds">The seconds.</param>
    /// <param name="milliseconds">The milliseconds.</param>
    /// <param name="microseconds">The microseconds.</param>
    public UsTimeSpan(Int32 days, Int32 hours, Int32 minutes, Int32 seconds, Int32 milliseconds,
      Int32 microseconds)
    {
      // Each Int32 argument is widened to Int64 by the Int64 constants, so the products do not
      // overflow Int32. Example: 1 day and 2 hours give 864000000000 + 72000000000 = 936000000000
      // ticks.
      _ticks = (days * TicksPerDay) + (hours * TicksPerHour) + (minutes * TicksPerMinute) + (seconds * TicksPerSecond) +
        (milliseconds * TicksPerMillisecond) + (microseconds * TicksPerMicrosecond);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UsTimeSpan"/> class.
    /// </summary>
    /// <param name="days">The days.</param>
    /// <param name="hours">The hours.</param>
    /// <param name="minutes">The minutes.</param>
    /// <param name="seconds">The seconds.</param>
    /// <param name="milliseconds">The milliseconds.</param>
    public UsTimeSpan(Int32 days, Int32 hours, Int32 minutes, Int32 seconds, Int32 milliseconds)
      : this(days, hours, minutes, seconds, milliseconds, 0)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UsTimeSpan"/> class.
    /// </summary>
    /// <param name="days">The days.</param>
    /// <param name="hours">The hours.</param>
    /// <param name="minutes">The minutes.</param>
    /// <param name="seconds">The seconds.</param>
    public UsTimeSpan(Int32 days, Int32 hours, Int32 minutes, Int32 seconds)
      : this(days, hours, minutes, seconds, 0, 0)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UsTimeSpan"/> class.
    /// </summary>
    /// <param name="hours">The hours.</param>
    /// <param name="minutes">The minutes.</param>
    /// <param name="seconds">The seconds.</param>
    public UsTimeSpan(Int32 hours, Int32 minutes, Int32 seconds)
      : this(0, hours, minutes, seconds, 0, 0)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="UsTimeSpan"/> class.
    /// </summary>
    public UsTimeSpan(TimeSpan timeSpan)
    {
      // The value passes through double milliseconds, so very large spans can lose their last
      // ticks to double rounding.
      _ticks = FromMilliseconds(timeSpan.TotalMilliseconds).TotalTicks;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Defines the zero time interval.
    /// </summary>
    public static readonly UsTimeSpan Zero = new UsTimeSpan(0);

    /// <summary>
    /// Defines the maximum time interval.
    /// </summary>
    public static readonly UsTimeSpan MaxValue = new UsTimeSpan(Int64.MaxValue);

    /// <summary>
    /// Defines the minimum time interval.
    /// </summary>
    public static readonly UsTimeSpan MinValue = new UsTimeSpan(Int64.MinValue);

    /// <summary>
    /// Returns a <see cref="UsTimeSpan"/> that represents a specified number of days.
    /// </summary>
    /// <param name="days">A number of days.</param>
    /// <returns>An object that represents <paramref name="days"/>.</returns>
    public static UsTimeSpan FromDays(Double days)
    {
      // The product is formed in decimal, and the cast to Int64 truncates toward zero. NaN,
      // infinity, or a result beyond the Int64 range throws OverflowException.
      return new UsTimeSpan((Int64)((decimal)days * TicksPerDay));
    }

    /// <summary>
    /// Returns a <see cref="UsTimeSpan"/> that represents a specified number of hours.
    /// </summary>
    /// <param name="hours">A number of hours.</param>
    /// <returns>An object that represents <paramref name="hours"/>.</returns>
    public static UsTimeSpan FromHours(Double hours)
    {
      return new UsTimeSpan((Int64)((decimal)hours * TicksPerHour));
    }

    /// <summary>
    /// Returns a <see cref="UsTimeSpan"/> that represents a specified number of microseconds.
    /// </summary>
    /// <param name="microseconds">A number of microseconds.</param>
    /// <returns>An object that represents <paramref name="microseconds"/>.</returns>
    public static UsTimeSpan FromMicroseconds(Double microseconds)
    {
      // Example: 1.25 µs gives 12.5, which is truncated to 12 ticks.
      return new UsTimeSpan((Int64)((decimal)microseconds * TicksPerMicrosecond));
    }

    /// <summary>
    /// Returns a <see cref="UsTimeSpan"/> that represents a specified number of milliseconds.
    /// </summary>
    /// <param name="milliseconds">A number of milliseconds.</param>
    /// <returns>An object that represents <paramref name="milliseconds"/>.</returns>
    public static UsTimeSpan FromMilliseconds(Double milliseconds)
    {
      return new UsTimeSpan((Int64)((decimal)milliseconds * TicksPerMillisecond));
    }

    /// <summary>
    /// Returns a <see cref="UsTimeSpan"/> that represents a specified number of minutes.
    /// </summary>
    /// <param name="minutes">A number of minutes.</param>
    /// <returns>An object that represents <paramref name="minutes"/>.</returns>
    public static UsTimeSpan FromMinutes(Double minutes)
    {
      return new UsTimeSpan((Int64)((decimal)minutes * TicksPerMinute));
    }

    /// <summary>
    /// Returns a <see cref="UsTimeSpan"/> that represents a specified number of seconds.
    /// </summary>
    /// <param name="seconds">A number of seconds.</param>
    /// <returns>An object that represents <paramref name="seconds"/>.</returns>
    public static UsTimeSpan FromSeconds(Double seconds)
    {
      return new UsTimeSpan((Int64)((decimal)seconds * TicksPerSecond));
    }

    /// <summary>
    /// Returns a <see cref="UsTimeSpan"/> that represents a specified number of ticks.
    /// </summary>
    /// <param name="ticks">A number of ticks.</param>
    /// <returns>An object that represents <paramref name="ticks"/>.</returns>
    public static UsTimeSpan FromTicks(Int64 ticks)
    {
      return new UsTimeSpan(ticks);
    }

    #endregion

    #region Implicit / explicit conversions

    /// <summary>
    /// Performs an explicit conversion from <see cref="UsTimeSpan"/> to
    /// <see cref="TimeSpan"/>.
    /// </summary>
    /// <param name="timeSpan">The value to convert to a .NET time span.</param>
    /// <returns>The resulting <see cref="TimeSpan"/> object.</returns>
    /// <remarks>Conversion from <see cref="UsTimeSpan"/> is lossy.</remarks>
    public static explicit operator TimeSpan(UsTimeSpan timeSpan)
    {
      // TimeSpan.FromMilliseconds on .NET Framework rounds to whole milliseconds, so the
      // microsecond part is dropped. Example: 1234 µs becomes 1 ms and 1600 µs becomes 2 ms.
      return TimeSpan.FromMilliseconds(timeSpan.TotalMilliseconds);
    }

    /// <summary>
    /// Performs an implicit conversion from <see cref="TimeSpan"/> to
    /// <see cref="UsTimeSpan"/>.
    /// </summary>
    /// <param name="timeSpan">The value to convert to a <see cref="UsTimeSpan"/>.</param>
    /// <returns>The result of the conversion.</returns>
    public static implicit operator UsTimeSpan(TimeSpan timeSpan)
    {
      // Conversion from TimeSpan goes through milliseconds as well; see the TimeSpan constructor.
      return new UsTimeSpan(timeSpan);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Converts the value of the current UsTimeSpan object to its equivalent string representation.
    /// </summary>
    /// <returns>A string representation of the value of the current UsTimeSpan object.</returns>
    public override String ToString()
    {
      #region Quick and dirty implementation calculating time with high precision
      // Output is [-][d.]hh:mm[:ss][.fraction]. Zero gives an empty string, and whole days give
      // only the day count, such as "1".
      String result = String.Empty;
      long days, hours, minutes, seconds, microseconds, remaining = _ticks;

      // The sign is written once, so all components below are printed as magnitudes.
      if (remaining < 0)
      {
        result += "-";
        remaining = -remaining;
      }

      days = remaining / TicksPerDay;
      if (days > 0)
      {
        result += days.ToString();
      }
      remaining = remaining % TicksPerDay;

      if (remaining == 0)
      {
        return result;
      }

      // The dot separates days from hours only when both are present. 90 minutes give "01:30".
      if (days > 0)
      {
        result += ".";
      }

      hours = remaining / TicksPerHour;
      result += hours.ToString("D2");
      remaining = remaining % TicksPerHour;

      minutes = remaining / TicksPerMinute;
      result += ":" + minutes.ToString("D2");
      remaining = remaining % TicksPerMinute;

      // Seconds are omitted when nothing below minutes remains.
      if (remaining == 0)
      {
        return result;
      }

      seconds = remaining / TicksPerSecond;
      result += ":" + seconds.ToString("D2");
      remaining = remaining % TicksPerSecond;

      if (remaining == 0)
      {
        return result;
      }

      microseconds = remaining;
      // The fraction is the remaining ticks as seven digits. Because it is non-zero, TrimEnd
      // removes only trailing fraction zeros. Example: 1 day, 1 h, 1 min, 1.5 s gives
      // "1.01:01:01.5".
      result += "." + microseconds.ToString("D7");

      return result.TrimEnd('0');
      #endregion
    }

    /// <summary>
    /// Gets the days component of the time interval represented by the current
    /// <see cref="UsTimeSpan"/> structure.
    /// </summary>
    public Int32 Days
    {
      get
      {
        // Integer division truncates toward zero, so every component of a negative span is
        // negative or zero.
        return (Int32)(_ticks / TicksPerDay);
      }
    }

    /// <summary>
    /// Gets the hours component of the time interval represented by the current
    /// <see cref="UsTimeSpan"/> structure.
    /// </summary>
    public Int32 Hours
    {
      get
      {
        return (Int32)((_ticks / TicksPerHour) % 24);
      }
    }

    /// <summary>
    /// Gets the minute component of the time interval represented by the current
    /// <see cref="UsTimeSpan"/> structure.
    /// </summary>
    public Int32 Minutes
    {
      get
      {
        return (Int32)((_ticks / TicksPerMinute) % 60);
      }
    }

    /// <summary>
    /// Gets the seconds component of the time interval represented by the current
    /// <see cref="UsTimeSpan"/> structure.
    /// </summary>
    public Int32 Seconds
    {
      get
      {
        return (Int32)((_ticks / TicksPerSecond) % 60);
      }
    }

    /// <summary>
    /// Gets the milliseconds component of the time interval represented by the current
    /// <see cref="UsTimeSpan"/> structure.
    /// </summary>
    public Int32 Milliseconds
    {
      get
      {
        return (Int32)((_ticks / TicksPerMillisecond) % 1000);
      }
    }

    /// <summary>
    /// Gets the microseconds component of the time interval represented by the current
    /// <see cref="UsTimeSpan"/> structure.
    /// </summary>
    public Int32 Microseconds
    {
      get
      {
        // Microseconds within the current millisecond. Example: 12345 ticks are 1234 µs, which
        // gives 234.
        return (Int32)((_ticks / TicksPerMicrosecond) % 1000);
      }
    }

    /// <summary>
    /// Gets the value of the current <see cref="UsTimeSpan"/> structure expressed in
    /// whole and fractional days.
    /// </summary>
    public double TotalDays
    {
      get
      {
        // Decimal division keeps the quotient exact before the conversion to double. Example: 15
        // ticks give a TotalMicroseconds of 1.5.
        return (double)((decimal)_ticks / TicksPerDay);
      }
    }

    /// <summary>
    /// Gets the value of the current <see cref="UsTimeSpan"/> structure expressed in
    /// whole and fractional hours.
    /// </summary>
    public double TotalHours
    {
      get
      {
        return (double)((decimal)_ticks / TicksPerHour);
      }
    }

    /// <summary>
    /// Gets the value of the current <see cref="UsTimeSpan"/> structure expressed in
    /// whole and fractional minutes.
    /// </summary>
    public double TotalMinutes
    {
      get
      {
        return (double)((decimal)_ticks / TicksPerMinute);
      }
    }

    /// <summary>
    /// Gets the value of the current <see cref="UsTimeSpan"/> structure expressed in
    /// whole and fractional seconds.
    /// </summary>
    public double TotalSeconds
    {
      get
      {
        return (double)((decimal)_ticks / TicksPerSecond);
      }
    }

    /// <summary>
    /// Gets the value of the current <see cref="UsTimeSpan"/> structure expressed in
    /// whole and fractional milliseconds.
    /// </summary>
    public double TotalMilliseconds
    {
      get
      {
        return (double)((decimal)_ticks / TicksPerMillisecond);
      }
    }

    /// <summary>
    /// Gets the value of the current <see cref="UsTimeSpan"/> structure expressed in
    /// whole and fractional microseconds.
    /// </summary>
    public double TotalMicroseconds
    {
      get
      {
        return (double)((decimal)_ticks / TicksPerMicrosecond);
      }
    }

    /// <summary>
    /// Gets the value of the current <see cref="UsTimeSpan"/> structure expressed in
    /// ticks.
    /// </summary>
    public long TotalTicks
    {
      get
      {
        return _ticks;
      }
    }

    #endregion

    #region Public operations

    /// <summary>
    /// Returns a new <see cref="UsTimeSpan"/> that adds the value of the specified
    /// <see cref="UsTimeSpan"/> to the value of the current <see cref="UsTimeSpan"/>.
    /// </summary>
    /// <param name="timeSpan">The time interval to add.</param>
    /// <returns>
    /// An object whose value is the sum of the values of the current
    /// <see cref="UsTimeSpan"/> and <paramref name="timeSpan"/>.
    /// </returns>
    public UsTimeSpan Add(UsTimeSpan timeSpan)
    {
      return new UsTimeSpan(_ticks + timeSpan._ticks);
    }

    /// <summary>
    /// Returns a <see cref="UsTimeSpan"/> whose value is the absolute value of the
    /// current <see cref="UsTimeSpan"/> object.
    /// </summary>
    /// <returns>
    /// A new object whose value is the absolute value of the current
    /// <see cref="UsTimeSpan"/> object.
    /// </returns>
    public UsTimeSpan Duration()
    {
      // Math.Abs throws OverflowException for MinValue, whose magnitude has no Int64
      // representation.
      return new UsTimeSpan(Math.Abs(_ticks));
    }

    /// <summary>
    /// Returns a <see cref="UsTimeSpan"/> whose value is the negated value of this
    /// instance.
    /// </summary>
    /// <returns>
    /// A new object with the same numeric value but the opposite sign of the current
    /// <see cref="UsTimeSpan"/> object.
    /// </returns>
    public UsTimeSpan Negate()
    {
      return new UsTimeSpan(-_ticks);
    }

    /// <summary>
    /// Returns a new <see cref="UsTimeSpan"/> that subtracts the value of the
    /// specified <see cref="UsTimeSpan"/> from the value of the current
    /// <see cref="UsTimeSpan"/>.
    /// </summary>
    /// <param name="timeSpan">The time interval to subtract.</param>
    /// <returns>
    /// An object whose value is the result of the value of the current
    /// <see cref="UsTimeSpan"/> minus the value of <paramref name="timeSpan"/>.
    /// </returns>
    public UsTimeSpan Subtract(UsTimeSpan timeSpan)
    {
      return new UsTimeSpan(_ticks - timeSpan._ticks);
    }

    #endregion

    #region Implementation of IEquatable<UsTimeSpan>

    /// <summary>
    /// Determines whether the specified <see cref="UsTimeSpan"/> is equal to the current
    /// <see cref="UsTimeSpan"/>.
    /// </summary>
    /// <param name="other">The <see cref="UsTimeSpan"/> to compare to the current time.</param>
    /// <returns>
    /// True if the specified {UsTimeSpan} is equal to the current
    /// <see cref="UsTimeSpan"/>, otherwise false.
    /// </returns>
    public bool Equals(UsTimeSpan other)
    {
      return _ticks == other._ticks;
    }

    #endregion

    #region Implementation of IComparable and IComparable<UsTimeSpan>

    /// <summary>
    /// Compares this instance to a specified object and returns an integer that indicates
    /// whether this instance is earlier than, the same as, or later than the specified
    /// object.
    /// </summary>
    /// <param name="obj">An object to compare to this instance.</param>
    /// <returns>
    /// A 32-bit signed integer that indicates the relative order of this instance and
    /// value.
    /// </returns>
    public int CompareTo(object obj)
    {
      if (obj == null)
      {
        // Null sorts before every value, as IComparable requires.
        return 1;
      }

      // Only a boxed UsTimeSpan is accepted. A boxed TimeSpan fails this test and throws, even
      // though an implicit conversion exists.
      if (obj is UsTimeSpan)
      {
        return CompareTo((UsTimeSpan)obj);
      }

      throw new ArgumentException(string.Format(Messages.UnsupportedValue, obj.GetType().Name,
        typeof(UsTimeSpan).Name));
    }

    /// <summary>
    /// Compares this instance to a specified object and returns an integer that indicates
    /// whether this instance is earlier than, the same as, or later than the specified
    /// object.
    /// </summary>
    /// <param name="other">An object to compare to this instance.</param>
    /// <returns>
    /// A 32-bit signed integer that indicates the relative order of this instance and
    /// value.
    /// </returns>
    public int CompareTo(UsTimeSpan other)
    {
      // Ordering, equality, and the operators below compare only the raw tick count.
      return _ticks.CompareTo(other._ticks);
    }

    #endregion

    #region Public operators

    /// <summary>
    /// Negates the specified instance of <see cref="UsTimeSpan"/>.
    /// </summary>
    /// <param name="other">The subtrahend.</param>
    /// <returns>The result of the unary negation operator.</returns>
    public static UsTimeSpan operator -(UsTimeSpan other)
    {
      return other.Negate();
    }

    /// <summary>
    /// Subtracts a specified time interval from another specified time interval.
    /// </summary>
    /// <param name="lhs">The minuend.</param>
    /// <param name="rhs">The subtrahend.</param>
    /// <returns>The result of the subtract operator.</returns>
    public static UsTimeSpan operator -(UsTimeSpan lhs, UsTimeSpan rhs)
    {
      return lhs.Subtract(rhs);
    }

    /// <summary>
    /// Returns the specified instance of <see cref="UsTimeSpan"/>.
    /// </summary>
    /// <param name="other">A time interval.</param>
    /// <returns>The value of the current instance.</returns>
    public static UsTimeSpan operator +(UsTimeSpan other)
    {
      return other;
    }

    /// <summary>
    /// Adds two specified time intervals.
    /// </summary>
    /// <param name="lhs">The left time interval.</param>
    /// <param name="rhs">The right time interval.</param>
    /// <returns>The result of the add operator.</returns>
    public static UsTimeSpan operator +(UsTimeSpan lhs, UsTimeSpan rhs)
    {
      return lhs.Add(rhs);
    }

    /// <summary>
    /// Determines whether two specified time intervals are not equal.
    /// </summary>
    /// <param name="lhs">The left time interval.</param>
    /// <param name="rhs">The right time interval.</param>
    /// <returns>
    /// True if left and right are not equal, otherwise false.
    /// </returns>
    public static bool operator !=(UsTimeSpan lhs, UsTimeSpan rhs)
    {
      return lhs._ticks != rhs._ticks;
    }

    /// <summary>
    /// Determines whether two specified time intervals are equal.
    /// </summary>
    /// <param name="lhs">The left time interval.</param>
    /// <param name="rhs">The right time interval.</param>
    /// <returns>
    /// True if left and right are equal; otherwise false.
    /// </returns>
    public static bool operator ==(UsTimeSpan lhs, UsTimeSpan rhs)
    {
      return lhs._ticks == rhs._ticks;
    }

    /// <summary>
    /// Determines whether one specified time interval is shorter than another specified
    /// time interval.
    /// </summary>
    /// <param name="lhs">The left time interval.</param>
    /// <param name="rhs">The right time interval.</param>
    /// <returns>
    /// True if left is shorter than right; otherwise, false.
    /// </returns>
    public static bool operator <(UsTimeSpan lhs, UsTimeSpan rhs)
    {
      return lhs._ticks < rhs._ticks;
    }

    /// <summary>
    /// Determines whether one specified time interval is shorter than or equal to
    /// another specified time interval.
    /// </summary>
    /// <param name="lhs">The left time interval.</param>
    /// <param name="rhs">The right time interval.</param>
    /// <returns>
    /// True if left is shorter than right; otherwise, false.
    /// </returns>
    public static bool operator <=(UsTimeSpan lhs, UsTimeSpan rhs)
    {
      return lhs._ticks <= rhs._ticks;
    }

    /// <summary>
    /// Determines whether one specified time interval is longer than another specified
    /// time interval.
    /// </summary>
    /// <param name="lhs">The left time interval.</param>
    /// <param name="rhs">The right time interval.</param>
    /// <returns>
    /// True if left is longer than right; otherwise, false.
    /// </returns>
    public static bool operator >(UsTimeSpan lhs, UsTimeSpan rhs)
    {
      return lhs._ticks > rhs._ticks;
    }

    /// <summary>
    /// Determines whether one specified time interval is longer than or equal to
    /// another specified time interval.
    /// </summary>
    /// <param name="lhs">The left time interval.</param>
    /// <param name="rhs">The right time interval.</param>
    /// <returns>
    /// True if left is longer than or equal to right; otherwise, false.
    /// </returns>
    public static bool operator >=(UsTimeSpan lhs, UsTimeSpan rhs)
    {
      return lhs._ticks >= rhs._ticks;
    }

    /// <summary>
    /// Converts the value of a specified UsTimeSpan object to its equivalent string representation.
    /// </summary>
    /// <param name="timeSpan">A time interval.</param>
    /// <returns>The string representation value of timeSpan.</returns>
    public static implicit operator string(UsTimeSpan timeSpan)
    {
      // Because this conversion is implicit, a UsTimeSpan can be passed wherever a string is
      // expected, and it uses the ToString format.
      return timeSpan.ToString();
    }
    #endregion

    #region Overrides
    /// <summary>Determines whether the specified <see cref="T:System.Object"/> is equal to this instance.</summary>
    /// <returns>
    /// true if the specified <see cref="T:System.Object"/> is equal to this instance; otherwise, false.
    /// </returns>
    /// <param name="obj">The <see cref="T:System.Object"/> to compare with this instance.</param>
    public override bool Equals(object obj)
    {
      return obj is UsTimeSpan && Equals((UsTimeSpan)obj);
    }

    /// <summary>Returns the hash code for this instance.</summary>
    /// <returns>A 32-bit signed integer hash code.</returns>
    public override int GetHashCode()
    {
      // keep at 32bit for initial 7bit mapping of small values and performance
      return (Int32)(_ticks % 0x7FFFFFFF);
    }
    #endregion
  }
}
