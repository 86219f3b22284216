using System;
using System.Diagnostics.CodeAnalysis;
using Evtetix.Cvb.Foundation.Properties;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation {

  /// <summary>
  ///  Contains methods related to image conversion related to Bayer images.
  /// </summary>
  public static class BayerConversion
  {
    /// <summary>
    ///  Generates the right kind of image for a certain input image.
    /// </summary>
    /// <param name="img">The image to clone the attributes from and to determine the capabilities.</param>
    /// <param name="mode">The processing mode.</param>
    /// <returns>
    ///  A new image.
    /// </returns>
    public static Image CreateDestinationImage(Image img, RgbConversion mode)
    {
      if (img == null)
      {
        throw new ArgumentNullException("img");
      }
      if (img.IsDisposed)
      {
        throw new ObjectDisposedException(img.GetType().Name);
      }
      // The native call allocates the destination from the source image's attributes and the mode;
      // its return code is mapped through ReturnCodeTranslation before being checked.
      return Processing.StandardProcessingImg(img, delegate(out IntPtr x)
      {
        return BayerToRGBLib.etCreateOutputImage(img.Handle, out x, (int)mode);
      }, ReturnCodeTranslation);
    }


    /// <summary>
    ///   Generates the right kind of image for a certain input image.
    /// </summary>
    /// <param name="size">The size of the bayer image.</param>
    /// <param name="mode">The processing mode.</param>
    /// <returns>
    /// A new image.
    /// </returns>
    public static Image CreateDestinationImage(Size2D size, RgbConversion mode)
    {
      // Only the size is used; the work is done by the width and height overload.
      return BayerConversion.CreateDestinationImage(size.Width, size.Height, mode);
    }

    /// <summary>
    /// Generates the right kind of image for a certain input image.
    /// </summary>
    /// <param name="width">The width of the bayer image.</param>
    /// <param name="height">The height of the bayer image.</param>
    /// <param name="mode">The processing mode.</param>
    /// <returns>
    /// A new image.
    /// </returns>
    public static Image CreateDestinationImage(int width, int height, RgbConversion mode)
    {
      // the source image only needs relevant properties
      using (WrappedImage img = WrappedImage.FromGrey8Pixels(new IntPtr(42), width * (long)height, width, height))
        return CreateDestinationImage(img, mode);
    }

    /// <summary>
    ///  Converts an image to RGB colorspace.
    /// </summary>
    /// <param name="imgSrc">The image to convert.</param>
    /// <param name="imgDst">The destination image to write the conversion result to.</param>
    /// <param name="pattern">
    ///  The bayer pattern for the conversion.
    /// </param>
    /// <param name="conversion">Controls the way the conversion takes place.</param>
    /// <param name="gamma">The gamma level to use for the conversion.</param>
    /// <param name="whiteBalance">
    ///  A reference to an object that describes white balancing.
    ///  Use <see cref="WhiteBalanceFactors.Identity"/> to indicate "no white balancing".
    /// </param>
    /// <seealso cref="GetWhiteBalance(Image,BayerPattern,Area2D)"/>
    public static void ToRgb(Image imgSrc, Image imgDst, BayerPattern pattern,
      RgbConversion conversion, GammaCorrection gamma, WhiteBalanceFactors whiteBalance)
    {
      if (imgSrc == null)
      {
        throw new ArgumentNullException("imgSrc");
      }
      if (imgSrc.IsDisposed)
      {
        throw new ObjectDisposedException(imgSrc.GetType().Name);
      }
      if (imgDst == null)
      {
        throw new ArgumentNullException("imgDst");
      }
      if (imgDst.IsDisposed)
      {
        throw new ObjectDisposedException(imgDst.GetType().Name);
      }

      // The destination handle is copied to a local because the native call takes it by reference;
      // the lambda captures this local, not imgDst.Handle.
      IntPtr dstHandle = imgDst.Handle;
      // Both images are passed so the common processing step can check the source and the
      // destination together before the native call writes into the destination.
      Processing.StandardProcessing(imgSrc, imgDst, () => BayerToRGBLib.etBayerToRGB(imgSrc.Handle, ref dstHandle, (int)pattern, (int)conversion, (int)gamma, ref whiteBalance), ReturnCodeTranslation);
      // Raised only after the native call has written into imgDst; if processing throws, it is
      // never reached.
      imgDst.RaisePixelContentChanged();
    }


    /// <summary>
    ///  Converts an image to RGB colorspace.
    /// </summary>
    /// <remarks>
    ///  <para>
    ///   The white balance is performed with Identity (see: <see cref="WhiteBalanceFactors.Identity"/>).
    ///   Additionally the gamma value for the conversion is set to 1.0, which  means that no gamma correction
    ///   is performed.
    ///  </para>
    /// </remarks>
    /// <param name="imgSrc">The image to convert.</param>
    /// <param name="imgDst">The destination image to write the conversion result to.</param>
    /// <param name="pattern">
    ///  The bayer pattern for the conversion.
    /// </param>
    /// <param name="conversion">Controls the way the conversion takes place.</param>
    /// <seealso cref="GetWhiteBalance(Image,BayerPattern,Area2D)"/>
    public static void ToRgb(Image imgSrc, Image imgDst, BayerPattern pattern, RgbConversion conversion)
    {
      // Gamma100 and Identity give a conversion with no gamma correction and no white balancing.
      ToRgb(imgSrc, imgDst, pattern, conversion, GammaCorrection.Gamma100, WhiteBalanceFactors.Identity);
    }

    /// <summary>
    ///  Converts an image to RGB colorspace.
    /// </summary>
    /// <param name="imgSrc">The image to convert.</param>
    /// <param name="pattern">
    ///  The bayer pattern for the conversion.
    /// </param>
    /// <param name="conversion">Controls the way the conversion takes place.</param>
    /// <param name="gamma">The gamma level to use for the conversion.</param>
    /// <param name="whiteBalance">
    ///  A reference to an object that describes white balancing.
    ///  Use <see cref="WhiteBalanceFactors.Identity"/> to indicate "no white balancing".
    /// </param>
    /// <seealso cref="GetWhiteBalance(Image,BayerPattern,Area2D)"/>
    public static Image ToRgb(Image imgSrc, BayerPattern pattern,
      RgbConversion conversion, GammaCorrection gamma, WhiteBalanceFactors whiteBalance)
    {
      if (imgSrc == null)
      {
        throw new ArgumentNullException("imgSrc");
      }
      if (imgSrc.IsDisposed)
      {
        throw new ObjectDisposedException(imgSrc.GetType().Name);
      }

      // Starts as IntPtr.Zero so the native call allocates a new destination image and returns its
      // handle here.
      IntPtr imgDst = IntPtr.Zero;
      // Unlike the overload taking a destination, only the source is passed to the processing
      // step, because no destination exists yet.
      Processing.StandardProcessing(imgSrc, () => BayerToRGBLib.etBayerToRGB(imgSrc.Handle, ref imgDst, (int)pattern, (int)conversion, (int)gamma, ref whiteBalance), ReturnCodeTranslation);
      // The new handle is wrapped with ShareObject.Yes, so the wrapper adopts the reference
      // the library handed out.
      return Image.FromHandle(imgDst, ShareObject.Yes);
    }

    /// <summary>
    ///  Converts an image to RGB colorspace.
    /// </summary>
    /// <remarks>
    ///  <para>
    ///   The white balance is performed with Identity (see: <see cref="WhiteBalanceFactors.Identity"/>).
    ///   Additionally the gamma value for the conversion is set to 1.0, which  means that no gamma correction
    ///   is performed.
    ///  </para>
    /// </remarks>
    /// <param name="imgSrc">The image to convert.</param>
    /// <param name="pattern">
    ///  The bayer pattern for the conversion.
    /// </param>
    /// <param name="conversion">Controls the way the conversion takes place.</param>
    /// <seealso cref="GetWhiteBalance(Image,BayerPattern,Area2D)"/>
    public static Image ToRgb(Image imgSrc, BayerPattern pattern, RgbConversion conversion)
    {
      // Same defaults as the in-place overload: Gamma100 and Identity, so there is no gamma
      // correction and no white balancing.
      return ToRgb(imgSrc, pattern, conversion, GammaCorrection.Gamma100, WhiteBalanceFactors.Identity);
    }

    /// <summary>
    ///  Converts an image to mono format.
    /// </summary>
    /// <param name="imgSrc">The image to convert.</param>
    /// <param name="pattern">
    ///  The bayer pattern for the conversion.
    /// </param>
    /// <param name="conversion">Controls the way the conversion takes place.</param>
    /// <param name="gamma">The gamma level to use for the conversion.</param>
    /// <param name="whiteBalance">
    ///  A reference to an object that describes white balancing.
    ///  Use <see cref="WhiteBalanceFactors.Identity"/> to indicate "no white balancing".
    /// </param>
    /// <seealso cref="GetWhiteBalance(Image,BayerPattern,Area2D)"/>
    public static Image ToMono(Image imgSrc, BayerPattern pattern, RgbConversion conversion, GammaCorrection gamma, WhiteBalanceFactors whiteBalance)
    {
      if (imgSrc == null)
      {
        throw new ArgumentNullException("imgSrc");
      }
      if (imgSrc.IsDisposed)
      {
        throw new ObjectDisposedException(imgSrc.GetType().Name);
      }
      // The mono result is allocated by the native call and returned through x.
      return Processing.StandardProcessingImg(imgSrc, delegate(out IntPtr x)
      {
        return BayerToRGBLib.etBayerToMono(imgSrc.Handle, out x, (int)pattern, (int)conversion, (int)gamma, ref whiteBalance);
      }, ReturnCodeTranslation);
    }


    /// <summary>
    ///  Converts an image of kind RGB or Mono8 into a Bayer image in the syntax defined by the given pattern.
    /// </summary>
    /// <param name="imgSrc">The image to convert.</param>
    /// <param name="pattern">The bayer pattern of the result.</param>
    /// <returns>
    ///  The new Bayer image.
    /// </returns>
    public static Image ToBayer(Image imgSrc, BayerPattern pattern)
    {
      if (imgSrc == null)
      {
        throw new ArgumentNullException("imgSrc");
      }
      if (imgSrc.IsDisposed)
      {
        throw new ObjectDisposedException(imgSrc.GetType().Name);
      }
      // No ReturnCodeTranslation is passed here, so native return codes go to the processing step
      // without being mapped.
      return Processing.StandardProcessingImg(imgSrc, delegate(out IntPtr x)
      {
        return BayerToRGBLib.etRGBToBayer(imgSrc.Handle, out x, (int)pattern);
      });
    }
    


    /// <summary>
    ///   Computes the white balance factors for a bayer image.
    /// </summary>
    /// <param name="img">The image to compute the factors for.</param>
    /// <param name="pattern">The kind of bayer pattern present in the image.</param>
    /// <param name="aoi">The area of the image to use for computation.</param>
    public static WhiteBalanceFactors GetWhiteBalance(Image img, BayerPattern pattern, Area2D aoi)
    {
      if (img == null)
      {
        throw new ArgumentNullException("img");
      }
      if (img.IsDisposed)
      {
        throw new ObjectDisposedException(img.GetType().Name);
      }
      // Filled in by the native call through ref; it is returned as filled once processing
      // succeeds.
      WhiteBalanceFactors retval = new WhiteBalanceFactors();
      // aoi is passed by reference, so the native side reads this copy and not the caller's
      // variable.
      Processing.StandardProcessing(img, () => BayerToRGBLib.etWhiteBalance(img.Handle, (int)pattern, 1, ref aoi, ref retval), ReturnCodeTranslation);
      return retval;
    }

    /// <summary>
    ///   Computes the white balance factors for a bayer image.
    /// </summary>
    /// <param name="img">The image to compute the factors for.</param>
    /// <param name="pattern">The kind of bayer pattern present in the image.</param>
    public static WhiteBalanceFactors GetWhiteBalance(Image img, BayerPattern pattern)
    {
      // img is dereferenced here before the null check in the three-argument overload, so a null
      // image throws NullReferenceException instead of ArgumentNullException.
      return BayerConversion.GetWhiteBalance(img, pattern, new Area2D(img.Bounds));
    }

    /// <summary>
    /// Maps the native library's return codes to the values used by the processing step; codes not
    /// listed are passed on unchanged.
    /// </summary>
    internal static int ReturnCodeTranslation(int val)
    {
      switch (val)
      {
        case -201:
          return ErrorCodes.Overflow;
        case -101:
          return ErrorCodes.NoImage;
        case -102:
          return ErrorCodes.InvalidDimension;
        case -104:
          return ErrorCodes.InvalidDatatype;
        case 1:
          return ErrorCodes.Error;
        default:
          return val;
      }
    }
  }
}
