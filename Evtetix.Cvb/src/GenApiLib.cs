using System;
using System.Linq;
using System.Reflection.Emit;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using Evtetix.Cvb;
using System.Security;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Skips the per-call stack walk for unmanaged code permission, as in FileLib.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class GenApiLib
    {
        /// <summary>
        /// Every import below uses this native library name. The calls ending in W take UTF-16
        /// strings and the others take ANSI, so pick the pair that matches the marshaling you need.
        /// </summary>
        public const string GENAPILIB = "CVGenApi";

        #region "Classic Cvb.GenApi (029) overloads"

        [DllImport(GENAPILIB, EntryPoint = "NMListNodeW", CharSet = CharSet.Unicode)]
        public static extern int NMListNode(IntPtr nodeMap, int index, IntPtr nodeName, out IntPtr nodeNameLength);
        [DllImport(GENAPILIB, EntryPoint = "NMInfoAsStringW", CharSet = CharSet.Unicode)]
        public static extern int NMInfoAsString(IntPtr nodeMap, int cmd, IntPtr info, out IntPtr infoSize);
        [DllImport(GENAPILIB, EntryPoint = "NMLoadSetW", CharSet = CharSet.Unicode)]
        public static extern int NMLoadSet(IntPtr nodeMap, string filename, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);
        [DllImport(GENAPILIB, EntryPoint = "NMLoadSetExW", CharSet = CharSet.Unicode)]
        public static extern int NMLoadSetEx(IntPtr nodeMap, string filename, bool validate, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);
        [DllImport(GENAPILIB, EntryPoint = "NMLoadSetStringW", CharSet = CharSet.Unicode)]
        public static extern int NMLoadSetString(IntPtr nodeMap, string settings, bool validate, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);
        [DllImport(GENAPILIB, EntryPoint = "NMSaveSetW", CharSet = CharSet.Unicode)]
        public static extern int NMSaveSet(IntPtr nodeMap, string filename, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);
        [DllImport(GENAPILIB, EntryPoint = "NMSaveSetExW", CharSet = CharSet.Unicode)]
        public static extern int NMSaveSetEx(IntPtr nodeMap, string filename, string nodeList, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);
        [DllImport(GENAPILIB, EntryPoint = "NMSaveSetStringW", CharSet = CharSet.Unicode)]
        public static extern int NMSaveSetString(IntPtr nodeMap, IntPtr settings, out IntPtr settingsSize, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);
        [DllImport(GENAPILIB, EntryPoint = "NMSaveSetStringW", CharSet = CharSet.Unicode)]
        public static extern int NMSaveSetString(IntPtr nodeMap, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder settings, ref IntPtr settingsSize, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);
        [DllImport(GENAPILIB, EntryPoint = "NMSaveSetStringExW", CharSet = CharSet.Unicode)]
        public static extern int NMSaveSetStringEx(IntPtr nodeMap, IntPtr settings, out IntPtr settingsSize, string nodeList, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);
        [DllImport(GENAPILIB, EntryPoint = "NMSaveSetStringExW", CharSet = CharSet.Unicode)]
        public static extern int NMSaveSetStringEx(IntPtr nodeMap, [MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder settings, ref IntPtr settingsSize, string nodeList, global::Cvb.GenApi.TFNodeProc callback, IntPtr pPrivate);
        [DllImport(GENAPILIB)]
        public static extern int NRegisterUpdate(IntPtr node, global::Cvb.GenApi.TFNode callback, IntPtr pPrivate, out IntPtr handle);
        [DllImport(GENAPILIB, EntryPoint = "NInfoAsStringW", CharSet = CharSet.Unicode)]
        public static extern int NInfoAsString(IntPtr node, int cmd, IntPtr Info, out IntPtr infoSize);
        [DllImport(GENAPILIB, EntryPoint = "NListW", CharSet = CharSet.Unicode)]
        public static extern int NList(IntPtr node, int list, int index, IntPtr Entry, out IntPtr entrySize);
        [DllImport(GENAPILIB, EntryPoint = "NGetAsString", CharSet = CharSet.Ansi)]
        public static extern int NGetAsString(IntPtr node, IntPtr value, out IntPtr entrySize);

        #endregion

        /// <summary>
        /// Returns the version of the GenApi library
        /// </summary>
        /// <param name="versionMajor">[Out] The major version.</param>
        /// <param name="versionMinor">[Out] The minor version.</param>
        /// <param name="versionSubMinor">[Out] The sub minor version.</param>
        [DllImport(GENAPILIB, EntryPoint = "GetGenApiVersion")]
        public static extern int GetGenApiVersion(out int versionMajor, out int versionMinor, out int versionSubMinor);


        #region NodeMap

        /// <summary>
        /// Tests if a reference is a pointer to a nodemap.
        /// </summary>
        /// <param name="Node">[In] The nodemap.</param>
        [DllImport(GENAPILIB, EntryPoint = "IsNodeMap")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsNodeMap(IntPtr nodeMap);

        /// <summary>
        /// Returns the number of nodes in a nodemap.
        /// </summary>
        /// <param name="nodeMap">[In] The nodemap.</param>
        /// <param name="nodeCount">[Out] The number of nodes.</param>
        /// <returns></returns>
        [DllImport(GENAPILIB, EntryPoint = "NMNodeCount")]
        public static extern int NMNodeCount(IntPtr nodeMap, out int nodeCount);

        /// <summary>
        /// Returns the node matching a certain list index.
        /// </summary>
        /// <param name="hNodeMap">[In] The node map.</param>
        /// <param name="Index">[In] The index for which to return the node.</param>
        /// <param name="pNodeName">[Out] The name of the node. If Null, only the length of the name will be returned.</param>
        /// <param name="pNodeNameLength">The length of the node name.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMListNodeW")]
        public static extern int NMListNodeW(IntPtr nodeMap, int index, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder nodeName, ref IntPtr nodeNameLength);

        /// <summary>
        /// Returns the node matching a certain list index.
        /// </summary>
        /// <param name="hNodeMap">[In] The node map.</param>
        /// <param name="Index">[In] The index for which to return the node.</param>
        /// <param name="pNodeName">[Out] The name of the node. If Null, only the length of the name will be returned.</param>
        /// <param name="pNodeNameLength">The length of the node name.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NMListNode")]
        public static extern int NMListNode(IntPtr nodeMap, int index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder nodeName, ref IntPtr nodeNameLength);

        /// <summary>
        /// Returns the node matching a certain node name.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="pNodeName">[In] The name of the node.</param>
        /// <param name="pNode">[Out] The node</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMGetNodeW")]
        public static extern int NMGetNodeW(IntPtr nodeMap, string nodeName, out IntPtr node);

        /// <summary>
        /// Returns the node matching a certain node name.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="pNodeName">[In] The name of the node.</param>
        /// <param name="pNode">[Out] The node</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NMGetNode")]
        public static extern int NMGetNode(IntPtr nodeMap, string nodeName, out IntPtr node);

        /// <summary>
        /// Returns various boolean Info.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="cmd"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        [DllImport(GENAPILIB, EntryPoint = "NMInfoAsBoolean")]
        public static extern int NMInfoAsBoolean(IntPtr nodeMap, int cmd, out bool info);

        /// <summary>
        /// Returns various float Info.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="cmd"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        [DllImport(GENAPILIB, EntryPoint = "NMInfoAsFloat")]
        public static extern int NMInfoAsFloat(IntPtr nodeMap, int cmd, out double info);

        /// <summary>
        /// Returns various integer Info.
        /// </summary>
        /// <param name="nodeMap">[In] The node map</param>
        /// <param name="Cmd"></param>
        /// <param name="Info"></param>
        /// <returns></returns>
        [DllImport(GENAPILIB, EntryPoint = "NMInfoAsInteger")]
        public static extern int NMInfoAsInteger(IntPtr nodeMap, int Cmd, out long Info);

        /// <summary>
        /// Returns various Info.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="cmd"></param>
        /// <param name="info"></param>
        /// <param name="infoSize"></param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMInfoAsStringW")]
        public static extern int NMInfoAsStringW(IntPtr nodeMap, int cmd, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder info, ref IntPtr infoSize);

        /// <summary>
        /// Returns various Info.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="cmd"></param>
        /// <param name="info"></param>
        /// <param name="infoSize"></param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NMInfoAsString")]
        public static extern int NMInfoAsString(IntPtr nodeMap, int cmd, [MarshalAs(UnmanagedType.LPStr)] StringBuilder info, ref IntPtr infoSize);

        /// <summary>
        /// Loads a feature set from a file.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set shall be stored.</param>
        /// <param name="pFilename">[In] The file name.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMLoadSetW")]
        public static extern int NMLoadSetW(IntPtr nodeMap, string filename, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Loads a feature set from a file.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set shall be stored.</param>
        /// <param name="pFilename">[In] The file name.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NMLoadSet")]
        public static extern int NMLoadSet(IntPtr nodeMap, string filename, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Loads a feature set from a file.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set shall be stored.</param>
        /// <param name="pFilename">[In] The file name.</param>
        /// <param name="validate">[In] Validate the range of features before assigning a feature.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMLoadSetExW")]
        public static extern int NMLoadSetEx(IntPtr nodeMap, string filename, bool validate, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Loads a feature set from a memory buffer. Note that this cannot include specification of file selectors.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set shall be stored.</param>
        /// <param name="pBuffer">[In] The memory buffer.</param>
        /// <param name="pBufferSize">[In] The size of the memory buffer.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMLoadSetStringW")]
        public static extern int NMLoadSetString(IntPtr nodeMap, string settings, bool validate, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Saves a feature set to a file.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set is stored.</param>
        /// <param name="pFilename">[In] The file name.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMSaveSetW")]
        public static extern int NMSaveSetW(IntPtr nodeMap, string filename, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Saves a feature set to a file.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set is stored.</param>
        /// <param name="pFilename">[In] The file name.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NMSaveSet")]
        public static extern int NMSaveSet(IntPtr nodeMap, string filename, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Saves a feature set to a file.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set is stored.</param>
        /// <param name="pFilename">[In] The file name.</param>
        /// <param name="nodeList">[In] Which nodes to store.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMSaveSetExW")]
        public static extern int NMSaveSetExW(IntPtr nodeMap, string filename, string nodeList, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Saves a feature set to a file.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set is stored.</param>
        /// <param name="pFilename">[In] The file name.</param>
        /// <param name="nodeList">[In] Which nodes to store.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NMSaveSetEx")]
        public static extern int NMSaveSetEx(IntPtr nodeMap, string filename, string nodeList, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Saves a feature set to a memory buffer.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set is stored.</param>
        /// <param name="settings">[Out] Pointer for settings to be written, or Null.</param>
        /// <param name="settingsSize">[InOut] Memory of settings to be written, or 0, upon return actual required length incl 0-byte.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMSaveSetStringW")]
        public static extern int NMSaveSetString(IntPtr nodeMap, IntPtr settings, out IntPtr settingsSize, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Saves a feature set to a memory buffer.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set is stored.</param>
        /// <param name="settings">[Out] Pointer for settings to be written, or Null.</param>
        /// <param name="settingsSize">[InOut] Memory of settings to be written, or 0, upon return actual required length incl 0-byte.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMSaveSetStringW")]
        public static extern int NMSaveSetString(IntPtr nodeMap, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder settings, ref IntPtr settingsSize, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Saves a feature set to a memory buffer.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set is stored.</param>
        /// <param name="settings">[Out] Pointer for settings to be written, or Null.</param>
        /// <param name="settingsSize">[InOut] Memory of settings to be written, or 0, upon return actual required length incl 0-byte.</param>
        /// <param name="nodeList">[In] Which nodes to store.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMSaveSetStringExW")]
        public static extern int NMSaveSetStringEx(IntPtr nodeMap, IntPtr settings, out IntPtr settingsSize, string nodeList, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Saves a feature set to a memory buffer.
        /// </summary>
        /// <param name="nodeMap">[In] The node map, where the feature set is stored.</param>
        /// <param name="settings">[Out] Pointer for settings to be written, or Null.</param>
        /// <param name="settingsSize">[InOut] Memory of settings to be written, or 0, upon return actual required length incl 0-byte.</param>
        /// <param name="nodeList">[In] Which nodes to store.</param>
        /// <param name="callback">[In] The feature set may contain pNodeProcess: processing instructions. If the processing instruction could
        /// not be processed, and callback is not Null, this callback is called with hNode, pNodeProcess. If the callback returns TRUE, then the
        /// processing instruction is deemned to be processed, else processing of the feature set is aborted.</param>
        /// <param name="pPrivate">[In] an optional pointer the the callback function.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMSaveSetStringExW")]
        public static extern int NMSaveSetStringEx(IntPtr nodeMap, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder settings, ref IntPtr settingsSize, string nodeList, NodeProcessCallback callback, IntPtr pPrivate);

        /// <summary>
        /// Downloads selected camera file to harddisk.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="fileSelectorEntryName">[In] The file selector entry name.</param>
        /// <param name="filename">[In] The file name.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMDownloadFileW")]
        public static extern int NMDownloadFileW(IntPtr nodeMap, string fileSelectorEntryName, string filename);

        /// <summary>
        /// Downloads selected camera file to harddisk.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="fileSelectorEntryName">[In] The file selector entry name.</param>
        /// <param name="filename">[In] The file name.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NMDownloadFile")]
        public static extern int NMDownloadFile(IntPtr nodeMap, string fileSelectorEntryName, string filename);

        /// <summary>
        /// Downloads selected camera file to memory.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="fileSelectorEntryName">[In] The file selector entry name.</param>
        /// <param name="pBuffer">[In] The file name.</param>
        /// <param name="bufferSize">[In, Out] Unset, or size of buffer.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMDownloadFileMemoryW")]
        public static extern int NMDownloadFileMemory(IntPtr nodeMap, [MarshalAs(UnmanagedType.LPWStr)] string fileSelectorEntryName, IntPtr pBuffer, ref IntPtr bufferSize);


        /// <summary>
        /// Uploads selected camera file from harddisk.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="fileSelectorEntryName">[In] The file selector entry name.</param>
        /// <param name="filename">[In] The file name.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMUploadFileW")]
        public static extern int NMUploadFileW(IntPtr nodeMap, string fileSelectorEntryName, string filename);

        /// <summary>
        /// Uploads selected camera file from harddisk.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="fileSelectorEntryName">[In] The file selector entry name.</param>
        /// <param name="filename">[In] The file name.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NMUploadFile")]
        public static extern int NMUploadFile(IntPtr nodeMap, string fileSelectorEntryName, string filename);

        /// <summary>
        /// Uploads selected camera file from memory.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="fileSelectorEntryName">[In] The file selector entry name.</param>
        /// <param name="pBuffer">[In] The file name.</param>
        /// <param name="bufferSize">[In, Out] Unset, or size of buffer.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NMUploadFileMemoryW")]
        public static extern int NMUploadFileMemory(IntPtr nodeMap, [MarshalAs(UnmanagedType.LPWStr)] string fileSelectorEntryName, IntPtr pBuffer, IntPtr bufferSize);


        /// <summary>
        /// Poll attached node maps and also the ones connected to streams.
        /// </summary>
        /// <param name="nodeMap">[In] The node map.</param>
        /// <param name="deltaMs">[In] Number of milliseconds since last call.</param>
        [DllImport(GENAPILIB, EntryPoint = "NMPollNodes")]
        public static extern int NMPollNodes(IntPtr nodeMap, int deltaMs);


        #endregion

        #region Node


        /// <summary>
        /// Tests if a reference is a pointer to a node.
        /// </summary>
        /// <param name="Node">[In] The node.</param>
        [DllImport(GENAPILIB, EntryPoint = "IsNode")]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsNode(IntPtr node);


        /// <summary>
        /// Returns information about the type of a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="type">[Out] The type of the node.</param>
        [DllImport(GENAPILIB, EntryPoint = "NType")]
        public static extern int NType(IntPtr node, out int type);

        /// <summary>
        /// Forces an invalidation of the node.
        /// </summary>
        /// <param name="node">The node.</param>
        [DllImport(GENAPILIB, EntryPoint = "NInvalidate")]
        public static extern int NInvalidate(IntPtr node);

        /// <summary>
        /// Registers a callback function with the node.
        /// </summary>
        /// <param name="node">[In] The node.</param>
        /// <param name="pCallback">[In] The callback function to be registered with the node.</param>
        /// <param name="private">[In] The value to be passed along with the callback function.</param>
        /// <param name="pHandle">[Out] Handle to the registration.</param>
        [DllImport(GENAPILIB, EntryPoint = "NRegisterUpdate")]
        public static extern int NRegisterUpdate(IntPtr node, NodeCallback callback, IntPtr pPrivate, out IntPtr handle);

        /// <summary>
        /// Deregisters a callback function with a GenApi node.
        /// </summary>
        /// <param name="hNode">[In] The node.</param>
        /// <param name="hHandle">[In] Handle to the registration.</param>
        [DllImport(GENAPILIB, EntryPoint = "NDeregisterUpdate")]
        public static extern int NDeregisterUpdate(IntPtr node, IntPtr handle);

        /// <summary>
        /// Returns boolean Info about a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="cmd">The type of Information required.</param>
        /// <param name="info">[Out] The Info string.</param>
        [DllImport(GENAPILIB, EntryPoint = "NInfoAsBoolean")]
        public static extern int NInfoAsBoolean(IntPtr node, int cmd, out bool info);

        /// <summary>
        /// Returns float Info about a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="cmd">The type of Information required.</param>
        /// <param name="info">[Out] The Info string.</param>
        [DllImport(GENAPILIB, EntryPoint = "NInfoAsFloat")]
        public static extern int NInfoAsFloat(IntPtr node, int cmd, out double info);

        /// <summary>
        /// Returns integer Info about a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="cmd">The type of Information required.</param>
        /// <param name="info">[Out] The Info string.</param>
        [DllImport(GENAPILIB, EntryPoint = "NInfoAsInteger")]
        public static extern int NInfoAsInteger(IntPtr node, int cmd, out long info);

        /// <summary>
        /// Returns string Info about a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="cmd">The type of Information required.</param>
        /// <param name="info">[Out] The Info string.</param>
        /// <param name="infoSize">The length of the Info string</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NInfoAsStringW")]
        public static extern int NInfoAsStringW(IntPtr node, int cmd, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder info, ref IntPtr infoSize);

        /// <summary>
        /// Returns string Info about a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="cmd">The type of Information required.</param>
        /// <param name="info">[Out] The Info string.</param>
        /// <param name="infoSize">The length of the Info string</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NInfoAsString")]
        public static extern int NInfoAsString(IntPtr node, int cmd, [MarshalAs(UnmanagedType.LPStr)] StringBuilder info, ref IntPtr infoSize);

        /// <summary>
        /// Returns an Enum item.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="index">The index for which to return the Enum item. From 0 to MaxBaseTypeCount-1.</param>
        /// <param name="integerValue">[Out] The integer value of this item.</param>
        /// <param name="StringValue">[Out] The String value of this item. If Null, only the length of the needed value buffer will be returned.</param>
        /// <param name="StringValueSize">[InOut] The length of the given String value. Upon return, the actual size of the string value buffer.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NInfoEnumW")]
        public static extern int NInfoEnum(IntPtr node, int index, out long integerValue, IntPtr StringValue, out IntPtr StringValueSize);

        /// <summary>
        /// Returns an Enum item.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="index">The index for which to return the Enum item. From 0 to MaxBaseTypeCount-1.</param>
        /// <param name="integerValue">[Out] The integer value of this item.</param>
        /// <param name="StringValue">[Out] The String value of this item. If Null, only the length of the needed value buffer will be returned.</param>
        /// <param name="StringValueSize">[InOut] The length of the given String value. Upon return, the actual size of the string value buffer.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NInfoEnumW")]
        public static extern int NInfoEnum(IntPtr node, int index, out long integerValue, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder stringValue, ref IntPtr stringValueSize);

        /// <summary>
        /// Returns the number of entries in a list.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="list">Any combination of Visibilitypos and object access modepos</param>
        /// <param name="nodeCount">[Out] The number of Nodes.</param>
        [DllImport(GENAPILIB, EntryPoint = "NListCount")]
        public static extern int NListCount(IntPtr node, int list, out int nodeCount);

        /// <summary>
        /// Returns the entry at index for the specified list.
        /// </summary>
        /// <param name="node">The nodemap.</param>
        /// <param name="hNode">[Out] The node (may be Null).</param>
        /// <param name="pList">[Out] The list.</param>
        /// <param name="pIndex">[Out] The index.</param>
        /// <param name="pEntry">[Out] The entry found (an iterator), where the name of the node can be found.</param>
        /// <param name="pEntrySize">[Out] The size of the name</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NListW")]
        public static extern int NListW(IntPtr node, int list, int index, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder entry, ref IntPtr entrySize);

        /// <summary>
        /// Returns the entry at index for the specified list.
        /// </summary>
        /// <param name="node">The nodemap.</param>
        /// <param name="hNode">[Out] The node (may be Null).</param>
        /// <param name="pList">[Out] The list.</param>
        /// <param name="pIndex">[Out] The index.</param>
        /// <param name="pEntry">[Out] The entry found (an iterator), where the name of the node can be found.</param>
        /// <param name="pEntrySize">[Out] The size of the name</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NList")]
        public static extern int NList(IntPtr node, int list, int index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder entry, ref IntPtr entrySize);

        /// <summary>
        /// Returns the current boolean value of a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">[Out] The value.</param>
        [DllImport(GENAPILIB, EntryPoint = "NGetAsBoolean")]
        public static extern int NGetAsBoolean(IntPtr node, out bool value);

        /// <summary>
        /// Returns the current floating point value of a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">[Out] The value.</param>
        [DllImport(GENAPILIB, EntryPoint = "NGetAsFloat")]
        public static extern int NGetAsFloat(IntPtr node, out double value);

        /// <summary>
        /// Returns the current integer value of a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">[Out] The value.</param>
        [DllImport(GENAPILIB, EntryPoint = "NGetAsInteger")]
        public static extern int NGetAsInteger(IntPtr node, out long value);

        /// <summary>
        /// Returns the current string value of a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">[Out] The value.</param>
        /// <param name="valueSize">[InOut] The length of the string only value buffer.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NGetAsStringW")]
        public static extern int NGetAsStringW(IntPtr node, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder value, ref IntPtr valueSize);

        /// <summary>
        /// Returns the current string value of a node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">[Out] The value.</param>
        /// <param name="valueSize">[InOut] Length of string only value buffer.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NGetAsString")]
        public static extern int NGetAsString(IntPtr node, [MarshalAs(UnmanagedType.LPStr)] StringBuilder value, ref IntPtr valueSize);

        /// <summary>
        /// Returns the current memory buffer value of a node at the given address.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="address">Address to read from.</param>
        /// <param name="value">[Out] The value.</param>
        /// <param name="bufferSize">[In] Size of buffer. Must match node specification.</param>
        [DllImport(GENAPILIB, EntryPoint = "NGetAsMemory")]
        public static extern int NGetAsMemory(IntPtr node, long address, IntPtr pBuffer, IntPtr bufferSize);

        /// <summary>
        /// Sets the node to the given boolean value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">The value.</param>
        [DllImport(GENAPILIB, EntryPoint = "NSetAsBoolean")]
        public static extern int NSetAsBoolean(IntPtr node, bool value);

        /// <summary>
        /// Sets the node to the given floating point value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">The value.</param>
        [DllImport(GENAPILIB, EntryPoint = "NSetAsFloat")]
        public static extern int NSetAsFloat(IntPtr node, double value);

        /// <summary>
        /// Sets the node to the given integer value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">The value.</param>
        [DllImport(GENAPILIB, EntryPoint = "NSetAsInteger")]
        public static extern int NSetAsInteger(IntPtr node, long value);

        /// <summary>
        /// Sets the node to the given string value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">The value.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Unicode, EntryPoint = "NSetAsStringW")]
        public static extern int NSetAsStringW(IntPtr node, string value);

        /// <summary>
        /// Sets the node to the given string value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="value">The value.</param>
        [DllImport(GENAPILIB, CharSet = CharSet.Ansi, EntryPoint = "NSetAsString")]
        public static extern int NSetAsString(IntPtr node, string value);

        /// <summary>
        /// Sets the node to the given raw value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="address">The address of the node.</param>
        /// <param name="pBuffer">The value. </param>
        /// <param name="bufferSize">Size of buffer. Must match specification of node.</param>
        [DllImport(GENAPILIB, EntryPoint = "NSetAsMemory")]
        public static extern int NSetAsMemory(IntPtr node, long address, IntPtr pBuffer, IntPtr bufferSize);

        /// <summary>
        /// Returns the current verify mode.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="pMode">[Out] The mode.</param>
        [DllImport(GENAPILIB, EntryPoint = "NGetVerifyMode")]
        public static extern int NGetVerifyMode(IntPtr node, out int mode);

        /// <summary>
        /// Sets the verify mode.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="mode">The mode.</param>
        [DllImport(GENAPILIB, EntryPoint = "NSetVerifyMode")]
        public static extern int NSetVerifyMode(IntPtr node, int mode);





        #endregion

        /// <summary>
        /// Creates a destination nodemap for settings transfer for a certain streamtype.
        /// </summary>
        /// <param name="nodeMap">[In] The nodemap.</param>
        /// <param name="streamType">[In] The streamtype currently only 'CoaXPress' is supported.</param>
        /// <param name="nodeMapStream">[Out] the nodemap to be used for the stream.</param>
        /// <returns></returns>
        [DllImport(GENAPILIB, EntryPoint = "NMCreateStream")]
        public static extern int NMCreateStream(IntPtr nodeMap, int streamType, out IntPtr nodeMapStream);

        /// <summary>
        /// Pushes a node to a stream.
        /// </summary>
        /// <param name="nodeMapStream">[In] The stream nodemap.</param>
        /// <param name="node">[In] the node to by pushed to the stream</param>
        /// <returns></returns>
        [DllImport(GENAPILIB, EntryPoint = "NMStreamPush")]
        public static extern int NMStreamPush(IntPtr nodeMapStream, IntPtr node);

        /// <summary>
        /// Dumps all changes of nodes to a streams.
        /// </summary>
        /// <param name="nodeMapStream">[In] The stream nodemap.</param>
        /// <param name="settings">[Out] The dumped settings.</param>
        /// <param name="settingsSize">[InOut] The size of the settings buffer.</param>
        /// <returns></returns>
        [DllImport(GENAPILIB, EntryPoint = "NMStreamDump", CharSet = CharSet.Ansi)]
        public static extern int NMStreamDump(IntPtr nodeMapStream, [MarshalAs(UnmanagedType.LPStr)] StringBuilder settings, ref IntPtr settingsSize);

        /// <summary>
        /// Dumps all changes of nodes to a streams.
        /// </summary>
        /// <param name="nodeMapStream">[In] The stream nodemap.</param>
        /// <param name="settings">[Out] The dumped settings.</param>
        /// <param name="settingsSize">[InOut] The size of the settings buffer.</param>
        /// <returns></returns>
        [DllImport(GENAPILIB, EntryPoint = "NMStreamDumpW", CharSet = CharSet.Unicode)]
        public static extern int NMStreamDumpW(IntPtr nodeMapStream, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder settings, ref IntPtr settingsSize);
    }
}
