/*
 * Provides three binding converters. BoolToVisibilityConverter maps bool to Visibility and back
 * under one of four BoolToVisibilityConversion modes; the default is TrueVisibleFalseHidden.
 * BoolInversionConverter negates a bool in both directions. ComparisonToVisibilityConverter checks
 * whether all bound values equal the first, with a relative tolerance for double and float. It
 * then passes that result through the same bool-to-Visibility translation.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Evtetix.Cvb.Wpf.Converters
{
  public class BoolToVisibilityConverter : IValueConverter
  {
    /// <summary>
    /// Internal so ComparisonToVisibilityConverter can share the default mode and the forward
    /// Translate.
    /// </summary>
    internal const BoolToVisibilityConversion DefaultConversion = BoolToVisibilityConversion.TrueVisibleFalseHidden;
    internal static Visibility Translate(bool val, BoolToVisibilityConversion mode)
    {
      switch (mode)
      {
        case BoolToVisibilityConversion.TrueCollapsedFalseVisible:
          return val ? Visibility.Collapsed : Visibility.Visible;
        case BoolToVisibilityConversion.TrueHiddenFalseVisible:
          return val ? Visibility.Hidden : Visibility.Visible;
        case BoolToVisibilityConversion.TrueVisibleFalseCollapsed:
          return val ? Visibility.Visible : Visibility.Collapsed;
        case BoolToVisibilityConversion.TrueVisibleFalseHidden:
          return val ? Visibility.Visible : Visibility.Hidden;
        // An unrecognised mode falls back to the default mode, which is one of the handled cases.
        default:
          return Translate(val, DefaultConversion);
      }
    }

    /// <summary>
    /// Reverse mapping accepts only the two Visibility values a mode can produce and throws
    /// InvalidCastException for the third. For example, Hidden under TrueCollapsedFalseVisible
    /// throws. An unrecognised mode retries with the default mode.
    /// </summary>
    private static bool Translate(Visibility val, BoolToVisibilityConversion mode)
    {
      switch (mode)
      {
        case BoolToVisibilityConversion.TrueCollapsedFalseVisible:
          switch (val)
          {
            case Visibility.Collapsed: return true;
            case Visibility.Hidden: throw new InvalidCastException();
            case Visibility.Visible: return false;
          }
          break;
        case BoolToVisibilityConversion.TrueHiddenFalseVisible:
          switch (val)
          {
            case Visibility.Collapsed: throw new InvalidCastException();
            case Visibility.Hidden: return true;
            case Visibility.Visible: return false;
          }
          break;
        case BoolToVisibilityConversion.TrueVisibleFalseCollapsed:
          switch (val)
          {
            case Visibility.Collapsed: return false;
            case Visibility.Hidden: throw new InvalidCastException();
            case Visibility.Visible: return true;
          }
          break;
        case BoolToVisibilityConversion.TrueVisibleFalseHidden:
          switch (val)
          {
            case Visibility.Collapsed: throw new InvalidCastException();
            case Visibility.Hidden: return false;
            case Visibility.Visible: return true;
          }
          break;
      }
      return Translate(val, DefaultConversion);
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var m = DefaultConversion;
      // The parameter may be the enum value itself or its name as a string. Enum.Parse matches
      // names case-sensitively and throws on an unknown name. A parameter of any other type leaves
      // the default mode.
      if (parameter != null && parameter.GetType() == typeof(BoolToVisibilityConversion))
        m = (BoolToVisibilityConversion)parameter;
      if (parameter != null && parameter.GetType() == typeof(string))
        m = (BoolToVisibilityConversion)Enum.Parse(typeof(BoolToVisibilityConversion), parameter as string);

      // The target must be exactly Visibility. The value goes through Convert.ToBoolean, so "True"
      // or a non-zero number also count as true.
      if (targetType == null || targetType != typeof(Visibility))
        throw new NotSupportedException();
      if (value == null)
        throw new NullReferenceException();
      return Translate(System.Convert.ToBoolean(value), m);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var m = DefaultConversion;
      if (parameter != null && parameter.GetType() == typeof(BoolToVisibilityConversion))
        m = (BoolToVisibilityConversion)parameter;
      if (parameter != null && parameter.GetType() == typeof(string))
        m = (BoolToVisibilityConversion)Enum.Parse(typeof(BoolToVisibilityConversion), parameter as string);

      // The target must be bool; the value is cast directly, so anything that is not a boxed
      // Visibility throws.
      if (targetType == null || targetType != typeof(bool))
        throw new NotSupportedException();

      if (value == null)
        throw new NullReferenceException();
      return Translate((Visibility)value, m);
    }
  }

  public class BoolInversionConverter : IValueConverter
  {
    /// <summary>
    /// Both directions do the same negation, require a bool target and reject null. Values pass
    /// through Convert.ToBoolean, so 0 gives true.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (targetType == null || targetType != typeof(bool))
        throw new NotSupportedException();

      if (value == null)
        throw new NullReferenceException();

      return !System.Convert.ToBoolean(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (targetType == null || targetType != typeof(bool))
        throw new NotSupportedException();

      if (value == null)
        throw new NullReferenceException();

      return !System.Convert.ToBoolean(value);
    }
  }

  public class ComparisonToVisibilityConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // At least two values are required; with fewer it throws.
      if (values.Length < 2)
        throw new NotImplementedException();

      var mode = BoolToVisibilityConverter.DefaultConversion;
      if (parameter != null && parameter.GetType() == typeof(BoolToVisibilityConversion))
        mode = (BoolToVisibilityConversion)parameter;
      if (parameter != null && parameter.GetType() == typeof(string))
        mode = (BoolToVisibilityConversion)Enum.Parse(typeof(BoolToVisibilityConversion), parameter as string);

      bool equal = true;
      // The loop also compares values[0] with itself, which is equal except for a double or float
      // NaN, since NaN fails both tests.
      foreach (var val in values)
      {
        if (val is double && values[0] is double)
        {
          var d0 = (double)values[0];
          var d1 = (double)val;
          // The difference is relative to the larger value. For 100 and 100.000000001, the
          // difference is 1e-9 and divided by about 100 it gives about 1e-11. That is within
          // 1e-10, so they count as equal.
          var relDif = (d1 - d0) / Math.Max(d0, d1);
          equal &= d0 == d1 || Math.Abs(relDif) <= 1E-10;
        }
        else if (val is float && values[0] is float)
        {
          var d0 = (double)(float)values[0];
          var d1 = (double)(float)val;
          var relDif = (d1 - d0) / Math.Max(d0, d1);
          // Floats use a looser 1e-4 tolerance. For 1000 and 1000.05, the result is about 5e-5, so
          // they count as equal.
          equal &= d0 == d1 || Math.Abs(relDif) <= 0.0001;
        }
        else
        {
          // Mixed types fall through to Equals, so a boxed double 1.0 and an int 1 count as
          // unequal.
          equal &= val.Equals(values[0]);
        }
      }

      return BoolToVisibilityConverter.Translate(equal, mode);
    }

    object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    { throw new NotSupportedException(); }
  }
}
