using Evtetix.Cvb.Foundation.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.Foundation
{
  /// <summary>
  /// Provides methods for comparing images with templates and for matching patterns with user-defined thresholds.
  /// </summary>
  public static class Correlation
  {
    /// <summary>
    /// Creates an image of the correlation coefficients between the specified image and a given template.
    /// </summary>
    /// <param name="plane">The comparison image.</param>
    /// <param name="template">The template.</param>
    /// <param name="aoi">The region to compare.</param>
    /// <param name="method">The correlation method.</param>
    /// <returns>
    /// An image of the correlation coefficients. Low values indicate a weak correlation and, therefore, few similarities
    /// with the template. A high value indicates good compliance. The invalid correlations including and beyond the edge
    /// of the image are filled with the value -1.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// One of the parent images is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// One or both of the parent images are floating point image.
    /// </exception>
    public static Image Calculate(ImagePlane plane, ImagePlane template, Rect aoi, CorrelationMethod method)
    {
      // Only the comparison image is checked here. Disposal and float checks on both images are
      // left to StandardProcessingImg, which receives both parents.
      if (plane.Parent.IsDisposed)
        throw new ObjectDisposedException(plane.Parent.GetType().Name);

      switch (method)
      {
        case CorrelationMethod.CorrelationCoefficients:
          // The rectangle is passed as left, top, right and bottom edges, not as a width and
          // height.
          return Processing.StandardProcessingImg(plane.Parent, template.Parent, (out IntPtr x) => FoundationLib.CalculateCorrelationCoefficients(plane.Parent.Handle, plane.Plane, template.Parent.Handle, template.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, out x));

        case CorrelationMethod.CrossCorrelation:
          return Processing.StandardProcessingImg(plane.Parent, template.Parent, (out IntPtr x) => FoundationLib.CalculateCrossCorrelations(plane.Parent.Handle, plane.Plane, template.Parent.Handle, template.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, out x));

        case CorrelationMethod.SumOfSquareDistances:
          return Processing.StandardProcessingImg(plane.Parent, template.Parent, (out IntPtr x) => FoundationLib.CalculateSumOfSquareDistances(plane.Parent.Handle, plane.Plane, template.Parent.Handle, template.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, out x));

        default:
          // The message lists every defined method name, so it stays accurate when members are
          // added to CorrelationMethod.
          throw new ArgumentException(string.Format(Messages.UnsupportedValue, method.ToString(), string.Join(",", Enum.GetNames(typeof(CorrelationMethod)))), nameof(method));
      }
    }

    /// <summary>
    /// Creates an image of the correlation coefficients between the specified image and a given template.
    /// </summary>
    /// <param name="plane">The comparison image.</param>
    /// <param name="template">The template.</param>
    /// <param name="method">The correlation method.</param>
    /// <returns>
    /// An image of the correlation coefficients. Low values indicate a weak correlation and, therefore, few similarities
    /// with the template. A high value indicates good compliance. The invalid correlations including and beyond the edge
    /// of the image are filled with the value -1.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// One of the parent images is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// One or both of the parent images are floating point image.
    /// </exception>
    public static Image Calculate(ImagePlane plane, ImagePlane template, CorrelationMethod method)
    {
      // The whole image bounds are used as the comparison region.
      return Calculate(plane, template, plane.Parent.Bounds, method);
    }

    /// <summary>
    /// Creates an image of the correlation coefficients between the specified image and a given template.
    /// </summary>
    /// <param name="plane">The comparison image.</param>
    /// <param name="template">The template.</param>
    /// <param name="aoi">The region to compare.</param>
    /// <returns>
    /// An image of the correlation coefficients. Low values indicate a weak correlation and, therefore, few similarities
    /// with the template. A high value indicates good compliance. The invalid correlations including and beyond the edge
    /// of the image are filled with the value -1.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// One of the parent images is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// One or both of the parent images are floating point image.
    /// </exception>
    public static Image Calculate(ImagePlane plane, ImagePlane template, Rect aoi)
    {
      // Correlation coefficients are the default method.
      return Calculate(plane, template, aoi, CorrelationMethod.CorrelationCoefficients);
    }

    /// <summary>
    /// Creates an image of the correlation coefficients between the specified image and a given template.
    /// </summary>
    /// <param name="plane">The comparison image.</param>
    /// <param name="template">The template.</param>
    /// <returns>
    /// An image of the correlation coefficients. Low values indicate a weak correlation and, therefore, few similarities
    /// with the template. A high value indicates good compliance. The invalid correlations including and beyond the edge
    /// of the image are filled with the value -1.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// One of the parent images is disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// One or both of the parent images are floating point image.
    /// </exception>
    public static Image Calculate(ImagePlane plane, ImagePlane template)
    {
      // The whole image is compared with the default method.
      return Calculate(plane, template, plane.Parent.Bounds);
    }

    /// <summary>
    /// Finds pattern matches with a minimum correlation coefficient in the specified image.
    /// </summary>
    /// <param name="plane">The comparison image.</param>
    /// <param name="template">The reference pattern.</param>
    /// <param name="threshold">
    /// The minimum correlation coefficient, which is to be reached in order to assess the correlation as "pattern found".
    /// Correlation coefficients are in the range (-1, 1). 1 indicates a perfect match.
    /// </param>
    /// <param name="locality">
    /// The minimum number of pixels to be used as the size of the search region while maintaining a sufficient distance between the
    /// matches, i.e. a match will be suppressed if there is another match that fulfills the maximum condition within the
    /// search region.
    /// </param>
    /// <returns>
    /// An array of the pattern matches found. If no matches are found, the array is empty.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// One or both of the parent images are disposed.
    /// </exception>
    /// <exception cref="OutOfMemoryException">
    /// Generating the necessary data structure failed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The size of <paramref name="template"/> is larger than <paramref name="plane"/>.
    /// </exception>
    public static LocalMaximum[] FindMatches(ImagePlane plane, ImagePlane template, double threshold, int locality)
    {
      // The sub-pixel defaults are parabolic-accurate fitting over a 3x3 neighbourhood.
      return FindMatches(plane, template, threshold, locality, SubPixelMode.ParabolicAccurate, Neighborhood.Use3x3);
    }

    /// <summary>
    /// Finds pattern matches with a minimum correlation coefficient in the specified image.
    /// </summary>
    /// <param name="plane">The comparison image.</param>
    /// <param name="template">The reference pattern.</param>
    /// <param name="threshold">
    /// The minimum correlation coefficient, which is to be reached in order to assess the correlation as "pattern found".
    /// Correlation coefficients are in the range (-1, 1). 1 indicates a perfect match.
    /// </param>
    /// <param name="locality">
    /// The minimum number of pixels to be used as the size of the search region while maintaining a sufficient distance between the
    /// matches, i.e. a match will be suppressed if there is another match that fulfills the maximum condition within the
    /// search region.
    /// </param>
    /// <param name="subPixMode">
    /// The interpolation rule for the sub-pixel subtraction.
    /// </param>
    /// <param name="subPixRadius">
    /// The subpixel fit radius.
    /// </param>
    /// <returns>
    /// An array of the pattern matches found. If no matches are found, the array is empty.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// One or both of the parent images are disposed.
    /// </exception>
    /// <exception cref="OutOfMemoryException">
    /// Generating the necessary data structure failed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The size of <paramref name="template"/> is larger than <paramref name="plane"/>.
    /// </exception>
    public static LocalMaximum[] FindMatches(ImagePlane plane, ImagePlane template, double threshold, int locality, SubPixelMode subPixMode, Neighborhood subPixRadius)
    {
      // The whole image bounds are used as the search area.
      return FindMatches(plane, template, plane.Parent.Bounds, threshold, locality, subPixMode, subPixRadius);
    }

    /// <summary>
    /// Finds pattern matches with a minimum correlation coefficient in the specified image.
    /// </summary>
    /// <param name="plane">The comparison image.</param>
    /// <param name="template">The reference pattern.</param>
    /// <param name="aoi">The area of interest in <paramref name="plane"/>.</param>
    /// <param name="threshold">
    /// The minimum correlation coefficient, which is to be reached in order to assess the correlation as "pattern found".
    /// Correlation coefficients are in the range (-1, 1). 1 indicates a perfect match.
    /// </param>
    /// <param name="locality">
    /// The minimum number of pixels to be used as the size of the search region while maintaining a sufficient distance between the
    /// matches, i.e. a match will be suppressed if there is another match that fulfills the maximum condition within the
    /// search region.
    /// </param>
    /// <returns>
    /// An array of the pattern matches found. If no matches are found, the array is empty.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// One or both of the parent images are disposed.
    /// </exception>
    /// <exception cref="OutOfMemoryException">
    /// Generating the necessary data structure failed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The size of <paramref name="template"/> is larger than <paramref name="plane"/>.
    /// </exception>
    public static LocalMaximum[] FindMatches(ImagePlane plane, ImagePlane template, Rect aoi, double threshold, int locality)
    {
      // The sub-pixel defaults match the overload without an area.
      return FindMatches(plane, template, aoi, threshold, locality, SubPixelMode.ParabolicAccurate, Neighborhood.Use3x3);
    }

    /// <summary>
    /// Finds pattern matches with a minimum correlation coefficient in the specified image.
    /// </summary>
    /// <param name="plane">The comparison image.</param>
    /// <param name="template">The reference pattern.</param>
    /// <param name="aoi">The area of interest in <paramref name="plane"/>.</param>
    /// <param name="threshold">
    /// The minimum correlation coefficient, which is to be reached in order to assess the correlation as "pattern found".
    /// Correlation coefficients are in the range (-1, 1). 1 indicates a perfect match.
    /// </param>
    /// <param name="locality">
    /// The minimum number of pixels to be used as the size of the search region while maintaining a sufficient distance between the
    /// matches, i.e. a match will be suppressed if there is another match that fulfills the maximum condition within the
    /// search region.
    /// </param>
    /// <param name="subPixMode">
    /// The interpolation rule for the sub-pixel subtraction.
    /// </param>
    /// <param name="subPixRadius">
    /// The subpixel fit radius.
    /// </param>
    /// <returns>
    /// An array of the pattern matches found. If no matches are found, the array is empty.
    /// </returns>
    /// <exception cref="ObjectDisposedException">
    /// One or both of the parent images are disposed.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The size of <paramref name="template"/> is larger than <paramref name="plane"/>.
    /// </exception>
    /// <exception cref="OutOfMemoryException">
    /// Generating the necessary data structure failed.
    /// </exception>
    public static LocalMaximum[] FindMatches(ImagePlane plane, ImagePlane template, Rect aoi, double threshold, int locality, SubPixelMode subPixMode, Neighborhood subPixRadius)
    {
      // The comparison image is checked explicitly, and both parents are also handed to
      // StandardProcessing.
      if (plane.Parent.IsDisposed)
        throw new ObjectDisposedException(plane.Parent.GetType().Name);

      // The enums are passed as integers, so their numeric values must match what the native
      // matcher expects.
      IntPtr correlList = Processing.StandardProcessing(plane.Parent, template.Parent, (out IntPtr x) => FoundationLib.FindCorrelationMatches(plane.Parent.Handle, plane.Plane, template.Parent.Handle, template.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, threshold, locality, (int)subPixMode, (int)subPixRadius, out x));
      // The native list is released in finally, whether or not the conversion succeeds.
      try
      {
        // The maxima are copied into managed objects before the list is released.
        return PixelListConversion.ToLocalMaxima(correlList);
      }
      finally { ImgLib.ReleaseObject(ref correlList); }
    }
  }
}
