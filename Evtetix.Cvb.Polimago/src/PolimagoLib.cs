/*
 * Declares the managed entry points into the native Polimago library for training, testing,
 * saving, loading and querying classifiers and search classifiers, all of which work through
 * opaque IntPtr handles. Calls that take or fill text come in pairs: one marshalled as ANSI and a
 * "W" one marshalled as UTF-16. Delegates let native code call back into managed code for progress
 * reporting and for reading learning data. Explicit-layout structs copy native parameter blocks
 * byte for byte, so their offsets must match the native layout exactly. New handles come back
 * through out parameters, and PMGetErrormessage turns an int code into text in a caller-sized
 * buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Evtetix.Cvb.Polimago;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Every callback receives an IntPtr pPrivate first, the same kind of value held in
	/// TProgressDataInternal and passed to the learning-data create calls, so the callback can find
	/// its managed context.
	/// </summary>
	internal delegate void LearningDataFinalRelease(IntPtr pPrivate);
	/// <summary>
	/// With no MarshalAs attribute, this bool return uses the default four-byte Win32 BOOL, while
	/// the extern functions below declare one-byte (U1) bool returns.
	/// </summary>
	internal delegate bool ProgressReportDelegate(IntPtr pPrivate, int id);
	internal delegate void ReleaseProgressReportDelegate(IntPtr pPrivate, int id);
	/// <summary>
	/// The caption arrives as an ANSI string, and total is passed alongside it as an int.
	/// </summary>
	internal delegate void StartProgressReportDelegate(IntPtr pPrivate, int id, [MarshalAs(UnmanagedType.LPStr)] string caption, int total);

	[SuppressUnmanagedCodeSecurity]
	static class PolimagoLib
	{
		/// <summary>
		/// DllImport resolves this bare name with the platform's library naming rules, so no file
		/// extension is needed.
		/// </summary>
		public const string POLIMAGOLIB = "Polimago";
		public const int MaxNumImagePlanes = 3;
		public const int MaxNumStep = 10;

		/// <summary>
		/// The native code writes the resulting label into szTarget, and len, a size_t passed as
		/// UIntPtr, is sent with it, so the StringBuilder's capacity should not be smaller than
		/// len. The marshaller does not allocate for confidences, which is a raw pointer, so any
		/// buffer behind it belongs to the caller.
		/// </summary>
		[DllImport(POLIMAGOLIB, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMClassify(IntPtr tclf, IntPtr img, int X, int Y, [MarshalAs(UnmanagedType.LPStr)] StringBuilder szTarget, UIntPtr len, out double confidence, IntPtr confidences);
		/// <summary>
		/// This is the same call with szTarget marshalled as UTF-16, so labels outside the ANSI
		/// code page survive.
		/// </summary>
		[DllImport(POLIMAGOLIB, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMClassifyW(IntPtr tclf, IntPtr img, int X, int Y, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder szTarget, UIntPtr len, out double confidence, IntPtr confidences);

		/// <summary>
		/// resultVector is an unmanaged buffer supplied by the caller, and the marshaller neither
		/// sizes nor copies it.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMPredictVector(IntPtr tclf, IntPtr img, int X, int Y, IntPtr resultVector);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMGetNumClasses(IntPtr tclf);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMGetOutputDimension(IntPtr tclf);

		/// <summary>
		/// The native side writes straight into the struct, so the explicit offsets of
		/// TTrainParamsInternal must match its layout.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		public static extern void PMGetClfTrainParams(IntPtr tclf, out TTrainParamsInternal param);

		/// <summary>
		/// An ANSI file name loses characters that the current code page cannot represent; the W
		/// variant takes the name as UTF-16.
		/// </summary>
		[DllImport(POLIMAGOLIB, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMSaveClf(string FileName, IntPtr tclf);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMSaveClfW(string FileName, IntPtr tclf);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMOpenClf(string FileName, out IntPtr tclf);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMOpenClfW(string FileName, out IntPtr tclf);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Ansi)]
		public static extern int PMGetGranularity(string code);

		/// <summary>
		/// interpolate has no MarshalAs attribute, so it is sent as a four-byte BOOL. usage is a
		/// raw int, and on success clf receives a new classifier handle. The Mts overload takes the
		/// same parameters after its first handle.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		public static extern int PMTrainClassifierFromSil(IntPtr sil, IntPtr Progress, int usage, [MarshalAs(UnmanagedType.LPStr)] string szPreproCode, int featureResolution, double lambda, bool interpolate, out IntPtr clf);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMTrainClassifierFromMts(IntPtr mts, IntPtr Progress, int usage, [MarshalAs(UnmanagedType.LPStr)] string szPreproCode, int featureResolution, double lambda, bool interpolate, out IntPtr clf);

		/// <summary>
		/// This runs an existing classifier handle over the data and returns a new test-result
		/// handle through testResult.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		public static extern int PMSampleTestOnSil(IntPtr sil, IntPtr progress, IntPtr clf, out IntPtr testResult);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMSampleTestOnMts(IntPtr mts, IntPtr progress, IntPtr clf, out IntPtr testResult);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMLeaveOutTestOnSil(IntPtr sil, IntPtr progress, int HoldOutSize, int usage, [MarshalAs(UnmanagedType.LPStr)] string szPreproCode, int featureResolution, double lambda, bool interpolate, out IntPtr testResult);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMLeaveOutTestOnMts(IntPtr mts, IntPtr progress, int HoldOutSize, int usage, [MarshalAs(UnmanagedType.LPStr)] string szPreproCode, int featureResolution, double lambda, bool interpolate, out IntPtr testResult);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMOpenTestResult(string fileName, out IntPtr testResult);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMOpenTestResultW(string fileName, out IntPtr testResult);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMSaveTestResult(string fileName, IntPtr testResult);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMSaveTestResultW(string fileName, IntPtr testResult);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMGetTestResultNumExamples(IntPtr testResult);

		[DllImport(POLIMAGOLIB)]
		public static extern void PMGetTestResultTrainParams(IntPtr testResult, out TTrainParamsInternal param);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMGetTestResultOutputDimension(IntPtr testResult);

		[DllImport(POLIMAGOLIB)]
		public static extern double PMGetTestResultTargetValue(IntPtr testResult, int exampleIndex, int coordinateIndex);

		[DllImport(POLIMAGOLIB)]
		public static extern double PMGetTestResultNumericalPrediction(IntPtr testResult, int exampleIndex, int coordinateIndex);

		[DllImport(POLIMAGOLIB)]
		public static extern double PMGetTestResultTotalMeanSquareError(IntPtr testResult);

		[DllImport(POLIMAGOLIB)]
		public static extern double PMGetTestResultExampleMeanSquareError(IntPtr testResult, int exampleIndex);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMGetTestResultNumClasses(IntPtr testResult);

		/// <summary>
		/// No buffer length goes with label, so the StringBuilder must already have enough capacity
		/// for the longest label the native side can write.
		/// </summary>
		[DllImport(POLIMAGOLIB, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMGetTestResultClassLabel(IntPtr testResult, int classIndex, [MarshalAs(UnmanagedType.LPStr)] StringBuilder label);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMGetTestResultClassLabelW(IntPtr testResult, int classIndex, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder label);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMGetTestResultNumErrors(IntPtr testResult);

		[DllImport(POLIMAGOLIB)]
		public static extern double PMGetTestResultErrorRate(IntPtr testResult);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMGetTestResultTrueClassIndex(IntPtr testResult, int exampleIndex);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMGetTestResultPredictedClass(IntPtr testResult, int exampleIndex);

		[DllImport(POLIMAGOLIB)]
		public static extern double PMGetTestResultConfidence(IntPtr testResult, int exampleIndex);

		[DllImport(POLIMAGOLIB)]
		public static extern double PMGetTestResultConfidenceDistribution(IntPtr testResult, int exampleIndex, int classIndex);

		/// <summary>
		/// results is an unmanaged buffer passed with maxNumResults as its count limit. numCalls
		/// reports back how many calls were made, and the int return is the native result.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		public static extern int PMGridSearch(IntPtr tsclf, IntPtr img, int left, int top, int right, int bottom, double step, double threshold, double locality, int maxNumResults, IntPtr results, out int numCalls);

		/// <summary>
		/// SearchResultInternal holds a managed array, so it is not blittable; the marshaller
		/// copies it in and back out, and its Values array should hold 16 doubles.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMInspect(IntPtr tsclf, IntPtr descriptor, ref SearchResultInternal searchResult, out int searchDepth);

		[DllImport(POLIMAGOLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMInspectD(IntPtr tsclf, IntPtr img, ref SearchResultInternal searchResult, out int searchDepth, IntPtr diagnostics);

		[DllImport(POLIMAGOLIB)]
		public static extern void PMGetSearchClfTrainParams(IntPtr tsclf, out TTrainParamsInternal trainParams, out SearchPredictor.TTrainSearchParams trainSearchParams);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMSaveSearchClf(string fileName, IntPtr tsclf);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMSaveSearchClfW(string fileName, IntPtr tsclf);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Ansi)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMOpenSearchClf(string fileName, out IntPtr tsclf);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMOpenSearchClfW(string fileName, out IntPtr tsclf);

		/// <summary>
		/// The search result is passed by value, so only the copy goes to native code, and the
		/// outputs come back through the out doubles.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		public static extern void PMGetXY(IntPtr tsclf, SearchResultInternal searchResult, out double x, out double y);

		[DllImport(POLIMAGOLIB)]
		public static extern void PMGetScaleAngle(IntPtr tsclf, SearchResultInternal searchResult, out double scale, out double angle);

		[DllImport(POLIMAGOLIB)]
		public static extern void PMGetMatrix(IntPtr tsclf, SearchResultInternal searchResult, out Matrix2D mat);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMTrainSearchClassifierFromSil(IntPtr sil, IntPtr Progress, [MarshalAs(UnmanagedType.LPStr)] string szPreproCode, double lambda, SearchPredictor.TTrainSearchParams trainSearchParams, out IntPtr searchClf);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMTrainSearchClassifierFromMts(IntPtr mts, IntPtr Progress, [MarshalAs(UnmanagedType.LPStr)] string szPreproCode, double lambda, SearchPredictor.TTrainSearchParams trainSearchParams, out IntPtr searchClf);

		/// <summary>
		/// Only the transformation part of a search result is sent, not its quality, and target
		/// receives a new image handle.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMSearchResultToImage(IntPtr tsclf, IntPtr source, SearchResultInternal.Transformation transformation, out IntPtr target);

		/// <summary>
		/// len is in/out: it carries the buffer size in and may be updated by the native side, so
		/// the StringBuilder's capacity should match the size sent.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMGetErrormessage(int errorCode, [MarshalAs(UnmanagedType.LPStr)]StringBuilder szBuffer, ref UIntPtr len);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Ansi)] [return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMGetClfClassLabel(IntPtr classifier, int classIndex, [MarshalAs(UnmanagedType.LPStr)] StringBuilder label);

		[DllImport(POLIMAGOLIB, CharSet = CharSet.Unicode)][return: MarshalAs(UnmanagedType.U1)]
		public static extern bool PMGetClfClassLabelW(IntPtr classifier, int classIndex, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder label);

		/// <summary>
		/// Delegates passed here are turned into native function pointers. Managed code must keep
		/// them referenced for as long as the returned handle can call them, or the garbage
		/// collector may reclaim them and the callbacks will fail.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		public static extern IntPtr PMCreateLearningDataAccessSearch(IntPtr pPrivate, GetLearningDataNumImagePlanes getNumImagePlanes, GetLearningDataImage getImageFromImageIndex, GetLearningDataNumImages getNumImages, GetLearningDataNumExamplesInImage getNumExamplesInImage, GetLearningDataExampleGeometry getExampleGeometry, GetLearningDataFeatureWindow getFeatureWindow, LearningDataFinalRelease finalRelease);

		/// <summary>
		/// The managed name lacks the W suffix, but EntryPoint binds it to the wide-character
		/// export. This variant takes position, class-label and vector callbacks where the search
		/// variant takes a geometry callback.
		/// </summary>
		[DllImport(POLIMAGOLIB, EntryPoint = "PMCreateLearningDataAccessW", CharSet = CharSet.Unicode)]
		public static extern IntPtr PMCreateLearningDataAccess(IntPtr pPrivate, GetLearningDataNumImagePlanes getNumImagePlanes, GetLearningDataImage getImageFromImageIndex, GetLearningDataNumImages getNumImages, GetLearningDataNumExamplesInImage getNumExamplesInImage, GetLearningDataExamplePosition getExamplePosition, GetLearningDataExampleClassLabel getClassLabel, GetLearningDataOutputDimension getOutputDimension, GetLearningDataExampleVector getExampleVector, GetLearningDataFeatureWindow getFeatureWindow, LearningDataFinalRelease finalRelease);

		/// <summary>
		/// The Generic calls take the same parameters as their Sil and Mts counterparts and differ
		/// only in the handle of the first argument.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		public static extern int PMTrainClassifierGeneric(IntPtr db, IntPtr Progress, int usage, [MarshalAs(UnmanagedType.LPStr)] string szPreproCode, int featureResolution, double lambda, bool interpolate, out IntPtr clf);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMTrainSearchClassifierGeneric(IntPtr db, IntPtr Progress, [MarshalAs(UnmanagedType.LPStr)] string szPreproCode, double lambda, SearchPredictor.TTrainSearchParams TrainSearchParams, out IntPtr SearchClf);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMLeaveOutTestGeneric(IntPtr db, IntPtr Progress, int HoldOutSize, int usage, [MarshalAs(UnmanagedType.LPStr)] string szPreproCode, int featureResolution, double lambda, bool interpolate, out IntPtr TestResult);

		[DllImport(POLIMAGOLIB)]
		public static extern int PMSampleTestGeneric(IntPtr db, IntPtr Progress, IntPtr Clf, out IntPtr TestResult);

		/// <summary>
		/// The specification is passed by ref, so the native side can read and write it, and t is a
		/// raw pointer the marshaller does not manage.
		/// </summary>
		[DllImport(POLIMAGOLIB)]
		public static extern int PMInterpretSpecification(IntPtr searchClf, ref TGeometrySpecInternal specification, IntPtr t);
	};

	/// <summary>
	/// FeatureMap starts at offset 4 and is 204 bytes long, from 4 up to its last reserved double
	/// at 196 plus 8, so Lambda lands at 4 + 204 = 208 and Offset at 216, for 224 bytes in total.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	internal struct TTrainParamsInternal
	{
		[FieldOffset(0)] public int Usage;
		[FieldOffset(4)] public TFeatureMapInternal FeatureMap;
		[FieldOffset(208)] public double Lambda;
		[FieldOffset(216)] public double Offset;
	}

	/// <summary>
	/// The doubles sit on 4-byte boundaries, for example PreproCodePart1 at 28 right after FWB at
	/// 24, so the matching native block is packed with no 8-byte alignment padding.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	internal struct TFeatureMapInternal
	{
		[FieldOffset(0)] public int Mode;
		[FieldOffset(4)] public int Interpolate;
		[FieldOffset(8)] public int NumImgPlanes;
		[FieldOffset(12)] public int FWL;
		[FieldOffset(16)] public int FWT;
		[FieldOffset(20)] public int FWR;
		[FieldOffset(24)] public int FWB;
		[FieldOffset(28)] public double PreproCodePart1;
		[FieldOffset(36)] public double PreproCodePart2;
		[FieldOffset(44)] public int Normalization;
		[FieldOffset(48)] public int FeatureResolution;
		[FieldOffset(52)] public int RetinaW;
		[FieldOffset(56)] public int RetinaH;
		[FieldOffset(60)] public double CorrectX;
		[FieldOffset(68)] public double CorrectY;
		/// <summary>
		/// These sixteen reserved doubles make the block the size the native side writes, 204
		/// bytes, so a native write cannot run past the managed struct.
		/// </summary>
		[FieldOffset(76)]
		private readonly double reserved1;
		[FieldOffset(84)]
		private readonly double reserved2;
		[FieldOffset(92)]
		private readonly double reserved3;
		[FieldOffset(100)]
		private readonly double reserved4;
		[FieldOffset(108)]
		private readonly double reserved5;
		[FieldOffset(116)]
		private readonly double reserved6;
		[FieldOffset(124)]
		private readonly double reserved7;
		[FieldOffset(132)]
		private readonly double reserved8;
		[FieldOffset(140)]
		private readonly double reserved9;
		[FieldOffset(148)]
		private readonly double reserved10;
		[FieldOffset(156)]
		private readonly double reserved11;
		[FieldOffset(164)]
		private readonly double reserved12;
		[FieldOffset(172)]
		private readonly double reserved13;
		[FieldOffset(180)]
		private readonly double reserved14;
		[FieldOffset(188)]
		private readonly double reserved15;
		[FieldOffset(196)]
		private readonly double reserved16;
	}

	/// <summary>
	/// The four fields at offset 20 overlay one another like a C union, so writing any one of them
	/// overwrites the bytes that the others read.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	internal struct TGeometrySpecInternal
	{
		[FieldOffset(0)] public double X;
		[FieldOffset(8)] public double Y;
		[FieldOffset(16)] public int Spec;
		[StructLayout(LayoutKind.Sequential)]
		internal struct TScaleAndAngle
		{
			public double Scale;
			public double Angle;
		};
		[FieldOffset(20)] public double Scale;
		[FieldOffset(20)] public double Angle;
		[FieldOffset(20)] public TScaleAndAngle ScaleAngle;
		[FieldOffset(20)] public Matrix2D Transformation;
	};

	/// <summary>
	/// No StructLayout is given, so the struct uses the default sequential layout, and its field
	/// order must match the native progress block. The delegate fields are marshalled as function
	/// pointers and must stay referenced while the native side can call them.
	/// </summary>
	internal struct TProgressDataInternal
	{
		private readonly IntPtr pPrivate;
		public StartProgressReportDelegate StartProgressReport;
		public ProgressReportDelegate ProgressReport;
		public ReleaseProgressReportDelegate ReleaseProgressReport;
	}
}
