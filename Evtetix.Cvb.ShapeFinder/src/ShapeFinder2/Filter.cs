/*
 * Wraps two native ShapeFinder2 image filters. Edge computes an edge image from one 8-bit plane
 * that is not signed. Pyramid filters a whole image whose planes all share such an 8-bit type.
 * Both validate their input, treat a zero result handle as failure and wrap the native result as a
 * new Image.
 */
using System;
using Evtetix.Cvb.ShapeFinder.Properties;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.ShapeFinder2
{
	public static class Filter
	{
		public static Image Edge(ImagePlane plane)
		{
			if (plane.Parent == null)
				throw new ArgumentNullException("plane.Parent");
			if (plane.Parent.IsDisposed)
				throw new ObjectDisposedException(plane.Parent.GetType().Name);

			if (plane.DataType.BitsPerPixel != 8 || plane.DataType.IsSignedInteger)
				throw CvbException.FromCvbResult(ErrorCodes.NotSupported);

			// Compute the edge images
			nint image;
			ShapeFinderLib.GetSF2EdgeImage(plane.Parent.Handle, plane.Plane, out image);

			// Check the output image
			if (image == IntPtr.Zero)
				throw CvbException.FromCvbResult(ErrorCodes.Error);

			return Image.FromHandle(image, ShareObject.Yes);
		}

		public static Image Pyramid(Image image)
		{
			if (image == null)
				throw new ArgumentNullException("image");
			if (image.IsDisposed)
				throw new ObjectDisposedException(string.Format(Messages.GenericObjectDisposed, image.GetType().Name));

			// Only plane 0 is checked for depth and sign; the identical-type check carries that
			// requirement over to every other plane.
			if (image.Planes[0].DataType.BitsPerPixel != 8 ||
					image.Planes[0].DataType.IsSignedInteger || image.Planes.DataTypesIdentical == false)
				throw CvbException.FromCvbResult(ErrorCodes.NotSupported);

			// Compute the pyramid image
			nint resultImage;
			ShapeFinderLib.PyramidFilter(image.Handle, out resultImage);

			// Check the output image
			if (resultImage == IntPtr.Zero)
				throw CvbException.FromCvbResult(ErrorCodes.Error);

			return Image.FromHandle(resultImage, ShareObject.Yes);
		}
	}
}
