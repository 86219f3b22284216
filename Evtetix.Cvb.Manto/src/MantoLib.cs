/*
 * Declares the native entry points of the Manto and mantoMNIST libraries, along with the structs
 * and delegates that cross that boundary. Classifiers, sample image lists, images and search
 * result lists all travel as opaque IntPtr handles, so this class tracks no ownership and
 * releasing them is left to callers. The handle types chain together: an image list handle feeds
 * CreateMCFromImageList, its classifier handle feeds the search calls, and their result-list
 * handle feeds the result functions. Booleans cross as single bytes, both as return values and as
 * flag arguments.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;


namespace Evtetix.Cvb
{
    #region Structs and delegates

    /// <summary>
    /// The marshaler lays this struct out sequentially to match the native record, so field order
    /// and sizes must not change.
    /// </summary>
    internal struct MantoNotifyData
    {
        public double FractionDone;
        public LearnState State;
        /// <summary>
        /// Marshaled inline as exactly nine ints, so any array put here before the struct goes to
        /// native code must have nine elements.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        internal int[] Reserved;
    }

    /// <summary>
    /// The return value crosses as a one-byte bool. If native code may call the delegate after the
    /// registering call returns, the caller must keep a managed reference to it, or the garbage
    /// collector can reclaim it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I1)]
    internal delegate bool MantoNotifyCallback(IntPtr pPrivate, MantoNotifyData notifyRec);

    /// <summary>
    /// Image callback for the enumeration calls: the image arrives as a raw handle and the class ID
    /// as an ANSI string built by the marshaler.
    /// </summary>
    [return: MarshalAs(UnmanagedType.I1)]
    internal delegate bool OnImageCallback(IntPtr pPrivate, IntPtr img, string classID);
    /// <summary>
    /// Sequential layout of four ints followed by a float, filled by MCSearchResultRef; it must
    /// match the native record field for field.
    /// </summary>
    internal struct SearchResult
    {
        /// <summary>
        /// Can be turned back into a class ID with MCClassIndexToClassID on the same classifier.
        /// </summary>
        public int ClassIndex;
        public int X;
        public int Y;
        public int SearchID;
        public float Confidence;
    }

    #endregion

    /// <summary>
    /// Skips the code access security stack walk on each call into these libraries, which cuts the
    /// per-call cost of the many small getters and setters.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    internal static class MantoLib
    {

        /// <summary>
        /// Both names go through the runtime's native library search with platform prefixes and
        /// extensions; each import refers to one of these constants.
        /// </summary>
        public const string MANTOLIB = "Manto";
        public const string MANTOMNISTLIB = "mantoMNIST";


        /// <summary>
        /// Learns a classifier from a sample image list and reports progress through fNotify along
        /// with pPrivate. The control word is passed as an ANSI string and boundary as a plain int,
        /// with no conversion from DecisionBoundary here.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool CreateMCFromImageList(IntPtr sil, string mantoControlWord,
            MantoNotifyCallback fNotify, IntPtr pPrivate, int boundary, out IntPtr mcf);

        /// <summary>
        /// Neither call returns a status, so a bad handle cannot be reported back through these
        /// declarations.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void ShareMC(IntPtr mcf);

        [DllImport(MANTOLIB)]
        public extern static void ReleaseMC(IntPtr mcf);

        /// <summary>
        /// File names are marshaled as ANSI strings, so characters outside the active code page may
        /// not survive the conversion.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool LoadMC(string filename, out IntPtr mcf);

        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool StoreMC(string filename, IntPtr mcf);

        /// <summary>
        /// Searches the rectangle from left, top to right, bottom. The class ID is written into a
        /// StringBuilder buffer, so the caller must create it with enough capacity beforehand.
        /// createResultImage asks for an output image in resultImage.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCSearch(IntPtr mcf, IntPtr img,
            int left, int top, int right, int bottom, [MarshalAs(UnmanagedType.I1)] bool vote, [MarshalAs(UnmanagedType.I1)] bool
            dotSensitivity, [MarshalAs(UnmanagedType.I1)] bool createResultImage, out double xPos, out double yPos, out double quality,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder classID, out IntPtr resultImage);

        /// <summary>
        /// The ID is passed as ANSI and the index comes back as a plain int.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static int MCClassIDToClassIndex(IntPtr mcf, string classID);

        /// <summary>
        /// Returns a raw pointer rather than a string. A string return would make the marshaler
        /// free the native memory; the caller converts it with Marshal.PtrToStringAnsi instead.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static IntPtr MCClassIndexToClassID(IntPtr mcf, int classIndex);

        /// <summary>
        /// Tests the classifier against a second image list and delivers the error rate through the
        /// out parameter.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCTestCLFWithImageList(IntPtr mcf, IntPtr testList, [MarshalAs(UnmanagedType.I1)] bool vote, out double errorRate);

        /// <summary>
        /// All five values come back through out parameters, and nothing signals an invalid handle.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void GetMCDimensions(IntPtr mcf, out int width, out int height, out int x, out int y, out int dimension);





        [DllImport(MANTOLIB)]
        public extern static int GetMCNumClasses(IntPtr mcf);

        /// <summary>
        /// Returns a raw pointer for the same reason as MCClassIndexToClassID.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static IntPtr GetMCControlword(IntPtr mcf);

        [DllImport(MANTOLIB)]
        public extern static void SetMCComment(IntPtr mcf, string comment);

        /// <summary>
        /// Returns a raw pointer, which the caller converts, as with GetMCControlword.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static IntPtr GetMCComment(IntPtr mcf);

        /// <summary>
        /// Returns the result of the MCLearn operation.
        /// Only valid except during MCLearn.
        /// </summary>
        /// <param name="mcf">valid MC file object</param>
        /// <returns>0 for exact learn, 1 for approximate learn, -1 if state is unknown</returns>
        [DllImport(MANTOLIB)]
        public extern static double GetMCLearnResult(IntPtr mcf);

        /// <summary>
        /// The excluded class is set as an ANSI string and read back as a raw pointer.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void SetMCExcludedClass(IntPtr mcf, string classID);

        [DllImport(MANTOLIB)]
        public extern static IntPtr GetMCExcludedClass(IntPtr mcf);

        /// <summary>
        /// Returned as a plain int, with no mapping to DecisionBoundary in this declaration.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static int GetMCBoundaryType(IntPtr mcf);

        /// <summary>
        /// Collects up to maxCount hits above threshold and returns a result-list handle in
        /// results, which the result functions below take.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCSearchAll(IntPtr mcf, IntPtr img,
            int left, int top, int right, int bottom, [MarshalAs(UnmanagedType.I1)] bool vote, [MarshalAs(UnmanagedType.I1)] bool
            dotSensitivity, int maxCount, double threshold, int searchID, out IntPtr results);

        /// <summary>
        /// Same as MCSearchAll with one extra granularity argument placed before the out handle.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCSearchAllEx(IntPtr mcf, IntPtr img,
            int left, int top, int right, int bottom, [MarshalAs(UnmanagedType.I1)] bool vote, [MarshalAs(UnmanagedType.I1)] bool
            DotSensitivity, int maxCount, double threshold, int searchID, int granularity,
            out IntPtr results
            );

        /// <summary>
        /// MantoNotifyData holds an array, so it is not blittable and the ref argument reaches
        /// native code as a temporary unmanaged copy that is copied back when the call returns. A
        /// pointer kept by native code past the call does not refer to the caller's struct.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void SetMCSearchCallback(IntPtr mcf,
            ref MantoNotifyData notifyData, MantoNotifyCallback fNotify);

        /// <summary>
        /// Takes the result-list handle produced by the search calls.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCReleaseResults(IntPtr results);

        /// <summary>
        /// Returns a raw pointer to an entry, while MCSearchResultRef copies the entry into a
        /// managed SearchResult.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static IntPtr MCSearchResult(IntPtr results, int index);

        /// <summary>
        /// The out struct is a value copy, so it stays readable after the list is sorted, trimmed
        /// or released.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCSearchResultRef(IntPtr results, int index, out SearchResult result);
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCRetractSearchResult(IntPtr results, int index);

        /// <summary>
        /// The count gives the bound for index loops over MCSearchResultRef and
        /// MCRetractSearchResult.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static int MCSearchResultsCount(IntPtr results);

        /// <summary>
        /// Both sorts work on the list behind the handle and return only a success flag.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCSortResultsByConfidence(IntPtr results);

        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCSortResultsByPosition(IntPtr results, double x, double y);

        /// <summary>
        /// Truncates the list to n entries in place, with only a success flag returned.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCTruncateResults(IntPtr results, int n);

        /// <summary>
        /// results1 is passed by ref, so native code may replace that handle; the caller must go on
        /// with the updated value, not the one held before the call.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCAppendResults(ref IntPtr results1, IntPtr results2);

        /// <summary>
        /// Separation is an int distance applied to the list behind the handle.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCSeparateResults(IntPtr results, int separation);
        /// <summary>
        /// Creates an image list from the sample geometry and the maximum displacements. The
        /// argument order here is maxDAlpha, maxDX, maxDY, while GetImageListDisplacements returns
        /// them as maxDX, maxDY, maxDAlpha.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool CreateImageList(int width, int height, int x, int y, int dimension,
            int maxDAlpha, int maxDX, int maxDY, out IntPtr sil);

        /// <summary>
        /// Like the classifier pair, these take only the handle and report nothing.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void ShareImageList(IntPtr sil);

        [DllImport(MANTOLIB)]
        public extern static void ReleaseImageList(IntPtr sil);

        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool LoadImageList(string filename, out IntPtr sil);

        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool StoreImageList(string filename, IntPtr sil);

        /// <summary>
        /// Merges two lists given as handles and returns a success flag.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MergeImageLists(IntPtr sil1, IntPtr sil2);

        /// <summary>
        /// Adds an image at position x, y under the given class ID, which is passed as ANSI.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool AddImageListItem(IntPtr sil, IntPtr img, int x, int y, string classID);

        /// <summary>
        /// Deletes an item from the given class
        /// </summary>
        /// <param name="sil">Valid sample image list object</param>
        /// <param name="classID">Class ID from which to delete the item</param>
        /// <param name="itemIndex">0 based item index</param>
        /// <returns>true if the item could be deleted</returns>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool DeleteImageListItem(IntPtr sil, string classID, int itemIndex);

        /// <summary>
        /// Class-based edits address classes by their ANSI ID string.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool DeleteImageListClass(IntPtr sil, string classID);

        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool ChangeImageListItemClassID(IntPtr sil, string classID, int itemIndex,
            string newClassID);

        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool ChangeImageListClassID(IntPtr sil, string classID, string newClassID);

        /// <summary>
        /// Returns the same five geometry values that CreateImageList takes.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void GetImageListDimensions(IntPtr sil, out int width, out int height, out int x, out int y,
            out int dimension);

        /// <summary>
        /// The out order differs from CreateImageList's argument order; see that declaration.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void GetImageListDisplacements(IntPtr sil, out int maxDX, out int maxDY, out int maxDAlpha);

        /// <summary>
        /// Four one-byte bools whose names match the single-bit Symmetries members; nothing here
        /// converts them to or from that enum.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void GetImageListSymmetries(IntPtr sil,
            [MarshalAs(UnmanagedType.I1)] out bool id,
            [MarshalAs(UnmanagedType.I1)] out bool mirrorX,
            [MarshalAs(UnmanagedType.I1)] out bool mirrorY,
            [MarshalAs(UnmanagedType.I1)] out bool mirrorXY);

        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool SetImageListSymmetries(IntPtr sil,
            [MarshalAs(UnmanagedType.I1)] bool id,
            [MarshalAs(UnmanagedType.I1)] bool mirrorX,
            [MarshalAs(UnmanagedType.I1)] bool mirrorY,
            [MarshalAs(UnmanagedType.I1)] bool mirrorXY);

        /// <summary>
        /// This variant takes a class ID, while GetImageListNumSamplesX takes a class index.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static int GetImageListNumSamples(IntPtr sil, string classID);

        [DllImport(MANTOLIB)]
        public extern static int GetImageListNumSamplesX(IntPtr sil, int classIndex);

        [DllImport(MANTOLIB)]
        public extern static int GetImageListNumClasses(IntPtr sil);

        /// <summary>
        /// The item comes back as a raw image handle; the X variant addresses the class by index.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static IntPtr GetImageListItem(IntPtr sil, string classID, int index);

        [DllImport(MANTOLIB)]
        public extern static IntPtr GetImageListItemX(IntPtr sil, int classIndex, int index);

        /// <summary>
        /// These map between class IDs and indices for an image list, with the ID returned as a raw
        /// pointer.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static int ImageListClassIDToClassIndex(IntPtr sil, string classID);

        [DllImport(MANTOLIB)]
        public extern static IntPtr ImageListClassIndexToClassID(IntPtr sil, int classIndex);

        /// <summary>
        /// Samples per image, DAlpha, DX and DY each have their own setter and getter pair.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void SetImageListSamplesPerImage(IntPtr sil, int samplesPerImage);

        [DllImport(MANTOLIB)]
        public extern static int GetImageListSamplesPerImage(IntPtr sil);

        [DllImport(MANTOLIB)]
        public extern static void SetImageListDAlpha(IntPtr sil, int dAlpha);

        [DllImport(MANTOLIB)]
        public extern static int GetImageListDAlpha(IntPtr sil);

        [DllImport(MANTOLIB)]
        public extern static void SetImageListDX(IntPtr sil, int dX);

        [DllImport(MANTOLIB)]
        public extern static int GetImageListDX(IntPtr sil);

        [DllImport(MANTOLIB)]
        public extern static void SetImageListDY(IntPtr sil, int dY);

        [DllImport(MANTOLIB)]
        public extern static int GetImageListDY(IntPtr sil);

        /// <summary>
        /// The rectangle comes back as left, top, right, bottom through four out ints, with a
        /// success flag.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool GetImageListMaxSampleRect(IntPtr sil, IntPtr img, out int msl, out int mst, out int msr,
            out int msb);

        /// <summary>
        /// Marked obsolete with error set to true, so any call fails to compile; SetImageListName
        /// remains usable.
        /// </summary>
        [DllImport(MANTOLIB)]
        [Obsolete("Not supported in managed applications in this version", true)]
        public extern static string GetImageListName(IntPtr sil);

        [DllImport(MANTOLIB)]
        public extern static void SetImageListName(IntPtr sil, string name);

        /// <summary>
        /// Activates a callback interface HImageCallback for all samples in the given sample image list 'sil'. 
        /// The given class support 'classID'
        /// can be NULL. In this case the call-back interface is called with all images from all classes.
        /// </summary>
        /// <returns>number of enumerated images(</returns>
        [DllImport(MANTOLIB)]
        public extern static int ImageListEnumerate(IntPtr sil, string classID, OnImageCallback onImage,
            IntPtr pOnImageData);

        /// <summary>
        /// Same as ImageListEnumerate, limited to one sample index.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static int ImageListEnumerateSample(IntPtr sil, string classID, int sampleIndex,
            OnImageCallback onImage,
            IntPtr pOnImageData);

        /// <summary>
        /// Writes two new list handles to sil1 and sil2 and returns an int.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static int ImageListSplit(IntPtr sil, int maxSamples1, int maxSamples2, out IntPtr sil1,
            out IntPtr sil2);

        /// <summary>
        /// Sets the mask image
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool SetImageListMask(IntPtr sil, IntPtr maskImage);

        /// <summary>
        /// The mask is returned as a raw image handle.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static IntPtr GetImageListMask(IntPtr sil);

        /// <summary>
        /// Writes a new image handle to outImg and returns a success flag.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MantoColourTransform(IntPtr inImg, out IntPtr outImg);


        /// <summary>
        /// Returns the current excluded class
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static IntPtr GetImageListExcludedClass(IntPtr sil);
        /// <summary>
        /// Sets the excluded class (certain images can be excluded from learning)
        /// </summary>

        [DllImport(MANTOLIB)]
        public extern static void SetImageListExcludedClass(IntPtr sil, string classID);

        /// <summary>
        /// Sets the enumeration of the sample images. The sample images can be enumerated
        /// by shifting +/- M, rotating by 90 degrees or by swapping the sample images
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void SetImageListEnumeration(IntPtr sil, int shiftX, int shiftY, int rotation);
        /// <summary>
        /// Reads back the three values passed to SetImageListEnumeration.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void GetImageListEnumeration(IntPtr sil, out int nShiftX, out int nShiftY, out int nRotation);
        /// <summary>
        /// Takes three progress callbacks, each with its own notify data. The two MantoNotifyData
        /// ref arguments reach native code as temporary copies, as in SetMCSearchCallback. The
        /// resulting classifier is returned in mcf.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCFindCounterExamples(IntPtr sil, IntPtr img,
            int left, int top, int right, int bottom, int nCEPT, string mantoControlWord, int boundary,
            MantoNotifyCallback fNotifyLearn, ref MantoNotifyData notifyDataLearn,
            LearnNotifyCallback notifyTrial, ref LearnNotifyData notifyDataTrial,
            MantoNotifyCallback fNotifySearch, ref MantoNotifyData notifySearchData,
            double searchThreshold, int searchGranularity, [MarshalAs(UnmanagedType.I1)] bool searchVote,
            [MarshalAs(UnmanagedType.I1)] bool searchPointSense, int searchSeparation,
            out IntPtr mcf);

        /// <summary>
        /// A multi-hit search with extra xAdvance, yAdvance and radius arguments that returns a
        /// result-list handle, like MCSearchAll.
        /// </summary>
        [DllImport(MANTOLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool MCReadToken(IntPtr mcf, IntPtr img,
            int left, int top, int right, int bottom, [MarshalAs(UnmanagedType.I1)] bool vote,
            [MarshalAs(UnmanagedType.I1)] bool pointSensity,
            int maxCount, double threshold, int searchID, int xAdvance, int yAdvance, int radius,
            out IntPtr results);

        #region mantoMNIST.dll
        /// <summary>
        /// The black flag has no MarshalAs, so it is marshaled as the default four-byte Win32 BOOL,
        /// unlike the one-byte flags elsewhere in this class.
        /// </summary>
        [DllImport(MANTOMNISTLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool CenterOfWeight(IntPtr img, bool black, int index, int left, int top, int right, int bottom,
            out int xCenter, out int yCenter);
        /// <summary>
        /// The box comes back as left, top, right, bottom through four out ints.
        /// </summary>
        [DllImport(MANTOMNISTLIB)]
        [return: MarshalAs(UnmanagedType.I1)]
        public extern static bool BlackBox(IntPtr img, int index, int left, int top, int right, int bottom, int threshold,
            out int boxL, out int boxT, out int boxR, out int boxB);
        #endregion

        /// <summary>
        /// Returns two versions through out parameters: the list's stored version and the current
        /// one.
        /// </summary>
        [DllImport(MANTOLIB)]
        public extern static void GetSILVersion(IntPtr sil, out int silVersion, out int currentVersion);
    }
}
