/*
 * Turns a SolidColorBrush into a brighter, more transparent copy for a glow effect. Input that is
 * not a SolidColorBrush yields null, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Evtetix.Cvb.Wpf.Converters
{
  public class GlowConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var solidColorBrush = value as SolidColorBrush;

      if (solidColorBrush is null)
        return null;

      // Color is a struct, so the edits change a copy and the source brush is untouched. Example:
      // A=200, R=100, G=150, B=30 becomes A=50, R=200, G=255 (capped from 300), B=60.
      Color color = solidColorBrush.Color;
      color.R = (byte)Math.Min(color.R * 2, 255);
      color.G = (byte)Math.Min(color.G * 2, 255);
      color.B = (byte)Math.Min(color.B * 2, 255);
      color.A /= 4;
      return new SolidColorBrush(color);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
