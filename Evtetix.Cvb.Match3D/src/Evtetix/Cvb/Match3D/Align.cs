using System;
using Evtetix.Cvb.Runtime.InteropServices;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.Match3D
{
    /// <summary>
    /// This class exposes functions for registration and matching of 3D point
    /// clouds. These functions can be used to calculate rigid transformations
    /// between two 3D point clouds.
    /// </summary>
    public static class Align
    {
        /// <summary>
        /// This function registers two 3D point clouds and returns a rigid 
        /// affine transformation. Matching is performed by iteratively using the
        /// classical ICP algorithm.
        /// </summary>
        /// <remarks> <note> This function needs a reference to the components 
        /// <c>Evtetix.Cvb</c> and  <c>Evtetix.Cvb.Match3D</c>. </note> </remarks>
        /// <param name="scene">The less accurate point cloud to be aligned.</param>
        /// <param name="model">The point cloud used as a reference to the
        ///   search.</param>
        /// <param name="pars">
        /// Allows effective control over the number of points which are used 
        /// for matching. In general, all potential matching points would be those
        /// of the input point clouds. Depending on the resolution of the point 
        /// clouds, this may result in substantial computational costs. 
        /// The matching points can now be limited to a well-defined number of 
        /// matching points. These matching points are then taken either by 
        /// uniform subsampling of the original points or repeated random 
        /// selection from the original reference point cloud.
        /// For the more accurate model point cloud, there are two different points
        /// (MaxModelPoints) for consensus ICP and classic ICP for sub-sampling
        /// the model point cloud. In the latter case, for each iteration a different
        /// random selection of points from the model point cloud.
        /// The maximum number of points in the scene cloud used for matching can 
        /// be similarly set for both methods (MaxScenePoints). 
        /// Note that, for classic ICP the model and scene point clouds are
        /// sub-sampled independently, whereas for consensus ICP they are
        /// sub-sampled uniformly for the input point clouds - resulting in a application step
        /// by a factor with constrained subsampling steps for scene and model points.
        /// This may yield potentially slightly different sub-sampled point clouds
        /// with, especially for small values of MaxModelPoints (&lt;100), a larger number of
        /// unreliable solutions.
        /// Note that both methods use a search region corresponding to the inverted 
        /// translation, scale, and rotation matrices. This means that the search 
        /// gets faster as this region is reduced, however, matching limit sets
        /// a hard limit for the precision that can be achieved with these matrices.
        /// A clever strategy is to start with a raw search run using a relatively 
        /// large subsampling, gaining some new clarity about the transformation 
        /// matrix, and paying more attention to precision in subsequent runs.
        /// This way any nearest-neighbour search can yield more precise results.
        /// 
        /// <note>If <see cref="AlignmentParameters.MaxModelPoints"/> or
        /// <see cref="AlignmentParameters.MaxScenePoints"/>
        /// are non-zero, the point clouds are randomly sub-sampled using their corresponding
        /// limitations. They are applied on the point set of the related point cloud 
        /// and are usually non-zero values greater than three. They act as a 
        /// hard limit. Scene and model point clouds in this case would comprise
        /// the according quantity or fewer points. If set to zero, the original
        /// points are taken.</note></param>
        /// <returns>The transformation, the final root mean square distance,
        /// the number of iterations and whether the result is unreliable.</returns>
        public static AlignmentResult IcpMatch(PointCloud scene, PointCloud model, 
            AlignmentParameters pars)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            if (scene == null)
                throw new ArgumentNullException("scene");
            if (model.IsDisposed)
                throw new ObjectDisposedException("model");
            if (scene.IsDisposed)
                throw new ObjectDisposedException("scene");
            // A non-zero limit must leave at least four points per cloud; zero disables the limit,
            // so only 1 to 3 are rejected.
            if (pars.MaxModelPoints > 0 && pars.MaxModelPoints < 4)
                throw new ArgumentOutOfRangeException("MaxModelPoints must be >= 4 or == 0");
            if (pars.MaxScenePoints > 0 && pars.MaxScenePoints < 4)
                throw new ArgumentOutOfRangeException("MaxScenePoints must be >= 4 or == 0");

            // The native side reads this struct by sequential layout, so field order and types
            // must match MatchParameters exactly.
            var par = new MatchParameters
            {
                Major = 0,
                Minor = 1,
                MaxIterations = pars.MaxIterations,
                Tolerance = pars.Tolerance,
                MinImprovement = pars.MinImprovement,
                CorrespondenceThreshold = pars.CorrespondenceThreshold,
                ConvergenceRadius = pars.ConvergenceRadius,
                Prealign = pars.Prealign,
                CorrespondenceMethod = pars.CorrespondenceMethod
            };
            // These locals are written by the lambda through out parameters and read after
            // StandardProcessing returns.
            double finalRmsDistance = 0;
            int numIterations = 0;
            bool unreliable = false;
            var matrix = Processing.StandardProcessing<AffineMatrix3D>(
                (out AffineMatrix3D x) =>
                {
                    // The native return value does double duty: it is returned to
                    // StandardProcessing and also decides the unreliable flag.
                    var result = CVMatch3DLib.MatchPointCloudsAdvanced(scene.Handle,
                        pars.MaxScenePoints, model.Handle, pars.MaxModelPoints,
                        ref par, out finalRmsDistance, out numIterations, out x);
                    // Any positive return counts as unreliable, so the flag is computed before
                    // StandardProcessing interprets the value.
                    unreliable = result > 0;
                    return result;
                });

            // The result reports the final mean distance and the iteration count from the same
            // native call as the matrix.
            return new AlignmentResult(matrix, finalRmsDistance, numIterations, unreliable);
        }
        /// <summary>
        /// This function determines an estimate of the root mean square distance
        /// between 3D point clouds. It will typically be called as a next step
        /// after the point cloud has been aligned using the <see cref="Align.IcpMatch"/>.
        /// </summary>
        /// <remarks> <note> This function needs a reference to the components 
        /// <c>Evtetix.Cvb</c> and  <c>Evtetix.Cvb.Match3D</c>. </note></remarks>
        /// <param name="scene">The less accurate point cloud to be aligned.</param>
        /// <param name="model">The point cloud used as a reference to the
        ///   search.</param>
        public static double RootMeanSquareDistance(PointCloud scene, PointCloud model)
        {
            // Argument checks run before any handle is read, so a null or disposed cloud never
            // reaches native code.
            if (model == null)
                throw new ArgumentNullException("model");
            if (scene == null)
                throw new ArgumentNullException("scene");
            if (model.IsDisposed)
                throw new ObjectDisposedException("model");
            if (scene.IsDisposed)
                throw new ObjectDisposedException("scene");
            // The scene is not transformed here; align it first with IcpMatch so the distance
            // reflects the fitted pose.
            return Processing.StandardProcessing<double>(
                (out double x) => CVMatch3DLib.RmsDistanceOfPointClouds(scene.Handle,
                    model.Handle, out x));
        }

        /// <summary>
        /// Pack = 4 sets the alignment of the long and double fields; changing it shifts every
        /// offset the native side reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct MatchParameters
        {
            /// <summary>
            /// Major and Minor are 64-bit here; resizing them would misplace all following fields.
            /// </summary>
            public long Major;
            public long Minor;
            public int MaxIterations;
            public double Tolerance;
            public double MinImprovement; // Convergence at small changes (default:1.0E-5)
            public double CorrespondenceThreshold;
            public double ConvergenceRadius; // be more precise if radius of convergence is diminished
            /// <summary>
            /// A bool field is marshalled by the default rules for bool in a struct.
            /// </summary>
            public bool Prealign; // prealign by normals
            /// <summary>
            /// Stored with the enum's underlying type, so the numeric values of CorrespondenceType
            /// must match the native library.
            /// </summary>
            public CorrespondenceType CorrespondenceMethod;
        };
    }
}
