/*
 * Computes the L1, L2 and maximum (L-infinity) norms of the pixel values of one image plane, over
 * either the whole image or a given rectangle. The short overloads use the parent image's Bounds
 * as the area and forward. The full overloads check that the parent is not disposed, then let
 * Processing.StandardProcessing run the native call and return its double result.
 */
using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.Foundation
{
    public static class Norm
    {
        public static double L1(ImagePlane plane, ValueNormalization normalize)
        {
            return L1(plane, normalize, plane.Parent.Bounds);
        }

        public static double L1(ImagePlane plane, ValueNormalization normalize, Rect aoi)
        {
            if (plane.Parent.IsDisposed)
                throw new ObjectDisposedException(plane.Parent.GetType().Name);

            // The ValueNormalization choice is reduced to a bool: only
            // ValueNormalization.Normalized asks the native routine to normalise, and any other
            // value passes false.
            return Processing.StandardProcessing(plane.Parent, (out double x) =>
                FoundationLib.ImageNormL1(plane.Parent.Handle, plane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, normalize == ValueNormalization.Normalized, out x));
        }

        public static double L2(ImagePlane plane, ValueNormalization normalize)
        {
            return L2(plane, normalize, plane.Parent.Bounds);
        }

        public static double L2(ImagePlane plane, ValueNormalization normalize, Rect aoi)
        {
            if (plane.Parent.IsDisposed)
                throw new ObjectDisposedException(plane.Parent.GetType().Name);

            return Processing.StandardProcessing(plane.Parent, (out double x) =>
               FoundationLib.ImageNormL2(plane.Parent.Handle, plane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, normalize == ValueNormalization.Normalized, out x));
        }

        public static double LInf(ImagePlane plane, ValueNormalization normalize)
        {
            return LInf(plane, normalize, plane.Parent.Bounds);
        }

        public static double LInf(ImagePlane plane, ValueNormalization normalize, Rect aoi)
        {
            if (plane.Parent.IsDisposed)
                throw new ObjectDisposedException(plane.Parent.GetType().Name);

            return Processing.StandardProcessing(plane.Parent, (out double x) =>
                FoundationLib.ImageNormLInf(plane.Parent.Handle, plane.Plane, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, normalize == ValueNormalization.Normalized, out x));
        }
    }
}
