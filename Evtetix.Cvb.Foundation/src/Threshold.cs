/*
 * Produces thresholded images in several ways: against constant per-plane values, against a second
 * image, against a local window (dynamic), with a transparent variant that substitutes values, or
 * with a range test on one plane. Most methods return a new Image that
 * Processing.StandardProcessingImg builds from the native result handle. The range variant writes
 * into a caller-supplied destination instead, and RangeThreshold builds on it by allocating that
 * destination itself.
 */
using Evtetix.Cvb.Collections.Generic;
using Evtetix.Cvb.Foundation.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.Foundation
{
    public static class Threshold
    {
        public static Image Static(Image img, double[] values, StaticThresholding comparison)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            // One threshold per plane is required and extra entries are allowed, but a three-plane
            // image with two values throws here before the native call.
            if (values.Length < img.Planes.Count)
                throw new ArgumentException(string.Format(Messages.InsufficientData, "static thresholding"), "values");
            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.CreateConstantThresholdImage(img.Handle, values, (int)comparison, out res));
        }

        /// <summary>
        /// The thresholds image supplies the comparison values and must still be live when its
        /// handle is read.
        /// </summary>
        public static Image Static(Image img, Image thresholds, StaticThresholding comparison)
        {
            if (thresholds == null)
                throw new ArgumentNullException("thresholds");
            if (thresholds.IsDisposed)
                throw new ObjectDisposedException(thresholds.GetType().Name);
            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.CreateImageThresholdImage(img.Handle, thresholds.Handle, (int)comparison, out res));
        }

        public static Image Dynamic(Image img, int windowSize, int threshold)
        {
            // Without an explicit norm, the native call receives 0 as the norm code.
            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.CreateDynamicThresholdImageEx(img.Handle, 0, windowSize, threshold, out res));
        }

        public static Image Dynamic(Image img, int windowSize, int threshold, DynamicThresholdNorm norm)
        {
            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.CreateDynamicThresholdImageEx(img.Handle, (int)norm, windowSize, threshold, out res));
        }

        public static Image StaticTransparent(Image img, StaticThresholding comparison, double[] thresholds)
        {
            // Passes the same array twice, so each plane's threshold also serves as its
            // replacement value.
            return StaticTransparent(img, comparison, thresholds, thresholds);
        }

        public static Image StaticTransparent(Image img, StaticThresholding comparison, double[] thresholds, double[] values)
        {
            if (thresholds == null)
                throw new ArgumentNullException("thresholds");
            if (values == null)
                throw new ArgumentNullException("values");
            if (thresholds.Length < img.Planes.Count)
                throw new ArgumentException(string.Format(Messages.InsufficientData, "transparent thresholding"), "thresholds");
            if (values.Length < img.Planes.Count)
                throw new ArgumentException(string.Format(Messages.InsufficientData, "transparent thresholding"), "values");

            return Processing.StandardProcessingImg(img, (out IntPtr res) =>
                FoundationLib.CreateTransparentThresholdImage(img.Handle, thresholds, values, (int)comparison, out res));
        }

        public static void RangeThresholdToDst(ImagePlane plane, ValueRange<int> range, Image dst, Rect aoi)
        {
            // The integer rectangle is copied into a RectD because the native call takes the area
            // by ref in that form.
            var tmpAoi = new RectD(aoi.Left, aoi.Top, aoi.Right, aoi.Bottom);
            Processing.StandardProcessing(() =>
                FoundationLib.FBlobBinariseImage(plane.Parent.Handle, ref tmpAoi, plane.Plane, range.Min, range.Max, dst.Handle));
            // The native call writes dst's pixels directly, so the change event is raised
            // afterwards to let listeners see the new content.
            dst.RaisePixelContentChanged();
        }

        public static void RangeThresholdToDst(ImagePlane plane, ValueRange<int> range, Image dst)
        {
            RangeThresholdToDst(plane, range, dst, plane.Parent.Bounds);
        }

        public static Image RangeThreshold(ImagePlane plane, ValueRange<int> range, Rect aoi)
        {
            Image result = null;
            try
            {
                // The result is sized to the area rather than to the source image; if thresholding
                // fails, the catch disposes the partly made image and rethrows the original
                // exception.
                result = new Image(aoi.Size);
                RangeThresholdToDst(plane, range, result, aoi);
                return result;
            }
            catch
            {
                result?.Dispose();
                throw;
            }
        }

        public static Image RangeThreshold(ImagePlane plane, ValueRange<int> range)
        {
            Image result = null;
            try
            {
                result = new Image(plane.Parent.Size);
                RangeThresholdToDst(plane, range, result);
                return result;
            }
            catch
            {
                result?.Dispose();
                throw;
            }
        }
    }
}
