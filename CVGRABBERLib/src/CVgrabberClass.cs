/*
 * Managed wrapper for a COM grabber control. Because of ComImport, instances are backed by the
 * registered COM class with this Guid, and every extern member forwards to that object. The
 * capability flags and counts can only be read, while TriggerMode, CamPort, Board, VBToWait and
 * Image can also be set. The three events correspond to the _DCVgrabberEvents source interface
 * named below.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CVGRABBERLib
{
	/// <summary>
	/// The source-interface name ends in a double null, the delimited-list form that the string
	/// constructor of ComSourceInterfaces expects.
	/// </summary>
	[ComSourceInterfaces("CVGRABBERLib._DCVgrabberEvents\0\0")]
	[Guid("4FC36257-4B46-11D3-9912-0060082C35E6")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
	public class CVgrabberClass : _DCVgrabber, CVgrabber, _DCVgrabberEvents_Event
	{
		[DispId(1)]
		public virtual extern bool CanGrabber { get; }

		[DispId(2)]
		public virtual extern bool CanPingPong { get; }

		[DispId(3)]
		public virtual extern bool CanTrigger { get; }

		[DispId(4)]
		public virtual extern bool CanBoardSelect { get; }

		[DispId(5)]
		public virtual extern bool CanLinescan { get; }

		[DispId(6)]
		public virtual extern bool CanCameraSelect { get; }

		[DispId(7)]
		public virtual extern TriggerMode TriggerMode { get; set; }

		[DispId(8)]
		public virtual extern int CamPort { get; set; }

		[DispId(9)]
		public virtual extern int Board { get; set; }

		[DispId(10)]
		public virtual extern int VBToWait { get; set; }

		[DispId(11)]
		public virtual extern int Image { get; set; }

		[DispId(12)]
		public virtual extern int NumPorts { get; }

		[DispId(13)]
		public virtual extern bool CanGrab2 { get; }

		[DispId(14)]
		public virtual extern bool CanRingBuffer { get; }

		[DispId(15)]
		public virtual extern bool CanPropertyChange { get; }

		[DispId(16)]
		public virtual extern bool CanImageRect { get; }

		[DispId(17)]
		public virtual extern bool CanBoardSelect2 { get; }

		[DispId(18)]
		public virtual extern bool CanCameraSelect2 { get; }

		[DispId(19)]
		public virtual extern bool CanSoftwareTrigger { get; }

		[DispId(20)]
		public virtual extern bool CanDeviceControl { get; }

		[DispId(21)]
		public virtual extern bool CanBasicDigIO { get; }

		[DispId(22)]
		public virtual extern int NumBoards { get; }

		/// <summary>
		/// The event accessors are extern like the other members, so subscribing reaches the
		/// runtime rather than a managed field. Handlers run when the COM object calls the matching
		/// _DCVgrabberEvents method.
		/// </summary>
		public virtual extern event _DCVgrabberEvents_ImageUpdatedEventHandler ImageUpdated;

		public virtual extern event _DCVgrabberEvents_CVCErrorEventHandler CVCError;

		public virtual extern event _DCVgrabberEvents_ImagePropertyChangedEventHandler ImagePropertyChanged;

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(23)]
		public virtual extern bool GenerateSoftwareTrigger(int TriggerID);

		/// <summary>
		/// The ImageRectCommand value selects the operation. Width and Height are passed by
		/// reference, so one call can send values in and receive values back. ImageOffset follows
		/// the same pattern for OffsetX and OffsetY.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(24)]
		public virtual extern bool ImageSize(ImageRectCommand ImageRectCommand, ref int Width, ref int Height);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(25)]
		public virtual extern bool ImageOffset(ImageRectCommand ImageRectCommand, ref int OffsetX, ref int OffsetY);

		/// <summary>
		/// CommandParameter and CommandAnswer are both marshaled as BSTRs passed by value; only
		/// CommandAnswerSize is passed by reference.
		/// </summary>
		[DispId(26)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		public virtual extern bool SendStringCommand(int CommandID, [MarshalAs(UnmanagedType.BStr)] string CommandParameter, [MarshalAs(UnmanagedType.BStr)] string CommandAnswer, ref int CommandAnswerSize);

		/// <summary>
		/// The parameter and the answer are single ints passed by reference, each paired with an
		/// explicit size argument.
		/// </summary>
		[DispId(27)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		public virtual extern bool SendBinaryCommand(int CommandID, ref int CommandParameter, int CommandParameterSize, ref int CommandAnswer, ref int CommandAnswerSize);

		/// <summary>
		/// Takes a DcOperation along with the command id and returns its answer as a BSTR,
		/// converted to a managed string.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(28)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string SendStringCommandEx(int CommandID, DcOperation CommandOperation, [MarshalAs(UnmanagedType.BStr)] string CommandParameter);

		/// <summary>
		/// -552 is the standard OLE dispatch id for an About box, so containers can invoke it
		/// without knowing this type.
		/// </summary>
		[DispId(-552)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		public virtual extern void AboutBox();
	}
}
