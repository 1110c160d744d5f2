/*
 * Defines the fixed vocabulary of the scenario event protocol: a package name, channel name
 * pieces, event names, field names, and the EventType schemas built from them. Each common event
 * type gets its full name from makeCommonEventTypeName, which puts the package and a dot in front
 * of the event name, and lists its fields with field types from Almevex.Event.Parser. The string
 * constants are compile-time values, so the static EventType fields can call
 * makeCommonEventTypeName during static initialization whatever their textual order.
 * Scenario-specific names come instead from makeSpecificEventTypeName, which uses a scenario
 * definition's Id as the prefix.
 */
using System;
using Almevex.Event.Parser;

namespace Almevex.Services.Scenario.Internal
{
    /// <summary>
    /// Holds only static members and constants; the protected internal members are visible to the
    /// whole assembly and to any derived class.
    /// </summary>
    internal class Constants
    {
        /// <summary>
        /// Root of every common event type name and of the common channel prefix, so changing it
        /// renames all EVENTTYPE_* schemas below at once.
        /// </summary>
        protected internal const String COMMON_EVENT_PACKAGE = "com.almevex.scenario";

        /// <summary>
        /// Alias of the package string, so channel names and common event type names share the same
        /// root.
        /// </summary>
        protected internal const String CHANNELNAMEPREFIX_COMMON = COMMON_EVENT_PACKAGE;
        /// <summary>
        /// Channel name suffixes; no code here joins them to a prefix, so they only take effect
        /// where callers concatenate them.
        /// </summary>
        protected internal const String CHANNELNAMESUFFIX_CONTROL = ".Control";
        protected internal const String CHANNELNAMESUFFIX_DATA = ".Data";
        protected internal const String CHANNELNAMESUFFIX_DATA_RAW = ".Data.Raw";
        protected internal const String CHANNELNAMESUFFIX_USER = ":";
        protected internal const String CHANNELNAMESUFFIX_INSTANCEDISCOVERY = "_InstanceDiscovery";

        /// <summary>
        /// Short event names; on their own they are not full type names, since each EVENTTYPE_*
        /// field passes one through makeCommonEventTypeName, e.g. "RequestScenarios" becomes
        /// "com.almevex.scenario.RequestScenarios".
        /// </summary>
        internal const String EVENTNAME_REQUEST_SCENARIOS = "RequestScenarios";
        internal const String EVENTNAME_REQUEST_SCENARIOS_DONE = "RequestScenariosDone";
        internal const String EVENTNAME_SCENARIO = "Scenario";
        internal const String EVENTNAME_INSTANCE = "Instance";
        internal const String EVENTNAME_CREATE = "Create";
        internal const String EVENTNAME_CREATED = "Created";
        internal const String EVENTNAME_ACKNOWLEDGE = "Acknowledge";
        internal const String EVENTNAME_EDIT = "Edit";
        internal const String EVENTNAME_EDITED = "Edited";
        internal const String EVENTNAME_DELETE = "Delete";
        internal const String EVENTNAME_DELETED = "Deleted";
        internal const String EVENTNAME_UPDATE = "Update";
        internal const String EVENTNAME_INSTANCE_DIED = "InstanceDied";
        internal const String EVENTNAME_STATE_CHANGE = "StateChange";
        internal const String EVENTNAME_REQUEST_INSTANCES_ON_CHANNEL = "RequestInstancesOnChannel";
        internal const String EVENTNAME_REQUEST_INSTANCES_ON_CHANNEL_BY_USER = "RequestInstancesOnChannelByUser";
        internal const String EVENTNAME_REQUEST_INSTANCES_DONE = "RequestInstancesDone";
        internal const String EVENTNAME_SCENARIO_UNLOADED = "ScenarioUnloaded";
        internal const String EVENTNAME_SCENARIO_SERVICE_UNLOADED = "ScenarioServiceUnloaded";
        internal const String EVENTNAME_READY_ACK = "ReadyAck";
        internal const String EVENTNAME_INSTALLED = "Installed";
        internal const String EVENTNAME_WEBINIT = "WebInit";

        /// <summary>
        /// Field names as they appear inside the event schemas below; the string value, not the
        /// constant name, is what identifies the field.
        /// </summary>
        internal const String FIELDNAME_CHANNEL = "channel";
        internal const String FIELDNAME_SCENARIO_ID = "scenarioId";
        internal const String FIELDNAME_DISPLAY_NAME = "displayName";
        internal const String FIELDNAME_DESCRIPTION = "description";
        internal const String FIELDNAME_INPUT_NAMES = "inputNames";
        internal const String FIELDNAME_INPUT_TYPES = "inputTypes";
        internal const String FIELDNAME_INPUT_CONSTRAINTS = "inputConstraints";
        internal const String FIELDNAME_INPUT_DEFAULTS = "inputDefaults";
        internal const String FIELDNAME_OUTPUT_NAMES = "outputNames";
        internal const String FIELDNAME_OUTPUT_TYPES = "outputTypes";
        /// <summary>
        /// The literal string here is the field name carried by EVENTTYPE_SCENARIO, so editing it
        /// renames that field in the schema.
        /// </summary>
        internal const String FIELDNAME_EXECUTION_MODE = "excecutionMode";
        internal const String FIELDNAME_EXTRA_PARAMS = "extraParams";
        internal const String FIELDNAME_SCENARIO_INSTANCE_ID = "scenarioInstanceId";
        internal const String FIELDNAME_STATE = "state";
        internal const String FIELDNAME_TIMESTAMP = "timeStamp";
        internal const String FIELDNAME_OWNER = "owner";
        internal const String FIELDNAME_MESSAGE_ID = "messageId";
        internal const String FIELDNAME_SUCCESS = "success";
        internal const String FIELDNAME_INPUT_FIELD_VALUES = "inputFieldValues";
        internal const String FIELDNAME_OUTPUT_FIELD_VALUES = "outputFieldValues";
        internal const String FIELDNAME_INSTALLED = "installed";
        internal const String FIELDNAME_INSTANCES = "instances";
        internal const String FIELDNAME_INSTALLATION_TIME = "installationTime";
        internal const String FIELDNAME_API_HASH = "apiHash";

        #region Common Event Fields
        /// <summary>
        /// A static, non-readonly array holding a single integer messageId field, so its contents
        /// can be replaced at run time by any code in the assembly.
        /// </summary>
        internal static Field[] FIELDS_READY_ACK = { new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type) };
        #endregion

        #region Common Event Types
        /// <summary>
        /// Carries only the channel string and has no messageId field.
        /// </summary>
        internal static EventType EVENTTYPE_REQUEST_SCENARIOS = new EventType(makeCommonEventTypeName(EVENTNAME_REQUEST_SCENARIOS),
            new Field(FIELDNAME_CHANNEL, StringFieldType.Type)
        );
        /// <summary>
        /// Has no fields at all; only its name distinguishes it.
        /// </summary>
        internal static EventType EVENTTYPE_REQUEST_SCENARIOS_DONE = new EventType(makeCommonEventTypeName(EVENTNAME_REQUEST_SCENARIOS_DONE));

        /// <summary>
        /// Scenario description: three strings, six string sequences for input and output metadata,
        /// an integer execution mode and a string-to-string dictionary of extra parameters.
        /// </summary>
        internal static EventType EVENTTYPE_SCENARIO = new EventType(makeCommonEventTypeName(EVENTNAME_SCENARIO),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_DISPLAY_NAME, StringFieldType.Type),
            new Field(FIELDNAME_DESCRIPTION, StringFieldType.Type),
            new Field(FIELDNAME_INPUT_NAMES, new SequenceFieldType(StringFieldType.Type)),
            new Field(FIELDNAME_INPUT_TYPES, new SequenceFieldType(StringFieldType.Type)),
            new Field(FIELDNAME_INPUT_CONSTRAINTS, new SequenceFieldType(StringFieldType.Type)),
            new Field(FIELDNAME_INPUT_DEFAULTS, new SequenceFieldType(StringFieldType.Type)),
            new Field(FIELDNAME_OUTPUT_NAMES, new SequenceFieldType(StringFieldType.Type)),
            new Field(FIELDNAME_OUTPUT_TYPES, new SequenceFieldType(StringFieldType.Type)),
            new Field(FIELDNAME_EXECUTION_MODE, IntegerFieldType.Type),
            new Field(FIELDNAME_EXTRA_PARAMS, new DictionaryFieldType(StringFieldType.Type, StringFieldType.Type))
        );

        /// <summary>
        /// Has the same seven fields, in the same order, as EVENTTYPE_CREATED; only the type name
        /// tells the two apart.
        /// </summary>
        internal static EventType EVENTTYPE_INSTANCE = new EventType(makeCommonEventTypeName(EVENTNAME_INSTANCE),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_SCENARIO_INSTANCE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_OWNER, StringFieldType.Type),
            new Field(FIELDNAME_STATE, StringFieldType.Type),
            new Field(FIELDNAME_INPUT_FIELD_VALUES, new SequenceFieldType(StringFieldType.Type)),
            new Field(FIELDNAME_OUTPUT_FIELD_VALUES, new SequenceFieldType(StringFieldType.Type))
        );

        /// <summary>
        /// Unlike EVENTTYPE_CREATED, it has no scenarioInstanceId, state or outputFieldValues
        /// field, only the scenario id, message id, owner and input values.
        /// </summary>
        internal static EventType EVENTTYPE_CREATE = new EventType(makeCommonEventTypeName(EVENTNAME_CREATE),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_OWNER, StringFieldType.Type),
            new Field(FIELDNAME_INPUT_FIELD_VALUES, new SequenceFieldType(StringFieldType.Type))
        );

        internal static EventType EVENTTYPE_CREATED = new EventType(makeCommonEventTypeName(EVENTNAME_CREATED),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_SCENARIO_INSTANCE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_OWNER, StringFieldType.Type),
            new Field(FIELDNAME_STATE, StringFieldType.Type),
            new Field(FIELDNAME_INPUT_FIELD_VALUES, new SequenceFieldType(StringFieldType.Type)),
            new Field(FIELDNAME_OUTPUT_FIELD_VALUES, new SequenceFieldType(StringFieldType.Type))
        );

        /// <summary>
        /// Identifies the instance by scenarioId plus scenarioInstanceId and carries the new input
        /// values but no owner.
        /// </summary>
        internal static EventType EVENTTYPE_EDIT = new EventType(makeCommonEventTypeName(EVENTNAME_EDIT),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_SCENARIO_INSTANCE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_INPUT_FIELD_VALUES, new SequenceFieldType(StringFieldType.Type))
        );

        /// <summary>
        /// Same fields as EVENTTYPE_EDIT plus outputFieldValues at the end.
        /// </summary>
        internal static EventType EVENTTYPE_EDITED = new EventType(makeCommonEventTypeName(EVENTNAME_EDITED),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_SCENARIO_INSTANCE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_INPUT_FIELD_VALUES, new SequenceFieldType(StringFieldType.Type)),
            new Field(FIELDNAME_OUTPUT_FIELD_VALUES, new SequenceFieldType(StringFieldType.Type))
        );

        /// <summary>
        /// EVENTTYPE_DELETE and EVENTTYPE_DELETED share an identical field list of scenario id,
        /// message id and instance id.
        /// </summary>
        internal static EventType EVENTTYPE_DELETE = new EventType(makeCommonEventTypeName(EVENTNAME_DELETE),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_SCENARIO_INSTANCE_ID, IntegerFieldType.Type)
        );

        internal static EventType EVENTTYPE_DELETED = new EventType(makeCommonEventTypeName(EVENTNAME_DELETED),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_SCENARIO_INSTANCE_ID, IntegerFieldType.Type)
        );

        /// <summary>
        /// The only schema here with a boolean field, success, next to the output values.
        /// </summary>
        internal static EventType EVENTTYPE_ACKNOWLEDGE = new EventType(makeCommonEventTypeName(EVENTNAME_ACKNOWLEDGE),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_SCENARIO_INSTANCE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_SUCCESS, BooleanFieldType.Type),
            new Field(FIELDNAME_OUTPUT_FIELD_VALUES, new SequenceFieldType(StringFieldType.Type))
        );

        /// <summary>
        /// Has no messageId field; it carries a float timeStamp together with the output values.
        /// </summary>
        internal static EventType EVENTTYPE_UPDATE = new EventType(makeCommonEventTypeName(EVENTNAME_UPDATE),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_SCENARIO_INSTANCE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_TIMESTAMP, FloatFieldType.Type),
            new Field(FIELDNAME_OUTPUT_FIELD_VALUES, new SequenceFieldType(StringFieldType.Type))
        );

        /// <summary>
        /// Just the two identifiers of the instance, with no state or message id.
        /// </summary>
        internal static EventType EVENTTYPE_INSTANCE_DIED = new EventType(makeCommonEventTypeName(EVENTNAME_INSTANCE_DIED),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_SCENARIO_INSTANCE_ID, IntegerFieldType.Type)
        );

        /// <summary>
        /// Carries the new state as a string, the same field type EVENTTYPE_INSTANCE and
        /// EVENTTYPE_CREATED use for state.
        /// </summary>
        internal static EventType EVENTTYPE_STATE_CHANGE = new EventType(makeCommonEventTypeName(EVENTNAME_STATE_CHANGE),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_SCENARIO_INSTANCE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_STATE, StringFieldType.Type)
        );

        /// <summary>
        /// Carries the channel as a string field rather than relying on a channel suffix.
        /// </summary>
        internal static EventType EVENTTYPE_REQUEST_INSTANCES_ON_CHANNEL = new EventType(makeCommonEventTypeName(EVENTNAME_REQUEST_INSTANCES_ON_CHANNEL),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_CHANNEL, StringFieldType.Type)
        );

        /// <summary>
        /// Same fields as EVENTTYPE_REQUEST_INSTANCES_ON_CHANNEL plus owner at the end.
        /// </summary>
        internal static EventType EVENTTYPE_REQUEST_INSTANCES_ON_CHANNEL_BY_USER = new EventType(makeCommonEventTypeName(EVENTNAME_REQUEST_INSTANCES_ON_CHANNEL_BY_USER),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type),
            new Field(FIELDNAME_CHANNEL, StringFieldType.Type),
            new Field(FIELDNAME_OWNER, StringFieldType.Type)
        );

        /// <summary>
        /// Carries scenarioId and messageId only.
        /// </summary>
        internal static EventType EVENTTYPE_REQUEST_INSTANCES_DONE = new EventType(makeCommonEventTypeName(EVENTNAME_REQUEST_INSTANCES_DONE),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type),
            new Field(FIELDNAME_MESSAGE_ID, IntegerFieldType.Type)
        );

        /// <summary>
        /// Carries only the scenario id.
        /// </summary>
        internal static EventType EVENTTYPE_SCENARIO_UNLOADED = new EventType(makeCommonEventTypeName(EVENTNAME_SCENARIO_UNLOADED),
            new Field(FIELDNAME_SCENARIO_ID, StringFieldType.Type)
        );

        /// <summary>
        /// Like EVENTTYPE_REQUEST_SCENARIOS_DONE, it has no fields.
        /// </summary>
        internal static EventType EVENTTYPE_SCENARIO_SERVICE_UNLOADED = new EventType(makeCommonEventTypeName(EVENTNAME_SCENARIO_SERVICE_UNLOADED));
        #endregion

        /// <summary>
        /// Declared static rather than const, so unlike the other strings it can be reassigned at
        /// run time.
        /// </summary>
        internal static String FIELDVALUE_WILDCARDOWNER = "almevex";

        /// <summary>
        /// Joins the package and the given name with a dot, e.g. "Update" gives
        /// "com.almevex.scenario.Update"; a null argument concatenates as empty, giving
        /// "com.almevex.scenario.".
        /// </summary>
        internal static String makeCommonEventTypeName(String eventTypeName)
        {
            return Constants.COMMON_EVENT_PACKAGE + "." + eventTypeName;
        }

        /// <summary>
        /// Uses the scenario definition's Id instead of the package, e.g. Id "X" with "Update"
        /// gives "X.Update"; a null scenarioDefinition throws NullReferenceException when Id is
        /// read.
        /// </summary>
        internal static String makeSpecificEventTypeName(IScenarioDefinition scenarioDefinition, String eventTypeName)
        {
            return scenarioDefinition.Id + "." + eventTypeName;
        }

    }
}
