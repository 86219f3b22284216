using System;
using Evtetix.Cvb.Collections.Generic;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Segments colored dense point clouds based on segmentation methods provided by <see cref="SegmentationMethod"/>.
    /// </summary>
    /// <seealso cref="DensePointCloudSegmentor"/>
    public class AQS12DensePointCloudSegmentor : DensePointCloudSegmentor
    {
        /// <summary>
        /// Generates a new instance of <see cref="AQS12DensePointCloudSegmentor"/>.
        /// </summary>
        /// <param name="segmentationMethod">The segmentation method to be used. Currently only one implemented.</param>
        public AQS12DensePointCloudSegmentor(SegmentationMethod segmentationMethod)
            : this(CreateHandle(segmentationMethod))
        {
        }

        /// <summary>
        /// Wraps a handle that already exists; the public constructor goes through this after
        /// creating the native segmentor.
        /// </summary>
        internal AQS12DensePointCloudSegmentor(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Static so the handle can be created before the base constructor runs, inside the
        /// constructor chaining.
        /// </summary>
        private static IntPtr CreateHandle(SegmentationMethod segmentationMethod)
        {
            IntPtr handle;
            // The enum goes across as an int, so its numeric values must match what the native
            // library expects.
            int r = CVMetricLib.AQS12CreateSegmentorForDensePointCloud((int)segmentationMethod, out handle);
            if (r < 0)
            {
                throw CvbException.FromCvbResult(r, "Error creating dense point cloud segmentor");
            }

            return handle;
        }

        /// <summary>
        /// Determines a label image to a given dense point cloud based on the segmentation method provided by the <see cref="DensePointCloudSegmentor"/>.
        /// The label image has the same size as the dense point cloud but is of monochrome 8 bit image type.
        /// The label image is required as an input for the function <see cref="CvbMapping.ExtractProjectedPointsFromPiece"/>.
        /// </summary>
        /// <param name="cloud">The dense point cloud that should be segmented.</param>
        /// <returns>The result label image.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="cloud"/> is <c>null</c>.</exception>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        public override Image FaceSegmentationFromPiece(DensePointCloud cloud)
        {
            if (cloud == null)
            {
                throw new ArgumentNullException(nameof(cloud));
            }

            // The AOI starts at Left = Top = 0 by default and covers the whole lattice.
            Size2D size = cloud.LatticeSize;

            // Delegates to the AOI overload, so the null check and error handling live in one
            // place.
            return FaceSegmentationFromPiece(cloud, new Rect() {Width = size.Width, Height = size.Height});
        }

        /// <summary>
        /// Determines a label image to a given dense point cloud based on the segmentation method provided by the <see cref="DensePointCloudSegmentor"/>.
        /// The label image has the same size as the dense point cloud but is of monochrome 8 bit image type.
        /// The label image is required as an input for the function <see cref="CvbMapping.ExtractProjectedPointsFromPiece"/>.
        /// </summary>
        /// <param name="cloud">The dense point cloud that should be segmented.</param>
        /// <param name="aoi">AOI on the cloud to be segmented.</param>
        /// <returns>The result label image.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="cloud"/> is <c>null</c>.</exception>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        public override Image FaceSegmentationFromPiece(DensePointCloud cloud, Rect aoi)
        {
            if (cloud == null)
            {
                throw new ArgumentNullException(nameof(cloud));
            }

            IntPtr handle;

            // The AOI is passed as its edges; the segmentor's own Handle selects the method chosen
            // at construction.
            var result = CVMetricLib.AQS12CreateFaceSegmentationImageFromDensePointCloudRect(cloud.Handle, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, Handle, out handle);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, "Error getting label image");
            }

            // The label image is only created when the native call succeeded.
            return Image.FromHandle(handle);
        }

        /// <summary>
        /// Mapps color information of a colored dense point cloud to a 3D profile cloud.
        /// </summary>
        /// <param name="cloud">The colored dense point cloud.</param>
        /// <returns>The resulting profile cloud with color information.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="cloud"/> is <c>null</c>.</exception>
        /// <exception cref="CvbException">Thrown in case of any errors.</exception>
        public override Point3Dd[] ExtractProjectedPointsFromPiece(DensePointCloud cloud)
        {
            if (cloud == null)
            {
                throw new ArgumentNullException(nameof(cloud));
            }

            Size2D size = cloud.LatticeSize;

            // Uses the base class's AOI overload over the whole lattice.
            return ExtractProjectedPointsFromPiece(cloud, new Rect() {Width = size.Width, Height = size.Height});
        }

        /// <summary>
        /// Extracts the projected points of the piece faces within the given AOI.
        /// </summary>
        /// <param name="cloud">The colored dense point cloud.</param>
        /// <param name="aoi">AOI on the cloud.</param>
        /// <returns>One projected point per face of the piece.</returns>
        public override unsafe Point3Dd[] ExtractProjectedPointsFromPiece(DensePointCloud cloud, Rect aoi)
        {
            if (cloud == null)
            {
                throw new ArgumentNullException(nameof(cloud));
            }

            var points = new Point3Dd[12];
            fixed (Point3Dd* pointsPtr = points)
            {
                var result = CVMetricLib.AQS12ExtractProjectedPointsFromDensePointCloudRect(cloud.Handle, aoi.Left, aoi.Top, aoi.Right, aoi.Bottom, Handle, (IntPtr)pointsPtr);
                if (result < 0)
                {
                    throw CvbException.FromCvbResult(result, "Error extracting projected points");
                }
            }

            return points;
        }
    }
}
