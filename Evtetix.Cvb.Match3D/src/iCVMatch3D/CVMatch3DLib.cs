/*
 * Declares P/Invoke bindings into the native CVMatch3D library that align two point clouds and
 * measure their RMS distance.
 */
using System;
using System.Runtime.InteropServices;
using Evtetix.Cvb.Match3D.Align;
using Evtetix.Cvb;
namespace iCVMatch3D
{
    internal static class CVMatch3DLib
    {
        /// <summary>
        /// Both imports below resolve this library name at runtime.
        /// </summary>
        public const string CVMATCH3DLIB = "CVMatch3D";
        #region global functions in run time library
        /// <summary>
        /// Parameters go by reference; the fitted transformation, final RMS distance and iteration
        /// count come back through out arguments.
        /// </summary>
        [DllImport(CVMATCH3DLIB, EntryPoint = "CVM3DMatchDownsampledPointClouds")]
        public static extern int MatchDownsampledPointClouds(System.IntPtr pointCloudModel, long maxModelPoints, System.IntPtr pointCloudScene, long maxScenePoints,
            ref MatchParameters parameters,
            out double finalRmsDistance, out int numIterationsNeeded, out AffineMatrix3D transformation);
        [DllImport(CVMATCH3DLIB, EntryPoint = "CVM3DRmsDistanceOfPointClouds")]
        public static extern int RmsDistanceOfPointClouds(System.IntPtr pointCloudModel, System.IntPtr pointCloudScene, out double rmsDistance);
        #endregion
    }
}
