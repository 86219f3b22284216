/*
 * Morphology wrappers for erosion, dilation, opening and closing, each in four overloads, plus a
 * distance transform on one image plane. The overloads that take no offset compute a centred
 * offset and forward to the full overload. The full overloads validate the input image, then hand
 * a delegate calling the native routine to Processing.StandardProcessingImg, which returns the
 * resulting Image. Shape-based calls pass IntPtr.Zero as the mask handle. Image-mask calls pass
 * the mask's handle, 0 as the shape code, and the mask's own width and height.
 */
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.Foundation
{
    public static class Morphology
    {
        /// <summary>
        /// Anchors the mask at its centre by integer division: a 5x3 mask gets offset (2, 1), and
        /// an even 4x4 mask gets (2, 2), one pixel right of and below the geometric centre.
        /// </summary>
        public static Image Erode(Image img, MorphologyMask maskType, Size2D maskSize)
        {
            return Erode(img, maskType, maskSize, new Point2D(maskSize.Width / 2, maskSize.Height / 2));
        }

        /// <summary>
        /// The disposed check runs before the lambda, so a released handle is never handed to the
        /// native erosion; the MorphologyMask value crosses as its int code.
        /// </summary>
        public static Image Erode(Image img, MorphologyMask maskType, Size2D maskSize, Point2D maskOffset)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.ErodeImage(img.Handle, (int)maskType, maskSize.Width, maskSize.Height, maskOffset.X, maskOffset.Y, IntPtr.Zero, out res));
        }

        /// <summary>
        /// The null check on mask must come here, before mask.Width is read to build the centred
        /// offset; a 3x3 mask image gets the offset (1, 1).
        /// </summary>
        public static Image Erode(Image img, Image mask)
        {
            if (mask == null)
                throw new ArgumentNullException("mask");
            return Erode(img, mask, new Point2D(mask.Width / 2, mask.Height / 2));
        }

        /// <summary>
        /// Uses the mask image's pixels as the structuring element: the shape code is 0 and the
        /// width and height come from the mask itself, so the caller cannot size the mask
        /// separately.
        /// </summary>
        public static Image Erode(Image img, Image mask, Point2D maskOffset)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.ErodeImage(img.Handle, 0, mask.Width, mask.Height, maskOffset.X, maskOffset.Y, mask.Handle, out res));
        }

        /// <summary>
        /// Same centring rule as for erosion: the offset is half the mask size rounded down in each
        /// direction.
        /// </summary>
        public static Image Dilate(Image img, MorphologyMask maskType, Size2D maskSize)
        {
            return Dilate(img, maskType, maskSize, new Point2D(maskSize.Width / 2, maskSize.Height / 2));
        }

        public static Image Dilate(Image img, MorphologyMask maskType, Size2D maskSize, Point2D maskOffset)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.DilateImage(img.Handle, (int)maskType, maskSize.Width, maskSize.Height, maskOffset.X, maskOffset.Y, IntPtr.Zero, out res));
        }

        public static Image Dilate(Image img, Image mask)
        {
            if (mask == null)
                throw new ArgumentNullException("mask");
            return Dilate(img, mask, new Point2D(mask.Width / 2, mask.Height / 2));
        }

        /// <summary>
        /// Both the source and the mask must be live, since the mask's handle and size go straight
        /// to the native dilation.
        /// </summary>
        public static Image Dilate(Image img, Image mask, Point2D maskOffset)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);
            if (mask == null)
                throw new ArgumentNullException("mask");
            if (mask.IsDisposed)
                throw new ObjectDisposedException(mask.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.DilateImage(img.Handle, 0, mask.Width, mask.Height, maskOffset.X, maskOffset.Y, mask.Handle, out res));
        }

        /// <summary>
        /// Opening runs as a single native call, and the default offset is centred the same way as
        /// for erosion and dilation.
        /// </summary>
        public static Image Open(Image img, MorphologyMask maskType, Size2D maskSize)
        {
            return Open(img, maskType, maskSize, new Point2D(maskSize.Width / 2, maskSize.Height / 2));
        }

        public static Image Open(Image img, MorphologyMask maskType, Size2D maskSize, Point2D maskOffset)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.OpeningImage(img.Handle, (int)maskType, maskSize.Width, maskSize.Height, maskOffset.X, maskOffset.Y, IntPtr.Zero, out res));
        }

        public static Image Open(Image img, Image mask)
        {
            if (mask == null)
                throw new ArgumentNullException("mask");
            return Open(img, mask, new Point2D(mask.Width / 2, mask.Height / 2));
        }

        public static Image Open(Image img, Image mask, Point2D maskOffset)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);
            if (mask == null)
                throw new ArgumentNullException("mask");
            if (mask.IsDisposed)
                throw new ObjectDisposedException(mask.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.OpeningImage(img.Handle, 0, mask.Width, mask.Height, maskOffset.X, maskOffset.Y, mask.Handle, out res));
        }

        /// <summary>
        /// Closing is likewise one native call with the centred default offset.
        /// </summary>
        public static Image Close(Image img, MorphologyMask maskType, Size2D maskSize)
        {
            return Close(img, maskType, maskSize, new Point2D(maskSize.Width / 2, maskSize.Height / 2));
        }

        public static Image Close(Image img, MorphologyMask maskType, Size2D maskSize, Point2D maskOffset)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.ClosingImage(img.Handle, (int)maskType, maskSize.Width, maskSize.Height, maskOffset.X, maskOffset.Y, IntPtr.Zero, out res));
        }

        public static Image Close(Image img, Image mask)
        {
            if (mask == null)
                throw new ArgumentNullException("mask");
            return Close(img, mask, new Point2D(mask.Width / 2, mask.Height / 2));
        }

        public static Image Close(Image img, Image mask, Point2D maskOffset)
        {
            if (img == null)
                throw new ArgumentNullException("img");
            if (img.IsDisposed)
                throw new ObjectDisposedException(img.GetType().Name);
            if (mask == null)
                throw new ArgumentNullException("mask");
            if (mask.IsDisposed)
                throw new ObjectDisposedException(mask.GetType().Name);

            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.ClosingImage(img.Handle, 0, mask.Width, mask.Height, maskOffset.X, maskOffset.Y, mask.Handle, out res));
        }

        /// <summary>
        /// Works on one plane of the parent image: the parent's handle and the plane index go to
        /// the native call together, and the FixedFilterSize and DistanceNorm values cross as their
        /// int codes; the result Image is built from the parent.
        /// </summary>
        public static Image DistanceTransform(ImagePlane plane, FixedFilterSize maskSize, DistanceNorm norm)
        {
            if (plane.Parent.IsDisposed)
                throw new ObjectDisposedException(plane.Parent.GetType().Name);

            return Processing.StandardProcessingImg(plane.Parent, (out IntPtr res) =>
                FoundationLib.DistanceTransformation(plane.Parent.Handle, plane.Plane, (int)maskSize, (int)norm, out res));
        }
    }
}
