namespace Evtetix.Cvb.Foundation.OpcUa.Namespace0
{
    /// <summary>
    /// Contains node IDs of defined objects from the Namespace 0 (OPC UA namespace).
    /// </summary>
    public static class FolderObjectId
    {
        /// <summary>
        /// Root of server
        /// </summary>
        public static NumericNodeId Root { get { return new NumericNodeId(NativeNamespace0NodeIDs.ROOTFOLDER); } }

        /// <summary>
        /// Contains references to all objects that were defined by the server and
        /// one reference for each object that was created by a client.
        /// </summary>
        public static NumericNodeId Objects { get { return new NumericNodeId(NativeNamespace0NodeIDs.OBJECTSFOLDER); } }

        /// <summary>
        /// Contains references to all ObjectTypes defined by the server.
        /// </summary>
        public static NumericNodeId ObjectTypes { get { return new NumericNodeId(NativeNamespace0NodeIDs.OBJECTTYPESFOLDER); } }

        /// <summary>
        /// Contains references to all types defined by the OPC Unified Architecture.
        /// </summary>
        public static NumericNodeId Types { get { return new NumericNodeId(NativeNamespace0NodeIDs.TYPESFOLDER); } }

        /// <summary>
        /// Contains references to all views defined by the OPC Unified Architecture.
        /// </summary>
        public static NumericNodeId Views { get { return new NumericNodeId(NativeNamespace0NodeIDs.VIEWSFOLDER); } }

        /// <summary>
        /// Contains references to all VariableTypes defined by the server.
        /// </summary>
        public static NumericNodeId VariabelTypes { get { return new NumericNodeId(NativeNamespace0NodeIDs.VARIABLETYPESFOLDER); } }

        /// <summary>
        /// Contains references to all DataTypes defined by the server.
        /// </summary>
        public static NumericNodeId DatayTypes { get { return new NumericNodeId(NativeNamespace0NodeIDs.DATATYPESFOLDER); } }

        /// <summary>
        /// Contains references to all ReferenceTypes defined by the server.
        /// </summary>
        public static NumericNodeId ReferenceTypes { get { return new NumericNodeId(NativeNamespace0NodeIDs.REFERENCETYPESFOLDER); } }

        /// <summary>
        /// Contains references to all EventTypes defined by the server.
        /// </summary>
        public static NumericNodeId EventTypes { get { return new NumericNodeId(NativeNamespace0NodeIDs.EVENTTYPESFOLDER); } }
    }
}
