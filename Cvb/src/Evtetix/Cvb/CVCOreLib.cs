/*
 * Declares P/Invoke entry points into the native CVCore library for composite, buffer, plane,
 * plane-enumeration and transformation objects, each of which is addressed by an IntPtr handle.
 * The Is* functions return a bool type check, while the other functions return an int result and
 * hand their values back through out, ref or array parameters. Counts from the GetCount-style
 * calls go with the index-based GetAt calls to walk the elements of a composite or plane
 * enumeration.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
	/// <summary>
	/// The attribute drops the runtime's unmanaged-code permission stack walk on every call into
	/// these imports, which makes the frequent native calls cheaper.
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    internal static class CVCoreLib
	{
		/// <summary>
		/// Every import names this module, so the platform loader resolves one library for the
		/// whole class, adding the platform's prefix or extension during probing.
		/// </summary>
		public const string CVCORELIB = "CVCore";
		
		// Functions for composite objects
		[DllImport(CVCORELIB, EntryPoint = "CVCCreateComposite")]
		public static extern IntPtr CreateComposite(int purpose);
		/// <summary>
		/// A bool return with no MarshalAs attribute is marshalled as a 4-byte Win32 BOOL, and the
		/// same holds for each other Is* import here.
		/// </summary>
		[DllImport(CVCORELIB, EntryPoint = "CVCIsComposite")]
		public static extern bool IsComposite(IntPtr hComposite);
		[DllImport(CVCORELIB, EntryPoint = "CVCCompositeGetPurpose")]
		public static extern int CompositeGetPurpose(IntPtr hComposite, out int Purpose);
		[DllImport(CVCORELIB, EntryPoint = "CVCCompositeGetCount")]
		public static extern int CompositeGetCount(IntPtr hComposite, out int NumElements);
		[DllImport(CVCORELIB, EntryPoint = "CVCCompositeGetAt")]
		public static extern int CompositeGetAt(IntPtr hComposite, int Index, out IntPtr hObj);
		[DllImport(CVCORELIB, EntryPoint = "CVCCompositeInsertAt")]
		public static extern int CompositeInsertAt(IntPtr hComposite, int Index, IntPtr hObj);
		[DllImport(CVCORELIB, EntryPoint = "CVCCompositeRemoveAt")]
		public static extern int CompositeRemoveAt(IntPtr hComposite, int Index);

		// Functions for buffer objects
		[DllImport(CVCORELIB, EntryPoint = "CVCIsBuffer")]
		public static extern bool IsBuffer(IntPtr hBuffer);
		[DllImport(CVCORELIB, EntryPoint = "CVCIsPfncBuffer")]
		public static extern bool IsPfncBuffer(System.IntPtr hBuffer);
		[DllImport (CVCORELIB, EntryPoint = "CVCBufferGetBasePtr")]
		public static extern int BufferGetBasePtr(IntPtr hBuffer, out IntPtr pBase);
		/// <summary>
		/// UIntPtr follows the native pointer width, so the size keeps its full range on both
		/// 32-bit and 64-bit processes.
		/// </summary>
		[DllImport (CVCORELIB, EntryPoint = "CVCBufferGetSize")]
		public static extern int BufferGetSize(IntPtr hBuffer, out UIntPtr Size);
		[DllImport (CVCORELIB, EntryPoint = "CVCBufferGetCapacity")]
		public static extern int BufferGetCapacity(IntPtr hBuffer, out UIntPtr Capacity);
		[DllImport (CVCORELIB, EntryPoint = "CVCBufferGetPFNCValue")]
		public static extern int BufferGetPFNCValue(IntPtr hBuffer, out UInt32 PixelFormat);
		/// <summary>
		/// This overload and the StringBuilder overload below bind to the same native entry point.
		/// This one hands over a raw pointer and receives the length through out.
		/// </summary>
		[DllImport (CVCORELIB, EntryPoint = "CVCGetPFNCValueNameW")]
		public static extern int GetPFNCValueName(UInt32 PixelFormat, IntPtr name, out IntPtr nameLength);
		/// <summary>
		/// CharSet.Unicode with LPWStr marshals the name as UTF-16. Because the length is passed by
		/// ref, the caller's value goes in and the native value comes back.
		/// </summary>
		[DllImport (CVCORELIB, EntryPoint = "CVCGetPFNCValueNameW", CharSet = CharSet.Unicode)]
		public static extern int GetPFNCValueName(UInt32 PixelFormat, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref IntPtr NameLength);
		[DllImport (CVCORELIB, EntryPoint = "CVCBufferGetRank")]
		public static extern int BufferGetRank(IntPtr hBuffer, out int Rank);
		/// <summary>
		/// Lengths come back as a 64-bit long on every platform, while the increments in the next
		/// import are pointer-sized.
		/// </summary>
		[DllImport (CVCORELIB, EntryPoint = "CVCBufferGetLength")]
		public static extern int BufferGetLength(IntPtr hBuffer, int Dimension, out long Length);
		[DllImport (CVCORELIB, EntryPoint = "CVCBufferGetIncrement")]
		public static extern int BufferGetIncrement(IntPtr hBuffer, int Dimension, out IntPtr Increment);

		// Functions for plane objects
		[DllImport (CVCORELIB, EntryPoint = "CVCIsPlane")]
		public static extern bool IsPlane(IntPtr hPlane);
		[DllImport (CVCORELIB, EntryPoint = "CVCPlaneGetRole")]
		public static extern int PlaneGetRole(IntPtr hPlane, out int Role);
		[DllImport (CVCORELIB, EntryPoint = "CVCPlaneGetDataType")]
		public static extern int PlaneGetDataType(IntPtr hPlane, out int DataType);
		[DllImport (CVCORELIB, EntryPoint = "CVCPlaneGetBasePtr")]
		public static extern int PlaneGetBasePtr(IntPtr hPlane, out IntPtr pBase);
		[DllImport (CVCORELIB, EntryPoint = "CVCPlaneGetRank")]
		public static extern int PlaneGetRank(IntPtr hPlane, out int Rank);
		[DllImport (CVCORELIB, EntryPoint = "CVCPlaneGetLength")]
		public static extern int PlaneGetLength(IntPtr hPlane, int Dimension, out long Length);
		[DllImport (CVCORELIB, EntryPoint = "CVCPlaneGetIncrement")]
		public static extern int PlaneGetIncrement(IntPtr hPlane, int Dimension, out IntPtr Increment);
		/// <summary>
		/// A single call returns the start pointer and both step values for the plane at PlaneIndex
		/// of the object.
		/// </summary>
		[DllImport (CVCORELIB, EntryPoint = "CVCPlaneGetPixelPointer")]
		public static extern int PlaneGetPixelPointer(IntPtr hObj, int PlaneIndex, out IntPtr pScan0, out IntPtr XInc, out IntPtr YInc);

		// Functions for plane enumeration objects
		[DllImport (CVCORELIB, EntryPoint = "CVCIsPlaneEnum")]
		public static extern bool IsPlaneEnum (IntPtr hPlaneEnum);
		[DllImport (CVCORELIB, EntryPoint = "CVCPlaneEnumGetCount")]
		public static extern int PlaneEnumGetCount(IntPtr hPlaneEnum, out int NumElements);
		[DllImport (CVCORELIB, EntryPoint = "CVCPlaneEnumGetAt")]
		public static extern int PlaneEnumGetAt(IntPtr hPlaneEnum, int Index, out IntPtr hPlane);

		// Functions for transformation objects
		[DllImport(CVCORELIB, EntryPoint = "CVCIsTransformation")]
		public static extern bool IsTransformation(IntPtr hTransformation);
		[DllImport (CVCORELIB, EntryPoint = "CVCTGetKind")]
		public static extern int TransformationGetKind(IntPtr hTransformation, out int Kind);
		[DllImport (CVCORELIB, EntryPoint = "CVCTGetCoefficientCount")]
		public static extern int TransformationGetCoefficientCount(IntPtr hTransformation, out int Count);
		/// <summary>
		/// The native call gets no array length, so the caller must allocate at least as many
		/// doubles as TransformationGetCoefficientCount reports.
		/// </summary>
		[DllImport (CVCORELIB, EntryPoint = "CVCTGetCoefficients")]
		public static extern int TranformationGetCoefficients(IntPtr hTransformation, double[] Coefficients);
		/// <summary>
		/// The native call also gets no length here, so the array must hold at least the count
		/// reported by TransformationGetCoefficientCount.
		/// </summary>
		[DllImport (CVCORELIB, EntryPoint = "CVCTSetCoefficients")]
		public static extern int TransformationSetCoefficients(IntPtr hTransformation, double[] Coefficients);
	}
}
