namespace Evtetix.Cvb.Foundation.OpcUa.Namespace0
{
    /// <summary>
    /// Contains node IDs of defined reference types from the Namespace 0 (OPC UA namespace)
    /// </summary>
    public static class ReferenceTypeId
    {
        /// <summary>
        /// Base type of all references.
        /// </summary>
        public static NumericNodeId References { get { return new NumericNodeId(NativeNamespace0NodeIDs.REFERENCES); } }

        /// <summary>
        /// A hierarchical relationship between two nodes .
        /// </summary>
        public static NumericNodeId HierarchicalReferences { get { return new NumericNodeId(NativeNamespace0NodeIDs.HIERARCHICALREFERENCES); } }

        /// <summary>
        /// A non-hierarchical relationship between two nodes.
        /// </summary>
        public static NumericNodeId NonHierarchicalReferences { get { return new NumericNodeId(NativeNamespace0NodeIDs.NONHIERARCHICALREFERENCES); } }

        /// <summary>
        /// A hierarchical relationship used for basic containment between nodes.
        /// </summary>
        public static NumericNodeId HasChild { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASCHILD); } }

        /// <summary>
        /// The source node is the parent of the target node in  the instance hierarchy.
        /// </summary>
        public static NumericNodeId Organizes { get { return new NumericNodeId(NativeNamespace0NodeIDs.ORGANIZES); } }

        /// <summary>
        /// The source node is the parent of the event source that generates events produced by the  target node.
        /// </summary>
        public static NumericNodeId HasEventSource { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASEVENTSOURCE); } }

        /// <summary>
        /// The source node defines a rule used to construct  the instance declaration hierarchy for nodes of the TargetNode type.
        /// </summary>
        public static NumericNodeId HasModelingRule { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASMODELLINGRULE); } }

        /// <summary>
        /// The source node is a parent of the target node in the  encodings hierarchy.
        /// </summary>
        public static NumericNodeId HasEncoding { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASENCODING); } }

        /// <summary>
        /// The source node is a parent of the target node in  the descriptions hierarchy.
        /// </summary>
        public static NumericNodeId HasDescription { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASDESCRIPTION); } }

        /// <summary>
        /// The target node defines the type of the source node.
        /// </summary>
        public static NumericNodeId HasTypeDefinition { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASTYPEDEFINITION); } }

        /// <summary>
        /// The source node produces the types of events identified by the target node.
        /// </summary>
        /// <remarks>
        /// This ReferenceType is a non-hierarchical reference. The  types of events produced by an Object always include the event types produced by  the supertypes.
        /// </remarks>
        public static NumericNodeId GeneratesEvent { get { return new NumericNodeId(NativeNamespace0NodeIDs.GENERATESEVENT); } }

        /// <summary>
        /// The source node is the parent in a server defined  hierarchy. This ReferenceType is used to support hierarchies that are defined  by Servers.
        /// </summary>
        public static NumericNodeId Aggregates { get { return new NumericNodeId(NativeNamespace0NodeIDs.AGGREGATES); } }

        /// <summary>
        /// The SubType Reference is used to define an ObjectType that others are derived from.
        /// </summary>
        public static NumericNodeId HasSubType { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASSUBTYPE); } }

        /// <summary>
        /// A part of a Node. It is used to decompose a Node into its Variables or Properties.
        /// </summary>
        public static NumericNodeId HasProperty { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASPROPERTY); } }

        /// <summary>
        /// Is part of a Node. It is commonly used to decompose Objects into Variables or lower-level Objects.
        /// </summary>
        public static NumericNodeId HasComponent { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASCOMPONENT); } }

        /// <summary>
        /// Is part of a Node and has an ordering assigned. 
        /// It is commonly used to decompose Objects into Variables or lower-level Objects.
        /// </summary>
        public static NumericNodeId HasOrderedComponent { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASORDEREDCOMPONENT); } }

        /// <summary>
        /// Identifies an Object or View that provides lifecycle information about Object Nodes.
        /// </summary>
        public static NumericNodeId HasNotifier { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASNOTIFIER); } }

        /// <summary>
        /// Identifies a model parent for an instance.
        /// </summary>
        public static NumericNodeId HasModelParent { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASMODELPARENT); } }

        /// <summary>
        /// Identifies the origin of a transition.
        /// </summary>
        public static NumericNodeId FromState { get { return new NumericNodeId(NativeNamespace0NodeIDs.FROMSTATE); } }

        /// <summary>
        /// Identifies the destination of a transition.
        /// </summary>
        public static NumericNodeId ToState { get { return new NumericNodeId(NativeNamespace0NodeIDs.TOSTATE); } }

        /// <summary>
        /// Identifies the cause of the operation.
        /// </summary>
        public static NumericNodeId HasCause { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASCAUSE); } }

        /// <summary>
        /// Identifies the effect of the operation.
        /// </summary>
        public static NumericNodeId HasEffect { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASEFFECT); } }

        /// <summary>
        /// Identifies an Object which is part of the History Configuration.
        /// </summary>
        public static NumericNodeId HasHistoricalConfiguration { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASHISTORICALCONFIGURATION); } }

        /// <summary>
        /// The target of the reference is a sub state machine of the current state.
        /// </summary>
        public static NumericNodeId HasSubStateMachine { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASSUBSTATEMACHINE); } }

        /// <summary>
        /// Identifies a the start of a sequence for generating event sequences.
        /// </summary>
        public static NumericNodeId AlwaysGeneratesEvent { get { return new NumericNodeId(NativeNamespace0NodeIDs.ALWAYSGENERATESEVENT); } }

        /// <summary>
        /// The target of the reference is a sub-state machine of the True SubState of a DualStateMachineType.
        /// </summary>
        public static NumericNodeId HasTrueSubState { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASTRUESUBSTATE); } }

        /// <summary>
        /// The target of the reference is a sub-state machine of the False SubState of a DualStateMachineType.
        /// </summary>
        public static NumericNodeId HasFalseSubState { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASFALSESUBSTATE); } }

        /// <summary>
        /// Identifies a condition that is related to the node.
        /// </summary>
        public static NumericNodeId HasCondition { get { return new NumericNodeId(NativeNamespace0NodeIDs.HASCONDITION); } }
    }
}
