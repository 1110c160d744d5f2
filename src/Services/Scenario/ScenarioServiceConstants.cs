using System.Collections.Generic;

namespace Almevex.Services.Scenario
{
    /// <summary>
    /// An interface holding the property constants used by the ScenarioService.
    /// </summary>
    /// <see cref="ScenarioService"/>
    public struct ScenarioServiceConstants
    {
        /// <summary>
        /// Default indicator of if event queues between server ScenarioService and
        /// client ScenarioService is strong, for data traffic.
        /// A strong queue will queue data even if there is no connection between 
        /// client ScenarioService and server ScenarioService.
        /// </summary>
        public const bool DefaultStrongDataInboundEventQueue = true;

        /// <summary>
        /// Config key for specifying if the event queues between server ScenarioService
        /// and client ScenarioService is strong, for data traffic.
        /// A strong queue will queue data even if there is no connection between 
        /// client ScenarioService and server ScenarioService.
        /// </summary>
        public const string ConfigStrongDataInboundEventQueue = "strongDataInboundEventQueue";

        /// <summary>
        /// Default indicator of if ScenarioService will use the raw data channel
        /// for non session data communications.
        /// </summary>
        public const bool DefaultUseRawDataChannel = false;

        /// <summary>
        /// Config key to indicate if ScenarioService will use the raw data channel
        /// for non session data communications.
        /// </summary>
        public const string ConfigUseRawDataChannel = "useRawDataChannel";

        /// <summary>
        /// Default inclusion scenario filter.
        /// Defaulted to no filter.
        /// </summary>
        public static readonly ICollection<string> DefaultScenarioInclusionFilter = null;

        /// <summary>
        /// Default exclusion scenario filter.
        /// Defaulted to no filter.
        /// </summary>
        public static readonly ICollection<string> DefaultScenarioExclusionFilter = null;

        /// <summary>
        /// Config key to set the scenario inclusion filter. 
        /// Value for this key is ICollection<String>.
        /// </summary>
        public const string ConfigScenarioInclusionFilter = "scenarioInclusionFilter";

        /// <summary>
        /// Config key to set the scenario exclusion filter. 
        /// Value for this key is ICollection<String>.
        /// </summary>
        public const string ConfigScenarioExclusionFilter = "scenarioExclusionFilter";

		/// <summary>
		/// A boolean property that can be set in configuration to indicate whether the client will disconnect and
		/// reconnect to scenarios if it has to discard inbound data it is receiving because it has become too slow.
		/// This is false by default ScenarioService will just go into a failed state when data is unexpectedly
		/// lost because it is not useful in many applications, unless you monitor or collect that state we suggest
		/// you consider whether to enable this parameter since the performance cost of resending all the data
		/// could be expensive! <p>
		/// 
		/// This may give better data integrity in many use cases. As a general principle you should configure
		/// Almevex to discard data - either because it is "too old" or because it is too slow - rather than internally
		/// having to spool data to disk as buffering will reduce real-time performance.
		/// </summary>
		/// <see cref="ScenarioService.SetConfigurationProperty(string, object)"/>
		public static readonly bool DefaultDisconnectIfSlow = false;

		/// <summary>
		/// A constant provided for those who wish to reference the
		/// disconnectIfSlow property consistently.
		/// Deprecated in 10.3.1 in favour of <seealso cref="IScenarioService.DefaultDisconnectIfSlow"/> which is
		/// part of an extracted interface.
		/// </summary>
		public static readonly string ConfigDisconnectIfSlow = "slowDisconnect";

		/// <summary>
		/// A long property that can be set in configuration to indicate how long ScenarioService should wait after a
		/// lost connection before attempting to re-establish the data connection.  If this is 0, it will not
		/// reconnect at all. <p>
		/// 
		/// This may also increase reliability in some situations in which a session is momentarily interrupted but is
		/// then available again. <p>
		/// 
		/// Default value is 0.
		/// </summary>
		public static readonly long DefaultReconnectPeriod = 0;

		/// <summary>
		/// An integer property that can be set in configuration to indicate how long ScenarioService should wait after a
		/// lost connection before attempting to re-establish the data connection.  If this is 0, it will not
		/// reconnect at all. <p>
		/// 
		/// This may also increase reliability in some situations in which a session is momentarily interrupted but is
		/// then available again. <p>
		/// 
		/// Deprecated in 10.3.1 in favour of <seealso cref="IScenarioService.DefaultReconnectPeriod"/> which is
		/// part of an extracted interface.
		/// </summary>
		public static readonly string ConfigReconnectPeriod = "reconnectPeriod";

		/// <summary>
		/// Name to use for the non session (raw) channel communication.
		/// 
		/// Default is chosen based on value for attribute Name from assembly .
		/// Or else, the property almevex.session.user or else, the system username or else the string "_anonymous".
		/// </summary>
		public static readonly string ConfigFilterUser = "filterUser";

		/// <summary>
		/// A String user property.
		/// 
		/// A property that can be set in configuration to indicate what user will be used for the non session (raw)
		/// channel communication.
		/// 
		/// Default is chosen based on value for attribute Name from assembly .
		/// Or else, the property almevex.session.user or else, the system username or else the string "_anonymous".
		/// Deprecated in 10.3.1 in favour of <seealso cref="IScenarioService.ConfigFilterUser"/> which is
		/// part of an extracted interface and can be shared with the engine {@link Client#setConfigurationProperty}.
		/// </summary>
		public static readonly string PropFilterUser = "Almevex.Scenario.FilterUser";

		/// <summary>
		/// Property to specify the amount of milliseconds that the service should
		/// remain paused waiting for scenarios to acknowledge that they have 
		/// corrected data loss problems, before it times out and resumes. The
		/// default value is 60000. This value can be exceeded by the optional
		/// per scenario limit imposed by the remote correlator.
		/// </summary>
		public const long DefaultAckDataTimeout = 60000;

		/// <summary>
		/// Property to specify the amount of time to wait before "overriding" a
		/// stalled operation, as part of the handling of data loss.
		/// </summary>
		public const string ConfigAckDataTimeout = "ackDataTimeout";

		/// <summary>
		/// Config key to specify the amount of time used to override all
		/// calculations of the wait before overriding a stalled operation,
		/// as part of the handling of data loss.
		/// </summary>
		public const string ConfigOverrideAckDataTimeout = "overrideAckDataTimeout";

		/// <summary>
		/// Property to specify the amount of time (same format and 
		/// default value as <seealso cref="IScenarioService.ConfigAckDataTimeout"/> to wait before
		/// overriding a stalled operation as part of the handling of 
		/// data loss. This value is overridden by a connection
		/// override periods if used on the server (client also capped by same).
		/// </summary>
		/// <seealso cref="ScenarioService.SetConfigurationProperty(string, object)"/>
		public static readonly string PropDefaultAckDataTimeout = typeof(IScenarioService).FullName + ".DEFAULT_ACKDATA_TIMEOUT";

		/// <summary>
		/// Property to specify the amount of time (same format and 
		/// default value as <seealso cref="IScenarioService.ConfigAckDataTimeout"/> used to override all 
		/// calculations to avoid waiting before overriding a stalled 
		/// operation as part of the handling of data loss.
		/// </summary>
		/// <seealso cref="ScenarioService.SetConfigurationProperty(string, object)"/>
		public static readonly string PropOverrideAckDataTimeout = typeof(IScenarioService).FullName + ".OVERRIDE_ACKDATA_TIMEOUT";

		/// <summary>
		/// Config key to enable auto discovery/monitoring of scenarios/instances.
		/// </summary>
		public static readonly string ConfigAutoInstanceDiscovery = "autoRequestInstances";

		/// <summary>
		/// Default value for auto discovery/monitoring of scenarios/instances.
		/// </summary>
		public static readonly bool DefaultAutoInstanceDiscovery = true;
        /// <summary>
        /// Property name for receiving notification of when scenarios are added. <p>
        /// </summary>
        /// <seealso cref="IScenarioService.PropertyScenarioAdded"/>
        public const string PropertyScenarioAdded = "Almevex.Services.Scenario.IScenarioService.ScenarioAdded";

		/// <summary>
		/// Property name for receiving notification of when scenarios are removed. <p>
		/// </summary>
		/// <seealso cref="IScenarioService.PropertyScenarioRemoved"/>
		public const string PropertyScenarioRemoved = "Almevex.Services.Scenario.IScenarioService.ScenarioRemoved";

		/// <summary>
		/// Property name for receiving notification of when the scenario service is unloaded. <p>
		/// </summary>
		/// <seealso cref="IScenarioService.PropertyScenarioServiceUnloaded"/>
		public const string PropertyScenarioServiceUnloaded = "Almevex.Services.Scenario.IScenarioService.ScenarioServiceUnloaded";

		/// <summary>
		/// Property name for receiving notification of status of scenario discovery. <p>
		/// </summary>
		/// <seealso cref="IScenarioService.PropertyScenarioDiscoveryStatus"/>
		public const string PropertyScenarioDiscoveryStatus = "Almevex.Services.Scenario.IScenarioService.ScenarioDiscoveryStatus";

    }
}
