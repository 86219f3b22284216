/*
 * Declares P/Invoke entry points into the native CVGenApiGrid library for creating a grid, reading
 * and setting its node map, selection, expansion and display options, and registering event
 * callbacks. Grids and node maps cross the boundary as IntPtr handles, and most entry points
 * return an int status and hand back results through out parameters. The only managed logic is
 * GetNodeNameForIndex, which calls the native name function twice: once to learn the buffer size
 * and once to fill a buffer of that size. Callback delegates are marshaled as function pointers,
 * so managed code must keep a registered delegate referenced until it is unregistered, or the
 * garbage collector may free it.
 */
#region Using directives

using System;
using System.Runtime.InteropServices;
using System.Text;

#endregion

namespace Evtetix.Cvb {
	/// <summary>
	/// A class wrapping unmanaged functions into CVGenApiGrid.dll
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity()]
	internal static class GenApiGridLib {
		/// <summary>
		/// No extension is given, so on Windows the loader appends .dll when it resolves the
		/// library on the first call.
		/// </summary>
		private const string CVGENAPIGRIDLIB = "CVGenApiGrid"; // name of the dll that is referenced


		#region DLL Import - Control handling

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CreateCVGenApiGrid")]
		public static extern IntPtr Create();

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CreateCVGenApiGridFromParent")]
		public static extern IntPtr CreateFromParent(IntPtr hParent, int x, int y, int width, int height);

		/// <summary>
		/// Takes an existing grid handle plus a parent window and rectangle, unlike
		/// CreateFromParent, which takes only the parent and rectangle and returns a new handle.
		/// </summary>
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGCreate")]
		public static extern int CreateWindow(IntPtr hGrid, IntPtr hParent, int x, int y, int width, int height);

		/// <summary>
		/// The window handle comes back through the out parameter, while the return value carries
		/// the status.
		/// </summary>
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGGetWindowHandle")]
		public static extern int GetHwnd(IntPtr hGrid, out IntPtr /*HWND*/ hWindow);

		#endregion


		#region DLL Import - Model data

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGGetNodeMap")]
		public static extern int GetNodeMap(IntPtr hGrid, out IntPtr hNodeMap);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGSetNodeMap")]
		public static extern int SetNodeMap(IntPtr hGrid, IntPtr hNodeMap);

		/// <summary>
		/// Index parameters throughout this class are Int32, so the count from here bounds the
		/// indexes the other calls take.
		/// </summary>
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGGetNumNodes")]
		public static extern int GetNumNodes(IntPtr hGrid, out int numNodes);

		// This is really ugly, but we intentionally have two different overloads of CVGGGetNodeNameForIndex
		// where the function with a StringBuilder will be used normally, but when requesting the buffer length
		// we use the zero-IntPtr version to stick with the behavior as documented.
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGGetNodeNameForIndex")]
		private static extern int GetNodeNameForIndex(IntPtr hGrid, Int32 nodeIndex, IntPtr nodeNameBuffer,
																									out IntPtr nodeNameBufferLength);

		/// <summary>
		/// Paired with the private IntPtr overload above; the StringBuilder's capacity sets the
		/// size of the ANSI buffer passed to native code, and the length goes in by ref.
		/// </summary>
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGGetNodeNameForIndex", CharSet = CharSet.Ansi)]
		private static extern int GetNodeNameForIndex(IntPtr hGrid, Int32 nodeIndex, [MarshalAs(UnmanagedType.LPStr)] StringBuilder nodeNameBuffer,
																									ref IntPtr nodeNameBufferLength);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGFindIndexForNodeName", CharSet = CharSet.Ansi)]
		public static extern int FindIndexForNodeName(IntPtr hGrid, string nodeName, out Int32 nodeIndex);

		/// <summary>
		/// Binds the Ex entry point, which takes an extra startIndex; C# overload resolution picks
		/// this version by argument count.
		/// </summary>
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGFindIndexForNodeNameEx", CharSet = CharSet.Ansi)]
		public static extern int FindIndexForNodeName(IntPtr hGrid, string nodeName, Int32 startIndex, out Int32 nodeIndex);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGGetSelectedNode")]
		public static extern int GetSelectedNode(IntPtr hGrid, out Int32 nodeIndex);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGSetSelectedNode")]
		public static extern int SetSelectedNode(IntPtr hGrid, Int32 nodeIndex);

		#endregion


		#region DLL Import - GUI handling

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGHitTest")]
		public static extern int HitTest(IntPtr hGrid, Int32 x, Int32 y, out Int32 nodeIndex);

		/// <summary>
		/// Bool parameters without MarshalAs use the default marshaling as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGExpand")]
		public static extern int Expand(IntPtr hGrid, Int32 nodeIndex, bool expand);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGExpandAll")]
		public static extern int ExpandAll(IntPtr hGrid, bool expand);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGIsExpanded")]
		public static extern int IsExpanded(IntPtr hGrid, Int32 nodeIndex, out bool expanded);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGGetIndent")]
		public static extern int GetIndent(IntPtr hGrid, Int32 nodeIndex, out Int32 level);

		/// <summary>Set or get visibility of 'confusing' features.</summary>
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGGetMaxVisibility")]
		public static extern int GetMaxVisibility(IntPtr hGrid, out Int32 maxVisibility);
		/// <summary>
		/// Setter for the same value the summary above describes, passed as a raw Int32.
		/// </summary>
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGSetMaxVisibility")]
		public static extern int SetMaxVisibility(IntPtr hGrid, Int32 maxVisibility);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGGetPollingEnabled")]
		public static extern int GetPollingEnabled(IntPtr hGrid, out bool enabled);
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGSetPollingEnabled")]
		public static extern int SetPollingEnabled(IntPtr hGrid, bool enabled);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGGetShowDescription")]
		public static extern int GetShowDescription(IntPtr hGrid, out bool enabled);
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGSetShowDescription")]
		public static extern int SetShowDescription(IntPtr hGrid, bool enabled);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGGetSplitterPos")]
		public static extern int GetSplitterPos(IntPtr hGrid, Int32 splitterID, out Int32 pos);
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGSetSplitterPos")]
		public static extern int SetSplitterPos(IntPtr hGrid, Int32 splitterID, Int32 pos);

		#endregion


		#region DLL Import - Event notifications

		/// <summary>
		/// The callbackID from the out parameter is the value the matching Unregister call needs.
		/// </summary>
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGRegisterError")]
		public static extern int RegisterError(IntPtr hGrid, ErrorCallback callback, IntPtr pPrivate, out UIntPtr callbackID);
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGUnregisterError")]
		public static extern int UnregisterError(IntPtr hGrid, UIntPtr callbackID);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGRegisterVisibleNodeUpdated")]
		public static extern int RegisterVisibleNodeUpdated(IntPtr hGrid, NodeUpdatedCallback callback, IntPtr pPrivate, out UIntPtr callbackID);
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGUnregisterVisibleNodeUpdated")]
		public static extern int UnregisterVisibleNodeUpdated(IntPtr hGrid, UIntPtr callbackID);

		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGRegisterSelectionChanged")]
		public static extern int RegisterSelectionChanged(IntPtr hGrid, SelectionChangedCallback callback, IntPtr pPrivate, out UIntPtr callbackID);
		[DllImport(CVGENAPIGRIDLIB, EntryPoint = "CVGGUnregisterSelectionChanged")]
		public static extern int UnregisterSelectionChanged(IntPtr hGrid, UIntPtr callbackID);

		#endregion


		// Declare a delegate sharing the same signature as the callback function, that is, the same return type and parameter list.
		public delegate void ErrorCallback(
			Int32 reason,
			[In, MarshalAs(UnmanagedType.LPStr)] string message,
			ref bool cont,
			IntPtr pPrivate
		);

		/// <summary>
		/// The node name arrives as an ANSI string and is marshaled into a managed string for the
		/// delegate.
		/// </summary>
		public delegate void NodeUpdatedCallback(
			[In, MarshalAs(UnmanagedType.LPStr)] string nodeName,
			IntPtr pPrivate
		);

		/// <summary>
		/// The selection is reported as an index rather than a name; GetNodeNameForIndex turns it
		/// into a name.
		/// </summary>
		public delegate void SelectionChangedCallback(
			Int32 nodeIndex,
			IntPtr pPrivate
		);


		#region DLL Import - Win32

		/// <summary>
		/// With the flags below, NoMove | NoZOrder keeps the window's position and z-order and
		/// changes only its size.
		/// </summary>
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, Int32 x, Int32 y, Int32 width, Int32 height, SetWindowPosFlags flags);

		#endregion



		/// <summary>A utility function to wrap CVGGGetNodeNameForIndex().</summary>
		/// <param name="hGrid">A handle to the grid.</param>
		/// <param name="nodeIndex">The GUI visible index of the node whose name should be retrieved.</param>
		/// <param name="nodeName">Will hold the name of the node.</param>
		/// <returns>Zero on success, and a negative value on error.</returns>
		public static int GetNodeNameForIndex(IntPtr hGrid, Int32 nodeIndex, out string nodeName) {
			// first get the length of the buffer needed...
			IntPtr nodeNameBufferLength;
			// The first call passes a null buffer, so native code only reports the length it
			// needs.
			Int32 retVal = GetNodeNameForIndex(hGrid, nodeIndex, IntPtr.Zero, out nodeNameBufferLength);
			// A negative status or a length below 2 ends here with an empty name and the status
			// unchanged; e.g. status 0 with length 1 returns 0 and an empty string.
			if ((retVal < 0) || (nodeNameBufferLength.ToInt32() < 2)) {
				nodeName = string.Empty;
				return retVal;
			}

			// ...then allocate the buffer and pass it in
			StringBuilder sb = new StringBuilder(nodeNameBufferLength.ToInt32());
			// The second call gets a builder whose capacity equals the reported length, and the
			// length is passed in again by ref.
			retVal = GetNodeNameForIndex(hGrid, nodeIndex, sb, ref nodeNameBufferLength);
			// On a negative status the builder's contents are discarded, so callers never see a
			// partly filled name.
			if (retVal < 0)
				nodeName = string.Empty;
			else
				nodeName = sb.ToString();
			// Only the second call's status is returned, so a success from the first call is never
			// reported by itself.
			return retVal;
		}
	}
}
