using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Evtetix.Cvb.Wpf.MathParser;

namespace Evtetix.Cvb.Wpf.Converters
{
    /// <summary>
    /// Calculates the thickness of the crosshair bar based on the image dimension.
    /// </summary>
    /// <remarks>
    /// The result is a thickness calculated to make the bar appears to be one
    /// pixel wide when it is drawn on a display that is using a 1:1 scale.
    /// Values expected are (width, zoom ratio, bar length).
    /// </remarks>
    internal class CrosshairBarThicknessConverter : IMultiValueConverter
    {
        #region Fields

        /// <summary>
        /// The types that are supported by the converter.
        /// </summary>
        static readonly List<Type> SupportedTypes = new List<Type>(new Type[] { typeof(Thickness) });

        #endregion

        #region IMultiValueConverter Members

        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // Check whether the given type is supported or not.
            if (targetType == null || !SupportedTypes.Contains(targetType))
            {
                throw new NotSupportedException();
            }

            if (values == null ||
                values.Length < 1)
            {
                return new Thickness(0.0);
            }

            try
            {
                // target viewbox width.
                double sa = System.Convert.ToDouble(values[0], CultureInfo.InvariantCulture);
                // Half the width is used because each of the two bars spans half of the visible
                // area from the centre. Example: width 800 gives 400 before the zoom division.
                sa /= 2;

                // the zoom ratio.
                double sz = 1;
                if (values.Length >= 2)
                {
                    sz = System.Convert.ToDouble(values[1], CultureInfo.InvariantCulture);
                }
                // on ne peut pas diviser par zero, donc simulation d'un ratio à 1.
                if (sz == 0)
                {
                    sz = 1;
                }

                // bar length.
                double sb = 1;
                if (values.Length >= 3)
                {
                    // Unlike the first two values, this conversion uses the current culture rather
                    // than the invariant culture.
                    sb = System.Convert.ToDouble(values[2]);
                }

                Orientation ori = Orientation.Horizontal;

                // retreive parameter.
                if (parameter is Orientation)
                {
                    ori = (Orientation)parameter;
                }
                else if (parameter is String)
                {
                    // analyse string
                    try
                    {
                        String p = parameter as String;
                        // Accepts either a bare name such as "Vertical" or a qualified one such as
                        // "Orientation.Vertical"; only the text after the last dot is parsed. A
                        // parse failure leaves the orientation horizontal.
                        int i = p.LastIndexOf('.');
                        p = p.Substring(i + 1);
                        ori = (Orientation)Enum.Parse(typeof(Orientation), p);
                    }
                    catch (Exception)
                    {
                    }
                }

                // The bar is one pixel thick before any extra is added, so a length of 1 gives no
                // extra margin.
                sb -= 1;

                // Both values are divided by the zoom ratio so the result is in image units.
                // Example: width 800, zoom 2 and length 3 give sa = 200 and sb = 1.
                sa /= sz;
                sb /= sz;

                // check for nan values
                if (Double.IsNaN(sa))
                {
                    sa = 0;
                }
                if (Double.IsNaN(sb))
                {
                    sb = 0;
                }

                // one pixel is 1.0/(prsZoomRatio).
                Thickness res = new Thickness();
                // Negative margins make the bar grow beyond its layout slot: along its length by
                // sa on each side, and across it by half of sb on each side.
                switch (ori)
                {
                    // 2 bars of length visibleAreaWidth + 1 pixel
                    // to center (which is -0.5 px) we add 0.5 on each
                    // side i.e.currentzoom * 0.5 on each side
                    case Orientation.Horizontal:
                        res = new Thickness(-sa, -sb / 2, -sa, -sb / 2);
                        break;
                    case Orientation.Vertical:
                        res = new Thickness(-sb / 2, -sa, -sb / 2, -sa);
                        break;
                }
                return res;
            }
            catch
            {
                // Any conversion failure, for example a non-numeric value, collapses to a zero
                // thickness instead of breaking the binding.
                return new Thickness(0.0);
            }
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Simple value converter that performs an arithmetic calculation on the given input value.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The converter accepts expression values as its parameter that would be transformed
    /// in their calculated representation by the converter. Within the expression the
    /// following variables are available:<br />
    /// <i>v</i> = input value<br />
    /// <i>v</i><b>n</b> value of the nth argument represented by the letter <b>n</b>, where <b>n</b> is an integer
    /// </para>
    /// <para>
    /// Please see the base documentation of <see cref="Parser"/> class
    /// for further information on the usage of the implemented parser.
    /// </para>
    /// <para>
    /// The expression value can also be a pipe separated string where each section defines
    /// the expression used when converting either from or to the input type.
    /// </para>
    /// <para>
    /// The full content of a pipe separated parameter may look like this:<br />
    /// {text part 0}|{text part 1}<br />
    /// where {text part 0} is the value returned when converting from the given input value
    /// and {text part 1} the value returned when converting to the given input value.
    /// </para>
    /// <para>
    /// If the given parameter does not provide text part 1 converting back
    /// throws a <see cref="NotSupportedException"/>.
    /// </para>
    /// </remarks>
    public class MathConverter : IValueConverter, IMultiValueConverter
    {
        #region Fields

        static readonly List<Type> SupportedTypes = new List<Type>(new Type[]
            {
                typeof(double),
                typeof(Thickness),
                typeof(GridLength),
                typeof(int),
                typeof(int?),
                typeof(object),
                typeof(string)
            });

        #endregion

        #region Methods

        /// <summary>
        /// Shared by every direction of conversion. Each value is bound as "v0", "v1" and so on,
        /// and the first value is also bound as "v". The parameter is evaluated and then returned
        /// as an int for int targets; every other supported target gets the double.
        /// </summary>
        protected virtual Object Process(Object[] values, Type targetType, String parameter)
        {
            // Check whether the given type is supported or not.
            if (targetType == null || !SupportedTypes.Contains(targetType))
            {
                throw new NotSupportedException();
            }

            if (values == null ||
                values.Length < 1)
            {
                return targetType.GetDefaultValue();
            }

            try
            {
                Parser parser = new Parser();

                for (int i = 0; i < values.Length; i++)
                {
                    // A value that cannot be converted throws, and the catch below then returns
                    // the target type's default.
                    double v = System.Convert.ToDouble(values[i], CultureInfo.InvariantCulture);
                    if (i == 0)
                    {
                        parser.AddVariable("v", v);
                    }
                    parser.AddVariable(String.Format("v{0}", i), v);
                }

                double res = parser.Parse(parameter);

                // Only int is narrowed, and the narrowing truncates: 2.9 becomes 2. int? and the
                // non-primitive targets receive the double unchanged.
                if (targetType.IsPrimitive && targetType != typeof(double))
                {
                    if (targetType == typeof(int)) return (int)res;
                }
                return res;
            }
            catch
            {
                return targetType.GetDefaultValue();
            }
        }

        #endregion

        #region IValueConverter Members

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // check whether we have a pipe separated expression value
            if (parameter is String)
            {
                // Only the text before the first pipe is used for the forward conversion.
                parameter = ((String)parameter).Split('|')[0];
            }

            return Process(new Object[] { value }, targetType, parameter as String);
        }

        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // check whether we have a pipe separated expression value
            if (parameter is String)
            {
                parameter = ((String)parameter).Split('|')[0];
            }

            return Process(values, targetType, parameter as String);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // check whether we have a pipe separated expression value
            if (parameter is String)
            {
                var parts =
                    ((String)parameter).Split('|');
                // Converting back needs a second section. "v*2|v/2" converts back with "v/2".
                if (parts.Length < 2)
                {
                    throw new NotSupportedException();
                }
                parameter = parts[1];
            }

            return Process(new Object[] { value }, targetType, parameter as String);
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            // Section i+1 gives the expression for target i, so n targets need at least n+1
            // sections. A non-string parameter throws here.
            var parts =
                ((String)parameter).Split('|');
            if (parts.Length < targetTypes.Length + 1)
            {
                throw new NotSupportedException();
            }

            Object[] values = new Object[targetTypes.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Every target is computed from the same single value, each with its own
                // expression.
                values[i] = Process(new Object[] { value }, targetTypes[i], parts[i + 1]);
            }
            return values;
        }

        #endregion
    }

    /// <summary>
    /// Value converter that returns the text of the converter parameter when input
    /// is <c>null</c> or an empty string.
    /// </summary>
    public class NoEmptyStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (targetType == null || targetType != typeof(String))
            {
                throw new NotSupportedException();
            }

            String res = String.Empty;
            if (value != null)
            {
                res = value.ToString();
            }
            // A null value and a value whose text is empty both fall back to the parameter's text.
            // A null parameter throws here.
            if (res.Length < 1)
            {
                res = parameter.ToString();
            }
            return res;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Converting back applies the same fallback, so an empty entry is replaced by the
            // parameter text.
            return Convert(value, targetType, parameter, culture);
        }

        #endregion
    }

    /// <summary>
    /// Value converter that converts the first two input values together with
    /// an operator value based on a ternary condition into another value.
    /// </summary>
    /// <remarks>
    /// The first input value should be value a and the second input value should
    /// be value b. The third and fourth input values should be the
    /// values that are used when the input values a and b are considered equal or unequal.
    /// e.g.
    /// a == b ? c : d
    /// </remarks>
    public class TernaryEqualityCheckConverter : IMultiValueConverter
    {
        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // validate input
            if (values == null ||
                values.Length < 4)
            {
                throw new NotSupportedException();
            }

            TernaryEqualityCheck op = TernaryEqualityCheck.Equality;
            // The parameter must name a TernaryEqualityCheck member exactly; an unknown name makes
            // Enum.Parse throw.
            if (parameter != null && parameter.GetType() == typeof(String))
            {
                op = (TernaryEqualityCheck)Enum.Parse(typeof(TernaryEqualityCheck), parameter as String);
            }

            Object res = 0;
            switch (op)
            {
                case TernaryEqualityCheck.Inequality:
                    // Uses object.Equals, so boxed values of different types, such as int 1 and
                    // double 1.0, are unequal. A null first value throws.
                    res = !values[0].Equals(values[1]) ? values[2] : values[3];
                    break;
                default:
                    res = values[0].Equals(values[1]) ? values[2] : values[3];
                    break;
            }
            return res;
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Simple value converter that composes a thickness value of the input values
    /// based on a value expression.
    /// </summary>
    public class ThicknessComposeConverter : IValueConverter, IMultiValueConverter
    {
        #region Fields

        /// <summary>
        /// The types that are supported by the converter.
        /// </summary>
        static readonly List<Type> SupportedTypes = new List<Type>(new Type[] { typeof(Thickness) });

        #endregion

        #region Methods

        protected Thickness Parse(double[] v, String param)
        {
            if (param == null)
            {
                return new Thickness(0);
            }

            Parser parser = new Parser();

            if (v != null)
            {
                for (int i = 0; i < v.Length; i++)
                {
                    parser.AddVariable(String.Format("v{0}", i), v[i]);
                }
            }
            // v is dereferenced here without the null check used above, so a null array throws at
            // this line.
            if (v.Length != 0)
            {
                parser.AddVariable("v", v[0]);
            }
            // Comma-separated expressions are mapped like XAML thickness shorthand: 1 value is
            // uniform, 2 give horizontal and vertical, and 4 give left, top, right, bottom. Three
            // values leave bottom at 0, and five or more give zero.
            String[] args = param.Split(',');
            if (args.Length < 1)
            {
                return new Thickness(0);
            }

            double[] w = new double[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                try
                {
                    // A section that fails to parse or yields NaN becomes 0 without affecting the
                    // other sections.
                    w[i] = parser.Parse(args[i]);
                    if (Double.IsNaN(w[i]))
                        w[i] = 0;
                }
                catch (Exception)
                {
                    w[i] = 0;
                }
            }

            switch (w.Length)
            {
                case 1:
                    return new Thickness(w[0]);
                case 2:
                    return new Thickness(w[0], w[1], w[0], w[1]);
                case 3:
                    return new Thickness(w[0], w[1], w[2], 0);
                case 4:
                    return new Thickness(w[0], w[1], w[2], w[3]);
                default:
                    return new Thickness(0);
            }
        }

        #endregion

        #region IValueConverter Members

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Check whether the given type is supported or not.
            if (targetType == null || !SupportedTypes.Contains(targetType))
            {
                throw new NotSupportedException();
            }

            if (value == null)
            {
                return new Thickness(0);
            }

            try
            {
                double va = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return Parse(new double[] { va }, parameter as String);
            }
            catch (Exception)
            {
                return new Thickness(0);
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IMultiValueConverter Members

        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // Check whether the given type is supported or not.
            if (targetType == null || !SupportedTypes.Contains(targetType))
            {
                throw new NotSupportedException();
            }

            if (values == null ||
                values.Length < 1)
            {
                return new Thickness(0);
            }

            List<double> va_list = new List<double>(values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                try
                {
                    va_list.Add(System.Convert.ToDouble(values[i], CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                    // A value that cannot be converted counts as 0, so the other variables stay at
                    // their positions.
                    va_list.Add(0);
                }
            }

            return Parse(va_list.ToArray(), parameter as String);
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
