using System;
using System.Runtime.InteropServices;
using System.Security;
using Evtetix.Cvb.Foundation.OpcUa;
using Evtetix.Cvb.Runtime.InteropServices;
using StringBuilder = System.Text.StringBuilder;

namespace Evtetix.Cvb.Foundation.PInvoke
{
    using DataType = Evtetix.Cvb.Foundation.OpcUa.DataType;

    /// <summary>
    /// This attribute removes the unmanaged-code permission stack walk on every call into CVOpcUa.
    /// That matters for the many small attribute and argument calls below. Because the class is
    /// internal, only code in this assembly can reach these entry points directly, so wrappers here
    /// must check their own arguments and handles.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class OpcUaLib
    {
        // ReSharper disable once InconsistentNaming
        private const string OPCUALIB = "CVOpcUa";

        /// <summary>
        /// The length is passed by reference as a UIntPtr so that it has the width of a native
        /// size_t on both 32- and 64-bit processes. The caller passes the buffer capacity in, and
        /// the library writes a length back.
        /// </summary>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCGetLastErrorString", CharSet = CharSet.Ansi)]
        private static extern int CVOPCGetLastErrorString([MarshalAs(UnmanagedType.LPWStr)] StringBuilder text,
            ref UIntPtr length);

        /// <summary>
        /// This is the wide-character variant of the call above, with the same in/out length rule.
        /// In both variants the length is counted in characters, not bytes.
        /// </summary>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCGetLastErrorStringW", CharSet = CharSet.Unicode)]
        private static extern int CVOPCGetLastErrorStringW([MarshalAs(UnmanagedType.LPWStr)] StringBuilder text,
            ref UIntPtr length);

        /// <summary>
        /// Returns the text of the native library's last error, so it belongs directly after a call
        /// that returned -1 or a zero handle. The string is fetched through
        /// StringUtilities.GetUnmanagedString rather than a fixed buffer, which leaves buffer
        /// sizing to that helper.
        /// </summary>
        public static string GetLastErrorText()
        {
            // Both entry points are offered in order, the wide one first and the ANSI one second,
            // each wrapped as a StringQuery that takes the buffer and its length by reference. The
            // lambdas only forward to the private imports so that both fit the same delegate
            // shape. The predicate x >= 0 counts any non-negative return as success. That matches
            // the 0-on-success, -1-on-failure convention used across this library.
            return StringUtilities.GetUnmanagedString(
                new StringUtilities.StringQuery<int, UIntPtr>[]
                {
                    (StringBuilder s, ref UIntPtr len) => CVOPCGetLastErrorStringW(s, ref len),
                    (StringBuilder s, ref UIntPtr len) => CVOPCGetLastErrorString(s, ref len)
                },
                x => x >= 0,
                null);
        }
        /// <summary>
        /// This is method represents the delegate of the callback functions
        /// </summary>
        /// <param name="variableNode">Node of the variable if variable.
        ///     Node of the method if method callback</param>
        /// <param name="pPrivate">Object that been assigned to callback</param>
        public delegate void NodeCallback(IntPtr variableNode, IntPtr pPrivate);

        #region Node ID handling
        /// <summary>
        /// Creates a C++ object ID using the numerical identitier 0 which is special
        /// i.e. used to create reference objects. Special root Node.
        /// When creating References it is generally used as the source parameter i.e. the source of 
        /// the reference. The destination Node is given by a separate parameter
        /// </summary>
        /// <param name="namespace0ID">Is not being used in the library.Use 0.</param>
        /// <returns>Identifier</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCNodeId")]
        public static extern IntPtr CreateNodeId(int namespace0ID);

        /// <summary>
        /// Creates a C++ object NodeID using an unsigned integer as the identifier 
        /// </summary>
        /// <param name="namespaceIndex">Index of namespace in standard OPC UA namespace table.</param>
        /// <param name="identifier">Numerical Identitier of node within namespace</param>
        /// <returns>Identifier</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCNodeIdNumeric")]
        public static extern IntPtr CreateNodeId(ushort namespaceIndex, uint identifier);

        /// <summary>
        /// Creates a C++ object NodeID using a string as the Identifier 
        /// </summary>
        /// <param name="namespaceIndex">Index of namespace in OPC UA Namespace table.</param>
        /// <param name="identifier">Alphanumeric 'string' Identitier of node within namespace</param>
        /// <returns>Identifier</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCNodeIdString", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateNodeId(ushort namespaceIndex, string identifier);

        /// <summary>
        /// Creates a C++ object NodeID using a string as the Identifier 
        /// </summary>
        /// <param name="namespaceIndex">Index of namespace in OPC UA Namespace table.</param>
        /// <param name="identifier">Alphanumeric 'string' Identitier of node within namespace</param>
        /// <returns>Identifier</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCNodeIdStringW", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateNodeIdW(ushort namespaceIndex, string identifier);

        /// <summary>
        /// Creates a C++ object NodeID using a two byte integer as the Namespace Identifier
        /// and a 128bit Guid as the identifier
        /// </summary>
        /// <param name="namespaceIndex">Index of namespace in OPC UA Namespace table.</param>
        /// <param name="identifier">GUID Identitier of node within namespace</param>
        /// <returns>Identifier</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCNodeIdGUID")]
        public static extern IntPtr CreateNodeId(ushort namespaceIndex, Guid identifier);

        /// <summary>
        /// Creates a C++ object NodeID using a two byte integer as the Namespace Identifier
        /// and an array of simple bytes as the identifier
        /// </summary>
        /// <param name="namespaceIndex">Index of namespace in OPC UA Namespace table.</param>
        /// <param name="identifier">Opaque Byte string Identitier  of  node within namespace</param>
        /// <param name="length">Number of bytes in identifier array</param>
        /// <returns>NodeID</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCNodeIdByteString")]
        public static extern IntPtr CreateNodeId(ushort namespaceIndex, IntPtr identifier, UIntPtr length);

        /// <summary>
        /// Get the index of the namespace in the OPC UA namespace table
        /// </summary>
        /// <param name="nodeId">Identifier of node in namespace</param>
        /// <param name="namespaceIndex">Index in OPC UA standard namespaces</param>
        /// <returns>0 on success; -1 on Failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCGetNamespaceIndex")]
        public static extern int GetNamespaceIndex(IntPtr nodeId, out ushort namespaceIndex);

        /// <summary>
        /// Retrieves identifier as a 32 bit unsigned int
        /// </summary>
        /// <param name="nodeId">Node Identifier</param>
        /// <param name="identifier">Integer identifier of node</param>
        /// <returns>0 on success; -1 on Failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeIdAsInteger")]
        public static extern int GetId(IntPtr nodeId, out uint identifier);

        /// <summary>
        /// Gets the text identifier of the node ID as ANSI String
        /// </summary>
        /// <param name="nodeId">Node Identifier</param>
        /// <param name="identifier">Character array for the node ID text</param>
        /// <param name="length">length of the buffer on input, length of the text on exit</param>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeIdAsString", CharSet = CharSet.Ansi)]
        public static extern int GetIdW(IntPtr nodeId, StringBuilder identifier, ref UIntPtr length);

        /// <summary>
        /// Gets the text identifier of the node ID as Unicode String
        /// </summary>
        /// <param name="nodeId">Node Identifier</param>
        /// <param name="identifier">Character array for the node ID text</param>
        /// <param name="length">length of the buffer on input, length of the text on exit</param>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeIdAsStringW", CharSet = CharSet.Unicode)]
        public static extern int GetId(IntPtr nodeId, StringBuilder identifier, ref UIntPtr length);

        /// <summary>
        /// Retrieves identifier as a GUID
        /// </summary>
        /// <param name="nodeId">Identifier for node</param>
        /// <param name="id">GUID for node</param>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeIdAsGUID")]
        public static extern int GetId(IntPtr nodeId, out Guid id);

        /// <summary>
        /// Get Node Id's Opaque identifier
        /// </summary>
        /// <param name="nodeId">Node Identifier</param>
        /// <param name="identifier">byte array identifier</param>
        /// <param name="length">length of the byte array in bytes.</param>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeIdAsByteString")]
        public static extern int GetOpaqueId(IntPtr nodeId, IntPtr identifier, ref UIntPtr length);

        /// <summary>
        /// Get Node Id exapnd text
        /// </summary>
        /// <param name="nodeId">Node Identifier</param>
        /// <param name="identifier">byte array identifier</param>
        /// <param name="length">length of the character array in bytes.</param>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCGetNodeIdExpandedText", CharSet = CharSet.Ansi)]
        public static extern int GetIdExpandedText(IntPtr nodeId, IntPtr identifier, [Out] out UIntPtr length);

        /// <summary>
        /// Get Node Id exapnd text
        /// </summary>
        /// <param name="nodeId">Node Identifier</param>
        /// <param name="identifier">byte array identifier</param>
        /// <param name="length">length of the character array in bytes.</param>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCGetNodeIdExpandedText", CharSet = CharSet.Ansi)]
        public static extern int GetIdExpandedText(IntPtr nodeId, StringBuilder identifier, ref UIntPtr length);

        /// <summary>
        /// Get OPC ID type of the node ID
        /// </summary>
        /// <param name="nodeId">Identifier of node</param>
        /// <param name="nodeIdType">output value for the node ID type</param>
        /// <returns>0 if the call passes successfully, -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCIdType")]
        public static extern int OpcIdType(IntPtr nodeId, out NodeIdType nodeIdType);
        #endregion

        #region Create Node Methods
        /// <summary>
        /// Creates Variable node
        /// integer overload
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="varType">Cvb OPC Variable Object Type</param>
        /// <param name="dataType">OPC datatype of created variable</param>
        /// <param name="value">Value to be assigned to variable</param>
        /// <returns>Identifier zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCVariableInteger", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateVariable(ushort nameSpaceIndex, string name, IntPtr parentNodeId,
            VariableType varType, DataType dataType, long value);

        /// <summary>
        /// Creates Variable node
        /// unicode integer version
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="varType">Cvb OPC Variable Object Type</param>
        /// <param name="dataType">OPC datatype of created variable</param>
        /// <param name="value">Value to be assigned to variable</param>
        /// <returns>Identifier zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCVariableIntegerW", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateVariableW(ushort nameSpaceIndex, string name, IntPtr parentNodeId,
            VariableType varType, DataType dataType, long value);

        /// <summary>
        /// Creates Variable node
        /// double overload
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="varType">Cvb OPC Variable Object Type</param>
        /// <param name="dataType">OPC datatype of created variable</param>
        /// <param name="value">Value to be assigned to variable</param>
        /// <returns>Identifier zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCVariableFloat", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateVariable(ushort nameSpaceIndex, string name, IntPtr parentNodeId,
            VariableType varType, DataType dataType, double value);
        /// <summary>
        /// Creates Variable node
        /// unicode double version
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="varType">Cvb OPC Variable Object Type</param>
        /// <param name="dataType">OPC datatype of created variable</param>
        /// <param name="value">Value to be assigned to variable</param>
        /// <returns>Identifier zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCVariableFloatW", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateVariableW(ushort nameSpaceIndex, string name, IntPtr parentNodeId,
            VariableType varType, DataType dataType, double value);

        /// <summary>
        /// Creates Variable node
        /// string overload
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="varType">Cvb OPC Variable Object Type</param>
        /// <param name="dataType">OPC datatype of created variable</param>
        /// <param name="value">Value to be assigned to variable</param>
        /// <returns >Identifier zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCVariableString", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateVariable(ushort nameSpaceIndex, string name, IntPtr parentNodeId,
            VariableType varType, DataType dataType, string value);

        /// <summary>
        /// Creates Variable node
        /// unicode string overload 
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="varType">Cvb OPC Variable Object Type</param>
        /// <param name="dataType">OPC datatype of created variable</param>
        /// <param name="value">Value to be assigned to variable</param>
        /// <returns >Identifier zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCVariableStringW", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateVariableW(ushort nameSpaceIndex, string name, IntPtr parentNodeId,
            VariableType varType, DataType dataType, string value);

        /// <summary>
        /// Create Variable from type
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="typeNodeId">Node Id of Variable type</param>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCVariableFromType", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateVariableFromNodeIdType(ushort nameSpaceIndex, string name,
            IntPtr parentNodeId, IntPtr typeNodeId);

        /// <summary>
        /// Create Variable from type
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="typeNodeId">Node Id of Variable type</param>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCVariableFromTypeW", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateVariableFromNodeIdTypeW(ushort nameSpaceIndex, string name,
            IntPtr parentNodeId, IntPtr typeNodeId);

        /// <summary>
        /// Creates Method
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <returns>Identifier  zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCMethod", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateMethod(ushort nameSpaceIndex, string name, IntPtr parentNodeId);

        /// <summary>
        /// Creates Method
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Unicode Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <returns>Identifier  zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCMethodW", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateMethodW(ushort nameSpaceIndex, string name, IntPtr parentNodeId);

        /// <summary>
        /// Creates Object that can act as variable warehouse
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <returns>Identifier  zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCObject", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateObject(ushort nameSpaceIndex, string name, IntPtr parentNodeId);

        /// <summary>
        /// Creates Object that can act as variable warehouse
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Unicode Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <returns>Identifier  zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCObjectW", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateObjectW(ushort nameSpaceIndex, string name, IntPtr parentNodeId);

        /// <summary>
        /// Create Object from Type
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="typeNodeId">Node Identifier for Object Type</param>
        /// <returns>Identifier  zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCObjectFromType", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateObject(ushort nameSpaceIndex, string name, IntPtr parentNodeId, IntPtr typeNodeId);

        /// <summary>
        /// Create Object from Type
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="typeNodeId">Node Identifier for Object Type</param>
        /// <returns>Identifier  zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCObjectFromTypeW", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateObjectW(ushort nameSpaceIndex, string name, IntPtr parentNodeId, IntPtr typeNodeId);

        /// <summary>
        /// Creates Variable Type
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="isAbstract">if true this variable type is abstract</param>
        /// <returns>Identifier  zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCVariableType", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateVariableType(ushort nameSpaceIndex, string name, IntPtr parentNodeId, bool isAbstract);

        /// <summary>
        /// Creates Variable Type
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="isAbstract">if true this object type is abstract</param>
        /// <returns>Identifier  zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCVariableTypeW", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateVariableTypeW(ushort nameSpaceIndex, string name, IntPtr parentNodeId, bool isAbstract);

        /// <summary>
        /// Creates Object type
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="isAbstract">if true this object type is abstract</param>
        /// <returns>Identifier  zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCObjectType", CharSet = CharSet.Ansi)]
        public static extern IntPtr CreateObjectType(ushort nameSpaceIndex, string name, IntPtr parentNodeId, bool isAbstract);

        /// <summary>
        /// Creates Object type
        /// </summary>
        /// <param name="nameSpaceIndex">Namespace index in OPC UA standard Namespaces table</param>
        /// <param name="name">Textual Name of node</param>
        /// <param name="parentNodeId">Identifier of Parent Node</param>
        /// <param name="isAbstract">if true this object type is abstract</param>
        /// <returns>Identifier  zero if creation fails</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCObjectTypeW", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateObjectTypeW(ushort nameSpaceIndex, string name, IntPtr parentNodeId, bool isAbstract);
        #endregion CreateNodes

        #region Node Methods
        /// <summary>
        /// The filter struct is passed by reference, so the library receives a pointer to it and
        /// the caller's copy must be filled in before the call. On success the results come back as
        /// a single handle. Read that handle with BrowseResultCount and then BrowseResultGetNodeId
        /// for each index from 0 to count - 1. If count is 0, the starting node matched nothing
        /// under the filter.
        /// </summary>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeBrowse")]
        public static extern int NBrowse(IntPtr startingNodeID, ref BrowseFilter.Data browseFilter, out IntPtr browseResults);

        /// <summary>
        /// Calls method with input and output arguments
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <returns>0 on sucess; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeCallMethod")]
        public static extern int NCallMethod(IntPtr methodNode);

        /// <summary>
        /// Returns node Id of Object
        /// </summary>
        /// <param name="node">Node</param>
        /// <param name="nodeId">Identifier of node</param>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetNodeId")]
        public static extern int NGetNodeId(IntPtr node, out IntPtr nodeId);

        /// <summary>
        /// Returns node OPC class. NodeClasses are enumerated in COCInterface.h
        /// </summary>
        /// <param name="node">Node</param>
        /// <param name="nodeClass">Node class id</param>
        /// <returns>0 on Success, -1 on Failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetNodeClass")]
        public static extern int NClass(IntPtr node, out NodeClass nodeClass);

        /// <summary>
        /// CheckConnectionStatus returns the COCNodeConnectionStatus.
        /// </summary>
        /// <param name="node">Node</param>
        /// <param name="connectionStatus">connection status</param>
        /// <returns>0 on success, -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetConnectionStatus")]
        public static extern int NGetConnectionStatus(IntPtr node, out ConnectionStatus connectionStatus);

        /// <summary>
        /// Sets the parent reference type
        /// </summary>
        /// <param name="node">Node Identifier</param>
        /// <param name="reference">Type of reference</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeSetParentReference")]
        public static extern int NSetParentReference(System.IntPtr node, ReferenceType reference);

        /// <summary>
        /// Sets the model rule settings
        /// </summary>
        /// <param name="node">Node Identifier</param>
        /// <param name="modelingRule">Rule Type</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeSetModellingRule")]
        public static extern int NSetModelingRule(System.IntPtr node, ModelingAvailability modelingRule);

        /// <summary>
        /// Creates a reference from one node to another
        /// </summary>
        /// <param name="sourceNode">Origin Node</param>
        /// <param name="destinationNodeId">Destination Node Id</param>
        /// <param name="reference">Reference Type</param>
        /// <param name="isForward">Forward or Inverse</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeAddReference")]
        public static extern int NAddReference(IntPtr sourceNode, IntPtr destinationNodeId, ReferenceType reference, bool isForward);

        /// <summary>
        /// Registers a variable node callback
        /// </summary>
        /// <param name="variableNode">Variable Node</param>
        /// <param name="readCallback">Callback for read access</param>
        /// <param name="writeCallback">Callback for write access</param>
        /// <param name="pPrivate">User object</param>
        /// <param name="callbackId">Callback Identifier</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeRegisterVariableCallback")]
        public static extern int NRegisterVariableCallback(IntPtr variableNode, NodeCallback readCallback, NodeCallback writeCallback, IntPtr pPrivate, out IntPtr callbackId);

        /// <summary>
        /// Register a Method Node Callback to Execute
        /// </summary>
        /// <param name="methodNode">Method Node</param>
        /// <param name="callback">Method Callback</param>
        /// <param name="pPrivate">User object</param>
        /// <param name="callbackId">Call Back Identifier</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeRegisterMethodCallback")]
        public static extern int NRegisterMethodCallback(IntPtr methodNode, NodeCallback callback, IntPtr pPrivate, out IntPtr callbackId);

        /// <summary>
        /// Deregisters a variable node callback
        /// </summary>
        /// <param name="variableNode">Variable node</param>
        /// <param name="callbackId">Callback Identifier</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeDeregisterVariableCallback")]
        public static extern int NDeregisterVariableCallback(IntPtr variableNode, IntPtr callbackId);

        /// <summary>
        /// Deregisters a Method Node Callback
        /// </summary>
        /// <param name="methodNode">Method Node</param>
        /// <param name="callbackId">Callback Identifier of the Method Callback</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeDeregisterMethodCallback")]
        public static extern int NDeregisterMethodCallback(IntPtr methodNode, IntPtr callbackId);

        /// <summary>
        /// Returns the attribute id data type
        /// </summary>
        /// <param name="attributeId">Attribute id</param>
        /// <param name="dataType">Data Type</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCGetAttributeIdDataType")]
        public static extern int AttributeIdDataType(AttributeId attributeId, out DataType dataType);

        /// <summary>
        /// Gets the attribute of a node as Integer
        /// </summary>
        /// <param name="node">Node to retrieve the attribute from</param>
        /// <param name="attributeId">Attribute id</param>
        /// <param name="attribute">Integer output of the attribute</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetAttributeAsInteger")]
        public static extern int NGetAttribute(IntPtr node, AttributeId attributeId, out long attribute);

        /// <summary>
        /// Gets the attribute of a node as Double
        /// </summary>
        /// <param name="node">Node to retrieve the attribute from</param>
        /// <param name="attributeId">Attribute id</param>
        /// <param name="attribute">Double output of the attribute</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetAttributeAsFloat")]
        public static extern int NGetAttribute(IntPtr node, AttributeId attributeId, out double attribute);

        /// <summary>
        /// Gets the attribute of a node as string
        /// </summary>
        /// <param name="node">Node to retrieve the attribute from</param>
        /// <param name="attributeId">Attribute id</param>
        /// <param name="attribute">String output of the attribute</param>
        /// <param name="length">buffer length on input, length of text on exit</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetAttributeAsString", CharSet = CharSet.Ansi)]
        public static extern int NGetAttributeAsString(IntPtr node, AttributeId attributeId, StringBuilder attribute, ref UIntPtr length);

        /// <summary>
        /// Gets the attribute as unicode string
        /// </summary>
        /// <param name="node">Node to retrieve the attribute from</param>
        /// <param name="attributeId">Attribute id</param>
        /// <param name="attribute">String output of the attribute</param>
        /// <param name="length">buffer length on input, length of text on exit</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetAttributeAsStringW", CharSet = CharSet.Unicode)]
        public static extern int NGetAttributeAsStringW(IntPtr node, AttributeId attributeId, StringBuilder attribute, ref UIntPtr length);

        /// <summary>
        /// Sets the attribute of a node as integer
        /// </summary>
        /// <param name="node">Node</param>
        /// <param name="attributeId">Attribute id</param>
        /// <param name="attribute">Integer as attribute input</param>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeSetAttributeAsInteger")]
        public static extern int NSetAttribute(IntPtr node, AttributeId attributeId, long attribute);

        /// <summary>
        /// Sets the attribute of a node as double
        /// </summary>
        /// <param name="node">Node</param>
        /// <param name="attributeId">Attribute id</param>
        /// <param name="Attribute">Double as attribute input</param>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeSetAttributeAsFloat")]
        public static extern int NSetAttribute(IntPtr node, AttributeId attributeId, double Attribute);

        /// <summary>
        /// Sets a nodes attribute as string
        /// </summary>
        /// <param name="node">Node</param>
        /// <param name="AttributeId">Attribute id</param>
        /// <param name="attribute">String as attribute input</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeSetAttributeAsString", CharSet = CharSet.Ansi)]
        public static extern int NSetAttributeAsString(IntPtr node, AttributeId AttributeId, string attribute);

        /// <summary>
        /// Sets the attribute of a node as string
        /// </summary>
        /// <param name="node">Node</param>
        /// <param name="AttributeId">Attribute id</param>
        /// <param name="attribute">Unicode string as attribute input</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeSetAttributeAsStringW", CharSet = CharSet.Unicode)]
        public static extern int NSetAttributeAsStringW(IntPtr node, AttributeId AttributeId, string attribute);

        /// <summary>
        /// Adds a method parameter as an integer
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="argumentName">Name of the argument</param>
        /// <param name="parameterType">Type of argument (input or output)</param>
        /// <param name="dataType">Type of the data</param>
        /// <param name="defaultValue">Default value of the argument</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeAddMethodArgAsInteger", CharSet = CharSet.Ansi)]
        public static extern int NAddMethodParameter(IntPtr methodNode, string argumentName, ParameterType parameterType, DataType dataType, long defaultValue);

        /// <summary>
        /// Adds a method parameter as an integer
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="argumentName">Name of the argument</param>
        /// <param name="parameterType">Type of argument (input or output)</param>
        /// <param name="dataType">Type of the data</param>
        /// <param name="defaultValue">Default value of the argument</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeAddMethodArgAsIntegerW", CharSet = CharSet.Unicode)]
        public static extern int NAddMethodParameterW(IntPtr methodNode, string argumentName, ParameterType parameterType, DataType dataType, long defaultValue);

        /// <summary>
        /// Adds a method parameter as a float
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="argumentName">Name of the argument</param>
        /// <param name="parameterType">Type of argument (input or output)</param>
        /// <param name="dataType">Type of the data</param>
        /// <param name="defaultValue">Default value of the argument</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeAddMethodArgAsFloat", CharSet = CharSet.Ansi)]
        public static extern int NAddMethodParameter(IntPtr methodNode, string argumentName, ParameterType parameterType, DataType dataType, double defaultValue);

        /// <summary>
        /// Adds a method parameter as a float
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="argumentName">Name of the argument</param>
        /// <param name="parameterType">Type of argument (input or output)</param>
        /// <param name="dataType">Type of the data</param>
        /// <param name="defaultValue">Default value of the argument</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeAddMethodArgAsFloatW", CharSet = CharSet.Unicode)]
        public static extern int NAddMethodParameterW(IntPtr methodNode, string argumentName, ParameterType parameterType, DataType dataType, double defaultValue);

        /// <summary>
        /// Adds a method parameter as a string
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="argumentName">Name of the argument</param>
        /// <param name="parameterType">Type of argument (input or output)</param>
        /// <param name="dataType">Type of the data</param>
        /// <param name="defaultValue">Default value of the argument</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeAddMethodArgAsString", CharSet = CharSet.Ansi)]
        public static extern int NAddMethodParameter(IntPtr methodNode, string argumentName, ParameterType parameterType, DataType dataType, string defaultValue);

        /// <summary>
        /// Adds a method parameter as a string
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="argumentName">Name of the argument</param>
        /// <param name="parameterType">Type of argument (input or output)</param>
        /// <param name="dataType">Type of the data</param>
        /// <param name="defaultValue">Default value of the argument</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeAddMethodArgAsStringW", CharSet = CharSet.Unicode)]
        public static extern int NAddMethodParameterW(IntPtr methodNode, string argumentName, ParameterType parameterType, DataType dataType, string defaultValue);

        /// <summary>
        /// Gets the number of method parameters (input or output)
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="parameterType">Type of parameters to retrieve count</param>
        /// <param name="count">Number of parameters found</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetMethodArgCount")]
        public static extern int NGetMethodParameterCount(IntPtr methodNode, ParameterType parameterType, out UIntPtr count);

        /// <summary>
        /// Gets the type of a method parameter
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="parameterType">Parameter type (input or output parameter)</param>
        /// <param name="position">Position of the parameter in the list of parameters</param>
        /// <param name="dataType">OPC Data Type output</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetMethodArgDataType")]
        public static extern int NGetMethodParameterType(IntPtr methodNode, ParameterType parameterType, UIntPtr position, out DataType dataType);

        /// <summary>
        /// Gets a method argument of type Integer
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="parameterType">Parameter type (input or output parameter)</param>
        /// <param name="position">Position of the parameter in the list of parameters</param>
        /// <param name="value">Value output</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetMethodArgAsInteger")]
        public static extern int NGetMethodArgument(IntPtr methodNode, ParameterType parameterType, UIntPtr position, out long value);

        /// <summary>
        /// Gets a method argument of type Float
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="parameterType">Parameter type (input or output parameter)</param>
        /// <param name="position">Position of the parameter in the list of parameters</param>
        /// <param name="value">Value output</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetMethodArgAsFloat")]
        public static extern int NGetMethodArgument(IntPtr methodNode, ParameterType parameterType, UIntPtr position, out double value);

        /// <summary>
        /// Gets a method argument of type String
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="parameterType">Parameter type (input or output parameter)</param>
        /// <param name="position">Position of the parameter in the list of parameters</param>
        /// <param name="value">Value output</param>
        /// <param name="length">Buffer length on input, length of the text as output</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetMethodArgAsString", CharSet = CharSet.Ansi)]
        public static extern int NGetMethodArgumentAsString(IntPtr methodNode, ParameterType parameterType, UIntPtr position, StringBuilder value, ref UIntPtr length);

        /// <summary>
        /// Gets a method argument of type Unicode String
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="parameterType">Parameter type (input or output parameter)</param>
        /// <param name="position">Position of the parameter in the list of parameters</param>
        /// <param name="value">Value output</param>
        /// <param name="length">Buffer length on input, length of the text as output</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeGetMethodArgAsStringW", CharSet = CharSet.Unicode)]
        public static extern int NGetMethodArgumentAsStringW(IntPtr methodNode, ParameterType parameterType, UIntPtr position, StringBuilder value, ref UIntPtr length);

        /// <summary>
        /// Sets a method argument as an Integer
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="parameterType">Parameter type (input or output parameter)</param>
        /// <param name="position">Position of the parameter in the list of parameters</param>
        /// <param name="value">Value as input</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeSetMethodArgAsInteger")]
        public static extern int NSetMethodArgument(IntPtr methodNode, ParameterType parameterType, UIntPtr position, long value);

        /// <summary>
        /// Sets a method argument as a Float
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="parameterType">Parameter type (input or output parameter)</param>
        /// <param name="position">Position of the parameter in the list of parameters</param>
        /// <param name="value">Value as input</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeSetMethodArgAsFloat")]
        public static extern int NSetMethodArgument(IntPtr methodNode, ParameterType parameterType, UIntPtr position, double value);

        /// <summary>
        /// Sets a method argument as a String
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="parameterType">Parameter type (input or output parameter)</param>
        /// <param name="position">Position of the parameter in the list of parameters</param>
        /// <param name="value">Value as input</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeSetMethodArgAsString", CharSet = CharSet.Ansi)]
        public static extern int NSetMethodArgumentAsString(IntPtr methodNode, ParameterType parameterType, UIntPtr position, string value);

        /// <summary>
        /// Sets a method argument as a Unicode String
        /// </summary>
        /// <param name="methodNode">Method node</param>
        /// <param name="parameterType">Parameter type (input or output parameter)</param>
        /// <param name="position">Position of the parameter in the list of parameters</param>
        /// <param name="value">Value as input</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCNodeSetMethodArgAsStringW", CharSet = CharSet.Unicode)]
        public static extern int NSetMethodArgumentAsStringW(IntPtr methodNode, ParameterType parameterType, UIntPtr position, string value);
        #endregion Node Methods

        #region Browse Listing Methods
        /// <summary>
        /// Number of Nodes in Browse Results List Object
        /// </summary>
        /// <param name="browseResults">Browse result object</param>
        /// <param name="count">Number of nodes</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCBLResultCount")]
        public static extern int BrowseResultCount(IntPtr browseResults, out UIntPtr count);

        /// <summary>
        /// Retrieves list object NodeID by index
        /// </summary>
        /// <param name="browseResults">browse results</param>
        /// <param name="index">Index of the result</param>
        /// <param name="nodeId">node ID output</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCBLGetNodeId")]
        public static extern int BrowseResultGetNodeId(IntPtr browseResults, UIntPtr index, out IntPtr nodeId);
        #endregion

        #region Client Methods
        /// <summary>
        /// Creates an OPC client
        /// </summary>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCClient", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateClient();

        /// <summary>
        /// Initiates a connection to a cvb OPC-UA server using a specified URL
        /// </summary>
        /// <param name="client">Client Object</param>
        /// <param name="url">URL</param>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCClientConnect", CharSet = CharSet.Ansi)]
        public static extern int ClientConnect(IntPtr client, string url);

        /// <summary>
        /// Initiates a connection to a cvb OPC-UA server using a specified URL
        /// </summary>
        /// <param name="client">Client Object</param>
        /// <param name="url">URL</param>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCClientConnectW", CharSet = CharSet.Unicode)]
        public static extern int ClientConnectW(IntPtr client, string url);

        /// <summary>
        /// Gracefully disconnects the client from the connected server.
        /// </summary>
        /// <param name="client">Client object</param>
        /// <returns>0 on sucess; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCClientDisconnect")]
        public static extern int ClientDisconnect(IntPtr client);

        /// <summary>
        /// Returns status information about the state of the connection
        /// </summary>
        /// <param name="client">Client object</param>
        /// <param name="state">Information about the state of the connection</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCClientGetState")]
        public static extern int ClientGetState(IntPtr client, out ClientState state);

        /// <summary>
        /// Function to get a C++ Node object from the NodeID in the running OPC Server
        /// </summary>
        /// <param name="client">Client object</param>
        /// <param name="nodeId">Node identifier of the node in the OPC server</param>
        /// <param name="node">Node object of the node in the OPC server</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCClientGetNode")]
        public static extern int ClientGetNode(IntPtr client, IntPtr nodeId, out IntPtr node);

        /// <summary>
        /// Creates Subscription from a Client Connection
        /// </summary>
        /// <param name="client">Client object</param>
        /// <param name="subscriptionIndex">Index of the subscription on the client</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCClientCreateSubscription")]
        public static extern int ClientCreateSubscription(IntPtr client, out UIntPtr subscriptionIndex);

        /// <summary>
        /// Deletes a Client Subscription
        /// </summary>
        /// <param name="client">Client object</param>
        /// <param name="subscriptionIndex">Index of the subscription to delete on the client</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCClientDeleteSubscription")]
        public static extern int ClientDeleteSubscription(IntPtr client, UIntPtr subscriptionIndex);

        /// <summary>
        /// Creates a Monitored Item from a Client Connection
        /// </summary>
        /// <param name="client">Client object</param>
        /// <param name="variableNode">Node that monitored item is created on</param>
        /// <param name="subscriptionIndex">Index of the subscription to add the monitorted item  on the client</param>
        /// <param name="callback">Call back that is udes to indicate a change in the variable value that is being monitored</param>
        /// <param name="pPrivate">Object pointer to anything of the call back function</param>
        /// <param name="callbackId">Identifier of the callback functor used</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCClientAddMonitoredItem")]
        public static extern int ClientAddMonitoredItem(IntPtr client, IntPtr variableNode, UIntPtr subscriptionIndex, NodeCallback callback, IntPtr pPrivate, out UIntPtr callbackId);

        /// <summary>
        /// Deletes a Monitored Item on the Client
        /// </summary>
        /// <param name="client">Client object</param>
        /// <param name="subscriptionIndex">Index of the subscription of the monitored item on the client</param>
        /// <param name="callbackId">Callback Identifier used</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCClientDeleteMonitoredItem")]
        public static extern int ClientDeleteMonitoredItem(IntPtr client, UIntPtr subscriptionIndex, UIntPtr callbackId);
        #endregion Client Methods

        #region Server Methods
        /// <summary>
        /// Creates a CVB OPC Server class
        /// </summary>
        /// <param name="portNumber">Port number the server listens on</param>
        /// <returns>Server object</returns>
        [DllImport(OPCUALIB, EntryPoint = "CreateCVOPCServer")]
        public static extern IntPtr CreateServer(UInt16 portNumber);

        /// <summary>
        /// Gets the state of a server
        /// </summary>
        /// <param name="server">Server object</param>
        /// <param name="serverState">State of the server</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerGetState")]
        public static extern int ServerGetState(IntPtr server, out ServerState serverState);

        /// <summary>
        /// Add a new NameSpace
        /// </summary>
        /// <param name="server">Server</param>
        /// <param name="nameSpaceName">Namespace URI</param>
        /// <param name="nameSpaceIndex">Index within the Standard OPC UA NameSpace array</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerAddNameSpace", CharSet = CharSet.Ansi)]
        public static extern int ServerAddNameSpace(IntPtr server, string nameSpaceName, out ushort nameSpaceIndex);

        /// <summary>
        /// Add a new NameSpace
        /// </summary>
        /// <param name="server">Server</param>
        /// <param name="nameSpaceName">Unicode Namespace URI</param>
        /// <param name="nameSpaceIndex">Index within the Standard OPC UA NameSpace array</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerAddNameSpaceW", CharSet = CharSet.Unicode)]
        public static extern int ServerAddNameSpaceW(IntPtr server, string nameSpaceName, out ushort nameSpaceIndex);

        /// <summary>
        /// Gets the DiscoeryURL from a running server
        /// </summary>
        /// <param name="server">Server object</param>
        /// <param name="url">Discovery URL character array</param>
        /// <param name="length">Length the length of the URL character array</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerGetDisoveryURL", CharSet = CharSet.Ansi)]
        public static extern int ServerGetDisoveryURL(IntPtr server, StringBuilder url, ref UIntPtr length);
        
        /// <summary>
        /// Gets the DiscoeryURL from a running server
        /// </summary>
        /// <param name="server">Server object</param>
        /// <param name="url">Discovery URL character array</param>
        /// <param name="length">Length the length of the URL character array</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerGetDisoveryURLW", CharSet = CharSet.Unicode)]
        public static extern int ServerGetDisoveryURLW(IntPtr server, StringBuilder url, ref UIntPtr length);

        /// <summary>
        /// Add Node to address space of Server
        /// </summary>
        /// <param name="server">Server with Node</param>
        /// <param name="node">Node to add</param>
        /// <returns>0 on sucess; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerAddNode")]
        public static extern int ServerAddNode(IntPtr server, IntPtr node);

        /// <summary>
        /// Get Node from address space of Server
        /// </summary>
        /// <param name="server">Server with Node</param>
        /// <param name="nodeId">NodeId of node</param>
        /// <param name="node">Node to get</param>
        /// <returns>0 on sucess; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerGetNode")]
        public static extern int ServerGetNode(IntPtr server, IntPtr nodeId, out IntPtr node);

        /// <summary>
        /// Remove nodeId node and downstream nodes on server
        /// </summary>
        /// <param name="server">Server with node and its downstream children</param>
        /// <param name="nodeId">NodeId of node</param>
        /// <returns>0 on sucess; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerDeleteNode")]
        public static extern int ServerRemoveNodeId(IntPtr server, IntPtr nodeId);

        /// <summary>
        /// Remove nodeId node and downstream nodes on server
        /// </summary>
        /// <param name="server">Server with node and its downstream children</param>
        /// <param name="node">Node to remove</param>
        /// <returns>0 on sucess; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerDeleteNodeEx")]
        public static extern int ServerRemoveNode(IntPtr server, IntPtr node);

        /// <summary>
        /// Remove all nodes added to address space on server.
        /// </summary>
        /// <param name="server">Server with node</param>
        /// <returns>0 on sucess; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerDeregisterAll")]
        public static extern int ServerDeregisterAll(IntPtr server);

        /// <summary>
        /// Start a running server
        /// </summary>
        /// <param name="server">Server to start</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerStart")]
        public static extern int ServerStart(IntPtr server);

        /// <summary>
        /// Stop a running server
        /// </summary>
        /// <param name="server">Server to stop</param>
        /// <returns>0 on success; -1 on failure</returns>
        [DllImport(OPCUALIB, EntryPoint = "CVOPCServerStop")]
        public static extern int ServerStop(IntPtr server);
        #endregion Server Methods
    }
}
