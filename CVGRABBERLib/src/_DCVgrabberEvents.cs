/*
 * Outgoing dispatch interface that the COM control calls back on; _DCVgrabberEvents_SinkHelper
 * implements it and forwards each call to a delegate.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CVGRABBERLib
{
	[Guid("4FC36256-4B46-11D3-9912-0060082C35E6")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComImport]
	public interface _DCVgrabberEvents
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void ImageUpdated();

		/// <summary>
		/// Continue is passed by reference, so a handler's assignment travels back to the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(2)]
		void CVCError(ErrorCode ErrorCode, [MarshalAs(UnmanagedType.BStr)] string ErrorString, ref bool Continue);

		/// <summary>
		/// Answer is likewise passed by reference, so the handler's choice returns to the control.
		/// </summary>
		[DispId(3)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void ImagePropertyChanged(ImagePropertyChangedReason ReasonForCall, ref ImagePropertyChangedAnswer Answer, int Reserved1, int Reserved2);
	}
}
