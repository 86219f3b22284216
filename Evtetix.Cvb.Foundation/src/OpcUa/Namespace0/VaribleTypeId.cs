/*
 * Exposes OPC UA base-model variable types as static properties. Each read builds a new
 * NumericNodeId from the matching NativeNamespace0NodeIDs constant, with nothing cached or
 * checked. Several property names use spellings that differ from their constants, such as Descrete
 * and Varibale, so searching between the two needs both forms.
 */
namespace Evtetix.Cvb.Foundation.OpcUa.Namespace0
{
    public static class VaribleTypeId
    {
        /// <summary>
        /// Root of the variable type hierarchy; BaseDataVariable and Property derive from it.
        /// </summary>
        public static NumericNodeId BaseVariable => new NumericNodeId(NativeNamespace0NodeIDs.BASEVARIABLETYPE);

        public static NumericNodeId BaseDataVariable => new NumericNodeId(NativeNamespace0NodeIDs.BASEDATAVARIABLETYPE);

        /// <summary>
        /// Property is built from PROPERTYTYPE, not the BASEDATAVARIABLETYPE constant used by
        /// BaseDataVariable above. The two properties therefore yield different identifiers.
        /// </summary>
        public static NumericNodeId Property => new NumericNodeId(NativeNamespace0NodeIDs.PROPERTYTYPE);

        public static NumericNodeId DataTypeDescription => new NumericNodeId(NativeNamespace0NodeIDs.DATATYPEDESCRIPTIONTYPE);

        public static NumericNodeId DataTypeDictionary => new NumericNodeId(NativeNamespace0NodeIDs.DATATYPEDICTIONARYTYPE);

        public static NumericNodeId ServerVendorCapability => new NumericNodeId(NativeNamespace0NodeIDs.SERVERVENDORCAPABILITYTYPE);

        public static NumericNodeId ServerStatus => new NumericNodeId(NativeNamespace0NodeIDs.SERVERSTATUSTYPE);

        public static NumericNodeId ServerDiagnosticsSummary => new NumericNodeId(NativeNamespace0NodeIDs.SERVERDIAGNOSTICSSUMMARYTYPE);

        public static NumericNodeId SamplingIntervalDiagnosticsArray => new NumericNodeId(NativeNamespace0NodeIDs.SAMPLINGINTERVALDIAGNOSTICSARRAYTYPE);

        public static NumericNodeId SamplingIntervalDiagnostics => new NumericNodeId(NativeNamespace0NodeIDs.SAMPLINGINTERVALDIAGNOSTICSTYPE);

        public static NumericNodeId SubscriptionDiagnosticsArray => new NumericNodeId(NativeNamespace0NodeIDs.SUBSCRIPTIONDIAGNOSTICSARRAYTYPE);

        public static NumericNodeId SubscriptionDiagnostics => new NumericNodeId(NativeNamespace0NodeIDs.SUBSCRIPTIONDIAGNOSTICSTYPE);

        public static NumericNodeId SessionDiagnosticsArray => new NumericNodeId(NativeNamespace0NodeIDs.SESSIONDIAGNOSTICSARRAYTYPE);

        public static NumericNodeId SessionDiagnosticsVariable => new NumericNodeId(NativeNamespace0NodeIDs.SESSIONDIAGNOSTICSVARIABLETYPE);

        public static NumericNodeId SessionSecurityDiagnosticsArray => new NumericNodeId(NativeNamespace0NodeIDs.SESSIONSECURITYDIAGNOSTICSARRAYTYPE);

        public static NumericNodeId SessionSecurityDiagnostics => new NumericNodeId(NativeNamespace0NodeIDs.SESSIONSECURITYDIAGNOSTICSTYPE);

        /// <summary>
        /// DescreteItem and ArrayItem name subtypes of it.
        /// </summary>
        public static NumericNodeId DataItem => new NumericNodeId(NativeNamespace0NodeIDs.DATAITEMTYPE);

        public static NumericNodeId AnalogItem => new NumericNodeId(NativeNamespace0NodeIDs.ANALOGITEMTYPE);

        /// <summary>
        /// Backed by DISCRETEITEMTYPE despite the property's spelling; TwoStateDescrete,
        /// MultiStateDescrete and MultistateValueDiscrete derive from it.
        /// </summary>
        public static NumericNodeId DescreteItem => new NumericNodeId(NativeNamespace0NodeIDs.DISCRETEITEMTYPE);

        public static NumericNodeId TwoStateDescrete => new NumericNodeId(NativeNamespace0NodeIDs.TWOSTATEDISCRETETYPE);

        public static NumericNodeId MultiStateDescrete => new NumericNodeId(NativeNamespace0NodeIDs.MULTISTATEDISCRETETYPE);

        public static NumericNodeId ProgramDiagnostic => new NumericNodeId(NativeNamespace0NodeIDs.PROGRAMDIAGNOSTICTYPE);

        /// <summary>
        /// FiniteStateVaribale and TwoStateVariable derive from it.
        /// </summary>
        public static NumericNodeId StateVariable => new NumericNodeId(NativeNamespace0NodeIDs.STATEVARIABLETYPE);

        /// <summary>
        /// Backed by FINITESTATEVARIABLETYPE; the property name swaps two letters, so it does not
        /// match the constant's wording.
        /// </summary>
        public static NumericNodeId FiniteStateVaribale => new NumericNodeId(NativeNamespace0NodeIDs.FINITESTATEVARIABLETYPE);

        /// <summary>
        /// FiniteTransitionVariable derives from it.
        /// </summary>
        public static NumericNodeId TransitionVariable => new NumericNodeId(NativeNamespace0NodeIDs.TRANSITIONVARIABLETYPE);

        public static NumericNodeId FiniteTransitionVariable => new NumericNodeId(NativeNamespace0NodeIDs.FINITETRANSITIONVARIABLETYPE);

        public static NumericNodeId BuildInfo => new NumericNodeId(NativeNamespace0NodeIDs.BUILDINFOTYPE);

        public static NumericNodeId TwoStateVariable => new NumericNodeId(NativeNamespace0NodeIDs.TWOSTATEVARIABLETYPE);

        public static NumericNodeId ConditionVariable => new NumericNodeId(NativeNamespace0NodeIDs.CONDITIONVARIABLETYPE);

        public static NumericNodeId MultistateValueDiscrete => new NumericNodeId(NativeNamespace0NodeIDs.MULTISTATEVALUEDISCRETETYPE);

        public static NumericNodeId OptionSet => new NumericNodeId(NativeNamespace0NodeIDs.OPTIONSETTYPE);

        /// <summary>
        /// YArrayItem, XYArrayItem, ImageItem, CubeItem and NDimensionArrayItem derive from it.
        /// </summary>
        public static NumericNodeId ArrayItem => new NumericNodeId(NativeNamespace0NodeIDs.ARRAYITEMTYPE);

        public static NumericNodeId YArrayItem => new NumericNodeId(NativeNamespace0NodeIDs.YARRAYITEMTYPE);

        public static NumericNodeId XYArrayItem => new NumericNodeId(NativeNamespace0NodeIDs.XYARRAYITEMTYPE);

        public static NumericNodeId ImageItem => new NumericNodeId(NativeNamespace0NodeIDs.IMAGEITEMTYPE);

        public static NumericNodeId CubeItem => new NumericNodeId(NativeNamespace0NodeIDs.CUBEITEMTYPE);

        public static NumericNodeId NDimensionArrayItem => new NumericNodeId(NativeNamespace0NodeIDs.NDIMENSIONARRAYITEMTYPE);
    }
}
