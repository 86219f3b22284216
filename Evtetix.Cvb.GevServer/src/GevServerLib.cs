/*
 * Declares the entry points of the native CVGevServer library, the enums, structs and delegates
 * that cross that boundary, and managed wrappers that turn the library's string outputs into .NET
 * strings. Everything is addressed through plain nint handles: a server handle from
 * CreateGevServer, node handles from the Create...Node functions and GetNode, and a list handle
 * from CreateInterfaceList, each passed back as the first argument of later calls. Most imports
 * return an int status, and the wrappers here count any value of zero or more as success. Text
 * calls come in pairs, a W entry marshaled as UTF-16 and a plain one marshaled as ANSI, and the
 * reading wrappers hand both to StringUtilities with the wide one listed first.
 */
using nint = global::System.IntPtr;
using NodeVisibility = Evtetix.Cvb.GenApi.Visibility;
using NodeRepresentation = Evtetix.Cvb.GenApi.NumberRepresentation;
using RegNodeAccessMode = Evtetix.Cvb.GenApi.AccessMode;
using RegNodeCachingMode = Evtetix.Cvb.GenApi.CacheMode;

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Text;
using Evtetix.Cvb;
using Evtetix.Cvb.Runtime;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
  /// <summary>
  /// Removes the code-access security stack walk that would otherwise run on each of the many
  /// native calls declared below.
  /// </summary>
  [SuppressUnmanagedCodeSecurity]
  internal static class GevServerLib
  {
    #region Constants

    /// <summary>
    /// Library name shared by every DllImport below, so all entry points resolve from the same
    /// native module.
    /// </summary>
    private const string DLL = "CVGevServer";

    #endregion

    #region Enumerations

    /// <summary>
    /// Passed by value to RegisterEvent, so each member's number is what the native library
    /// receives; renumbering a member changes which event a callback is attached to.
    /// </summary>
    public enum EventID : int
    {
      Connected = 0,
      Disconnected = 1,
      AcquisitionStart = 2,
      AcquisitionStop = 3,
      ImageSnapped = 4
    }

    /// <summary>
    /// Stored as the first field of FixedSizeInitInfo, and so of DynamicSizeInitInfo too, which
    /// both go to the same CreateGevServer2 entry point; this value tells the two layouts apart.
    /// </summary>
    public enum InitType : uint
    {
      FixedSize = 1,
      DynamicSize = 2
    }

    /// <summary>
    /// First field of each data block passed to GSSendBlock, where the three SendBlock overloads
    /// share one entry point; the value marks which block layout follows it.
    /// </summary>
    public enum PayloadType : uint
    {
      Image = 1,
      File = 3,
      ChunkImage = 0x4001
    }

    /// <summary>
    /// Chooses whether a node callback registered through RegisterNodeEvent is tied to reads or to
    /// writes of that node.
    /// </summary>
    public enum NodeEventID : int
    {
      Read = 0,
      Write = 1
    }

    /// <summary>
    /// Selector for the server-level GetInfo/SetInfo calls; the integer and the string variants
    /// take the same enum.
    /// </summary>
    public enum Info : int
    {
      XMLVersionMajor = 0,
      XMLVersionMinor = 1,
      XMLVersionSubMinor = 2,
      ServerUserVersion = 3
    }

    /// <summary>
    /// Selector for every GSN...Info call, whether it reads or writes the attribute as integer,
    /// float, string or node handle; which of those forms is accepted for a given member is decided
    /// by the native library.
    /// </summary>
    public enum NodeInfo : int
    {
      Name = 0,
      DisplayName = 1,
      AccessMode = 2,
      Max = 3,
      Min = 4,
      Increment = 5,
      NumEnumEntries = 6,
      Streamable = 7,
      CachingMode = 8,
      Tooltip = 9,
      Description = 0xA,
      Visibility = 0xB,
      PollingTime = 0xC,
      EventID = 0xD,
      Namespace = 0xE,
      RegisterLength = 0xF,
      RegisterAddress = 0x10,
      NumberRepresentation = 0x11,
      Value = 0x12,
      OnValue = 0x13,
      OffValue = 0x14,
      Formula = 0x15,
      ImposedAccessMode = 0x16,
      IsImplemented = 0x17,
      IsAvailable = 0x18,
      IsLocked = 0x19,
      Alias = 0x1a,
      Sign = 0x1b,
      Unit = 0x1c,
      DisplayPrecision = 0x1d,
      Last = 0x1e,
    }

    /// <summary>
    /// Names which list of a node the GSNList, GSNGetNode, GSNAddNode and GSNRemoveNode calls work
    /// on.
    /// </summary>
    public enum NodeList : int
    {
      Child = 0,
      Selected = 1,
      Invalidator = 2,
      Addresses = 3
    }

    /// <summary>
    /// Filled by GetNodeType; Invalid is the only negative member, and the others run from 0 to
    /// 0xC.
    /// </summary>
    public enum NodeType : int
    {
      Invalid = -1,
      Unknown = 0,
      Category = 1,
      IntReg = 2,
      StringReg = 3,
      Integer = 4,
      Boolean = 5,
      Command = 6,
      Enumeration = 7,
      EnumEntry = 8,
      IntSwissKnife = 9,
      String = 0xA,
      Float = 0xB,
      FloatReg = 0xC,
    }

    #endregion

    #region Structures

    #region ImageDataBlock

    /// <summary>
    /// Sequential layout with 4-byte packing must stay in step with the native structure, so fields
    /// may not be reordered, added or resized without the same change on the native side.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ImageDataBlock
    {
      /// <summary>
      /// Sits first, at the same offset in every block layout handed to GSSendBlock.
      /// </summary>
      public PayloadType PayloadType;
      public uint PixelFormat;
      public uint Width;
      public uint Height;
      public uint XOffset;
      public uint YOffset;
      public uint XPadding;
      public uint YPadding;
      /// <summary>
      /// Last field of the base block; ExtendedChunkImageDataBlock appends its own fields directly
      /// after this one.
      /// </summary>
      public uint ActualHeight;
    }

    #endregion

    #region ExtendedChunkImageDataBlock

    /// <summary>
    /// Starts with a complete ImageDataBlock, so its leading bytes have the same layout as the
    /// plain image block and only the two chunk fields are added at the end.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ExtendedChunkImageDataBlock
    {
      /// <summary>
      /// Must stay the first field so PayloadType keeps its offset shared with the other block
      /// layouts.
      /// </summary>
      public ImageDataBlock BaseInfo;
      public uint ChunkPayloadSize;
      public uint ChunkLayoutId;
    }

    #endregion

    #region FileDataBlock

    /// <summary>
    /// Block header for file payloads; it has the same leading PayloadType field as the image
    /// blocks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct FileDataBlock
    {
      public PayloadType PayloadType;
      /// <summary>
      /// Marshaled as a pointer to an ANSI copy of the string that the marshaler creates for the
      /// duration of the call.
      /// </summary>
      [MarshalAs(UnmanagedType.LPStr)]
      public string FileName;
    }

    #endregion

    #region DynamicSizeInitInfo

    /// <summary>
    /// Extends the fixed-size init data with maximum dimensions; its BaseInfo.InitType field is the
    /// one that tells the two layouts apart.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct DynamicSizeInitInfo
    {
      /// <summary>
      /// Embedded first so the native side finds the same leading fields as in a plain
      /// FixedSizeInitInfo.
      /// </summary>
      public FixedSizeInitInfo BaseInfo;
      public uint MaxWidth;
      public uint MaxHeight;
    }

    #endregion

    #region FixedSizeInitInfo

    /// <summary>
    /// Init data for CreateGevServer2; sequential layout with 4-byte packing must match the native
    /// structure field for field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct FixedSizeInitInfo
    {
      public InitType InitType;
      public uint PixelFormat;
      /// <summary>
      /// Sent as an ANSI string pointer that the marshaler allocates for the call.
      /// </summary>
      [MarshalAs(UnmanagedType.LPStr)]
      public string PixelFormatName;
      public uint Width;
      public uint Height;
      /// <summary>
      /// Pointer-sized, so this field is 4 bytes wide in a 32-bit process and 8 in a 64-bit one,
      /// and the struct layout changes with it.
      /// </summary>
      public nint PayloadSize;
    }

    #endregion

    #endregion

    #region Delegates

    /// <summary>
    /// Signature for server events and for buffer-release callbacks; the caller must keep the
    /// delegate instance referenced for as long as the native side may call it, or the garbage
    /// collector can free the thunk it points to.
    /// </summary>
    public delegate void EventDelegate(nint pPrivate);
    /// <summary>
    /// Node read/write callback; status is passed by reference so the handler can write a status
    /// value back to the native caller. The same lifetime rule as EventDelegate applies.
    /// </summary>
    public delegate void NodeCallback(ref int status, nint PrivatePointer);

    #endregion

    #region imports

    /// <summary>
    /// Parameterless creator; the overloads below go to CreateGevServer2 with init data instead.
    /// </summary>
    [DllImport(DLL, EntryPoint = "CreateGevServer", CallingConvention = CallingConvention.StdCall)]
    public static extern nint CreateGevServer();

    /// <summary>
    /// Two overloads share the CreateGevServer2 entry point and differ only in which init structure
    /// is passed by reference.
    /// </summary>
    [DllImport(DLL, EntryPoint = "CreateGevServer2", CallingConvention = CallingConvention.StdCall)]
    public static extern nint CreateGevServer(DriverType type, ref FixedSizeInitInfo initInfo);

    [DllImport(DLL, EntryPoint = "CreateGevServer2", CallingConvention = CallingConvention.StdCall)]
    public static extern nint CreateGevServer(DriverType type, ref DynamicSizeInitInfo initInfo);

    /// <summary>
    /// callbackID receives an identifier for the registration; pPrivate is handed back to the
    /// callback unchanged as its argument.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSRegisterEvent", CallingConvention = CallingConvention.StdCall)]
    public static extern int RegisterEvent(nint server, EventID id, EventDelegate callback, nint pPrivate, out nint callbackID);

    [DllImport(DLL, EntryPoint = "GSStartIPv4", CallingConvention = CallingConvention.StdCall)]
    public static extern int StartIPv4(nint server, int ipV4);

    [DllImport(DLL, EntryPoint = "GSStop", CallingConvention = CallingConvention.StdCall)]
    public static extern int Stop(nint server);

    [DllImport(DLL, EntryPoint = "GSDriverType", CallingConvention = CallingConvention.StdCall)]
    public static extern int DriverType(nint server, out DriverType driverType);

    [DllImport(DLL, EntryPoint = "GSGetInfoAsInteger", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetInfoAsInteger(nint server, Info cmd, out long info);

    [DllImport(DLL, EntryPoint = "GSSetInfoAsInteger", CallingConvention = CallingConvention.StdCall)]
    public static extern int SetInfoAsInteger(nint server, Info cmd, long info);

    /// <summary>
    /// Private because callers reach it through the string-returning GetInfoAsString wrapper; size
    /// is exchanged by reference with the native side.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSGetInfoAsStringW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int GetInfoAsStringW(nint server, Info cmd, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, ref nint size);

    [DllImport(DLL, EntryPoint = "GSGetInfoAsString", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    private static extern int GetInfoAsString(nint server, Info cmd, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref nint size);

    /// <summary>
    /// Setters take a plain string, which the marshaler converts per call, so no public wrapper is
    /// needed for them.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSSetInfoAsStringW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int SetInfoAsStringW(nint server, Info cmd, string info);

    [DllImport(DLL, EntryPoint = "GSSetInfoAsString", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern int SetInfoAsString(nint server, Info cmd, string info);

    [DllImport(DLL, EntryPoint = "GSGetLocalIPv4", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetLocalIPv4(nint server, out int ipV4, out ushort port);

    [DllImport(DLL, EntryPoint = "GSGetRemoteIPv4", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetRemoteIPv4(nint server, out int ipV4, out ushort port);

    [DllImport(DLL, EntryPoint = "GSGetPacketResendBuffers", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetPacketResendBuffers(nint server, out int numResends);

    [DllImport(DLL, EntryPoint = "GSSetPacketResendBuffers", CallingConvention = CallingConvention.StdCall)]
    public static extern int SetPacketResendBuffers(nint server, int numResends);

    /// <summary>
    /// imageBlockRelease and pPrivate let the native side report when it is done with the image;
    /// the delegate must stay referenced until that callback has run.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSSendImageCB", CallingConvention = CallingConvention.StdCall)]
    public static extern int SendImage(nint server, nint image, EventDelegate imageBlockRelease, nint pPrivate);

    /// <summary>
    /// Three SendBlock overloads bind to GSSendBlock and differ only in the header struct passed by
    /// reference; blockSize is the byte count of the memory at pBlock.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSSendBlock", CallingConvention = CallingConvention.StdCall)]
    public static extern int SendBlock(nint server, ref ImageDataBlock blockInfo, nint pBlock, UIntPtr blockSize, EventDelegate blockRelease, nint pPrivate);

    [DllImport(DLL, EntryPoint = "GSSendBlock", CallingConvention = CallingConvention.StdCall)]
    public static extern int SendBlock(nint server, ref ExtendedChunkImageDataBlock blockInfo, nint pBlock, UIntPtr blockSize, EventDelegate blockRelease, nint pPrivate);

    [DllImport(DLL, EntryPoint = "GSSendBlock", CallingConvention = CallingConvention.StdCall)]
    public static extern int SendBlock(nint server, ref FileDataBlock blockInfo, nint pBlock, UIntPtr blockSize, EventDelegate blockRelease, nint pPrivate);

    [DllImport(DLL, EntryPoint = "GSRegisterGenApiEvent", CallingConvention = CallingConvention.StdCall)]
    public static extern int RegisterGenApiEvent(nint server, string eventName, int nameSpace, out ushort eventID);

    /// <summary>
    /// Returns a status; the event's active state comes back through isActive, marshaled with the
    /// default rules for bool.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSIsGenApiEventActive", CallingConvention = CallingConvention.StdCall)]
    public static extern int IsGenApiEventActive(nint server, ushort eventID, out bool isActive);

    [DllImport(DLL, EntryPoint = "GSSendEvent", CallingConvention = CallingConvention.StdCall)]
    public static extern int SendEvent(nint server, ushort eventID);

    /// <summary>
    /// Node creators return a node handle directly rather than a status; each node type has a W and
    /// an ANSI variant.
    /// </summary>
    [DllImport(DLL, EntryPoint = "CreateGSCategoryNodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateCategoryNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSCategoryNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateCategoryNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSStringNodeWEx", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateStringNodeExW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSStringNodeEx", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateStringNodeEx(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSIntegerNodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateIntegerNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSIntegerNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateIntegerNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSFloatNodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateFloatNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSFloatNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateFloatNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    /// <summary>
    /// The GetNodeValue and SetNodeValue overloads are told apart by value type: long, double, bool
    /// and string each bind to a different native entry point.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSNGetAsInteger", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetNodeValue(nint node, out long value);

    [DllImport(DLL, EntryPoint = "GSNSetAsInteger", CallingConvention = CallingConvention.StdCall)]
    public static extern int SetNodeValue(nint node, long value);

    [DllImport(DLL, EntryPoint = "GSNGetAsFloat", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetNodeValue(nint node, out double value);

    [DllImport(DLL, EntryPoint = "GSNSetAsFloat", CallingConvention = CallingConvention.StdCall)]
    public static extern int SetNodeValue(nint node, double value);

    [DllImport(DLL, EntryPoint = "CreateGSBooleanNodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateBooleanNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSBooleanNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateBooleanNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSCommandNodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateCommandNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSCommandNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateCommandNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "GSNGetAsBoolean", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetNodeValue(nint node, out bool value);

    [DllImport(DLL, EntryPoint = "GSNSetAsBoolean", CallingConvention = CallingConvention.StdCall)]
    public static extern int SetNodeValue(nint node, bool value);

    [DllImport(DLL, EntryPoint = "CreateGSEnumEntryNodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateEnumEntryNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSEnumEntryNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateEnumEntryNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSEnumerationNodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateEnumerationNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSEnumerationNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateEnumerationNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    /// <summary>
    /// Private string readers; the public GetNodeValue(nint, out string) wrapper below drives them.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSNGetAsStringW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int GetNodeValueW(nint node, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, ref nint size);

    [DllImport(DLL, EntryPoint = "GSNGetAsString", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    private static extern int GetNodeValue(nint node, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref nint size);

    [DllImport(DLL, EntryPoint = "GSNSetAsStringW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int SetNodeValueW(nint node, string value);

    [DllImport(DLL, EntryPoint = "GSNSetAsString", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern int SetNodeValue(nint node, string value);

    /// <summary>
    /// Register-node creators take an address, and the string variant below also a length, besides
    /// name and namespace.
    /// </summary>
    [DllImport(DLL, EntryPoint = "CreateGSInt32NodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateInt32RegNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace, long address);

    [DllImport(DLL, EntryPoint = "CreateGSInt32Node", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateInt32RegNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace, long address);

    [DllImport(DLL, EntryPoint = "CreateGSInt64NodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateInt64RegNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace, long address);

    [DllImport(DLL, EntryPoint = "CreateGSInt64Node", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateInt64RegNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace, long address);

    [DllImport(DLL, EntryPoint = "CreateGSFloat32NodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateFloat32RegNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace, long address);

    [DllImport(DLL, EntryPoint = "CreateGSFloat32Node", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateFloat32RegNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace, long address);

    [DllImport(DLL, EntryPoint = "CreateGSFloat64NodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateFloat64RegNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace, long address);

    [DllImport(DLL, EntryPoint = "CreateGSFloat64Node", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateFloat64RegNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace, long address);

    /// <summary>
    /// Only a wide entry is imported for string register nodes, unlike the other creators which
    /// come in W/ANSI pairs.
    /// </summary>
    [DllImport(DLL, EntryPoint = "CreateGSStringNodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
    public static extern nint CreateStringRegNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace, long address, long length);

    [DllImport(DLL, EntryPoint = "CreateGSIntSwissKnifeNodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern nint CreateIntSwissKnifeNodeW(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "CreateGSIntSwissKnifeNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern nint CreateIntSwissKnifeNode(string nodeName, global::Evtetix.Cvb.GevServer.Namespace nameSpace);

    [DllImport(DLL, EntryPoint = "GSNType", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetNodeType(nint node, out NodeType type);

    [DllImport(DLL, EntryPoint = "GSNGetInfoAsInteger", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetNodeInfo(nint node, NodeInfo cmd, out long info);

    [DllImport(DLL, EntryPoint = "GSNSetInfoAsInteger", CallingConvention = CallingConvention.StdCall)]
    public static extern int SetNodeInfo(nint node, NodeInfo cmd, long info);

    [DllImport(DLL, EntryPoint = "GSNGetInfoAsFloat", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetNodeInfo(nint node, NodeInfo cmd, out double info);

    [DllImport(DLL, EntryPoint = "GSNSetInfoAsFloat", CallingConvention = CallingConvention.StdCall)]
    public static extern int SetNodeInfo(nint node, NodeInfo cmd, double info);

    [DllImport(DLL, EntryPoint = "GSNGetInfoAsStringW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int GetNodeInfoW(nint node, NodeInfo cmd, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, ref nint size);

    [DllImport(DLL, EntryPoint = "GSNGetInfoAsString", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    private static extern int GetNodeInfo(nint node, NodeInfo cmd, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref nint size);

    [DllImport(DLL, EntryPoint = "GSNSetInfoAsStringW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int SetNodeInfoW(nint node, NodeInfo cmd, string info);

    [DllImport(DLL, EntryPoint = "GSNSetInfoAsString", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern int SetNodeInfo(nint node, NodeInfo cmd, string info);

    /// <summary>
    /// Node-valued attribute access: reads or writes another node's handle as the value of the
    /// selected attribute.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSNGetInfoAsNode", CallingConvention = CallingConvention.StdCall)]
    public static extern int GetNodeInfo(nint node, NodeInfo cmd, out nint valueNode);

    [DllImport(DLL, EntryPoint = "GSNSetInfoAsNode", CallingConvention = CallingConvention.StdCall)]
    public static extern int SetNodeInfo(nint node, NodeInfo cmd, nint valueNode);

    /// <summary>
    /// Looks up a node by name inside the list chosen by cmd and returns its handle through
    /// childNode.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSNGetNodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int GetFromNodeW(nint node, NodeList cmd, string childName, out nint childNode);

    [DllImport(DLL, EntryPoint = "GSNGetNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern int GetFromNode(nint node, NodeList cmd, string childName, out nint childNode);

    /// <summary>
    /// Count for one list; valid index arguments for the GSNList calls below run from zero up to
    /// one less than this count.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSNListCount", CallingConvention = CallingConvention.StdCall)]
    public static extern int NodeListCount(nint node, NodeList cmd, out nint nodeCount);

    /// <summary>
    /// Two overload families share these names: one reads only the entry name (GSNList), the other
    /// with two buffers reads name and key together (GSNListEx).
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSNListW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int ListNodeNameOnNodeW(nint node, NodeList cmd, nint index, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, ref nint size);

    [DllImport(DLL, EntryPoint = "GSNList", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    private static extern int ListNodeNameOnNode(nint node, NodeList cmd, nint index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref nint size);

    /// <summary>
    /// Adds the node toAdd to the chosen list under the given key; the Remove calls below take the
    /// same key.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSNAddNodeExW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int AddToNodeW(nint node, NodeList cmd, string key, nint toAdd);

    [DllImport(DLL, EntryPoint = "GSNAddNodeEx", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern int AddToNode(nint node, NodeList cmd, string key, nint toAdd);

    [DllImport(DLL, EntryPoint = "GSNRemoveNodeExW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int RemoveFromNodeW(nint node, NodeList cmd, string key);

    [DllImport(DLL, EntryPoint = "GSNRemoveNodeEx", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal static extern int RemoveFromNode(nint node, NodeList cmd, string key);

    /// <summary>
    /// Extended listing fills two buffers, name and key, each with its own size passed by
    /// reference.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSNListExW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int ListNodeNameOnNodeW(nint node, NodeList cmd, nint index, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder nameBuffer, ref nint nameSize, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder keyBuffer, ref nint keySize);

    [DllImport(DLL, EntryPoint = "GSNListEx", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    private static extern int ListNodeNameOnNode(nint node, NodeList cmd, nint index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder nameBuffer, ref nint nameSize, [MarshalAs(UnmanagedType.LPStr)] StringBuilder keyBuffer, ref nint keySize);

    /// <summary>
    /// The returned callbackID is the value UnregisterNodeEvent needs to remove this registration.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSNRegisterEventWithStatus", CallingConvention = CallingConvention.StdCall)]
    public static extern int RegisterNodeEvent(nint node, NodeEventID eventID, NodeCallback callback, nint privatePointer, out nint callbackID);

    /// <summary>
    /// Must be called with the same node and eventID used at registration together with the id it
    /// returned.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSNUnregisterEvent", CallingConvention = CallingConvention.StdCall)]
    public static extern int UnregisterNodeEvent(nint node, NodeEventID eventID, nint callbackID);

    [DllImport(DLL, EntryPoint = "GSGetNodeW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int GetNodeW(nint server, string nodeName, out nint hNode);

    [DllImport(DLL, EntryPoint = "GSGetNode", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    public static extern int GetNode(nint server, string nodeName, out nint hNode);

    /// <summary>
    /// Adds a node created by one of the creators above to the server's node set; GSNodeCount and
    /// GSNodeList then enumerate that set.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSAddNode", CallingConvention = CallingConvention.StdCall)]
    public static extern int AddNode(nint server, nint node);

    [DllImport(DLL, EntryPoint = "GSRemoveNode", CallingConvention = CallingConvention.StdCall)]
    public static extern int RemoveNode(nint server, nint node);

    [DllImport(DLL, EntryPoint = "GSNodeCount", CallingConvention = CallingConvention.StdCall)]
    public static extern int NodeCount(nint server, out nint nodeCount);

    [DllImport(DLL, EntryPoint = "GSNodeListW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int NodeListNameW(nint server, nint index, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder buffer, ref nint size);

    [DllImport(DLL, EntryPoint = "GSNodeList", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    private static extern int NodeListName(nint server, nint index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder buffer, ref nint size);

    /// <summary>
    /// Size-query form: passing nint.Zero as the buffer asks only for the needed size, which comes
    /// back through size.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSGetLastErrorString", CallingConvention = CallingConvention.StdCall)]
    private static extern int GetLastErrorString(nint buffer, out nint size);

    /// <summary>
    /// Same entry point as above with a real ANSI buffer; GetLastErrorMessage calls this form
    /// second.
    /// </summary>
    [DllImport(DLL, EntryPoint = "GSGetLastErrorString", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
    private static extern int GetLastErrorString(StringBuilder buffer, ref nint size);

    /// <summary>
    /// Returns a handle to a list of network interfaces, read by index through the IL... calls
    /// below.
    /// </summary>
    [DllImport(DLL, EntryPoint = "CreateInterfaceList", CallingConvention = CallingConvention.StdCall)]
    public static extern nint CreateInterfaceList();

    /// <summary>
    /// Unlike most imports this returns the count itself, not a status code.
    /// </summary>
    [DllImport(DLL, EntryPoint = "ILCount", CallingConvention = CallingConvention.StdCall)]
    public static extern nint ILCount(nint list);

    [DllImport(DLL, EntryPoint = "ILIPv4Address", CallingConvention = CallingConvention.StdCall)]
    public static extern int ILIPv4Address(nint list, nint index, out int ipV4);

    [DllImport(DLL, EntryPoint = "ILIPv4SubnetMask", CallingConvention = CallingConvention.StdCall)]
    public static extern int ILIPv4SubnetMask(nint list, nint index, out int subnetMask);

    #endregion

    #region methods

    /// <summary>
    /// Reads a server info value as text. result starts at 0 and only changes when StringUtilities
    /// calls the status callback, so that call decides the returned code.
    /// </summary>
    public static int GetInfoAsString(nint server, Info cmd, out string info)
    {
      int result = 0;
      
      // Queries are listed wide first, ANSI second; x >= 0 is the success test and the last lambda
      // copies the status into result.
      info = StringUtilities.GetUnmanagedString<int, nint>(
        new StringUtilities.StringQuery<int, nint>[]
        {
          (StringBuilder buffer, ref nint ptr) => GetInfoAsStringW(
            server, cmd, buffer, ref ptr),
          (StringBuilder buffer, ref nint ptr) => GetInfoAsString(
            server, cmd, buffer, ref ptr)
        },
        x => x >= 0, x => result = x);
        
      // info is passed on as GetUnmanagedString returned it, without the string.Empty substitution
      // the node wrappers below apply.
      return result;
    }
    
    /// <summary>
    /// Reads a node's value as text through the same wide-then-ANSI query pair used by
    /// GetInfoAsString, and returns the last status StringUtilities reported.
    /// </summary>
    public static int GetNodeValue(nint node, out string value)
    {
      int result = 0;

      string _value = StringUtilities.GetUnmanagedString<int, nint>(
        new StringUtilities.StringQuery<int, nint>[]
        {
          (StringBuilder buffer, ref nint ptr) => GetNodeValueW(
            node, buffer, ref ptr),
          (StringBuilder buffer, ref nint ptr) => GetNodeValue(
            node, buffer, ref ptr)
        },
        x => x >= 0, x => result = x);
      // Replaces a null result with string.Empty, so callers never get null from this out
      // parameter.
      if (_value != null)
      {
        value = _value;
      }
      else
      {
        value = string.Empty;
      }

      return result;
    }

    /// <summary>
    /// Reads a node attribute as text; the same cmd is captured by both queries, so the wide and
    /// ANSI reads ask for the same attribute.
    /// </summary>
    public static int GetNodeInfo(nint node, NodeInfo cmd, out string info)
    {
      int result = 0;

      string _info = StringUtilities.GetUnmanagedString<int, nint>(
        new StringUtilities.StringQuery<int, nint>[]
        {
          (StringBuilder buffer, ref nint ptr) => GetNodeInfoW(
            node, cmd, buffer, ref ptr),
          (StringBuilder buffer, ref nint ptr) => GetNodeInfo(
            node, cmd, buffer, ref ptr)
        },
        x => x >= 0, x => result = x);
      if (_info != null)
      {
        info = _info;
      }
      else
      {
        info = string.Empty;
      }

      return result;
    }
    
    /// <summary>
    /// Reads the name of the entry at index in the list chosen by cmd; on a null result the name
    /// becomes string.Empty.
    /// </summary>
    public static int ListNodeNameOnNode(nint node, NodeList cmd, nint index, out string name)
    {
      int result = 0;

      string _name = StringUtilities.GetUnmanagedString<int, nint>(
        new StringUtilities.StringQuery<int, nint>[]
        {
          (StringBuilder buffer, ref nint ptr) => ListNodeNameOnNodeW(
            node, cmd, index, buffer, ref ptr),
          (StringBuilder buffer, ref nint ptr) => ListNodeNameOnNode(
            node, cmd, index, buffer, ref ptr)
        },
        x => x >= 0, x => result = x);
      if (_name != null)
      {
        name = _name;
      }
      else
      {
        name = string.Empty;
      }

      return result;
    }
    
    /// <summary>
    /// Reads name and key of a list entry at once through the extended two-buffer queries.
    /// </summary>
    public static int ListNodeNameOnNode(nint node, NodeList cmd, nint index, out string name, out string key)
    {
      int result = 0;

      string[] _names = StringUtilities.GetUnmanagedStrings<int, nint>(
        new StringUtilities.StringsQuery<int, nint>[]
        {
          (StringBuilder nameBuffer, ref nint nameSize, StringBuilder keyBuffer, ref nint keySize) => ListNodeNameOnNodeW(
            node, cmd, index, nameBuffer, ref nameSize, keyBuffer, ref keySize),
          (StringBuilder nameBuffer, ref nint nameSize, StringBuilder keyBuffer, ref nint keySize) => ListNodeNameOnNode(
            node, cmd, index, nameBuffer, ref nameSize, keyBuffer, ref keySize)
        },
        x => x >= 0, x => result = x);
      // The returned array is read as [0] name and [1] key, matching the order of the name and key
      // buffers in each query.
      if (_names != null)
      {
        name = _names[0];
        key = _names[1];
      }
      else
      {
        name = string.Empty;
        key = string.Empty;
      }

      return result;
    }
    
    /// <summary>
    /// Reads the name of the server-level node at index, using the count from NodeCount to bound
    /// index; null becomes string.Empty.
    /// </summary>
    public static int NodeListName(nint server, nint index, out string name)
    {
      int result = 0;

      string _name = StringUtilities.GetUnmanagedString<int, nint>(
        new StringUtilities.StringQuery<int, nint>[]
        {
          (StringBuilder buffer, ref nint ptr) => NodeListNameW(
            server, index, buffer, ref ptr),
          (StringBuilder buffer, ref nint ptr) => NodeListName(
            server, index, buffer, ref ptr)
        },
        x => x >= 0, x => result = x);
      if (_name != null)
      {
        name = _name;
      }
      else
      {
        name = string.Empty;
      }
      
      return result;
    }
    
    /// <summary>
    /// Two-step read of the library's last error text: a size query with a null buffer, then a fill
    /// call into a buffer of that size.
    /// </summary>
    public static string GetLastErrorMessage()
    {
      nint size;
      // A failed status or a zero size both yield an empty string, so a missing error text is not
      // treated as a failure.
      if (GetLastErrorString(nint.Zero, out size) < 0 || size == nint.Zero)
        return string.Empty;

      // If the size query reported 64, the buffer gets capacity 64 and that same size goes into
      // the fill call by reference; ToInt32 throws OverflowException if the size exceeds the int
      // range.
      StringBuilder sb = new StringBuilder(size.ToInt32());
      // A failing fill call also yields string.Empty rather than partial text.
      if (GetLastErrorString(sb, ref size) < 0)
        return string.Empty;

      return sb.ToString();
    }

    #endregion
  }
}
