/*
 * Declares the dispatch interface that CVgrabberClass implements: the same capability flags,
 * settable properties and command methods. Each member is keyed by a DispId, so late-bound calls
 * resolve by number rather than by name. FHidden marks the interface as not meant for display to
 * users, and FDispatchable marks it as callable through IDispatch.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CVGRABBERLib
{
	/// <summary>
	/// Dispatch-only interface: InterfaceIsIDispatch routes calls through IDispatch by DispId. The ids
	/// must stay equal to those on CVgrabberClass.
	/// </summary>
	[ComImport]
	[Guid("4FC36255-4B46-11D3-9912-0060082C35E6")]
	[TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _DCVgrabber
	{
		[DispId(1)]
		bool CanGrabber { get; }

		[DispId(2)]
		bool CanPingPong { get; }

		[DispId(3)]
		bool CanTrigger { get; }

		[DispId(4)]
		bool CanBoardSelect { get; }

		[DispId(5)]
		bool CanLinescan { get; }

		[DispId(6)]
		bool CanCameraSelect { get; }

		/// <summary>
		/// The getter and setter are separate dispatch invocations that share DispId 7. The same
		/// holds for CamPort, Board, VBToWait and Image.
		/// </summary>
		[DispId(7)]
		TriggerMode TriggerMode { get; set; }

		[DispId(8)]
		int CamPort { get; set; }

		[DispId(9)]
		int Board { get; set; }

		[DispId(10)]
		int VBToWait { get; set; }

		[DispId(11)]
		int Image { get; set; }

		[DispId(12)]
		int NumPorts { get; }

		[DispId(13)]
		bool CanGrab2 { get; }

		[DispId(14)]
		bool CanRingBuffer { get; }

		[DispId(15)]
		bool CanPropertyChange { get; }

		[DispId(16)]
		bool CanImageRect { get; }

		[DispId(17)]
		bool CanBoardSelect2 { get; }

		[DispId(18)]
		bool CanCameraSelect2 { get; }

		[DispId(19)]
		bool CanSoftwareTrigger { get; }

		[DispId(20)]
		bool CanDeviceControl { get; }

		[DispId(21)]
		bool CanBasicDigIO { get; }

		[DispId(22)]
		int NumBoards { get; }

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(23)]
		bool GenerateSoftwareTrigger(int TriggerID);

		/// <summary>
		/// These signatures repeat those on CVgrabberClass. A change to a parameter's type or to
		/// whether it is passed by reference must be made in both places to keep the two
		/// declarations matching.
		/// </summary>
		[DispId(24)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		bool ImageSize(ImageRectCommand ImageRectCommand, ref int Width, ref int Height);

		[DispId(25)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		bool ImageOffset(ImageRectCommand ImageRectCommand, ref int OffsetX, ref int OffsetY);

		[DispId(26)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		bool SendStringCommand(int CommandID, [MarshalAs(UnmanagedType.BStr)] string CommandParameter, [MarshalAs(UnmanagedType.BStr)] string CommandAnswer, ref int CommandAnswerSize);

		[DispId(27)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		bool SendBinaryCommand(int CommandID, ref int CommandParameter, int CommandParameterSize, ref int CommandAnswer, ref int CommandAnswerSize);

		/// <summary>
		/// Returns its answer as a BSTR, whereas SendStringCommand only passes its answer size back
		/// through a ref int.
		/// </summary>
		[return: MarshalAs(UnmanagedType.BStr)]
		[DispId(28)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		string SendStringCommandEx(int CommandID, DcOperation CommandOperation, [MarshalAs(UnmanagedType.BStr)] string CommandParameter);

		/// <summary>
		/// Uses the standard About-box dispatch id, -552.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(-552)]
		void AboutBox();
	}
}
