using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Evtetix.Cvb.Foundation.Properties;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation {

  /// <summary>
  ///  Contains bitwise image operations.
  /// </summary>
  public static class Bitwise
  {

    /// <summary>
    ///  Performs an and operation on two images.
    /// </summary>
    public static Image And(Image img1, Image img2)
    {
      if (img1 == null)
      {
        throw new ArgumentNullException("img1");
      }
      if (img1.IsDisposed)
      {
        throw new ObjectDisposedException(img1.GetType().Name);
      }
      if (img2 == null)
      {
        throw new ArgumentNullException("img2");
      }
      if (img2.IsDisposed)
      {
        throw new ObjectDisposedException(img2.GetType().Name);
      }
      // Both input handles go to the native call, which allocates the result image and returns it
      // through x.
      return Processing.StandardProcessingImg(img1, img2, delegate(out IntPtr x)
      {
        return FoundationLib.AndImages(img1.Handle, img2.Handle, out x);
      });
    }

    /// <summary>
    ///  Performs an or operation on two images.
    /// </summary>
    public static Image Or(Image img1, Image img2)
    {
      if (img1 == null)
      {
        throw new ArgumentNullException("img1");
      }
      if (img1.IsDisposed)
      {
        throw new ObjectDisposedException(img1.GetType().Name);
      }
      if (img2 == null)
      {
        throw new ArgumentNullException("img2");
      }
      if (img2.IsDisposed)
      {
        throw new ObjectDisposedException(img2.GetType().Name);
      }
      return Processing.StandardProcessingImg(img1, img2, delegate(out IntPtr x)
      {
        return FoundationLib.OrImages(img1.Handle, img2.Handle, out x);
      });
    }

    /// <summary>
    ///  Performs an xor operation on two images.
    /// </summary>
    public static Image Xor(Image img1, Image img2)
    {
      if (img1 == null)
      {
        throw new ArgumentNullException("img1");
      }
      if (img1.IsDisposed)
      {
        throw new ObjectDisposedException(img1.GetType().Name);
      }
      if (img2 == null)
      {
        throw new ArgumentNullException("img2");
      }
      if (img2.IsDisposed)
      {
        throw new ObjectDisposedException(img2.GetType().Name);
      }
      return Processing.StandardProcessingImg(img1, img2, delegate(out IntPtr x)
      {
        return FoundationLib.XorImages(img1.Handle, img2.Handle, out x);
      });
    }

    /// <summary>
    ///  Generates the negative from a certain input source image.
    /// </summary>
    public static Image Negate(Image img)
    {
      if (img == null)
      {
        throw new ArgumentNullException("img");
      }
      if (img.IsDisposed)
      {
        throw new ObjectDisposedException(img.GetType().Name);
      }
      return Processing.StandardProcessingImg(img, delegate(out IntPtr x)
      {
        return FoundationLib.NegateImage(img.Handle, out x);
      });
    }

    /// <summary>
    ///  Performs a bitwise logic operation with a certain constant value on all image planes.
    /// </summary>
    /// <param name="img">The image to work on.</param>
    /// <param name="value">The value to use for all planes.</param>
    /// <returns>A newly allocated image.</returns>
    public static Image And(Image img, Int32 value)
    {
      // Builds one copy of value per plane, so the array length always matches img.Planes.Count.
      // img is dereferenced before the null check in the array overload, so null gives
      // NullReferenceException here.
      return Bitwise.And(img, img.Planes.Select((p) => value).ToArray());
    }

    /// <summary>
    ///  Performs a bitwise logic operation with the given pattern on the image.
    /// </summary>
    /// <param name="img">The image to work on.</param>
    /// <param name="values">The single values defining the arithmetic operation of each plane. Must not be <c>null</c>.</param>
    /// <returns>A newly allocated image.</returns>
    public static Image And(Image img, int[] values)
    {
      if (img == null)
      {
        throw new ArgumentNullException("img");
      }
      if (img.IsDisposed)
      {
        throw new ObjectDisposedException(img.GetType().Name);
      }
      if (values == null)
      {
        throw new ArgumentNullException("values");
      }
      // Extra entries beyond the plane count are allowed; only a shorter array is rejected.
      if (values.Length < img.Planes.Count)
      {
        throw new ArgumentException(string.Format(Messages.InsufficientData, "arithmetic operation"), "values");
      }
      return Processing.StandardProcessingImg(img, delegate(out IntPtr x)
      {
        // The values array is passed as given, including any entries past the plane count.
        return FoundationLib.AndConstant(img.Handle, values, out x);
      });
    }


    /// <summary>
    ///  Performs a bitwise logic operation with a certain constant value on all image planes.
    /// </summary>
    /// <param name="img">The image to work on.</param>
    /// <param name="value">The value to use for all planes.</param>
    /// <returns>A newly allocated image.</returns>
    public static Image Or(Image img, Int32 value)
    {
      // One copy of value per plane; a null img throws NullReferenceException here before the
      // array overload can check it.
      return Bitwise.Or(img, img.Planes.Select((p) => value).ToArray());
    }

    /// <summary>
    ///  Performs a bitwise logic operation with the given pattern on the image.
    /// </summary>
    /// <param name="img">The image to work on.</param>
    /// <param name="values">The single values defining the arithmetic operation of each plane. Must not be <c>null</c>.</param>
    /// <returns>A newly allocated image.</returns>
    public static Image Or(Image img, int[] values)
    {
      if (img == null)
      {
        throw new ArgumentNullException("img");
      }
      if (img.IsDisposed)
      {
        throw new ObjectDisposedException(img.GetType().Name);
      }
      if (values == null)
      {
        throw new ArgumentNullException("values");
      }
      // A shorter array is rejected; a longer one is accepted.
      if (values.Length < img.Planes.Count)
      {
        throw new ArgumentException(string.Format(Messages.InsufficientData, "arithmetic operation"), "values");
      }
      return Processing.StandardProcessingImg(img, delegate(out IntPtr x)
      {
        return FoundationLib.OrConstant(img.Handle, values, out x);
      });
    }

    /// <summary>
    ///  Performs a bitwise logic operation with a certain constant value on all image planes.
    /// </summary>
    /// <param name="img">The image to work on.</param>
    /// <param name="value">The value to use for all planes.</param>
    /// <returns>A newly allocated image.</returns>
    public static Image Xor(Image img, Int32 value)
    {
      // One copy of value per plane; a null img fails here with NullReferenceException, not
      // ArgumentNullException.
      return Bitwise.Xor(img, img.Planes.Select((p) => value).ToArray());
    }

    /// <summary>
    ///  Performs a bitwise logic operation with the given pattern on the image.
    /// </summary>
    /// <param name="img">The image to work on.</param>
    /// <param name="values">The single values defining the arithmetic operation of each plane.</param>
    /// <returns>A newly allocated image.</returns>
    public static Image Xor(Image img, int[] values)
    {
      if (img == null)
      {
        throw new ArgumentNullException("img");
      }
      if (img.IsDisposed)
      {
        throw new ObjectDisposedException(img.GetType().Name);
      }
      if (values == null)
      {
        throw new ArgumentNullException("values");
      }
      // Only a shortfall is rejected; extra values are passed on to the native call.
      if (values.Length < img.Planes.Count)
      {
        throw new ArgumentException(string.Format(Messages.InsufficientData, "arithmetic operation"), "values");
      }
      return Processing.StandardProcessingImg(img, delegate(out IntPtr x)
      {
        return FoundationLib.XorConstant(img.Handle, values, out x);
      });
    }

    /// <summary>
    /// Shifts the input left by the specified amount of bits uniformly in all planes.
    /// </summary>
    /// <param name="img">The image to work on.</param>
    /// <param name="value">The value to use in all planes.</param>
    /// <returns>A newly allocated image.</returns>
    public static Image UpShift(Image img, int value)
    {
      // Repeats the shift amount once per plane; img must not be null here, because it is
      // dereferenced before any check.
      return Bitwise.UpShift(img, img.Planes.Select((p) => value).ToArray());
    }

    /// <summary>
    ///  Shifts the input left by the specified amount of bits independently for each plane.
    /// </summary>
    /// <remarks>
    ///  <para>
    ///   The array must hold at least one value per plane.
    ///  </para>
    /// </remarks>
    /// <param name="img">The image to work on.</param>
    /// <param name="values">The single values defining the arithmetic operation of each plane.</param>
    /// <returns>A newly allocated image.</returns>
    public static Image UpShift(Image img, int[] values)
    {
      if (img == null)
      {
        throw new ArgumentNullException("img");
      }
      if (img.IsDisposed)
      {
        throw new ObjectDisposedException(img.GetType().Name);
      }
      if (values == null)
      {
        throw new ArgumentNullException("values");
      }
      // At least one shift amount per plane; no range is checked here, so the shift amounts
      // themselves are left to the native call.
      if (values.Length < img.Planes.Count)
      {
        throw new ArgumentException(string.Format(Messages.InsufficientData, "arithmetic operation"), "values");
      }
      return Processing.StandardProcessingImg(img, delegate(out IntPtr x)
      {
        return FoundationLib.UpShift(img.Handle, values, out x);
      });
    }

    /// <summary>
    /// Shifts the input right by the specified amount of bits uniformly in all planes.
    /// </summary>
    /// <param name="img">The image to work on.</param>
    /// <param name="value">The value to use in all planes.</param>
    /// <returns>A newly allocated image.</returns>
    public static Image DownShift(Image img, int value)
    {
      // Repeats the shift amount once per plane; a null img throws NullReferenceException here.
      return Bitwise.DownShift(img, img.Planes.Select((p) => value).ToArray());
    }

    /// <summary>
    ///  Shifts the input right by the specified amount of bits independently for each plane.
    /// </summary>
    /// <remarks>
    ///  <para>
    ///   The array must hold at least one value per plane.
    ///  </para>
    /// </remarks>
    /// <param name="img">The image to work on.</param>
    /// <param name="values">The single values defining the arithmetic operation of each plane.</param>
    /// <returns>A newly allocated image.</returns>
    public static Image DownShift(Image img, int[] values)
    {
      if (img == null)
      {
        throw new ArgumentNullException("img");
      }
      if (img.IsDisposed)
      {
        throw new ObjectDisposedException(img.GetType().Name);
      }
      if (values == null)
      {
        throw new ArgumentNullException("values");
      }
      // At least one shift amount per plane is required; the amounts themselves are not checked
      // here.
      if (values.Length < img.Planes.Count)
      {
        throw new ArgumentException(string.Format(Messages.InsufficientData, "arithmetic operation"), "values");
      }
      return Processing.StandardProcessingImg(img, delegate(out IntPtr x)
      {
        return FoundationLib.DownShift(img.Handle, values, out x);
      });
    }
    
  }
  
}
