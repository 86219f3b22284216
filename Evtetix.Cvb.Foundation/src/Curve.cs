using System;
using System.Linq;
using Evtetix.Cvb.Geometry2D;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// The results of the 2d Alignment.
    /// </summary>
    public struct Alignment2DResult
    {
        /// <summary>
        /// A Matrix2D used in the alignment.
        /// </summary>
        public Matrix2D Rotation { get; set; }

        /// <summary>
        /// A Point2D translation used in the alignment.
        /// </summary>
        public Point2Dd Translation { get; set; }

        /// <summary>
        /// The mean distance between clouds.
        /// </summary>
        public double MeanDistance { get; set; }

        /// <summary>
        /// Number of ICP iterations considered in the registration.
        /// </summary>
        public int NumIterations { get; set; }
    }

    /// <summary>
    /// This a class for functions that operate on curves, handled as an array of Points2Dd.
    /// </summary>
    public static class Curve
    {
        /// <summary>
        /// Calculates the intersection point of one or more curves with a line, and returns an array of intersection points.
        /// </summary>
        /// <param name="curve">An array of Point2Ds that make up the curve, sorted by X. Duplicate points are removed.</param>
        /// <param name="line">The line to be intersected.</param>
        /// <returns>Returns an array of intersection points.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="curve"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException">Curve does not contain points.</exception>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        public static unsafe Point2Dd[] IntersectWithLine(Point2Dd[] curve, Line line)
        {
            if (curve == null)
            {
                throw new ArgumentNullException(nameof(curve));
            }

            if (curve.Length == 0)
            {
                throw new ArgumentException("Curve does not contain points", nameof(curve));
            }

            // First guess of the buffer size: one intersection per segment, e.g. 5 points allow 4.
            // A one-point curve gives a zero-length buffer.
            var intersections = new Point2Dd[curve.Length - 1];

            fixed (Point2Dd* curvePtr = curve, intersectionsPtr = intersections)
            {
                // -1 marks that native code never set the count, which tells a failed call apart
                // from a result with zero intersections.
                int numIntersections = -1;

                var r = FoundationLib.IntersectCurve2DWithLine((IntPtr)curvePtr, curve.Length, line.Normal, line.Distance, intersections.Length, (IntPtr)intersectionsPtr, out numIntersections);
                // if there are too many intersections, retry
                if (r == ErrorCodes.InvalidDimension)
                {
                    // The error result came back without a count, so there is nothing to retry
                    // with.
                    if (numIntersections == -1)
                    {
                        SystemInfo.ThrowLastError();
                    }
                    // no intersections
                    else if (numIntersections == 0)
                    {
                        return new Point2Dd[0];
                    }

                    // The native code reported how many intersections exist, so the buffer is
                    // sized to fit exactly for the second call.
                    intersections = new Point2Dd[numIntersections];

                    // The new array must be pinned separately; the outer fixed still pins the old
                    // buffer.
                    fixed (Point2Dd* retryIntersectionsPtr = intersections)
                    {
                        r = FoundationLib.IntersectCurve2DWithLine((IntPtr)curvePtr, curve.Length, line.Normal,
                                line.Distance, numIntersections, (IntPtr)retryIntersectionsPtr, out numIntersections);
                    }
                    if (r < 0)
                    {
                        SystemInfo.ThrowLastError();
                    }

                    // The array is already the exact size, so no trimming is needed.
                    return intersections;
                }
                else if (r < 0)
                {
                    SystemInfo.ThrowLastError();
                }
                // no intersections
                else if (numIntersections == 0)
                {
                    return new Point2Dd[0];
                }

                // The buffer can be larger than the number of results, so only the filled prefix
                // is returned.
                return intersections.Take(numIntersections).ToArray();
            }
        }

        /// <summary>
        /// Calculates the best 2d alignment between two curves.
        /// The alignment is the process of translating and rotating a curve with respect to another curve.
        /// Outlier like noise will be filtered. The measure of alignment is given by the the distance between the two curves.
        /// The distance function is the average of the minimal pair wise Euclidean distance.
        /// </summary>
        /// <param name="curve">The curve that should be aligned (target).</param>
        /// <param name="curveToBeAligned">The curve that is used for alignment (source).</param>
        /// <param name="config">The alignment configuration to be used.</param>
        /// <returns>An <see cref="Alignment2DResult"/> consisting of the rotation, the translation, the mean distance and the number of iterations.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="curve"/> or <paramref name="curveToBeAligned"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="curve"/> or <paramref name="curveToBeAligned"/> does not contain points.</exception>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        public static unsafe Alignment2DResult Align(Point2Dd[] curve, Point2Dd[] curveToBeAligned, AlignmentSettings config)
        {
            if (curve == null)
            {
                throw new ArgumentNullException(nameof(curve));
            }

            if (curve.Length == 0)
            {
                throw new ArgumentException("Curve does not contain points", nameof(curve));
            }

            if (curveToBeAligned == null)
            {
                throw new ArgumentNullException(nameof(curveToBeAligned));
            }

            if (curveToBeAligned.Length == 0)
            {
                throw new ArgumentException("Curve to be aligned does not contain points", nameof(curveToBeAligned));
            }

            Alignment2DResult result;

            // Both arrays stay pinned for the whole native call; the result struct is filled
            // through the out parameter.
            fixed (Point2Dd* curvePtr = curve, curveToBeAlignedPtr = curveToBeAligned)
            {
                var r = FoundationLib.AlignCurves2D((IntPtr)curvePtr, curve.Length, (IntPtr)curveToBeAlignedPtr,
                    curveToBeAligned.Length, config.ToAlignmentConfiguration(), out result);
                if (r < 0)
                {
                    // Only negative results are errors; on success the native result is returned
                    // unchanged.
                    SystemInfo.ThrowLastError();
                }
            }

            return result;
        }

        /// <summary>
        /// Merges two curves. The two given curves must represent 2D line profiles of two "half" 3D profiles. The whole 3D profile is
        /// composed of both 2D profiles. So, both source profiles represent a segment of the 3D profile. The segments are also recognized as
        /// curve fragments. In addition to perhaps a small overlap of both fragments that can arise mechanically,
        /// the curves may also intersect each other, which usually means that there is an error in the determination of the 3D profile from
        /// which the 2D profiles were originally derived.
        /// The method attempts to achieve the merging without these errors.
        /// </summary>
        /// <param name="curve1">An array of sorted points of the first curve.</param>
        /// <param name="curve2">An array of sorted points of the second curve.</param>
        /// <param name="startSelection">The start point selection of the fragments.</param>
        /// <returns>The merged curve or null.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="curve1"/> or <paramref name="curve2"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="curve1"/> or <paramref name="curve2"/> does not contain points.</exception>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        public static unsafe Point2Dd[] Merge(Point2Dd[] curve1, Point2Dd[] curve2, StartSelection startSelection)
        {
            if (curve1 == null)
            {
                throw new ArgumentNullException(nameof(curve1));
            }

            if (curve1.Length == 0)
            {
                throw new ArgumentException("Curve does not contain points", nameof(curve1));
            }

            if (curve2 == null)
            {
                throw new ArgumentNullException(nameof(curve2));
            }

            if (curve2.Length == 0)
            {
                throw new ArgumentException("Curve does not contain points", nameof(curve2));
            }

            // Worst case: the merge keeps every point of both curves, e.g. 10 + 8 gives room for
            // 18.
            Point2Dd[] merged = new Point2Dd[curve1.Length + curve2.Length];

            fixed (Point2Dd* curve1Ptr = curve1, curve2Ptr = curve2, mergedPtr = merged)
            {
                int numPointsMerged;

                // StartSelection is reduced to a bool: true only for Best, and every other value
                // behaves the same.
                var r = FoundationLib.Merge2Curves((IntPtr)curve1Ptr, curve1.Length, (IntPtr)curve2Ptr, curve2.Length, startSelection == StartSelection.Best,
                                                   curve1.Length + curve2.Length, (IntPtr)mergedPtr, out numPointsMerged);
                if (r < 0)
                {
                    SystemInfo.ThrowLastError();
                }

                // Shrinks the array to the number of points actually merged, so the caller never
                // sees the unused tail.
                if (merged.Length != numPointsMerged)
                {
                    Array.Resize(ref merged, numPointsMerged);
                }
            }

            return merged;
        }
    }
}
