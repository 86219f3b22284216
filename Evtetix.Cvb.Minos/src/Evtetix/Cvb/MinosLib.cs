/*
 * Declares the native Minos entry points in five groups: classifiers, result lists, correlation,
 * filters and training sets. LearnCLFFromMTS turns a training set handle into a classifier handle,
 * and the search and read functions take that classifier. Searches that find many hits return one
 * results handle, which is read by index through SearchResultsCount and SearchResult. A training
 * set's images, models and instances are reached by count and index, created with the New
 * functions, and mapped back to their owners with the GetImageFrom and GetModelFrom functions.
 * Classifiers and training sets can be stored to files or to caller-provided memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Evtetix.Cvb.Minos;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Entry points of the native Minos library. Handles of training sets (MTS), classifiers (CLF),
	/// images, models, instances and result lists are plain IntPtr. Each W import takes and
	/// returns UTF-16 text, its twin ANSI text; returned strings stay owned by the native side.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal static class MinosLib
	{
		/// <summary>
		/// Every import names this library, so the runtime loads one native module for all of them,
		/// resolved by the platform's usual naming rules (for example Minos.dll on Windows).
		/// Changing this string moves every entry point at once.
		/// </summary>
		public const string MINOSLIB = "Minos";

		#region Classifier
		/// <summary>
		/// Ansi imports convert .NET strings to the system code page before the call, so characters
		/// outside that code page do not survive; the W twin passes UTF-16 unchanged. A bool return
		/// uses the default marshaling, which is a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool LoadCLFFile(string fileName, out IntPtr clf);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool LoadCLFFileW(string fileName, out IntPtr clf);
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool WriteCLFFile(IntPtr clf, string fileName);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool WriteCLFFileW(IntPtr clf, string fileName);
		/// <summary>
		/// buffer is a raw address that native code reads, so the caller keeps that memory pinned
		/// or unmanaged for the whole call. size is IntPtr, so it is pointer-sized in both 32 and
		/// 64 bit processes.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool MemoryToCLF(IntPtr buffer, IntPtr size, out IntPtr clf);
		/// <summary>
		/// Writes into a caller-supplied buffer of size bytes. GetCLFSize returns its count in the
		/// same pointer-sized type, so that count can size the allocation and be passed straight
		/// through as size.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool CLFToMemory(IntPtr clf, IntPtr buffer, IntPtr size);
		[DllImport(MINOSLIB)]
		public static extern IntPtr GetCLFSize(IntPtr clf);
		/// <summary>
		/// The handle is passed by ref, so native code can write back to the caller's variable. A
		/// wrapper should read the variable again after the call instead of relying on the value it
		/// passed.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool ReleaseClf(ref IntPtr clf);
		/// <summary>
		/// No CharSet is needed because no string crosses as a parameter. The result points to
		/// native text: read it with Marshal.PtrToStringAnsi here and with Marshal.PtrToStringUni
		/// for the W twin.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern IntPtr CLFCreationDate(IntPtr clf);
		[DllImport(MINOSLIB)]
		public static extern IntPtr CLFCreationDateW(IntPtr clf);
		[DllImport(MINOSLIB)]
		public static extern IntPtr CLFMTSName(IntPtr clf);
		[DllImport(MINOSLIB)]
		public static extern IntPtr CLFMTSNameW(IntPtr clf);
		[DllImport(MINOSLIB)]
		public static extern IntPtr CLFComment(IntPtr clf);
		[DllImport(MINOSLIB)]
		public static extern IntPtr CLFCommentW(IntPtr clf);
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool SetCLFComment(IntPtr clf, string comment);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool SetCLFCommentW(IntPtr clf, string comment);
		[DllImport(MINOSLIB)]
		public static extern bool GetCLFExtent(IntPtr clf, out int x, out int y, out int width, out int height);
		[DllImport(MINOSLIB)]
		public static extern bool IsOldCLF(IntPtr clf);
		[DllImport(MINOSLIB)]
		public static extern bool GetCLFTrigger(IntPtr clf, out int trigger);
		[DllImport(MINOSLIB)]
		public static extern bool SetCLFTrigger(IntPtr clf, int trigger);
		[DllImport(MINOSLIB)]
		public static extern bool GetCLFThreshold(IntPtr clf, out double threshold);
		[DllImport(MINOSLIB)]
		public static extern bool SetCLFThreshold(IntPtr clf, double threshold);
		[DllImport(MINOSLIB)]
		public static extern bool GetCLFQualityType(IntPtr clf, out int qualityType);
		[DllImport(MINOSLIB)]
		public static extern bool SetCLFQualityType(IntPtr clf, int qualityType);

		/// <summary>
		/// Fills the caller's array of 100 ints with the learn parameters.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool GetCLFLCS(IntPtr clf, [Out] int[] parameters);
		/// <summary>
		/// The transformed classifier arrives through result. clf is passed by value, so this call
		/// leaves the caller's handle variable as it was, and Matrix2D is copied for the call.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool CLFTransform(IntPtr clf, Matrix2D matrix, out IntPtr result);
		/// <summary>
		/// dx and dy are int here, whereas SetMTSGlobalAdvance takes double offsets.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool CLFSetGlobalAdvance(IntPtr clf, int dx, int dy, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern int NumCLFModels(IntPtr clf);
		/// <summary>
		/// name comes back as a pointer to native text. The ANSI and W imports therefore differ
		/// only in the entry point called and in which Marshal.PtrToString method reads the result.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool GetCLFModelData(IntPtr clf, int index, out IntPtr name, out int advanceX, out int advanceY);
		[DllImport(MINOSLIB)]
		public static extern bool GetCLFModelDataW(IntPtr clf, int index, out IntPtr name, out int advanceX, out int advanceY);
		/// <summary>
		/// Unlike the getter, the setter passes name as a string, so here the CharSet decides the
		/// text encoding.
		/// </summary>
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool SetCLFModelData(IntPtr clf, int index, string name, int advanceX, int advanceY);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool SetCLFModelDataW(IntPtr clf, int index, string name, int advanceX, int advanceY);

		/// <summary>
		/// Density is given in thousandths; token receives the characters read.
		/// </summary>
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool ReadToken(IntPtr clf, IntPtr image, int plane, int density, Area2D startArea, Area2D ocrArea, int maxSearch,
			out double quality, out double x, out double y, out double dx, out double dy, out IntPtr name, out int charCount, StringBuilder token);
		/// <summary>
		/// The marshaler turns token into a native buffer sized from the StringBuilder's Capacity
		/// and copies it back after the call. The caller must set Capacity large enough before
		/// calling.
		/// </summary>
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool ReadTokenW(IntPtr clf, IntPtr image, int plane, int density, Area2D startArea, Area2D ocrArea, int maxSearch,
			out double quality, out double x, out double y, out double dx, out double dy, out IntPtr name, out int charCount, StringBuilder token);
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool ReadTokenFirst(IntPtr clf, IntPtr image, int plane, int density, Area2D startArea, Area2D ocrArea, int maxSearch,
			out double quality, out double x, out double y, out double dx, out double dy, out IntPtr name, out int charCount, StringBuilder token);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool ReadTokenFirstW(IntPtr clf, IntPtr image, int plane, int density, Area2D startArea, Area2D ocrArea, int maxSearch,
			out double quality, out double x, out double y, out double dx, out double dy, out IntPtr name, out int charCount, StringBuilder token);
		/// <summary>
		/// The results handle returned here has the same form that SearchResultsCount, SearchResult
		/// and ReleaseResults take.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool ReadCharacterList(IntPtr clf, IntPtr image, int plane, int density, Area2D startArea, Area2D ocrArea, int maxSearch, out IntPtr results);
		/// <summary>
		/// Area2D is passed by value, so the search area is copied for the call and the caller's
		/// struct stays unchanged. The hit comes back through the scalar outs and the native name
		/// pointer.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool SearchFirst(IntPtr clf, IntPtr image, int plane, int density, Area2D area,
			out double quality, out double x, out double y, out double dx, out double dy, out IntPtr name);
		[DllImport(MINOSLIB)]
		public static extern bool SearchOptimum(IntPtr clf, IntPtr image, int plane, int density, Area2D area,
			out double quality, out double x, out double y, out double dx, out double dy, out IntPtr name);
		[DllImport(MINOSLIB)]
		public static extern bool SubpixelOptimum(IntPtr clf, IntPtr image, int plane, int density, Area2D area,
			out double quality, out double x, out double y, out double dx, out double dy, out IntPtr name);
		/// <summary>
		/// Unlike the single-hit searches, this one puts its hits into a results handle; locality
		/// and maxSearch are passed through as ints.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool SearchAll(IntPtr clf, IntPtr image, int plane, int density, Area2D area, int locality, int maxSearch, out IntPtr results);
		/// <summary>
		/// LearnControlData is passed by value, mtsName crosses as ANSI here and as UTF-16 in the W
		/// twin, and the learned classifier arrives through clf.
		/// </summary>
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool LearnCLFFromMTS(IntPtr mts, string mtsName, LearnControlData parameters, out IntPtr clf);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool LearnCLFFromMTSW(IntPtr mts, string mtsName, LearnControlData parameters, out IntPtr clf);
		#endregion

		#region Results
		[DllImport(MINOSLIB)]
		public static extern int SearchResultsCount(IntPtr results);
		/// <summary>
		/// Each entry holds quality, position, dx and dy, a native name pointer and an id. The W
		/// twin differs only in how name is read.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool SearchResult(IntPtr results, int index, out double quality, out double x, out double y, out double dx, out double dy, out IntPtr name, out int id);
		[DllImport(MINOSLIB)]
		public static extern bool SearchResultW(IntPtr results, int index, out double quality, out double x, out double y, out double dx, out double dy, out IntPtr name, out int id);
		/// <summary>
		/// Like ReleaseClf and ReleaseMts, this takes the handle by ref, so native code can rewrite
		/// the caller's variable.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool ReleaseResults(ref IntPtr results);
		#endregion

		#region Correlation
		/// <summary>
		/// subPixel is a .NET bool and is marshaled as a 4-byte BOOL, like the return value.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool OptCorrelation(IntPtr image, IntPtr template, int plane, int templatePlane, int density, Area2D area, bool subPixel,
			out double quality, out double x, out double y);
		/// <summary>
		/// The marshaler turns callback into a native function pointer that stays valid only while
		/// the delegate is reachable. It keeps the delegate alive only for the duration of this
		/// call, so native code must not call a delegate held by nothing else after the call
		/// returns. privateData crosses as an opaque IntPtr.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool OptCorrelations(IntPtr image, IntPtr template, int plane, int templatePlane, int density, Area2D area, double threshold,
			int radius, int maxSearch, ScanCallback callback, IntPtr privateData, out IntPtr results);
		#endregion

		#region Filter
		/// <summary>
		/// Each fixed filter takes one image handle and delivers its output through a separate
		/// result handle. The image argument is passed by value.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool FilterLaplace(IntPtr image, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterSharpen(IntPtr image, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterDilate(IntPtr image, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterErode(IntPtr image, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterLow2x2(IntPtr image, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterLow3x3(IntPtr image, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterLow5x5(IntPtr image, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterEdge2x2(IntPtr image, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterEdge3x3(IntPtr image, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterPyramid3x3(IntPtr image, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterPyramid4x4(IntPtr image, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterPyramid5x5(IntPtr image, out IntPtr result);
		/// <summary>
		/// FilterDefinition goes by ref, as a pointer to the caller's struct, unlike Area2D and
		/// Matrix2D, which are copied by value.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool FilterUser2x2(IntPtr image, ref FilterDefinition filter, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterUser3x3(IntPtr image, ref FilterDefinition filter, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern bool FilterUser5x5(IntPtr image, ref FilterDefinition filter, out IntPtr result);

		/// <summary>
		/// Type 0 is low pass, 1 high pass; order is 1 or 2.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool ButterWorth(IntPtr image, int type, double gain, int offset, int order, double cutOff, out IntPtr result);
		#endregion

		#region Training set
		/// <summary>
		/// Returns the handle directly rather than a bool with an out, so there is no separate
		/// success flag. Its two arguments are the same pair that GetMTSCorelParams and
		/// SetMTSCorelParams read and write.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern IntPtr CreateMTS(double expectationRadius, double correlationThreshold);
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool LoadMTSFile(string fileName, out IntPtr mts);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool LoadMTSFileW(string fileName, out IntPtr mts);
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool WriteMTSFile(IntPtr mts, string fileName);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool WriteMTSFileW(IntPtr mts, string fileName);
		/// <summary>
		/// Works like MemoryToCLF for training sets, with the same pinning and pointer-sized size
		/// rules. MTSToMemory and GetMTSSize pair up the way CLFToMemory and GetCLFSize do.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool MemoryToMTS(IntPtr buffer, IntPtr size, out IntPtr mts);
		[DllImport(MINOSLIB)]
		public static extern bool MTSToMemory(IntPtr mts, IntPtr buffer, IntPtr size);
		[DllImport(MINOSLIB)]
		public static extern IntPtr GetMTSSize(IntPtr mts);
		[DllImport(MINOSLIB)]
		public static extern bool ReleaseMts(ref IntPtr mts);
		[DllImport(MINOSLIB)]
		public static extern bool MTSTransform(IntPtr mts, Matrix2D matrix, out IntPtr result);
		[DllImport(MINOSLIB)]
		public static extern int NumMTSClasses(IntPtr mts);
		/// <summary>
		/// modified is an out bool, marshaled as a 4-byte BOOL that native code fills in.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool GetMTSModified(IntPtr mts, out bool modified);
		[DllImport(MINOSLIB)]
		public static extern bool SetMTSModified(IntPtr mts, bool modified);
		[DllImport(MINOSLIB)]
		public static extern bool GetMTSExtent(IntPtr mts, out int ax, out int ay, out int bx, out int by);
		/// <summary>
		/// Area2D comes back through out, so native code writes the whole struct into the caller's
		/// variable.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool GetMTSLastFeatureWnd(IntPtr mts, out Area2D area);
		[DllImport(MINOSLIB)]
		public static extern IntPtr MTSComment(IntPtr mts);
		[DllImport(MINOSLIB)]
		public static extern IntPtr MTSCommentW(IntPtr mts);
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool SetMTSComment(IntPtr mts, string comment);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool SetMTSCommentW(IntPtr mts, string comment);
		[DllImport(MINOSLIB)]
		public static extern bool GetMTSCorelParams(IntPtr mts, out double expectationRadius, out double correlationThreshold);
		[DllImport(MINOSLIB)]
		public static extern bool SetMTSCorelParams(IntPtr mts, double expectationRadius, double correlationThreshold);
		[DllImport(MINOSLIB)]
		public static extern bool SetMTSGlobalAdvance(IntPtr mts, bool setAll, double dx, double dy);
		/// <summary>
		/// The four check imports share threshold, density, a progress callback with privateData,
		/// and a results out. They start from different handles: a training set, an image, a model,
		/// or a model with an image. The callback follows the same lifetime rule as in
		/// OptCorrelations.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool MTSConsistencyCheck(IntPtr mts, double threshold, int density, CheckProgressCallback callback, IntPtr privateData, out IntPtr results);
		[DllImport(MINOSLIB)]
		public static extern bool MTSImageCheck(IntPtr image, double threshold, int density, CheckProgressCallback callback, IntPtr privateData, out IntPtr results);
		[DllImport(MINOSLIB)]
		public static extern bool MTSModelCheck(IntPtr model, double threshold, int density, CheckProgressCallback callback, IntPtr privateData, out IntPtr results);
		[DllImport(MINOSLIB)]
		public static extern bool MTSModelImageCheck(IntPtr model, IntPtr image, double threshold, int density, CheckProgressCallback callback, IntPtr privateData, out IntPtr results);

		/// <summary>
		/// Images of a training set are reached through NumMTSImages and MTSImage by index, and
		/// MTSImageIndex maps an image handle back to its index.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern int NumMTSImages(IntPtr mts);
		[DllImport(MINOSLIB)]
		public static extern IntPtr MTSImage(IntPtr mts, int index);
		[DllImport(MINOSLIB)]
		public static extern int MTSImageIndex(IntPtr image);
		/// <summary>
		/// Takes the training set, an image handle and a plane, and returns the resulting handle
		/// directly with no bool.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern IntPtr NewMTSImageIndex(IntPtr mts, IntPtr image, int plane);
		[DllImport(MINOSLIB)]
		public static extern bool RemoveMTSImage(IntPtr image);
		[DllImport(MINOSLIB)]
		public static extern IntPtr GetImageFromImage(IntPtr image);
		[DllImport(MINOSLIB)]
		public static extern bool TransformMTSImage(IntPtr image, Matrix2D matrix);

		/// <summary>
		/// Models follow the same pattern as images: a count, an indexed accessor and a reverse
		/// index.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern int NumMTSModels(IntPtr mts);
		[DllImport(MINOSLIB)]
		public static extern IntPtr MTSModel(IntPtr mts, int index);
		[DllImport(MINOSLIB)]
		public static extern int MTSModelIndex(IntPtr model);
		/// <summary>
		/// A model is created from an image handle, not from the training set, together with a
		/// name, a position and a feature window. The handle is returned directly.
		/// </summary>
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern IntPtr NewMTSModel(IntPtr image, string name, int x, int y, Area2D featureWindow);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern IntPtr NewMTSModelW(IntPtr image, string name, int x, int y, Area2D featureWindow);
		[DllImport(MINOSLIB)]
		public static extern bool RemoveMTSModel(IntPtr model);
		[DllImport(MINOSLIB)]
		public static extern IntPtr GetImageFromModel(IntPtr model);
		[DllImport(MINOSLIB)]
		public static extern IntPtr GetModelName(IntPtr model);
		[DllImport(MINOSLIB)]
		public static extern IntPtr GetModelNameW(IntPtr model);
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool SetModelName(IntPtr model, string name);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool SetModelNameW(IntPtr model, string name);
		/// <summary>
		/// A model's advance is a pair of doubles, unlike the int advances stored per classifier
		/// model.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern bool GetModelAdvance(IntPtr model, out double dx, out double dy);
		[DllImport(MINOSLIB)]
		public static extern bool SetModelAdvance(IntPtr model, double dx, double dy);
		[DllImport(MINOSLIB)]
		public static extern bool GetFeatureWindow(IntPtr model, out Area2D featureWindow);
		[DllImport(MINOSLIB)]
		public static extern bool SetFeatureWindow(IntPtr model, Area2D featureWindow);
		[DllImport(MINOSLIB)]
		public static extern bool TranslateModelOrigin(IntPtr model);

		/// <summary>
		/// Instances can be counted and indexed three ways: across the whole training set, per
		/// image or per model. Each way has its own count and accessor.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern int NumMTSInstances(IntPtr mts);
		[DllImport(MINOSLIB)]
		public static extern IntPtr MTSInstance(IntPtr mts, int index);
		[DllImport(MINOSLIB)]
		public static extern int NumMTSImageInstances(IntPtr image);
		[DllImport(MINOSLIB)]
		public static extern IntPtr MTSImageInstance(IntPtr image, int index);
		[DllImport(MINOSLIB)]
		public static extern int NumMTSModelInstances(IntPtr model);
		[DllImport(MINOSLIB)]
		public static extern IntPtr MTSModelInstance(IntPtr model, int index);
		/// <summary>
		/// x and y go by ref, so native code can write back coordinates, and the caller should read
		/// them after the call.
		/// </summary>
		[DllImport(MINOSLIB, CharSet = CharSet.Ansi)]
		public static extern bool NewMTSInstance(IntPtr image, string modelName, bool askForce, ref double x, ref double y, out IntPtr instance);
		[DllImport(MINOSLIB, CharSet = CharSet.Unicode)]
		public static extern bool NewMTSInstanceW(IntPtr image, string modelName, bool askForce, ref double x, ref double y, out IntPtr instance);
		[DllImport(MINOSLIB)]
		public static extern bool RemoveMTSInstance(IntPtr instance);
		[DllImport(MINOSLIB)]
		public static extern int InstanceIndex(IntPtr instance);
		/// <summary>
		/// InstanceX and InstanceY return the coordinate directly, with no success flag to check.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern double InstanceX(IntPtr instance);
		[DllImport(MINOSLIB)]
		public static extern double InstanceY(IntPtr instance);
		/// <summary>
		/// GetImageFromInstance and GetModelFromInstance map an instance back to the handles of its
		/// image and its model.
		/// </summary>
		[DllImport(MINOSLIB)]
		public static extern IntPtr GetImageFromInstance(IntPtr instance);
		[DllImport(MINOSLIB)]
		public static extern IntPtr GetModelFromInstance(IntPtr instance);
		[DllImport(MINOSLIB)]
		public static extern IntPtr CreateImageFromInstance(IntPtr instance);
		#endregion
	}
}
