using System;
using System.Diagnostics.CodeAnalysis;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation {
  /// <summary>
  ///  Contains methods related to blob analysis.
  /// </summary>
  public static class Blob
  {

    /// <summary>
    ///  Binarizes the image plane using the given threshold and 
    ///  returns the blobs found during blob analysis.
    /// </summary>
    /// <seealso cref="BlobAnalyzer.BinarizationRange"/>
    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
    public static BlobResult[] BinarizeAndSearchAll(ImagePlane plane, int min, int max)
    {
      return BinarizeAndSearchAll(plane, new ValueRange<int>(min, max));
    }

    /// <summary>
    ///  Binarizes the image plane using the given threshold and 
    ///  returns the blobs found during blob analysis.
    /// </summary>
    public static BlobResult[] BinarizeAndSearchAll(ImagePlane plane, ValueRange<int> binarizationThreshold)
    {
      // plane is dereferenced without a null check, so a null plane gives NullReferenceException.
      if (plane.Parent.IsDisposed)
      {
        throw new ObjectDisposedException(plane.Parent.GetType().Name);
      }
      // The analyzer is disposed when the using block ends; the results returned by Run are what
      // outlives it.
      using (BlobAnalyzer analyzer = new BlobAnalyzer(plane) {
            BinarizationRange = binarizationThreshold
        })
      {
        return analyzer.Run();
      }
    }
    
    /// <summary>
    ///  Binarizes the image plane using the given threshold and 
    ///  returns the blobs found during blob analysis.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
    public static BlobResult[] BinarizeAndSearchAllIn(ImagePlane plane, Rect aoi, int min, int max)
    {
      return BinarizeAndSearchAllIn(plane, aoi, new ValueRange<int>(min, max));
    }

    /// <summary>
    ///  Binarizes the image plane using the given threshold and 
    ///  returns the blobs found during blob analysis.
    /// </summary>
    public static BlobResult[] BinarizeAndSearchAllIn(ImagePlane plane, Rect aoi, ValueRange<int> binarizationThreshold)
    {
      // plane is not checked for null; a null plane fails here with NullReferenceException.
      if (plane.Parent.IsDisposed)
      {
        throw new ObjectDisposedException(plane.Parent.GetType().Name);
      }
      using (BlobAnalyzer analyzer = new BlobAnalyzer(plane) {
        AOI = aoi,
        BinarizationRange = binarizationThreshold
      })
      {
        return analyzer.Run();
      }
    }

    /// <summary>
    ///  Binarizes the image plane using the given threshold and 
    ///  returns the blobs found during blob analysis.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
    public static BlobResult[] BinarizeAndSearch(ImagePlane plane, int min, int max, BlobFilter filter)
    {
      return BinarizeAndSearch(plane, new ValueRange<int>(min, max), filter);
    }

    /// <summary>
    ///  Binarizes the image plane using the given threshold and 
    ///  returns the blobs found during blob analysis.
    /// </summary>
    public static BlobResult[] BinarizeAndSearch(ImagePlane plane, ValueRange<int> binarizationThreshold, BlobFilter filter)
    {
      // A null filter is treated as no filtering and gives the same result as
      // BinarizeAndSearchAll.
      if (filter == null)
      {
        return Blob.BinarizeAndSearchAll(plane, binarizationThreshold);
      }
      using (BlobAnalyzer analyzer = new BlobAnalyzer(plane) {
        BinarizationRange = binarizationThreshold
      })
      {
        // Filters are set on the analyzer before Run, because Run is what produces the results.
        filter.Apply(analyzer);
        return analyzer.Run();
      }
    }
    
    /// <summary>
    ///  Binarizes the image plane using the given threshold and 
    ///  returns the blobs found during blob analysis.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
    public static BlobResult[] BinarizeAndSearchIn(ImagePlane plane, Rect aoi, ValueRange<int> binarizationThreshold, BlobFilter filter)
    {
      // A null filter is treated as no filtering and falls back to BinarizeAndSearchAllIn with the
      // same area.
      if (filter == null)
      {
        return Blob.BinarizeAndSearchAllIn(plane, aoi, binarizationThreshold);
      }
      using (BlobAnalyzer analyzer = new BlobAnalyzer(plane) {
        AOI = aoi,
        BinarizationRange = binarizationThreshold
      })
      {
        // Filters must be applied before Run so that they affect the returned blobs.
        filter.Apply(analyzer);
        return analyzer.Run();
      }
    }

    /// <summary>
    /// Returns all blobs of the image without applying any filter
    /// </summary>
    /// <param name="binarizedImage"> The binary image to search foreground pixel.</param>
    /// <returns>the blobs array</returns>
    public static BlobResult[] SearchAll(Image binarizedImage)
    {
      if (binarizedImage == null)
      {
        throw new ArgumentNullException("binarizedImage");
      }
      if (binarizedImage.IsDisposed)
      {
        throw new ObjectDisposedException(binarizedImage.GetType().Name);
      }

      // Only the first plane is searched, and binarization is skipped because the image is
      // expected to be binary already.
      using(BlobAnalyzer analyzer = new BlobAnalyzer(binarizedImage.Planes[0]){SkipBinarzation = true})
      {
          return analyzer.Run();
      }
    }

    /// <summary>
    /// Returns only the blobs of the image that match the filter. If the filter is null it returns SearchAll
    /// </summary>
    /// <param name="binarizedImage"> The binary image to search foreground pixels.</param>
    /// <param name="filter"> The filter object containing the filters for the blobs. Can be null.</param>
    public static BlobResult[] Search(Image binarizedImage, BlobFilter filter)
    {
      // The null filter check comes first and delegates to SearchAll, which does its own
      // validation of binarizedImage.
      if (filter == null)
      {
        return Blob.SearchAll(binarizedImage);
      }
      if (binarizedImage == null)
      {
        throw new ArgumentNullException("binarizedImage");
      }
      if (binarizedImage.IsDisposed)
      {
        throw new ObjectDisposedException(binarizedImage.GetType().Name);
      }
      // Only the first plane is searched, without binarization, as in SearchAll.
      using (BlobAnalyzer analyzer = new BlobAnalyzer(binarizedImage.Planes[0]) { SkipBinarzation = true })
      {
        filter.Apply(analyzer);
        return analyzer.Run();
      }
    }

    /// <summary>
    /// Only filters that are present are copied onto the analyzer. NoFilter or a missing range
    /// leaves the analyzer's setting as it is.
    /// </summary>
    private static void Apply(this BlobFilter filter, BlobAnalyzer analyzer)
    {
      // NoFilter is not copied, so the analyzer's own border setting is left untouched.
      if(filter.BorderFilter!= BlobBorderFilter.None)
      {
        analyzer.BorderFilter = filter.BorderFilter;
      }
      if(filter.RangeFilters.ContainsKey(RangeFilter.Size))
      {
        analyzer.SizeFilter = filter.RangeFilters[RangeFilter.Size];
      }
      if (filter.RangeFilters.ContainsKey(RangeFilter.Width))
      {
        analyzer.WidthFilter = filter.RangeFilters[RangeFilter.Width];
      }
      if (filter.RangeFilters.ContainsKey(RangeFilter.Height))
      {
        analyzer.HeightFilter = filter.RangeFilters[RangeFilter.Height];
      }
    }
  }
}
