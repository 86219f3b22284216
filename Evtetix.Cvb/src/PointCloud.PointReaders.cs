/*
 * Six static readers return point i of a native point array by treating pPoints as a pointer to
 * the matching point struct and indexing it. pPoints must point to structs of exactly that type,
 * and i must be below the number of points in the array.
 */
using System;

namespace Evtetix.Cvb {
    public abstract partial class PointCloud {
        // Readers for the native point arrays: point i of the array starting at pPoints.

        private static unsafe Point3Dd GetAsP3D(IntPtr pPoints, ulong i) {
            return ((Point3Dd*)pPoints)[i];
        }

        private static unsafe Point3Df GetAsP3F(IntPtr pPoints, ulong i) {
            return ((Point3Df*)pPoints)[i];
        }

        private static unsafe Point3Dcd GetAsP3cd(IntPtr pPoints, ulong i) {
            return ((Point3Dcd*)pPoints)[i];
        }

        private static unsafe Point3Dcf GetAsP3cf(IntPtr pPoints, ulong i) {
            return ((Point3Dcf*)pPoints)[i];
        }

        /// <summary>
        /// Point3Dhd holds four doubles, so point 2 is the 32 bytes that start 64 bytes after
        /// pPoints.
        /// </summary>
        private static unsafe Point3Dhd GetAsP3HD(IntPtr pPoints, ulong i) {
            return ((Point3Dhd*)pPoints)[i];
        }

        private static unsafe Point3Dhf GetAsP3HF(IntPtr pPoints, ulong i) {
            return ((Point3Dhf*)pPoints)[i];
        }
    }
}
