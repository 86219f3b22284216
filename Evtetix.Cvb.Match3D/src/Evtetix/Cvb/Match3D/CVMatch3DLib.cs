/*
 * Declares the native CVMatch3D entry points that Align calls with the Handle of each point cloud.
 * Both return an int code and deliver their results through out parameters. Align wraps each call
 * in Processing.StandardProcessing.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.Match3D
{
    // ReSharper disable once InconsistentNaming
    internal static class CVMatch3DLib
    {
        /// <summary>
        /// Both DllImport attributes use this module name, so changing it redirects every call to a
        /// different native library.
        /// </summary>
        public const string CVMATCH3DLIB = "CVMatch3D";
        //--------------------------------------------------------------------------
        // 3.3.33 - CVM3DMatchPointCloudsAdvanced
        //--------------------------------------------------------------------------
        [DllImport(CVMATCH3DLIB, EntryPoint="CVM3DMatchPointCloudsAdvanced")]
        public static extern int MatchPointCloudsAdvanced(IntPtr pointCloudScene, // nullptr not allowed
            long maxScenePoints,
            IntPtr pointCloudModel, // nullptr not allowed
            long maxModelPoints,
            ref Align.MatchParameters parameters, out double finalNorm, out int numIterationsNeeded,
            out AffineMatrix3D transformation);

        //--------------------------------------------------------------------------
        // 3.3.34 - CVM3DRmsDistanceOfPointClouds
        //--------------------------------------------------------------------------
        [DllImport(CVMATCH3DLIB, EntryPoint="CVM3DRmsDistanceOfPointClouds")]
        public static extern int RmsDistanceOfPointClouds(IntPtr pointCloudScene, // nullptr not allowed
            IntPtr pointCloudModel, // nullptr not allowed
            out double rmsDistance);
    }
}
