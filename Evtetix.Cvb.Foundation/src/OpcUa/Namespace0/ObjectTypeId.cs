/*
 * Exposes OPC UA base-model object types as static properties, including event, condition, alarm,
 * state machine, file and certificate types. Each property builds a NumericNodeId from the
 * matching NativeNamespace0NodeIDs constant. The class holds no state, and every read of a
 * property constructs a new NumericNodeId, so two reads give two separate objects. Code that needs
 * the same id many times can read it once and keep it. Property names mostly drop the constant's
 * TYPE suffix, but a few also differ in spelling or number. That matters when searching from a
 * constant to its property or back.
 */
namespace Evtetix.Cvb.Foundation.OpcUa.Namespace0
{
    /// <summary>
    /// Each getter only wraps a constant, with no cache, lookup or check, so the numeric value of
    /// every id is whatever its backing constant holds.
    /// </summary>
    public static class ObjectTypeId
    {
        /// <summary>
        /// In the standard model this is the root of the object type hierarchy, and every other
        /// type named in this class derives from it.
        /// </summary>
        public static NumericNodeId BaseObject => new NumericNodeId(NativeNamespace0NodeIDs.BASEOBJECTTYPE);

        /// <summary>
        /// FileDirectory and CertificateGroupFolder, near the end of the class, name subtypes of
        /// this folder type.
        /// </summary>
        public static NumericNodeId Folder => new NumericNodeId(NativeNamespace0NodeIDs.FOLDERTYPE);

        public static NumericNodeId DataTypeSystem => new NumericNodeId(NativeNamespace0NodeIDs.DATATYPESYSTEMTYPE);

        /// <summary>
        /// Backed by DATATYPEENCODINGTYPE; the property is spelled DatyTypeEncoding, so a search
        /// for the constant's wording will not find it by name.
        /// </summary>
        public static NumericNodeId DatyTypeEncoding => new NumericNodeId(NativeNamespace0NodeIDs.DATATYPEENCODINGTYPE);

        /// <summary>
        /// The backing constant is spelled MODELLINGRULETYPE with a double l, unlike the property
        /// name.
        /// </summary>
        public static NumericNodeId ModelingRule => new NumericNodeId(NativeNamespace0NodeIDs.MODELLINGRULETYPE);

        /// <summary>
        /// Names the type of the server object itself; ServerCapabilities, ServerDiagnostics,
        /// VendorServerInfo and ServerRedundancy name the types of its parts.
        /// </summary>
        public static NumericNodeId Server => new NumericNodeId(NativeNamespace0NodeIDs.SERVERTYPE);

        public static NumericNodeId ServerCapabilities => new NumericNodeId(NativeNamespace0NodeIDs.SERVERCAPABILITIESTYPE);

        public static NumericNodeId ServerDiagnostics => new NumericNodeId(NativeNamespace0NodeIDs.SERVERDIAGNOSTICSTYPE);

        public static NumericNodeId SessionsDiagnosticsSummary => new NumericNodeId(NativeNamespace0NodeIDs.SESSIONSDIAGNOSTICSSUMMARYTYPE);

        public static NumericNodeId SessionDiagnosticsObject => new NumericNodeId(NativeNamespace0NodeIDs.SESSIONDIAGNOSTICSOBJECTTYPE);

        public static NumericNodeId VendorServerInfo => new NumericNodeId(NativeNamespace0NodeIDs.VENDORSERVERINFOTYPE);

        /// <summary>
        /// Base of the redundancy types: TransparentRedundancy and NonTransparentRedundancy derive
        /// from it, and NonTransparentNetworkRedundancy derives from NonTransparentRedundancy.
        /// </summary>
        public static NumericNodeId ServerRedundancy => new NumericNodeId(NativeNamespace0NodeIDs.SERVERREDUNDANCYTYPE);

        public static NumericNodeId TransparentRedundancy => new NumericNodeId(NativeNamespace0NodeIDs.TRANSPARENTREDUNDANCYTYPE);

        public static NumericNodeId NonTransparentRedundancy => new NumericNodeId(NativeNamespace0NodeIDs.NONTRANSPARENTREDUNDANCYTYPE);

        /// <summary>
        /// Root of all event types; every property here whose name ends in Event, Condition or
        /// Alarm names one of its subtypes, so it is the widest id to use when an event filter
        /// should match anything.
        /// </summary>
        public static NumericNodeId BaseEvent => new NumericNodeId(NativeNamespace0NodeIDs.BASEEVENTTYPE);

        /// <summary>
        /// Base of every audit event type in this class, including ProgramTransitionAuditEvent,
        /// TrustListUpdatedAuditEvent and CertificateUpdatedAuditEvent, whose names do not start
        /// with Audit.
        /// </summary>
        public static NumericNodeId AuditEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITEVENTTYPE);

        public static NumericNodeId AuditSecurityEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITSECURITYEVENTTYPE);

        public static NumericNodeId AuditChannelEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCHANNELEVENTTYPE);

        public static NumericNodeId AuditOpenSecureChannelEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITOPENSECURECHANNELEVENTTYPE);

        public static NumericNodeId AuditSessionEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITSESSIONEVENTTYPE);

        public static NumericNodeId AuditCreateSessionEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCREATESESSIONEVENTTYPE);

        public static NumericNodeId AuditActivateSessionEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITACTIVATESESSIONEVENTTYPE);

        public static NumericNodeId AuditCancelEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCANCELEVENTTYPE);

        /// <summary>
        /// The six AuditCertificate ids that follow, from DataMismatch to Mismatch, name its
        /// subtypes.
        /// </summary>
        public static NumericNodeId AuditCertificateEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCERTIFICATEEVENTTYPE);

        public static NumericNodeId AuditCertificateDataMismatchEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCERTIFICATEDATAMISMATCHEVENTTYPE);

        public static NumericNodeId AuditCertificateExpiredEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCERTIFICATEEXPIREDEVENTTYPE);

        public static NumericNodeId AuditCertificateInvalidEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCERTIFICATEINVALIDEVENTTYPE);

        public static NumericNodeId AuditCertificateUntrustedEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCERTIFICATEUNTRUSTEDEVENTTYPE);

        public static NumericNodeId AuditCertificateRevokedEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCERTIFICATEREVOKEDEVENTTYPE);

        public static NumericNodeId AuditCertificateMismatchEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCERTIFICATEMISMATCHEVENTTYPE);

        public static NumericNodeId AuditNodeManagementEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITNODEMANAGEMENTEVENTTYPE);

        public static NumericNodeId AuditAddNodesEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITADDNODESEVENTTYPE);

        public static NumericNodeId AuditDeleteNodesEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITDELETENODESEVENTTYPE);

        /// <summary>
        /// Backed by AUDITADDREFERENCESEVENTTYPE, with a plural References, while the property name
        /// is singular.
        /// </summary>
        public static NumericNodeId AuditAddReferenceEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITADDREFERENCESEVENTTYPE);

        /// <summary>
        /// Like AuditAddReferenceEvent, the backing constant uses the plural form
        /// AUDITDELETEREFERENCESEVENTTYPE.
        /// </summary>
        public static NumericNodeId AuditDeleteReferenceEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITDELETEREFERENCESEVENTTYPE);

        public static NumericNodeId AuditUpdateEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITUPDATEEVENTTYPE);

        /// <summary>
        /// The only property in this class that keeps the Type suffix, so code that derives names
        /// by pattern has to treat it on its own.
        /// </summary>
        public static NumericNodeId AuditWriteUpdateEventType => new NumericNodeId(NativeNamespace0NodeIDs.AUDITWRITEUPDATEEVENTTYPE);

        public static NumericNodeId AuditHistoryUpdateEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITHISTORYUPDATEEVENTTYPE);

        public static NumericNodeId AuditUpdateMethodEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITUPDATEMETHODEVENTTYPE);

        public static NumericNodeId SystemEvent => new NumericNodeId(NativeNamespace0NodeIDs.SYSTEMEVENTTYPE);

        public static NumericNodeId DeviceFailureEvent => new NumericNodeId(NativeNamespace0NodeIDs.DEVICEFAILUREEVENTTYPE);

        public static NumericNodeId BaseModelChangeEvent => new NumericNodeId(NativeNamespace0NodeIDs.BASEMODELCHANGEEVENTTYPE);

        public static NumericNodeId GeneralModelChangeEvent => new NumericNodeId(NativeNamespace0NodeIDs.GENERALMODELCHANGEEVENTTYPE);

        /// <summary>
        /// Base of the state machine types: FiniteStateMachine derives from it, and
        /// ProgramStateMachine, ShelvedStateMachine and ExclusiveLimitStateMachine derive from
        /// FiniteStateMachine.
        /// </summary>
        public static NumericNodeId StateMachine => new NumericNodeId(NativeNamespace0NodeIDs.STATEMACHINETYPE);

        public static NumericNodeId State => new NumericNodeId(NativeNamespace0NodeIDs.STATETYPE);

        public static NumericNodeId InitialState => new NumericNodeId(NativeNamespace0NodeIDs.INITIALSTATETYPE);

        public static NumericNodeId Transition => new NumericNodeId(NativeNamespace0NodeIDs.TRANSITIONTYPE);

        public static NumericNodeId TransitionEvent => new NumericNodeId(NativeNamespace0NodeIDs.TRANSITIONEVENTTYPE);

        public static NumericNodeId AuditUpdateStateEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITUPDATESTATEEVENTTYPE);

        public static NumericNodeId HistoricalDataConfiguration => new NumericNodeId(NativeNamespace0NodeIDs.HISTORICALDATACONFIGURATIONTYPE);

        public static NumericNodeId HistoryServerCapabilities => new NumericNodeId(NativeNamespace0NodeIDs.HISTORYSERVERCAPABILITIESTYPE);

        public static NumericNodeId AggregateFunction => new NumericNodeId(NativeNamespace0NodeIDs.AGGREGATEFUNCTIONTYPE);

        public static NumericNodeId ProgramTransitionEvent => new NumericNodeId(NativeNamespace0NodeIDs.PROGRAMTRANSITIONEVENTTYPE);

        public static NumericNodeId ProgramStateMachine => new NumericNodeId(NativeNamespace0NodeIDs.PROGRAMSTATEMACHINETYPE);

        public static NumericNodeId SemanticChangeEvent => new NumericNodeId(NativeNamespace0NodeIDs.SEMANTICCHANGEEVENTTYPE);

        public static NumericNodeId AuditUrlMismatchEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITURLMISMATCHEVENTTYPE);

        public static NumericNodeId FiniteStateMachine => new NumericNodeId(NativeNamespace0NodeIDs.FINITESTATEMACHINETYPE);

        /// <summary>
        /// Base of the condition types: DialogCondition and AcknowledgeableCondition derive from
        /// it, and AlarmCondition derives from AcknowledgeableCondition.
        /// </summary>
        public static NumericNodeId Condition => new NumericNodeId(NativeNamespace0NodeIDs.CONDITIONTYPE);

        public static NumericNodeId RefreshStartEvent => new NumericNodeId(NativeNamespace0NodeIDs.REFRESHSTARTEVENTTYPE);

        public static NumericNodeId RefreshEndEvent => new NumericNodeId(NativeNamespace0NodeIDs.REFRESHENDEVENTTYPE);

        public static NumericNodeId RefreshRequiredEvent => new NumericNodeId(NativeNamespace0NodeIDs.REFRESHREQUIREDEVENTTYPE);

        public static NumericNodeId AuditConditionEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCONDITIONEVENTTYPE);

        public static NumericNodeId AuditConditionEnableEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCONDITIONENABLEEVENTTYPE);

        public static NumericNodeId AuditConditionCommentEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCONDITIONCOMMENTEVENTTYPE);

        public static NumericNodeId DialogCondition => new NumericNodeId(NativeNamespace0NodeIDs.DIALOGCONDITIONTYPE);

        public static NumericNodeId AcknowledgeableCondition => new NumericNodeId(NativeNamespace0NodeIDs.ACKNOWLEDGEABLECONDITIONTYPE);

        /// <summary>
        /// LimitedAlarm and DiscreteAlarm, further down, name its two direct alarm subtypes in this
        /// class.
        /// </summary>
        public static NumericNodeId AlarmCondition => new NumericNodeId(NativeNamespace0NodeIDs.ALARMCONDITIONTYPE);

        public static NumericNodeId ShelvedStateMachine => new NumericNodeId(NativeNamespace0NodeIDs.SHELVEDSTATEMACHINETYPE);

        /// <summary>
        /// Backed by LIMITALARMTYPE; the property adds "ed", so the names differ.
        /// ExclusiveLimitAlarm and NonExclusiveLimitAlarm derive from it.
        /// </summary>
        public static NumericNodeId LimitedAlarm => new NumericNodeId(NativeNamespace0NodeIDs.LIMITALARMTYPE);

        public static NumericNodeId AuditHistoryEventUpdateEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITHISTORYEVENTUPDATEEVENTTYPE);

        public static NumericNodeId AuditHistoryValueUpdateEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITHISTORYVALUEUPDATEEVENTTYPE);

        public static NumericNodeId AuditHistoryDeleteEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITHISTORYDELETEEVENTTYPE);

        public static NumericNodeId AuditHistoryRawModifyDeleteEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITHISTORYRAWMODIFYDELETEEVENTTYPE);

        public static NumericNodeId AuditHistoryAtTimeDeleteEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITHISTORYATTIMEDELETEEVENTTYPE);

        public static NumericNodeId AuditHistoryEventDeleteEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITHISTORYEVENTDELETEEVENTTYPE);

        public static NumericNodeId EventQueueOverflowEvent => new NumericNodeId(NativeNamespace0NodeIDs.EVENTQUEUEOVERFLOWEVENTTYPE);

        public static NumericNodeId ProgramTransitionAuditEvent => new NumericNodeId(NativeNamespace0NodeIDs.PROGRAMTRANSITIONAUDITEVENTTYPE);

        public static NumericNodeId AuditConditionRespondEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCONDITIONRESPONDEVENTTYPE);

        public static NumericNodeId AuditConditionAcknowledgeEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCONDITIONACKNOWLEDGEEVENTTYPE);

        public static NumericNodeId AuditConditionConfirmEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCONDITIONCONFIRMEVENTTYPE);

        public static NumericNodeId ExclusiveLimitStateMachine => new NumericNodeId(NativeNamespace0NodeIDs.EXCLUSIVELIMITSTATEMACHINETYPE);

        /// <summary>
        /// ExclusiveLevelAlarm, ExclusiveRateOfChangeAlarm and ExclusiveDeviationAlarm derive from
        /// it; the NonExclusive ids below follow the same pattern under NonExclusiveLimitAlarm.
        /// </summary>
        public static NumericNodeId ExclusiveLimitAlarm => new NumericNodeId(NativeNamespace0NodeIDs.EXCLUSIVELIMITALARMTYPE);

        public static NumericNodeId ExclusiveLevelAlarm => new NumericNodeId(NativeNamespace0NodeIDs.EXCLUSIVELEVELALARMTYPE);

        public static NumericNodeId ExclusiveRateOfChangeAlarm => new NumericNodeId(NativeNamespace0NodeIDs.EXCLUSIVERATEOFCHANGEALARMTYPE);

        public static NumericNodeId ExclusiveDeviationAlarm => new NumericNodeId(NativeNamespace0NodeIDs.EXCLUSIVEDEVIATIONALARMTYPE);

        public static NumericNodeId NonExclusiveLimitAlarm => new NumericNodeId(NativeNamespace0NodeIDs.NONEXCLUSIVELIMITALARMTYPE);

        public static NumericNodeId NonExclusiveLevelAlarm => new NumericNodeId(NativeNamespace0NodeIDs.NONEXCLUSIVELEVELALARMTYPE);

        public static NumericNodeId NonExclusiveRateOfChangeAlarm => new NumericNodeId(NativeNamespace0NodeIDs.NONEXCLUSIVERATEOFCHANGEALARMTYPE);

        public static NumericNodeId NonExclusiveDeviationAlarm => new NumericNodeId(NativeNamespace0NodeIDs.NONEXCLUSIVEDEVIATIONALARMTYPE);

        /// <summary>
        /// OffNormalAlarm derives from it; TripAlarm and SystemOffNormalAlarm derive from
        /// OffNormalAlarm, and CertificateExpirationAlarm derives from SystemOffNormalAlarm.
        /// </summary>
        public static NumericNodeId DiscreteAlarm => new NumericNodeId(NativeNamespace0NodeIDs.DISCRETEALARMTYPE);

        public static NumericNodeId OffNormalAlarm => new NumericNodeId(NativeNamespace0NodeIDs.OFFNORMALALARMTYPE);

        public static NumericNodeId TripAlarm => new NumericNodeId(NativeNamespace0NodeIDs.TRIPALARMTYPE);

        public static NumericNodeId AuditConditionShelvingEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITCONDITIONSHELVINGEVENTTYPE);

        /// <summary>
        /// Condition classes are plain object types, not event types, despite the word Condition;
        /// ProcessConditionClass, MaintenanceConditionClass and SystemConditionClass derive from
        /// this one.
        /// </summary>
        public static NumericNodeId BaseConditionClass => new NumericNodeId(NativeNamespace0NodeIDs.BASECONDITIONCLASSTYPE);

        public static NumericNodeId ProcessConditionClass => new NumericNodeId(NativeNamespace0NodeIDs.PROCESSCONDITIONCLASSTYPE);

        public static NumericNodeId MaintenanceConditionClass => new NumericNodeId(NativeNamespace0NodeIDs.MAINTENANCECONDITIONCLASSTYPE);

        public static NumericNodeId SystemConditionClass => new NumericNodeId(NativeNamespace0NodeIDs.SYSTEMCONDITIONCLASSTYPE);

        public static NumericNodeId AggregateConfiguration => new NumericNodeId(NativeNamespace0NodeIDs.AGGREGATECONFIGURATIONTYPE);

        public static NumericNodeId ProgressEvent => new NumericNodeId(NativeNamespace0NodeIDs.PROGRESSEVENTTYPE);

        public static NumericNodeId SystemStatusChangeEvent => new NumericNodeId(NativeNamespace0NodeIDs.SYSTEMSTATUSCHANGEEVENTTYPE);

        public static NumericNodeId OperationLimits => new NumericNodeId(NativeNamespace0NodeIDs.OPERATIONLIMITSTYPE);

        /// <summary>
        /// AddressSpaceFile and TrustList name subtypes of this file type.
        /// </summary>
        public static NumericNodeId File => new NumericNodeId(NativeNamespace0NodeIDs.FILETYPE);

        public static NumericNodeId AddressSpaceFile => new NumericNodeId(NativeNamespace0NodeIDs.ADDRESSSPACEFILETYPE);

        public static NumericNodeId NamespaceMetadata => new NumericNodeId(NativeNamespace0NodeIDs.NAMESPACEMETADATATYPE);

        /// <summary>
        /// The backing constant is the plural NAMESPACESTYPE, while the property name is singular.
        /// </summary>
        public static NumericNodeId Namespace => new NumericNodeId(NativeNamespace0NodeIDs.NAMESPACESTYPE);

        public static NumericNodeId SystemOffNormalAlarm => new NumericNodeId(NativeNamespace0NodeIDs.SYSTEMOFFNORMALALARMTYPE);

        public static NumericNodeId AuditProgramTransitionEvent => new NumericNodeId(NativeNamespace0NodeIDs.AUDITPROGRAMTRANSITIONEVENTTYPE);

        public static NumericNodeId NonTransparentNetworkRedundancy => new NumericNodeId(NativeNamespace0NodeIDs.NONTRANSPARENTNETWORKREDUNDANCYTYPE);

        public static NumericNodeId TrustList => new NumericNodeId(NativeNamespace0NodeIDs.TRUSTLISTTYPE);

        public static NumericNodeId CertificateGroup => new NumericNodeId(NativeNamespace0NodeIDs.CERTIFICATEGROUPTYPE);

        /// <summary>
        /// ApplicationCertificate and HttpCertificate derive from it; RsaMinApplicationCertificate
        /// and RsaSha256ApplicationCertificate derive from ApplicationCertificate.
        /// </summary>
        public static NumericNodeId Certificate => new NumericNodeId(NativeNamespace0NodeIDs.CERTIFICATETYPE);

        public static NumericNodeId ApplicationCertificate => new NumericNodeId(NativeNamespace0NodeIDs.APPLICATIONCERTIFICATETYPE);

        /// <summary>
        /// Backed by HTTPSCERTIFICATETYPE; the property name leaves out the S.
        /// </summary>
        public static NumericNodeId HttpCertificate => new NumericNodeId(NativeNamespace0NodeIDs.HTTPSCERTIFICATETYPE);

        public static NumericNodeId RsaMinApplicationCertificate => new NumericNodeId(NativeNamespace0NodeIDs.RSAMINAPPLICATIONCERTIFICATETYPE);

        public static NumericNodeId RsaSha256ApplicationCertificate => new NumericNodeId(NativeNamespace0NodeIDs.RSASHA256APPLICATIONCERTIFICATETYPE);

        public static NumericNodeId TrustListUpdatedAuditEvent => new NumericNodeId(NativeNamespace0NodeIDs.TRUSTLISTUPDATEDAUDITEVENTTYPE);

        public static NumericNodeId UpdateCertificateMethod => new NumericNodeId(NativeNamespace0NodeIDs.UPDATECERTIFICATEMETHODTYPE);

        public static NumericNodeId ServerConfiguration => new NumericNodeId(NativeNamespace0NodeIDs.SERVERCONFIGURATIONTYPE);

        public static NumericNodeId CertificateUpdatedAuditEvent => new NumericNodeId(NativeNamespace0NodeIDs.CERTIFICATEUPDATEDAUDITEVENTTYPE);

        public static NumericNodeId CertificateExpirationAlarm => new NumericNodeId(NativeNamespace0NodeIDs.CERTIFICATEEXPIRATIONALARMTYPE);

        /// <summary>
        /// A subtype of Folder, so anything that accepts a folder type also matches directories.
        /// </summary>
        public static NumericNodeId FileDirectory => new NumericNodeId(NativeNamespace0NodeIDs.FILEDIRECTORYTYPE);

        /// <summary>
        /// A Folder subtype that holds CertificateGroup objects; it is a separate id from
        /// CertificateGroup itself.
        /// </summary>
        public static NumericNodeId CertificateGroupFolder => new NumericNodeId(NativeNamespace0NodeIDs.CERTIFICATEGROUPFOLDERTYPE);
    }
}
