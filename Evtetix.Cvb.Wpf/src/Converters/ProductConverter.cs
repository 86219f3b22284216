/*
 * Multiplies numeric inputs and returns the product as double, int, int?, Thickness or GridLength.
 * The single-value form multiplies the bound value by the parameter. The multi-value form
 * multiplies all bound values, plus the parameter when it is not null. Both routes end in Process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Evtetix.Cvb.Wpf.Converters
{
  public class ProductConverter : IValueConverter, IMultiValueConverter
  {
    private static readonly List<Type> SupportedTypes = new List<Type>
    {
      typeof(double),
      typeof(Thickness),
      typeof(GridLength),
      typeof(int),
      typeof(int?)
    };

    protected virtual object Process(object[] values, Type targetType)
    {
      // The target type is checked before any value is read, so an unsupported target throws even
      // with empty input.
      if (targetType is null || !SupportedTypes.Contains(targetType))
        throw new NotSupportedException();

      if (values is null || values.Length < 1)
        return targetType.GetDefaultValue();

      try
      {
        // Values are read with the invariant culture, so "0.5" always uses a dot; a null value
        // converts to 0 and zeroes the product.
        double product = System.Convert.ToDouble(values[0], CultureInfo.InvariantCulture);

        for (int i = 1; i < values.Length; i++)
          product *= System.Convert.ToDouble(values[i], CultureInfo.InvariantCulture);

        // Convert.ToInt32 rounds to the nearest integer with ties to even: 2.5 gives 2, 3.5 gives
        // 4.
        if (targetType == typeof(int) || targetType == typeof(int?))
          return System.Convert.ToInt32(product);
        // Thickness uses the product on all four sides; GridLength becomes a pixel length.
        if (targetType == typeof(Thickness))
          return new Thickness(product);
        if (targetType == typeof(GridLength))
          return new GridLength(product);

        return product;
      }
      catch
      {
        // A non-numeric string or a product too large for int lands here and yields the target
        // type's default.
        return targetType.GetDefaultValue();
      }
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Only the text before the first '|' is used. For example, value 3 with parameter "0.5|x"
      // gives 1.5 as a double.
      if (parameter is string)
        parameter = ((string)parameter).Split('|')[0];

      return Process(new object[] { value, parameter }, targetType);
    }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      var processVals = new List<object>(values);
      if (parameter != null)
        processVals.Add(parameter);

      return Process(processVals.ToArray(), targetType);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    { throw new NotSupportedException(); }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    { throw new NotSupportedException(); }
  }
}
