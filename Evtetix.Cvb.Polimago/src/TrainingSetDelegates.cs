using System;
using System.Runtime.InteropServices;
using Evtetix.Cvb;

namespace Evtetix.Cvb
{
    // callback for TMTrainingSetFactory.CreateOnCallbackTraining()
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal delegate void GetLearningDataExampleClassLabel(
            // returns:	Pointer to zero-terminated character sequence with label
            // in:
            /*const void**/IntPtr pPrivate,

            /*int*/int ImageIndex,

            /*int*/int ExampleIndex,

			// out
            /*const char**/IntPtr szLabel,
			
			// in/out
            ref /*int*/IntPtr len
            );

    /// <summary>
    /// Native code calls this per example; a return value of 0 means success and -1 an error.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal delegate int GetLearningDataExampleGeometry(
            // returns:	0 for success; -1 if an error is detected...
            // in:
            /*const void**/IntPtr pPrivate,

            /*int*/int ImageIndex,

            /*int*/int ExampleIndex,

            // out
            /*TGeometrySpecInternal**/out TGeometrySpecInternal Specification
            );

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal delegate int GetLearningDataExamplePosition(
            // returns:	0 for success; -1 if an error is detected...
            // in
            /*const void**/IntPtr pPrivate,

            /*int*/int ImageIndex,

            /*int*/int ExampleIndex,

            // out
            /*Double**/out double X,

            /*Double**/out double Y
            );

    /// <summary>
    /// The caller owns the vector buffer; the callback writes into it and does not allocate.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal delegate void GetLearningDataExampleVector(
            // returns:	Does not fail. Returns vector where Vector[0] = 1.0 if no class info exists...
            // in
            /*const void**/IntPtr pPrivate,

			/*int*/int ImageIndex,

            /*int*/int ExampleIndex,

			// out
			/*Double**/IntPtr vector
            );

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal delegate void GetLearningDataFeatureWindow(
            // returns:	Does not fail. Feature window is zero'd if no feature window info exists...
            // in
            /*const void**/IntPtr pPrivate,

            // out
			/*int*/out int FWL,

			/*int*/out int FWT,

			/*int*/out int FWR,

			/*int*/out int FWB
            );

    /// <summary>
    /// A nonzero handle means success; zero signals failure to the native caller.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal delegate IntPtr GetLearningDataImage(
            // returns:	Handle to sample image; nonzero on success...
            // in
            /*const void**/IntPtr pPrivate,

            /*int*/int ImageIndex
            );

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal delegate int GetLearningDataNumExamplesInImage(
            // returns:	0 for success; -1 if an error is detected...
            // in
            /*const void**/IntPtr pPrivate,

            /*int*/int ImgIndex
            );

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal delegate int GetLearningDataNumImagePlanes(IntPtr pPrivate);

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal delegate int GetLearningDataNumImages(IntPtr pPrivate);

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal delegate int GetLearningDataOutputDimension(IntPtr pPrivate);

}
