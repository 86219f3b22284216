using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Evtetix.Cvb;

namespace Cvb
{
		/// <summary>
		/// Handle structure for CVB 
		/// </summary>
		public struct Handle
		{
				/// <summary>
				/// A default Handle holds IntPtr.Zero. ToInt32 throws OverflowException in a 64-bit
				/// process when the value exceeds int range.
				/// </summary>
				private IntPtr _handle;

				/// <summary>
				/// Create a new handle from an integer value
				/// </summary>
				/// <param name="handle">integer value </param>
				public Handle(int handle) { _handle = new IntPtr(handle); }
				/// <summary>
				/// Create a new handle from an integer value
				/// </summary>
				/// <param name="handle">integer value </param>
				public Handle(long handle) { _handle = new IntPtr(handle); }
				/// <summary>
				/// Create a new handle from an integer value
				/// </summary>
				/// <param name="handle">integer value </param>
				public Handle(IntPtr handle) { _handle = handle; }

				/// <summary>
				/// Convert handle to integer value
				/// </summary>
				/// <returns>integer value</returns>
				public int ToInt32() { return _handle.ToInt32(); }
				/// <summary>
				/// Convert handle to integer value
				/// </summary>
				/// <returns>integer value</returns>
				public long ToInt64() { return _handle.ToInt64(); }
				/// <summary>
				/// Convert handle to integer value
				/// </summary>
				/// <returns>integer value</returns>
				public IntPtr ToIntPtr() { return _handle; }
				/// <summary>
				/// Convert handle to readable string
				/// </summary>
				/// <returns>string</returns>
				public override string ToString() { return _handle.ToString(); }
		}

		/// <summary>
		/// Handling of GenICam compatible nodes, node maps, ...
		/// </summary>
		/// <remarks>
		/// The GenICam interface is used to configure the camera/image acquisition device.
		/// </remarks>
		public static class GenApi
		{
				/// <summary>
				/// Node Map Handle
				/// </summary>
				public class NODEMAP : Image.OBJ
				{
						/// <summary>
						/// create from integer value
						/// </summary>
						/// <param name="handle">integer value</param>
						public NODEMAP(int handle) : base(handle) { }
						/// <summary>
						/// create from integer value
						/// </summary>
						/// <param name="handle">integer value</param>
						public NODEMAP(long handle) : base(handle) { }
						/// <summary>
						/// create from integer value
						/// </summary>
						/// <param name="handle">integer value</param>
						public NODEMAP(IntPtr handle) : base(handle) { }
						/// <summary>
						/// create from integer value
						/// </summary>
						/// <param name="handle">integer value</param>
						public NODEMAP(NODEMAP handle) : base(handle.ToIntPtr()) { }

						/// <summary>
						/// convert from int type to Node Map type
						/// </summary>
						public static implicit operator NODEMAP(int handle) { return new NODEMAP(handle); }
						/// <summary>
						/// convert from int type to Node Map type
						/// </summary>
						public static implicit operator NODEMAP(long handle) { return new NODEMAP(handle); }
						/// <summary>
						/// convert from int type to Node Map type
						/// </summary>
						public static implicit operator NODEMAP(IntPtr handle) { return new NODEMAP(handle); }
				}

				/// <summary>
				/// Node Handle
				/// </summary>
				public class NODE : Image.OBJ
				{
						/// <summary>
						/// create from integer value
						/// </summary>
						/// <param name="handle">integer value</param>
						public NODE(int handle) : base(handle) { }
						/// <summary>
						/// create from integer value
						/// </summary>
						/// <param name="handle">integer value</param>
						public NODE(long handle) : base(handle) { }
						/// <summary>
						/// create from integer value
						/// </summary>
						/// <param name="handle">integer value</param>
						public NODE(IntPtr handle) : base(handle) { }
						/// <summary>
						/// create from integer value
						/// </summary>
						/// <param name="handle">integer value</param>
						public NODE(NODE handle) : base(handle.ToIntPtr()) { }

						/// <summary>
						/// convert from int type to Node type
						/// </summary>
						public static implicit operator NODE(int handle) { return new NODE(handle); }
						/// <summary>
						/// convert from int type to Node type
						/// </summary>
						public static implicit operator NODE(long handle) { return new NODE(handle); }
						/// <summary>
						/// convert from int type to Node type
						/// </summary>
						public static implicit operator NODE(IntPtr handle) { return new NODE(handle); }
				}

				#region constants and types

				/// <summary>
				/// settable access mode of a node
				/// </summary>
				public enum TAccessMode
				{
						/// <summary>
						/// Access mode not implemented
						/// </summary>
						AM_NI,
						/// <summary>
						/// Access mode not avaliable
						/// </summary>
						AM_NA,
						/// <summary>
						/// Node is read-only
						/// </summary>
						AM_RO,
						/// <summary>
						/// Node is write-only
						/// </summary>
						AM_WO,
						/// <summary>
						/// Node is read-writeable
						/// </summary>
						AM_RW
				}

				/// <summary>
				/// caching mode of a node
				/// </summary>
				public enum TCachingMode
				{
						/// <summary>
						/// there is no caching
						/// </summary>
						CM_NoCache,
						/// <summary>
						/// writes are forwarded to the device, reads use the cache
						/// </summary>
						CM_WriteThrough,
						/// <summary>
						/// reads are forwarded to the device, writes only write the cache 
						/// </summary>
						CM_WriteAround
				}

				/// <summary>
				/// Callback function definition
				/// </summary>
				/// <remarks>
				/// Through this callback function the 'Cvb.GenApi.NMPollNodes' and
				/// 'Cvb.GenApi.NGetAsXXX' functions will inform the caller when
				/// a value has changed.
				/// </remarks>
				/// <param name="node">affected node</param>
				/// <param name="pPrivate">application private pointer</param>
				public delegate void TFNode(IntPtr node, IntPtr pPrivate);

				/// <summary>
				/// Callback function definition
				/// </summary>
				/// <remarks>
				/// With the 'Cvb.GenApi.NMXXXSet' functions this callback function will inform the caller
				/// when an error has occurred.
				/// </remarks>
				/// <remarks>
				/// The loading and saving of feature sets allows the definition of a callback function
				/// that is called each time a feature has been saved or load. If this function returns
				/// 'false' the complete operation will be cancelled and an error code will be returned.
				/// Otherwise the complete file will be read or written regardingless of any errors.
				/// The application must decide how to handle errors during these file operations.
				/// </remarks>
				/// <param name="node">node of the error</param>
				/// <param name="reason">numeric error code</param>
				/// <param name="pPrivate">application private pointer</param>
				public delegate bool TFNodeProc(IntPtr node, int reason, IntPtr pPrivate);

				/// <summary>
				/// Type of information available for nodes
				/// </summary>
				public enum TNodeInfo
				{
						/// <summary>
						/// Name in java camel style notation
						/// </summary>
						NI_Name,
						/// <summary>
						/// name suitable for display to a User
						/// </summary>
						NI_DisplayName,
						/// <summary>
						/// access mode possible
						/// </summary>
						NI_AccessMode,
						/// <summary>
						/// Maximum value for a float or integer node
						/// </summary>
						NI_Max,
						/// <summary>
						/// Minimum value for a float or integer node
						/// </summary>
						NI_Min,
						/// <summary>
						/// Increment value for a float or integer node
						/// </summary>
						NI_Increment,
						/// <summary>
						/// number of entries for an enumeration node
						/// </summary>
						NI_NumEnumEntries,
						/// <summary>
						/// Node value can be converted to a string
						/// </summary>
						NI_Streamable,
						/// <summary>
						/// caching mode used for register nodes
						/// </summary>
						NI_CachingMode,
						/// <summary>
						/// Tooltip text that should be shown to the user
						/// </summary>
						NI_Tooltip,
						/// <summary>
						/// node description text describing the node
						/// </summary>
						NI_Description,
						/// <summary>
						/// visibility of a node
						/// </summary>
						NI_Visibility,
						/// <summary>
						/// polling time for an automatic polling
						/// </summary>
						NI_PollingTime,
						/// <summary>
						/// Node is polled automatically based on an event somewhere below the node
						/// </summary>
						NI_EventID,
						/// <summary>
						/// Registers start address 
						/// </summary>
						NI_RegisterAddress,
						/// <summary>
						/// Registers length
						/// </summary>
						NI_RegisterLength,
						/// <summary>
						/// Representation of a node
						/// </summary>
						NI_Representation,
						/// <summary>
						/// Unit string attached to a node ("" if not used)
						/// </summary>
						NI_Unit,
						/// <summary>
						/// These two get 18 and 19, between NI_Unit (17) and NI_Last (20). Members
						/// cross to native code as (int)cmd, so inserting or reordering shifts
						/// every later value.
						/// </summary>
						NI_AliasName,
						NI_Deprecated,

						/// <summary>
						/// end marker
						/// </summary>
						NI_Last
				}

				/// <summary>
				/// List connections for nodes
				/// </summary>
				public enum TNodeList
				{
						/// <summary>
						/// Children of a node
						/// </summary>
						NL_ChildNode,
						/// <summary>
						/// Selected node list
						/// </summary>
						NL_Selected,
						/// <summary>
						/// List of entries for a enumeration node
						/// </summary>
						NL_EnumEntry,
						/// <summary>
						/// Nodes connected for selecting
						/// </summary>
						NL_Selecting,

						/// <summary>
						/// End maker
						/// </summary>
						NL_Last
				}

				/// <summary>
				/// TNodeMapInfo definition
				/// </summary>
				public enum TNodeMapInfo
				{
						/// <summary>
						/// The values run from 0 (NMI_Vendor) to 11 (NMI_Tooltip), with NMI_Last at
						/// 12. They are passed as (int)cmd, so their order fixes what each one
						/// requests.
						/// </summary>
						NMI_Vendor,
						NMI_Model,
						NMI_SchemaVersionMajor,
						NMI_SchemaVersionMinor,
						NMI_SchemaVersionSubMinor,
						NMI_DeviceVersionMajor,
						NMI_DeviceVersionMinor,
						NMI_DeviceVersionSubMinor,
						NMI_Namespace,
						NMI_ProductGUID,
						NMI_VersionGUID,
						NMI_Tooltip,
						NMI_Last
				}

				/// <summary>
				/// node types
				/// </summary>
				public enum TNodeType
				{
						/// <summary>
						/// NT_Invalid is -1 and NT_Unknown follows as 0, so NT_Boolean is 1 and
						/// NT_Node is 10. NType casts the native integer straight into this enum,
						/// so the order must not change.
						/// </summary>
						NT_Invalid = -1,
						NT_Unknown,
						NT_Boolean,
						NT_Category,
						NT_Command,
						NT_Enumeration,
						NT_EnumEntry,
						NT_Float,
						NT_Integer,
						NT_String,
						NT_Port,
						NT_Node,
						NT_Last
				}

				/// <summary>
				/// Verify mode
				/// </summary>
				public enum TVerifyMode
				{
						/// <summary>
						/// VM_NO through VM_RW take 0 to 3 and NL_Last takes 4. NSetVerifyMode
						/// sends (int)mode and NGetVerifyMode casts back, so the order fixes the
						/// meaning.
						/// </summary>
						VM_NO,
						VM_WO,
						VM_RO,
						VM_RW,
						NL_Last
				}

				/// <summary>
				/// nodes visibility
				/// </summary>
				public enum TVisibility
				{
						NV_Beginner,
						NV_Expert,
						NV_Guru,
						/// <summary>
						/// This member is listed last but is explicitly -1. The three above stay 0,
						/// 1 and 2.
						/// </summary>
						NV_Invisible = -1
				}

				#endregion

				#region functions

				/// <summary>
				/// Release object handle from NODEMAP
				/// </summary>
				/// <param name="hnd">handle</param>
				[DllImport( "CVCImg", EntryPoint = "ReleaseObject")]
				[Obsolete( "Use Cvb.Image.ReleaseObj instead" )]
				public static extern bool ReleaseObject(ref NODEMAP hnd);

				/// <summary>
				/// Release object handle from NODE
				/// </summary>
				/// <param name="hnd">handle</param>
				[DllImport( "CVCImg", EntryPoint = "ReleaseObject")]
				[Obsolete( "Use Cvb.Image.ReleaseObj instead" )]
				public static extern bool ReleaseObject(ref NODE hnd);

				/// <summary>
				/// Query the GenApi related library version
				/// </summary>
				/// <param name="versionMajor">major number</param>
				/// <param name="versionMinor">minor number</param>
				/// <param name="versionSubMinor">sub minor number</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int GetGenApiVersion( ref int versionMajor, ref int versionMinor, ref int versionSubMinor ) {
						// The ref arguments are handed on as out, so whatever the caller put in
						// them is ignored and overwritten.
						return GenApiLib.GetGenApiVersion( out versionMajor, out versionMinor, out versionSubMinor );
				}

				/// <summary>
				/// Test whether a GenApi handle is a node map
				/// </summary>
				/// <param name="nodeMap">node map handle to be tested</param>
				/// <returns>true or false</returns>
				public static bool IsNodeMap( NODEMAP nodeMap )
				{
						return GenApiLib.IsNodeMap( nodeMap );
				}

				/// <summary>
				/// Number of nodes inside a node map
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="nodeCount">number of entries available in the node map</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMNodeCount( NODEMAP nodeMap, out int nodeCount )
				{
						// nodeCount bounds the index for NMListNode, which takes 0 to nodeCount -
						// 1.
						return GenApiLib.NMNodeCount( nodeMap, out nodeCount );
				}

				/// <summary>
				/// List access to nodes available in a GenApi node map. 
				/// </summary>
				/// <remarks>
				/// The entries are given in XML order. There is no sorting or child check is done. Also any
				/// enumeration nodes are directly given in the nodemap too.
				/// </remarks>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="index">requested index, 0..'NMNodeCount' - 1</param>
				/// <param name="nodeName">name of the requested node (ASCIIZ)</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMListNode( NODEMAP nodeMap, int index, out string nodeName )
				{
						IntPtr requiredSize;
						// The first pass, with a null buffer, only asks for the length, including
						// the terminating NUL. A node named "Width" reports 6.
						int retVal = GenApiLib.NMListNode( nodeMap, index, IntPtr.Zero, out requiredSize );
						// A reported size of 0 or 1 means there is nothing beyond the terminator.
						// In that case nodeName is null, not an empty string, and the size query's
						// code is returned. The size is read with ToInt32, which throws
						// OverflowException in a 64-bit process if it exceeds int range; the other
						// string helpers test it with ToInt64.
						if (requiredSize.ToInt32() <= 1) {
								nodeName = null;
								return retVal;
						}
						// The buffer gets one character more than reported, so a size of 6 gives
						// capacity 7. The reported size goes back in by ref as the buffer length.
						StringBuilder rbuf = new StringBuilder( requiredSize.ToInt32() + 1);
						// This call's code replaces the size query's, so when a string exists only
						// the fill result is returned.
						retVal = GenApiLib.NMListNode( nodeMap, index, rbuf, ref requiredSize );
						nodeName = rbuf.ToString();
						return retVal;
				}

				/// <summary>
				/// Get a handle to the requested node by name
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="nodeName">name of requested node</param>
				/// <param name="node">node handle</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMGetNode( NODEMAP nodeMap, string nodeName, out NODE node )
				{
						IntPtr handle;
						int retVal = GenApiLib.NMGetNode( nodeMap, nodeName, out handle );
						// The node is built from whatever handle the native call wrote, even when
						// retVal reports failure. Check the code before using node.
						node = new NODE( handle );
						return retVal;
				}

				/// <summary>
				/// Get a handle to the requested node by name
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="nodeName">name of requested node</param>
				/// <param name="node">node handle</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMGetNode( NODEMAP nodeMap, string nodeName, out SharedNode node )
				{
						IntPtr handle;
						int retVal = GenApiLib.NMGetNode( nodeMap, nodeName, out handle );
						// This overload passes share as false, while the one-argument SharedNode
						// constructors pass true.
						node = new SharedNode( handle, false );
						return retVal;
				}

				/// <summary>
				/// Map information available for a camera
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="cmd">requested information meant by value</param>
				/// <param name="info">boolean value of requested information</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMInfoAsBoolean( NODEMAP nodeMap, TNodeMapInfo cmd, out bool info )
				{
						return GenApiLib.NMInfoAsBoolean( nodeMap, (int)cmd, out info );
				}

				/// <summary>
				/// Map information available for a camera
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="cmd">requested information meant by value</param>
				/// <param name="info">floating point value of requested information</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMInfoAsFloat( NODEMAP nodeMap, TNodeMapInfo cmd, out double info )
				{
						return GenApiLib.NMInfoAsFloat( nodeMap, (int)cmd, out info );
				}

				/// <summary>
				/// Map information available for a camera
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="cmd">requested information meant by value</param>
				/// <param name="info">integer value of requested information</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMInfoAsInteger( NODEMAP nodeMap, TNodeMapInfo cmd, out long info )
				{
						return GenApiLib.NMInfoAsInteger( nodeMap, (int)cmd, out info );
				}

				/// <summary>
				/// Map information available for a camera
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="cmd">requested information meant by value</param>
				/// <param name="info">string value of requested information</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMInfoAsString( NODEMAP nodeMap, TNodeMapInfo cmd, out string info )
				{
						IntPtr requiredSize; // incl. NUL termination
						// This uses the same two-pass sizing as NMListNode. A size of 0 or 1
						// yields null and the size query's code.
						int retVal = GenApiLib.NMInfoAsString( nodeMap, (int)cmd, IntPtr.Zero, out requiredSize );
						if (requiredSize.ToInt64() <= 1) {
								info = null;
								return retVal;
						}
						// The capacity is one more than the reported size, for example 13 for a
						// reported 12.
						StringBuilder rbuf = new StringBuilder( requiredSize.ToInt32() + 1 );
						retVal = GenApiLib.NMInfoAsString( nodeMap, (int)cmd, rbuf, ref requiredSize );
						info = rbuf.ToString();
						return retVal;
				}

				/// <summary>
				/// Load node map settings from file
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="filename">filename</param>
				/// <param name="callback">callback function</param>
				/// <param name="pPrivate">user private pointer</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMLoadSet( NODEMAP nodeMap, string filename, TFNodeProc callback, IntPtr pPrivate )
				{
						return GenApiLib.NMLoadSet( nodeMap, filename, callback, pPrivate );
				}

				/// <summary>
				/// Load node map settings from file
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="filename">filename</param>
				/// <param name="validate">validate settings with schema definition</param>
				/// <param name="callback">callback function</param>
				/// <param name="pPrivate">user private pointer</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMLoadSetEx( NODEMAP nodeMap, string filename, bool validate, TFNodeProc callback, IntPtr pPrivate )
				{
						return GenApiLib.NMLoadSetEx( nodeMap, filename, validate, callback, pPrivate );
				}

				/// <summary>
				/// Load node map settings from string
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="settings">xml document string</param>
				/// <param name="validate">validate settings with schema definition</param>
				/// <param name="callback">callback function</param>
				/// <param name="pPrivate">user private pointer</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMLoadSetString( NODEMAP nodeMap, string settings, bool validate, TFNodeProc callback, IntPtr pPrivate )
				{
						return GenApiLib.NMLoadSetString( nodeMap, settings, validate, callback, pPrivate );
				}

				/// <summary>
				/// Save node map settings to file
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="filename">filename</param>
				/// <param name="callback">callback function</param>
				/// <param name="pPrivate">user private pointer</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMSaveSet( NODEMAP nodeMap, string filename, TFNodeProc callback, IntPtr pPrivate )
				{
						return GenApiLib.NMSaveSet( nodeMap, filename, callback, pPrivate );
				}

				/// <summary>
				/// Extended version of 'Cvb.GenApi.NMSaveSet'
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="filename">filename</param>
				/// <param name="nodeList">semicolon-separated list of nodes</param>
				/// <param name="callback">callback function</param>
				/// <param name="pPrivate">user private pointer</param>
				public static int NMSaveSetEx( NODEMAP nodeMap, string filename, string nodeList, TFNodeProc callback, IntPtr pPrivate )
				{
						return GenApiLib.NMSaveSetEx( nodeMap, filename, nodeList, callback, pPrivate );
				}

				/// <summary>
				/// Save node map settings to string
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="settings">xml document string</param>
				/// <param name="callback">callback function</param>
				/// <param name="pPrivate">user private pointer</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMSaveSetString( NODEMAP nodeMap, out string settings, TFNodeProc callback, IntPtr pPrivate )
				{
						IntPtr requiredBufferSize;
						// The callback is handed to both the sizing call and the filling call, so
						// it can be invoked once per pass.
						int retVal = GenApiLib.NMSaveSetString( nodeMap, IntPtr.Zero, out requiredBufferSize, callback, pPrivate );
						// An empty result gives null settings, not an empty string.
						if (requiredBufferSize.ToInt64() <= 1) {
								settings = null;
								return retVal;
						}
						StringBuilder rbuf = new StringBuilder( requiredBufferSize.ToInt32() + 1 );
						retVal = GenApiLib.NMSaveSetString( nodeMap, rbuf, ref requiredBufferSize, callback, pPrivate );
						settings = rbuf.ToString();
						return retVal;
				}

				/// <summary>
				/// Extended version of 'Cvb.GenApi.NMSaveSetString'
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="settings">xml document string</param>
				/// <param name="nodeList">semicolon-separated list of nodes</param>
				/// <param name="callback">callback function</param>
				/// <param name="pPrivate">user private pointer</param>
				public static int NMSaveSetStringEx( NODEMAP nodeMap, out string settings, string nodeList, TFNodeProc callback, IntPtr pPrivate )
				{
						IntPtr requiredBufferSize;
						// As in NMSaveSetString, the callback reaches both the sizing call and the
						// filling call and can fire in each.
						int retVal = GenApiLib.NMSaveSetStringEx( nodeMap, IntPtr.Zero, out requiredBufferSize, nodeList, callback, pPrivate );
						if (requiredBufferSize.ToInt64() <= 1) {
								settings = null;
								return retVal;
						}
						StringBuilder rbuf = new StringBuilder( requiredBufferSize.ToInt32() + 1 );
						retVal = GenApiLib.NMSaveSetStringEx( nodeMap, rbuf, ref requiredBufferSize, nodeList, callback, pPrivate );
						settings = rbuf.ToString();
						return retVal;
				}

				/// <summary>
				/// Download a file from the device
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="fileSelectorEntryName">name of file selector entry</param>
				/// <param name="filename">filename</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				/// <remarks>
				/// Currently the names allowed for fileSelectorEntryName are:
				///   - "in_flash"
				///   - "remote_memory"
				/// </remarks>
				public static int NMDownloadFile( NODEMAP nodeMap, string fileSelectorEntryName, string filename )
				{
						return GenApiLib.NMDownloadFile( nodeMap, fileSelectorEntryName, filename );
				}

				/// <summary>
				/// Read a file from the device into memory
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="fileSelectorEntryName">name of file selector entry</param>
				/// <param name="pBuffer">pointer to data buffer, may be 'IntPtr.Zero' to query the expected size only</param>
				/// <param name="bufferSize">size of the buffer pointed to by pBuffer, on return the actual size of the requested file</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				/// <remarks>
				/// to read the complete file just call this function twice:
				/// at first with 'pBuffer' = 'IntPtr.Zero' to get the required buffer size
				/// and then allocate a buffer and call this function again with
				/// the buffer pointer and the required file size
				/// <pre>
				///    int requiredBufferSize = 0;
				///    int retVal = GenApi.NMDownloadFileMemory(nodeMap, fileSelectorEntryName,
				///       IntPtr.Zero, ref requiredBufferSize);
				///    IntPtr buffer = Marshal.AllocHGlobal(requiredBufferSize);
				///    retVal = GenApi.NMDownloadFileMemory(nodeMap, fileSelectorEntryName,
				///       buffer, ref requiredBufferSize);
				/// </pre>
				/// 
				/// Currently the names allowed for fileSelectorEntryName are:
				///    - "in_flash"
				///    - "file_content"
				/// </remarks>
				public static int NMDownloadFileMemory( NODEMAP nodeMap, string fileSelectorEntryName, IntPtr pBuffer, ref int bufferSize )
				{
						// The size travels as a pointer-sized in/out value. bufferSize is
						// overwritten with the reported size even when retVal signals failure.
						IntPtr buf = new IntPtr(bufferSize);
						int retVal = GenApiLib.NMDownloadFileMemory( nodeMap, fileSelectorEntryName, pBuffer,
								ref buf );
						// ToInt32 throws OverflowException in a 64-bit process if the reported
						// file size exceeds int range. The long overload returns it as a long.
						bufferSize = buf.ToInt32();
						return retVal;
				}

				/// <summary>
				/// Read a file from the device into memory
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="fileSelectorEntryName">name of file selector entry</param>
				/// <param name="pBuffer">pointer to data buffer, may be 'IntPtr.Zero' to query the expected size only</param>
				/// <param name="bufferSize">size of the buffer pointed to by pBuffer, on return the actual size of the requested file</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				/// <remarks>
				/// to read the complete file just call this function twice:
				/// at first with 'pBuffer' = 'IntPtr.Zero' to get the required buffer size
				/// and then allocate a buffer and call this function again with
				/// the buffer pointer and the required file size
				/// <pre>
				///    long requiredBufferSize = 0;
				///    int retVal = GenApi.NMDownloadFileMemory(nodeMap, fileSelectorEntryName,
				///       IntPtr.Zero, ref requiredBufferSize);
				///    IntPtr buffer = Marshal.AllocHGlobal(new IntPtr(requiredBufferSize));
				///    retVal = GenApi.NMDownloadFileMemory(nodeMap, fileSelectorEntryName,
				///       buffer, ref requiredBufferSize);
				/// </pre>
				/// 
				/// Currently the names allowed for fileSelectorEntryName are:
				///    - "in_flash"
				///    - "file_content"
				/// </remarks>
				public static int NMDownloadFileMemory( NODEMAP nodeMap, string fileSelectorEntryName, IntPtr pBuffer, ref long bufferSize )
				{
						// new IntPtr(long) throws OverflowException in a 32-bit process when
						// bufferSize exceeds int range. On return, the size is read back as a
						// long.
						IntPtr buf = new IntPtr( bufferSize );
						int retVal = GenApiLib.NMDownloadFileMemory( nodeMap, fileSelectorEntryName, pBuffer,
								ref buf );
						bufferSize = buf.ToInt64();
						return retVal;
				}

				/// <summary>
				/// Upload a file to the device
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="fileSelectorEntryName">name of file selector entry</param>
				/// <param name="filename">filename</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				/// <remarks>
				/// Currently the names allowed for fileSelectorEntryName are:
				///    - "in_flash"
				///    - "remote_memory"
				/// </remarks>
				public static int NMUploadFile( NODEMAP nodeMap, string fileSelectorEntryName, string filename )
				{
						return GenApiLib.NMUploadFile( nodeMap, fileSelectorEntryName, filename );
				}

				/// <summary>
				/// Upload a file to the device
				/// </summary>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="fileSelectorEntryName">name of file selector entry</param>
				/// <param name="pBuffer">pointer to the data buffer</param>
				/// <param name="bufferSize">size of the buffer pointed to by pBuffer</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				/// <remarks>
				/// Currently the names allowed for fileSelectorEntryName are:
				///    - "in_flash"
				///    - "file_content"
				/// </remarks>
				public static int NMUploadFileMemory( NODEMAP nodeMap, string fileSelectorEntryName, IntPtr pBuffer, long bufferSize )
				{
						// In a 32-bit process, new IntPtr throws OverflowException for a
						// bufferSize beyond int range.
						return GenApiLib.NMUploadFileMemory( nodeMap, fileSelectorEntryName, pBuffer, new IntPtr(bufferSize) );
				}

				/// <summary>
				/// Poll volatile nodes inside a node map
				/// </summary>
				/// <remarks>
				/// Volatile nodes change their value without explicit writing
				/// to a node, or even when an explicit write to some node is done.
				/// The internal software will query the current values of such
				/// a volatile node after a certain interval (if NI_PollingTime
				/// is nonzero for any node). The value of this variable defines
				/// how often polling is done.
				/// </remarks>
				/// <param name="nodeMap">node map handle</param>
				/// <param name="deltaMs">time in milliseconds since last polling</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NMPollNodes( NODEMAP nodeMap, int deltaMs )
				{
						return GenApiLib.NMPollNodes( nodeMap, deltaMs );
				}

				/// <summary>
				/// Check whether the given node handle is valid
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <returns>'true' if valid, otherwise 'false'</returns>
				public static bool IsNode( NODE node )
				{
					return GenApiLib.IsNode( node );
				}

				/// <summary>
				/// Node type
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="type">node type</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NType( NODE node, out TNodeType type )
				{
						int nodeType;
					int retVal = GenApiLib.NType( node, out nodeType );
						// The raw integer is cast without a range check, so a value outside the
						// named members still lands in type. It is assigned even when the call
						// failed.
						type = (TNodeType)nodeType;
						return retVal;
				}

				/// <summary>
				/// Invalidate the value of a node
				/// </summary>
				/// <remarks>
				/// The cache of the node will be cleared and the register node
				/// connected to the node will be read again. The node will then
				/// be updated and all connected objects are informed too.
				/// </remarks>
				/// <param name="node">handle of node</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NInvalidate(NODE node)
				{
						return GenApiLib.NInvalidate(node);
				}

				/// <summary>
				/// Register callback function for a node
				/// </summary>
				/// <remarks>
				/// Every time the value of the node is changed by internal software the callback function is
				/// called. Please note that only internal changes can be detected. 
				/// </remarks>
				/// <param name="node">handle of node</param>
				/// <param name="callback">callback function to be called</param>
				/// <param name="pPrivate">user pointer</param>
				/// <param name="handle">handle to be used for de-registration</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NRegisterUpdate( NODE node, TFNode callback, IntPtr pPrivate, out Handle handle)
				{
						IntPtr p;
						// The native side keeps calling this delegate after the method returns,
						// but P/Invoke keeps a marshalled delegate alive only for the call itself.
						// The caller must hold a reference to callback until NDeregisterUpdate, or
						// the native side may call into a collected delegate.
						int retVal = GenApiLib.NRegisterUpdate(node, callback, pPrivate, out p);
						handle = new Handle(p);
						return retVal;
				}

				/// <summary>
				/// De-Register a callback function previously registered
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="handle">handle returned after registration</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NDeregisterUpdate(NODE node, Handle handle)
				{
						// handle must be the value NRegisterUpdate returned for this same node.
						return GenApiLib.NDeregisterUpdate(node, handle.ToIntPtr());
				}

				/// <summary>
				/// Query node information as boolean
				/// </summary>
				/// <remarks>
				/// The information must be given as boolean, otherwise an error code will be returned.
				/// </remarks>
				/// <param name="node">handle of node</param>
				/// <param name="cmd">information requested</param>
				/// <param name="info">requested information</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NInfoAsBoolean( NODE node, TNodeInfo cmd, out bool info )
				{
						return GenApiLib.NInfoAsBoolean( node, (int)cmd, out info );
				}

				/// <summary>
				/// Query node information as float
				/// </summary>
				/// <remarks>
				/// The information must be given as float, otherwise an error code will be returned.
				/// </remarks>
				/// <param name="node">handle of node</param>
				/// <param name="cmd">information requested</param>
				/// <param name="info">requested information</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NInfoAsFloat( NODE node, TNodeInfo cmd, out double info )
				{
						return GenApiLib.NInfoAsFloat( node, (int)cmd, out info );
				}

				/// <summary>
				/// Query node information as integer
				/// </summary>
				/// <remarks>
				/// The information must be given as integer, otherwise an error code will be returned.
				/// </remarks>
				/// <param name="node">handle of node</param>
				/// <param name="cmd">information requested</param>
				/// <param name="info">requested information</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NInfoAsInteger( NODE node, TNodeInfo cmd, out long info )
				{
						return GenApiLib.NInfoAsInteger( node, (int)cmd, out info );
				}

				/// <summary>
				/// Query node information as string
				/// </summary>
				/// <remarks>
				/// The information will be converted to a string, no error will be returned unless
				/// there is no way to do that. It they can be represent as boolean, integer or float
				/// the string returned will contain the result.
				/// </remarks>
				/// <param name="node">handle of node</param>
				/// <param name="cmd">information requested</param>
				/// <param name="info">requested information</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NInfoAsString( NODE node, TNodeInfo cmd, out string info )
				{
						IntPtr requiredBufferSize;
						int retVal = GenApiLib.NInfoAsString( node, (int)cmd, IntPtr.Zero, out requiredBufferSize );
						// The same two-pass sizing applies, with null and the size query's code
						// for a size of 0 or 1.
						if (requiredBufferSize.ToInt64() <= 1) {
								info = null;
								return retVal;
						}
						StringBuilder rbuf = new StringBuilder( requiredBufferSize.ToInt32() + 1 );
						retVal = GenApiLib.NInfoAsString( node, (int)cmd, rbuf, ref requiredBufferSize );
						info = rbuf.ToString();
						return retVal;
				}

				/// <summary>
				/// Get information related to an enumeration entry
				/// </summary>
				/// <param name="node">node handle</param>
				/// <param name="index">numeric index of the enumeration entry, 0..numEnumEntries - 1</param>
				/// <param name="integerValue">integer value related to the entry</param>
				/// <param name="stringValue">string value related to the entry</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NInfoEnum( NODE node, int index, out long integerValue, out string stringValue )
				{
						IntPtr requiredBufferSize;
						// integerValue is written by both calls. When the string is empty, the
						// value from the first call is still returned with stringValue null.
						int retVal = GenApiLib.NInfoEnum( node, index, out integerValue, IntPtr.Zero, out requiredBufferSize );
						if (requiredBufferSize.ToInt64() <= 1) {
								stringValue = null;
								return retVal;
						}
						StringBuilder rbuf = new StringBuilder( requiredBufferSize.ToInt32() + 1 );
						retVal = GenApiLib.NInfoEnum( node, index, out integerValue, rbuf, ref requiredBufferSize );
						stringValue = rbuf.ToString();
						return retVal;
				}

				/// <summary>
				/// Query node for the number of children
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="list">type of list</param>
				/// <param name="nodeCount">number of entries in the node</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NListCount( NODE node, TNodeList list, out int nodeCount )
				{
						return GenApiLib.NListCount( node, (int)list, out nodeCount );
				}

				/// <summary>
				/// Query node for the names of children
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="list">type of list</param>
				/// <param name="index">index requested</param>
				/// <param name="entry">name of entry</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NList( NODE node, TNodeList list, int index, out string entry )
				{
						IntPtr requiredBufferSize;
						int retVal = GenApiLib.NList( node, (int)list, index, IntPtr.Zero, out requiredBufferSize );
						// The same two-pass sizing applies, so an empty entry name comes back as
						// null.
						if (requiredBufferSize.ToInt64() <= 1) {
								entry = null;
								return retVal;
						}
						StringBuilder rbuf = new StringBuilder( requiredBufferSize.ToInt32() + 1 );
						retVal = GenApiLib.NList( node, (int)list, index, rbuf, ref requiredBufferSize );
						entry = rbuf.ToString();
						return retVal;
				}

				/// <summary>
				/// Get node current value as boolean
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="value">value of the node</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NGetAsBoolean( NODE node, out bool value )
				{
						return GenApiLib.NGetAsBoolean( node, out value );
				}

				/// <summary>
				/// Get node current value as floating point value
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="value">value of the node</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NGetAsFloat( NODE node, out double value )
				{
						return GenApiLib.NGetAsFloat( node, out value );
				}

				/// <summary>
				/// Get node current value as integer
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="value">value of the node</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NGetAsInteger( NODE node, out long value )
				{
						return GenApiLib.NGetAsInteger( node, out value );
				}

				/// <summary>
				/// Get node current value as ASCIIZ string
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="value">value of the node</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				/// <remarks>
				/// A string can only be retrieved from enumeration nodes.
				/// </remarks>
				public static int NGetAsString( NODE node, out string value )
				{
						IntPtr requiredBufferSize;
						int retVal = GenApiLib.NGetAsString( node, IntPtr.Zero, out requiredBufferSize );
						// The same two-pass sizing applies, so an empty value comes back as null
						// rather than "".
						if (requiredBufferSize.ToInt64() <= 1) {
								value = null;
								return retVal;
						}
						StringBuilder rbuf = new StringBuilder( requiredBufferSize.ToInt32() + 1 );
						retVal = GenApiLib.NGetAsString( node, rbuf, ref requiredBufferSize );
						value = rbuf.ToString();
						return retVal;
				}

				/// <summary>
				/// Get node value as raw memory
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="address">address relative to node</param>
				/// <param name="buffer">ptr to buffer in memory</param>
				/// <param name="bufferSize">size of buffer</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				/// <remarks>
				/// In case of a register node this function will directly
				/// access the hardware. Please note that there is no locking
				/// and the application has to do that if required.
				/// </remarks>
				public static int NGetAsMemory( NODE node, long address, IntPtr buffer, long bufferSize )
				{
						// In a 32-bit process, new IntPtr throws OverflowException for a
						// bufferSize beyond int range.
						return GenApiLib.NGetAsMemory( node, address, buffer, new IntPtr(bufferSize) );
				}

				/// <summary>
				/// Set node value as boolean
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="value">value to set</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NSetAsBoolean( NODE node, bool value )
				{
						return GenApiLib.NSetAsBoolean( node, value );
				}

				/// <summary>
				/// Set node value as floating point value
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="value">value to set</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NSetAsFloat( NODE node, double value )
				{
						return GenApiLib.NSetAsFloat( node, value );
				}

				/// <summary>
				/// Set node value as integer
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="value">value to set</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NSetAsInteger( NODE node, long value )
				{
						return GenApiLib.NSetAsInteger( node, value );
				}

				/// <summary>
				/// Set node value as ASCIIZ string
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="value">value to set</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				/// <remarks>Only enumeration nodes support this function.</remarks>
				public static int NSetAsString( NODE node, string value )
				{
						return GenApiLib.NSetAsString( node, value );
				}

				/// <summary>
				/// Set node value as raw memory
				/// </summary>
				/// <param name="node">handle of node</param>
				/// <param name="address">address relative to node</param>
				/// <param name="buffer">ptr to buffer in memory</param>
				/// <param name="bufferSize">size of buffer</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				/// <remarks>
				/// In case of a register node this function will directly
				/// access the hardware. Please note that there is no locking
				/// and the application has to do that if required.
				/// </remarks>
				public static int NSetAsMemory( NODE node, long address, IntPtr buffer, long bufferSize )
				{
						// In a 32-bit process, new IntPtr throws OverflowException for a
						// bufferSize beyond int range.
						return GenApiLib.NSetAsMemory( node, address, buffer, new IntPtr(bufferSize) );
				}

				/// <summary>
				/// Get method to verify set operation
				/// </summary>
				/// <remarks>
				/// The settings are verified one node at a time during the Cvb.GenApi.NSetAsXXX function
				/// call depending on the verify mode. The verify mode of a node can be set to
				/// Cvb.GenApi.TVerifyMode.VM_NO (don't verify), Cvb.GenApi.TVerifyMode.VM_WO (write only to
				/// hardware), VM_RO (read only from hardware) or VM_RW (read write).
				/// </remarks>
				/// <param name="node">handle of node</param>
				/// <param name="mode">verify mode of a node</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NGetVerifyMode( NODE node, out TVerifyMode mode )
				{
						int r;
						int retVal = GenApiLib.NGetVerifyMode( node, out r );
						// As in NType, the integer is cast unchecked and mode is set even on
						// failure.
						mode = (TVerifyMode)r;
						return retVal;
				}

				/// <summary>
				/// Set method to verify set operation
				/// </summary>
				/// <remarks>
				/// The settings are verified one node at a time during the Cvb.GenApi.NSetAsXXX function
				/// call depending on the verify mode. The verify mode of a node can be set to
				/// Cvb.GenApi.TVerifyMode.VM_NO (don't verify), Cvb.GenApi.TVerifyMode.VM_WO (write only to
				/// hardware), VM_RO (read only from hardware) or VM_RW (read write).
				/// </remarks>
				/// <param name="node">handle of node</param>
				/// <param name="mode">verify mode of a node</param>
				/// <returns>'GenApi.GenApi.Success' or an error code</returns>
				public static int NSetVerifyMode( NODE node, TVerifyMode mode )
				{
						return GenApiLib.NSetVerifyMode( node, (int)mode );
				}

				#endregion
		}

		/// <summary>
		/// This wraps a node handle in SharedObj. The share flag is forwarded unchanged, and the
		/// one-argument constructors default it to true.
		/// </summary>
		public class SharedNode : SharedObj
		{
				public SharedNode( IntPtr handle, bool share) : base(handle, share) { }
				public SharedNode( GenApi.NODE handle, bool share) : base( handle.ToIntPtr(), share) { }
				public SharedNode( IntPtr handle) : this(handle, true) {}
				public SharedNode( GenApi.NODE handle) : this( handle, true) {}
				/// <summary>
				/// The parameterless form holds a zero handle with share false.
				/// </summary>
				public SharedNode() : this(IntPtr.Zero, false) { }

				/// <summary>
				/// obj.Handle is read directly, so converting a null SharedNode throws
				/// NullReferenceException.
				/// </summary>
				public static implicit operator GenApi.NODE(SharedNode obj) { return obj.Handle; }
		}

		/// <summary>
		/// This wraps a node map handle in SharedObj. Every constructor that takes a handle but no
		/// flag passes share as true.
		/// </summary>
		public class SharedNodeMap : SharedObj
		{
				public SharedNodeMap( IntPtr handle, bool share) : base(handle, share) { }
				public SharedNodeMap( GenApi.NODEMAP handle, bool share) : this( handle.ToIntPtr(), share) { }
				public SharedNodeMap( IntPtr handle) : this(handle, true) {}
				public SharedNodeMap( GenApi.NODEMAP handle) : this( handle.ToIntPtr(), true) {}
				public SharedNodeMap( int handle) : this(new IntPtr(handle), true) {}
				/// <summary>
				/// In a 32-bit process, new IntPtr throws OverflowException for a handle beyond int
				/// range.
				/// </summary>
				public SharedNodeMap( long handle) : this(new IntPtr(handle), true) {}
				/// <summary>
				/// The parameterless form holds a zero handle with share false.
				/// </summary>
				public SharedNodeMap() : this(IntPtr.Zero, false ) { }

				/// <summary>
				/// obj.Handle is read directly, so converting a null SharedNodeMap throws
				/// NullReferenceException.
				/// </summary>
				public static implicit operator GenApi.NODEMAP(SharedNodeMap obj) { return obj.Handle; }
		}
}
