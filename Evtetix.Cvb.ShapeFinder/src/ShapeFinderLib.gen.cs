/*
 * Declares the raw P/Invoke entry points into the native SF library. Every shape-finder instance,
 * image and pixel list crosses the boundary as an untyped IntPtr handle. A handle returned by one
 * call, such as a Create*, MergeSF or ConcatenateSF call, is passed as the sf argument of the
 * query, setting and search calls, and ReleaseSF and ShareSF act on that same handle. The class
 * holds no state of its own, and each method maps one-to-one onto a native export, so parameter
 * order, types and marshalling attributes must match the native signatures exactly. String calls
 * come in Ansi and Unicode ("W") pairs, and every bool return is marshalled as a single byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Contains all low level access methods for the Shape-Finder library.
    /// Shape-Finder functions which need nonlinear parameter checking,
    /// string handling or buffers for variable length lists and output
    /// strings are wrapped above this class in the file ShapeFinder.cs.
    /// </summary>
    /// <remarks>
    /// This class belongs to the low-level part of the Shape-Finder library and
    /// should not be used in application code.
    /// </remarks>
    internal static class ShapeFinderLib
    {
        /// <summary>
        /// Module name used by every DllImport here; the runtime resolves it with platform naming
        /// rules, so one bare name serves each operating system's library file.
        /// </summary>
        public const string SFLIB = "SF";


        // Low-level file access
        //======================

        [DllImport(SFLIB, CharSet = CharSet.Ansi, EntryPoint = "LoadSF")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool LoadSF(out IntPtr sf, string fileName);

        /// <summary>
        /// Unicode twin of LoadSF: the path is passed as UTF-16, whereas the Ansi version converts
        /// it to the system code page, where characters outside that page cannot be represented.
        /// </summary>
        [DllImport(SFLIB, CharSet = CharSet.Unicode, EntryPoint = "LoadSFW")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool LoadSFW(out IntPtr sf, string fileName);

        /// <summary>
        /// The I1 return attribute makes the marshaller read a one-byte bool; without it, the
        /// default four-byte BOOL would read three extra bytes of whatever the native side left in
        /// the return register.
        /// </summary>
        [DllImport(SFLIB, CharSet = CharSet.Ansi, EntryPoint = "StoreSF")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool StoreSF(IntPtr sf, string FileName);

        /// <summary>
        /// Same call as StoreSF, but the file name is marshalled as UTF-16 wide characters instead
        /// of Ansi.
        /// </summary>
        [DllImport(SFLIB, CharSet = CharSet.Unicode, EntryPoint = "StoreSFW")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool StoreSFW(IntPtr sf, string FileName);



        // Mem Management
        // ==============

        [DllImport(SFLIB, EntryPoint="ReleaseSF")]
        public static extern int ReleaseSF(ref IntPtr sf);

        /// <summary>
        /// Takes the handle by value, while ReleaseSF takes it by ref, so only ReleaseSF can write
        /// back to the caller's variable; both report an int rather than a bool.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="ShareSF")]
        public static extern int ShareSF(IntPtr sf);


        // ShapeFinder1 creation

        [DllImport(SFLIB, EntryPoint = "CreateSFFromImage")]
        public static extern IntPtr CreateSFFromImage(
            IntPtr image,
            int index,
            int mx,
            int my,
            int fwl,
            int fwt,
            int fwr,
            int fwb,
            int threshold,
            int gradientType);



        // Alignment and Duplication
        //==========================

        [DllImport(SFLIB, EntryPoint="CreateTransformedSF")]
        public static extern IntPtr CreateTransformedSF(IntPtr sf, Matrix2D m); 

        /// <summary>
        /// Result is a bare IntPtr, not a SafeHandle, so nothing releases it automatically when it
        /// goes out of scope.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="CreateRSymmetricSF")]
        public static extern IntPtr CreateRSymmetricSF(
            IntPtr sf,
            double alpha0,
            double alpha1,
            int numAccus,
            int numPerAccu);

        /// <summary>
        /// Single-handle input and output; the returned IntPtr is independent of how sf is later
        /// released only as far as the native side makes it so.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="CreateDuplicateSF")]
        public static extern IntPtr CreateDuplicateSF(IntPtr sf);

        /// <summary>
        /// dX and dY are integers, so only whole-pixel shifts can be expressed through this call.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="CreateTranslatedSF")]
        public static extern IntPtr CreateTranslatedSF(IntPtr sf, int dX, int dY); 

        /// <summary>
        /// Takes only the handle, with no extra parameters.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="CreateContrastReversedSF")]
        public static extern IntPtr CreateContrastReversedSF(IntPtr sf); 



        // Selections
        //===========

        [DllImport(SFLIB, EntryPoint="CreateSelectedSF")]
        public static extern IntPtr CreateSelectedSF(IntPtr sf, int number); 

        /// <summary>
        /// Builds a model from parameters alone, with no image or existing handle; gradientType
        /// uses the same int values as the GradientType enum, for example 1 for Sobel.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="CreateSFCircle")]
        public static extern IntPtr CreateSFCircle(double r, int threshold, int gradientType); 

        /// <summary>
        /// Like CreateSFCircle, takes no image; alpha is a double while length is an integer count.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="CreateSFSegment")]
        public static extern IntPtr CreateSFSegment(
            double alpha,
            int length,
            int threshold,
            int gradientType); 



        // Non Persistent Modification
        // ==================

        [DllImport(SFLIB, EntryPoint="DeleteSFFeatures")]
        public static extern IntPtr DeleteSFFeatures(
            IntPtr sf,
            int left,
            int top,
            int right,
            int bottom);



        // Merging and Concatenation
        // =========================

        [DllImport(SFLIB, EntryPoint="MergeSF")]
        public static extern IntPtr MergeSF(IntPtr sf1, IntPtr sf2); 


        /// <summary>
        /// Same signature as MergeSF: two handles in, one out, with neither input passed by ref.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="ConcatenateSF")]
        public static extern IntPtr ConcatenateSF(IntPtr sf1, IntPtr sf2); 



        // Searching
        // =========

        [DllImport(SFLIB, EntryPoint="SFSearch")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SFSearch(
            IntPtr sf, 
            IntPtr image,
            int index,
            int left,
            int top,
            int right,
            int bottom,
            int pitch,
            out int x,
            out int y,
            out int classIndex,
            out int featValue,
            out IntPtr outImage);



        // Misc
        // ====

        [DllImport(SFLIB, EntryPoint="GetSFImage")]
        public static extern IntPtr GetSFImage(int classID, IntPtr sf);

        /// <summary>
        /// Plain int return, so no bool marshalling attribute is needed here.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="GetSFThreshold")]
        public static extern int GetSFThreshold(IntPtr sf); 

        /// <summary>
        /// Setter counterpart of GetSFThreshold; success is reported as a one-byte bool.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="SetSFThreshold")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetSFThreshold(IntPtr sf, int threshold);
        
        /// <summary>
        /// Read side of the angular tolerance; pairs with SetSFAngularTolerance below.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="GetSFAngularTolerance")]
        public static extern int GetSFAngularTolerance(IntPtr sf); 

        /// <summary>
        /// Returns false through the one-byte bool when the native side rejects the value.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="SetSFAngularTolerance")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetSFAngularTolerance(IntPtr sf, int AngularTolerance); 

        /// <summary>
        /// Count query on an existing handle; returns an int directly.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="GetSFFeatureNumber")]
        public static extern int GetSFFeatureNumber(IntPtr sf); 

        /// <summary>
        /// Count query like GetSFFeatureNumber; the index range for GetSFImage's classID presumably
        /// follows from it, but only as far as the native side defines.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="GetSFClassNumber")]
        public static extern int GetSFClassNumber(IntPtr sf); 

        /// <summary>
        /// The four out values come back in the same order as the fwl, fwt, fwr and fwb arguments
        /// of CreateSFFromImage.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="GetSFFeatureWindow")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSFFeatureWindow(
            IntPtr sf,
            out int fwl,
            out int fwt,
            out int fwr,
            out int fwb);

        /// <summary>
        /// The int result can be cast to ShapeFinder.GradientType, whose values are 0 for Roberts
        /// and 1 for Sobel.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="GetSFGradienttype")]
        public static extern int GetSFGradienttype(IntPtr sf);

        /// <summary>
        /// The histogram array is pinned and passed as a pointer; SizeConst declares 256 entries,
        /// so callers should supply an array of at least that length.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="SFGradHistogram")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SFGradHistogram(
            IntPtr imageIn, 
            int index, 
            int left,
            int top,
            int right,
            int bottom,
            int filterType,
            [MarshalAs(UnmanagedType.LPArray, SizeConst=256)] int[] histogram);



        // ==============================
        // SF2 only Methods
        // ==============================

        [DllImport(SFLIB, EntryPoint="GetSF2Symmetries")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSF2Symmetries(IntPtr sf, out ShapeFinder2.SymmetryParameters symParams);

        /// <summary>
        /// The struct is passed by value and laid out as declared in
        /// ShapeFinder2.SearchAllParameters, so that layout must match the native definition field
        /// for field.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="SetSF2SearchAllPars")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetSF2SearchAllPars(IntPtr sf, ShapeFinder2.SearchAllParameters searchParams);

        /// <summary>
        /// Fills the same struct type that SetSF2SearchAllPars accepts, through an out parameter.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="GetSF2SearchAllPars")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSF2SearchAllPars(IntPtr sf, out ShapeFinder2.SearchAllParameters searchAllParams);



        // ShapeFinder2 Creation

        [DllImport(SFLIB, EntryPoint="CreateSF2")]
        public static extern IntPtr CreateSF2(
            IntPtr img, 
            int Index,
            int MX,
            int MY,
            double MAlpha,
            double MScale,
            int FWL,
            int FWT,
            int FWR,
            int FWB,
            int Threshold,
            int MinFeatureNumber, 
            ShapeFinder2.SymmetryParameters SParams,
            IntPtr DontCareList);


        /// <summary>
        /// Identical to CreateSF2 except for MaxCoarseScale, inserted before SParams; since
        /// arguments are positional, that order must match the native export.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="CreateSF2Ex")]
        public static extern IntPtr CreateSF2Ex(
            IntPtr img,
            int Index,
            int MX,
            int MY,
            double MAlpha,
            double MScale,
            int FWL,
            int FWT,
            int FWR,
            int FWB,
            int Threshold,
            int MinFeatureNumber,
            int MaxCoarseScale,
            ShapeFinder2.SymmetryParameters SParams,
            IntPtr DontCarePixelList);



        // Searching
        // ========

        // New binary format
        [DllImport (SFLIB, EntryPoint = "SF2Search")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SF2Search(
            IntPtr sf, // sf handle
            IntPtr img, // image handle
            int Index, // channel to search in
            int Left, // ROI to search in
            int Top,
            int Right,
            int Bottom,
            out IntPtr resultsPixelList);


        // Extended version of search returning more detailed search info
        [DllImport(SFLIB, EntryPoint = "SF2SearchEx")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SF2SearchEx(
            IntPtr sf,
            IntPtr img,
            int Index,
            int Left,
            int Top,
            int Right,
            int Bottom,
            ShapeFinder2.SymmetryParameters Limits,
            out IntPtr results);
            
            
        // CUDA
        // ====
        
        [DllImport(SFLIB, EntryPoint="SF2UseCuda")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SF2UseCuda(IntPtr sf, int status);
            


        // Buffersize for features used with search functions of Shapefinder2
        [DllImport (SFLIB, EntryPoint = "GetSF2Features")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSF2Features(
            IntPtr sf, 
            out IntPtr fineFeaturesPixelList,
            out IntPtr coarseFeaturesPixelList,
            out int coarseScale);

        // After teaching the feature the training window is filled with
        // values of the borders of the bounding box for the feature.

        [DllImport(SFLIB, EntryPoint="GetSF2TrainingWindow")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSF2TrainingWindow(
            IntPtr sf, 
            out int TWL, 
            out int TWT, 
            out int TWR, 
            out int TWB);


        // Extract edge image (DIB), which is used for searching
        [DllImport(SFLIB, EntryPoint="GetSF2EdgeImage")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetSF2EdgeImage(IntPtr img,
                                                  int Index, 
                                                  out IntPtr ImgOut);



        // ============================================
        // Shapefinder1 & 2 common functions (comments)
        // ============================================

        [DllImport(SFLIB, EntryPoint="SetSFComment", CharSet=CharSet.Ansi)]
        public static extern void SetSFComment(
            IntPtr sf,
            string FileName);

        /// <summary>
        /// Unicode variant of SetSFComment. It returns void, so a failed set cannot be detected
        /// through this call.
        /// </summary>
        [DllImport(SFLIB, EntryPoint = "SetSFCommentW", CharSet = CharSet.Unicode)]
        public static extern void SetSFCommentW(
            IntPtr sf,
            string FileName);

        /// <summary>
        /// Returns IntPtr rather than string so that the marshaller does not try to free native
        /// memory it did not allocate; the caller converts it, for example with
        /// Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport(SFLIB, EntryPoint="GetSFComment", CharSet=CharSet.Ansi)]
        public static extern IntPtr GetSFComment(IntPtr sf);

        /// <summary>
        /// Wide-character counterpart: read the pointer with Marshal.PtrToStringUni, not the Ansi
        /// converter.
        /// </summary>
        [DllImport(SFLIB, EntryPoint = "GetSFCommentW", CharSet=CharSet.Unicode)]
        public static extern IntPtr GetSFCommentW(IntPtr sf);


        // Lowpass-filter
        // ==============

        [DllImport(SFLIB, EntryPoint="PyramidFilter")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool PyramidFilter(
            IntPtr img,
            out IntPtr imgOut);


        // General functions
        // =================

        [DllImport(SFLIB, EntryPoint = "ConfigSFASteps")]
        public static extern void ConfigSFASteps(double Asteps);

        /// <summary>
        /// Takes no handle, so it configures library-wide state, unlike GetSF2RSteps, which reads a
        /// value from one handle.
        /// </summary>
        [DllImport(SFLIB, EntryPoint = "ConfigSFRSteps")]
        public static extern void ConfigSFRSteps(double Rsteps);

        /// <summary>
        /// Per-handle read of the angular step value that ConfigSFASteps sets globally.
        /// </summary>
        [DllImport (SFLIB, EntryPoint = "GetSF2ASteps")]
        public static extern double GetSF2ASteps(IntPtr sf);

        /// <summary>
        /// Per-handle counterpart of ConfigSFRSteps; returns a double directly.
        /// </summary>
        [DllImport (SFLIB, EntryPoint = "GetSF2RSteps")]
        public static extern double GetSF2RSteps(IntPtr sf);


        /// <summary>
        /// Extends CreateSF2Ex with three trailing parameters. GradientMode has no MarshalAs
        /// attribute, so it crosses as a four-byte Win32 BOOL, unlike the one-byte bool returns
        /// elsewhere in this class.
        /// </summary>
        [DllImport (SFLIB, EntryPoint = "CreateSF2ExEx")]
        public static extern IntPtr CreateSF2ExEx(
            IntPtr img,
            int Index,
            int MX,
            int MY,
            double MAlpha,
            double MScale,
            int FWL,
            int FWT,
            int FWR,
            int FWB,
            int Threshold,
            int MinFeatureNumber,
            int MaxCoarseScale,
            ShapeFinder2.SymmetryParameters SParams,
            IntPtr DontCareList,    
            bool GradientMode, 
            int ProfileSize,
            double Delta);
    }
}
