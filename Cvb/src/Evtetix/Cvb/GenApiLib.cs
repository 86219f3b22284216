/*
 * Declares the native entry points of the CVGenApi library for the rest of this assembly to call.
 * A node map handle is passed to the NM functions, and NMGetNode turns a node name into a node
 * handle that the N functions take. Every function returns an int status, except IsNodeMap and
 * IsNode, which return bool. Each text result has two overloads on the same entry point: one takes
 * a raw buffer pointer and returns the size through an out parameter, and the other marshals a
 * StringBuilder and passes the size by reference. Sizes are IntPtr, so they are pointer-width.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Evtetix.Cvb {
   /// <summary>
   /// Turns off the runtime's unmanaged-code permission check on each call into these methods.
   /// Keeping the class internal means only this assembly can reach them.
   /// </summary>
   [SuppressUnmanagedCodeSecurity]
   internal static class GenApiLib {
      #region Versioning
      /// <summary>
      /// This is a bare module name, so the runtime loader adds the platform's library prefix and
      /// extension when it resolves it.
      /// </summary>
      public const string GENAPILIB = "CVGenApi";
      /// <summary>
      /// The major, minor and sub-minor parts come back in three separate out ints. The return
      /// value is the status code, not a version.
      /// </summary>
      [DllImport(GENAPILIB)]
      public static extern int GetGenApiVersion(
         out int versionMajor,
         out int versionMinor,
         out int versionSubMinor);
      #endregion

      #region NodeMap Functions

      /// <summary>
      /// With no MarshalAs attribute, the bool return is marshalled as a 4-byte Win32 BOOL.
      /// </summary>
      [DllImport(GENAPILIB)]
      public static extern bool IsNodeMap(IntPtr nodeMap);

      [DllImport(GENAPILIB)]
      public static extern int NMNodeCount(IntPtr nodeMap, out int nodeCount);

      /// <summary>
      /// The marshaller allocates a UTF-16 buffer the size of the builder's Capacity. The size
      /// passed in should therefore not exceed that capacity, and the native side can update it
      /// through the ref.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMListNodeW", CharSet = CharSet.Unicode)]
      public static extern int NMListNode(IntPtr nodeMap, int index, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder nodeName, ref IntPtr nodeNameLength);
      /// <summary>
      /// This overload passes a raw pointer instead of a managed buffer, and the size is only read
      /// back from the native side.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMListNodeW", CharSet = CharSet.Unicode)]
      public static extern int NMListNode(IntPtr nodeMap, int index, IntPtr nodeName, out IntPtr nodeNameLength);

      /// <summary>
      /// CharSet.Unicode sends the name as UTF-16 to the W entry point. The resulting node handle
      /// comes back in node.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMGetNodeW", CharSet = CharSet.Unicode)]
      public static extern int NMGetNode(IntPtr nodeMap, string nodeName, out IntPtr node);

      /// <summary>
      /// The cmd value selects which piece of node map information is read. The float, integer and
      /// string variants below use the same pattern.
      /// </summary>
      [DllImport(GENAPILIB)]
      public static extern int NMInfoAsBoolean(IntPtr nodeMap, int cmd, out bool info);

      [DllImport(GENAPILIB)]
      public static extern int NMInfoAsFloat(IntPtr nodeMap, int cmd, out double info);

      [DllImport(GENAPILIB)]
      public static extern int NMInfoAsInteger(IntPtr nodeMap, int Cmd, out long Info);

      /// <summary>
      /// This is the pointer-and-out-size pair of NMInfoAsString. The next overload fills a
      /// StringBuilder instead.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMInfoAsStringW", CharSet = CharSet.Unicode)]
      public static extern int NMInfoAsString(IntPtr nodeMap, int cmd,
         IntPtr info, out IntPtr infoSize);

      [DllImport(GENAPILIB, EntryPoint = "NMInfoAsStringW", CharSet = CharSet.Unicode)]
      public static extern int NMInfoAsString(IntPtr nodeMap, int cmd,
         [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder Info, ref IntPtr infoSize);

      /// <summary>
      /// The delegate is marshalled to a native function pointer for the duration of this call.
      /// pPrivate is an opaque pointer given to the native side alongside it.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMLoadSetW", CharSet = CharSet.Unicode)]
      public static extern int NMLoadSet(IntPtr nodeMap, string filename, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);

      /// <summary>
      /// This is the same as NMLoadSet plus a validate flag.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMLoadSetExW", CharSet = CharSet.Unicode)]
      public static extern int NMLoadSetEx(IntPtr nodeMap, string filename, bool validate, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);

      /// <summary>
      /// The settings come from the text in settings rather than from a file.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMLoadSetStringW", CharSet = CharSet.Unicode)]
      public static extern int NMLoadSetString(IntPtr nodeMap, string settings, bool validate, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);

      [DllImport(GENAPILIB, EntryPoint = "NMSaveSetW", CharSet = CharSet.Unicode)]
      public static extern int NMSaveSet(IntPtr nodeMap, string filename, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);

      /// <summary>
      /// nodeList restricts which nodes are written, which NMSaveSet does not accept.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMSaveSetExW", CharSet = CharSet.Unicode)]
      public static extern int NMSaveSetEx(IntPtr nodeMap, string filename, string nodeList, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);

      /// <summary>
      /// The saved settings are written into caller memory at settings, and their size comes back
      /// through settingsSize.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMSaveSetStringW", CharSet = CharSet.Unicode)]
      public static extern int NMSaveSetString(IntPtr nodeMap, IntPtr settings, out IntPtr settingsSize, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);
      [DllImport(GENAPILIB, EntryPoint = "NMSaveSetStringW", CharSet = CharSet.Unicode)]
      public static extern int NMSaveSetString(IntPtr nodeMap, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder settings, ref IntPtr settingsSize, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);

      [DllImport(GENAPILIB, EntryPoint = "NMSaveSetStringExW", CharSet = CharSet.Unicode)]
      public static extern int NMSaveSetStringEx(IntPtr nodeMap, IntPtr settings, out IntPtr settingsSize, string nodeList, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);
      [DllImport(GENAPILIB, EntryPoint = "NMSaveSetStringExW", CharSet = CharSet.Unicode)]
      public static extern int NMSaveSetStringEx(IntPtr nodeMap, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder settings, ref IntPtr settingsSize, string nodeList, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);

      /// <summary>
      /// Both names cross as UTF-16 strings. filename is the local file path, and
      /// fileSelectorEntryName names the entry.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMDownloadFileW", CharSet = CharSet.Unicode)]
      public static extern int NMDownloadFile(IntPtr nodeMap,
         [MarshalAs(UnmanagedType.LPWStr)] string fileSelectorEntryName, [MarshalAs(UnmanagedType.LPWStr)] string filename);

      /// <summary>
      /// bufferSize is passed by reference, so the native side can report a size back.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMDownloadFileMemoryW", CharSet = CharSet.Unicode)]
      public static extern int NMDownloadFileMemory(IntPtr nodeMap,
         [MarshalAs(UnmanagedType.LPWStr)] string fileSelectorEntryName, IntPtr pBuffer, ref IntPtr bufferSize);

      [DllImport(GENAPILIB, EntryPoint = "NMUploadFileW", CharSet = CharSet.Unicode)]
      public static extern int NMUploadFile(IntPtr nodeMap,
         [MarshalAs(UnmanagedType.LPWStr)] string fileSelectorEntryName, [MarshalAs(UnmanagedType.LPWStr)] string filename);

      /// <summary>
      /// Unlike the download form, bufferSize here is passed by value.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NMUploadFileMemoryW", CharSet = CharSet.Unicode)]
      public static extern int NMUploadFileMemory(IntPtr nodeMap,
         [MarshalAs(UnmanagedType.LPWStr)] string fileSelectorEntryName, IntPtr pBuffer, IntPtr bufferSize);

      /// <summary>
      /// deltaMs is an int count of milliseconds.
      /// </summary>
      [DllImport(GENAPILIB)]
      public static extern int NMPollNodes(IntPtr nodeMap, int deltaMs);

      #endregion

      #region GenApi Node
      [DllImport(GENAPILIB)]
      public static extern bool IsNode(IntPtr node);

      /// <summary>
      /// The node type is returned as a raw int in type.
      /// </summary>
      [DllImport(GENAPILIB)]
      public static extern int NType(IntPtr node, out int type);

      [DllImport(GENAPILIB)]
      public static extern int NInvalidate(IntPtr node);

      /// <summary>
      /// The native side keeps this callback after the call returns, since it is later removed by
      /// handle. The managed delegate must therefore stay referenced until NDeregisterUpdate, or
      /// the garbage collector may free it.
      /// </summary>
      [DllImport(GENAPILIB)]
      public static extern int NRegisterUpdate(IntPtr node, global::Cvb.GenApi.TFNode callback, IntPtr pPrivate, out IntPtr handle);

      /// <summary>
      /// handle must be the value that NRegisterUpdate returned for this node.
      /// </summary>
      [DllImport(GENAPILIB)]
      public static extern int NDeregisterUpdate(IntPtr node, IntPtr handle);

      [DllImport(GENAPILIB)]
      public static extern int NInfoAsBoolean(IntPtr node, int cmd, out bool info);

      [DllImport(GENAPILIB)]
      public static extern int NInfoAsFloat(IntPtr node, int cmd, out double info);

      [DllImport(GENAPILIB)]
      public static extern int NInfoAsInteger(IntPtr node, int cmd, out long info);

      [DllImport(GENAPILIB, EntryPoint = "NInfoAsStringW", CharSet = CharSet.Unicode)]
      public static extern int NInfoAsString(IntPtr node, int cmd,
      IntPtr Info, out IntPtr infoSize);

      [DllImport(GENAPILIB, EntryPoint = "NInfoAsStringW", CharSet = CharSet.Unicode)]
      public static extern int NInfoAsString(IntPtr node, int cmd,
      [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder info, ref IntPtr infoSize);

      /// <summary>
      /// index picks one enumeration entry, which returns both an integer value and a text value.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NInfoEnumW", CharSet = CharSet.Unicode)]
      public static extern int NInfoEnum(IntPtr node, int index, out long integerValue,
      IntPtr StringValue, out IntPtr StringValueSize);
      [DllImport(GENAPILIB, EntryPoint = "NInfoEnumW", CharSet = CharSet.Unicode)]
      public static extern int NInfoEnum(IntPtr node, int index, out long integerValue,
      [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder stringValue, ref IntPtr stringValueSize);

      /// <summary>
      /// list selects which list of the node is counted. The count bounds the index that NList
      /// takes.
      /// </summary>
      [DllImport(GENAPILIB)]
      public static extern int NListCount(IntPtr node, int list, out int nodeCount);

      [DllImport(GENAPILIB, EntryPoint = "NListW", CharSet = CharSet.Unicode)]
      public static extern int NList(IntPtr node, int list, int index,
      IntPtr Entry, out IntPtr entrySize);
      /// <summary>
      /// The index runs from zero to one less than the NListCount result for the same list value.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NListW", CharSet = CharSet.Unicode)]
      public static extern int NList(IntPtr node, int list, int index,
      [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder entry, ref IntPtr entrySize);

      [DllImport(GENAPILIB)]
      public static extern int NGetAsBoolean(IntPtr node, out bool value);

      [DllImport(GENAPILIB)]
      public static extern int NGetAsFloat(IntPtr node, out double value);

      [DllImport(GENAPILIB)]
      public static extern int NGetAsInteger(IntPtr node, out long value);

      [DllImport(GENAPILIB, EntryPoint = "NGetAsStringW", CharSet = CharSet.Unicode)]
      public static extern int NGetAsString(IntPtr node, IntPtr value, out IntPtr entrySize);
      [DllImport(GENAPILIB, EntryPoint = "NGetAsStringW", CharSet = CharSet.Unicode)]
      public static extern int NGetAsString(IntPtr node, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder value, ref IntPtr valueSize);

      /// <summary>
      /// address is a 64-bit offset. The caller owns pBuffer, and bufferSize is passed by value as
      /// its length.
      /// </summary>
      [DllImport(GENAPILIB)]
      public static extern int NGetAsMemory(IntPtr node, long address,
      IntPtr pBuffer, IntPtr bufferSize);

      [DllImport(GENAPILIB)]
      public static extern int NSetAsBoolean(IntPtr node, bool value);

      [DllImport(GENAPILIB)]
      public static extern int NSetAsFloat(IntPtr node, double value);

      [DllImport(GENAPILIB)]
      public static extern int NSetAsInteger(IntPtr node, long value);

      /// <summary>
      /// The value is sent as UTF-16 to the W entry point.
      /// </summary>
      [DllImport(GENAPILIB, EntryPoint = "NSetAsStringW", CharSet = CharSet.Unicode)]
      public static extern int NSetAsString(IntPtr node, string value);

      /// <summary>
      /// This mirrors NGetAsMemory: the caller provides the buffer and its length, starting at
      /// address.
      /// </summary>
      [DllImport(GENAPILIB)]
      public static extern int NSetAsMemory(IntPtr node, long address,
      IntPtr pBuffer, IntPtr bufferSize);

      /// <summary>
      /// The verify mode travels as a raw int, read here and written by NSetVerifyMode.
      /// </summary>
      [DllImport(GENAPILIB)]
      public static extern int NGetVerifyMode(IntPtr node, out int mode);

      [DllImport(GENAPILIB)]
      public static extern int NSetVerifyMode(IntPtr node, int mode);
      #endregion
   }
}
