using System.Collections;
using System.Collections.Generic;

namespace Almevex.Services.Scenario
{
	/// <summary>
	/// Helper class for constructing scenario service configuration properties.
	/// </summary>
	public sealed class ScenarioServiceConfig
	{
		// no instances, the class is just a set of static methods
		private ScenarioServiceConfig()
		{
		}

		/// <summary>
		/// Sets the scenario inclusion filter. This is a collection of Strings which will control which scenarios are exposed.
		/// <para/> If this is unset the default set of inclusions is empty, must match all scenarios.
		/// <para/> Pass a substring (e.g. "calibration") to only list scenarios matching that substring.
		/// <para/> Pass a regex prefixed with java: you wish to list scenarios matching a Java regular expression.
		/// <para/> Pass a fully qualified name such as "com.company.test.calibration" to list a specific scenario.
		/// <para/> Pass multiple inclusion filters to list scenarios that match any inclusion filter.
		/// <para/> Equivalent to property <code>-DscenarioInclusionFilter=a,b</code> in the engine
		/// </summary>
		/// <param name="properties">Config dictionary to update. This may be null to do nothing.</param>
		/// <param name="scenarioInclusionFilter">Default value = []</param>
		public static void SetScenarioInclusionFilter(Dictionary<string, object> properties, ICollection<string> scenarioInclusionFilter)
		{
			// A null dictionary is ignored rather than rejected. The indexer adds or replaces the
			// entry, so the last call for a key wins. The collection itself is stored, not a copy,
			// so later edits to it by the caller show through the map.
			if (null == properties) {/* no-op */}
			else properties[ScenarioServiceConstants.ConfigScenarioInclusionFilter] = scenarioInclusionFilter;
		}
		/// <summary>
		/// Sets the scenario exclusion filter. This is a collection of Strings which will exclude exposure of scenarios matching.
		/// <para/> If this is unset the default set of exclusions is empty, must not exclude any scenarios.
		/// <para/>Pass a substring (e.g. "calibration") to filter out matching scenarios.
		/// <para/> Pass a regex prefixed with java: you wish to not list scenarios matching a Java regular expression.
		/// <para/> Pass multiple exclusion filters to not list scenarios that match any exclusion filter.
		/// <para/> Equivalent to property <code>-DscenarioExclusionFilter=a,b</code> in the engine
		/// </summary>
		/// <param name="properties">Config dictionary to update. This may be null to do nothing.</param>
		/// <param name="scenarioExclusionFilter">Default value = []</param>
		public static void SetScenarioExclusionFilter(Dictionary<string, object> properties, ICollection<string> scenarioExclusionFilter)
		{
			// Same null and overwrite rules as the inclusion filter. Inclusion and exclusion are
			// separate keys, so setting one never clears the other.
			if (null == properties) { /* no-op */ }
			else properties[ScenarioServiceConstants.ConfigScenarioExclusionFilter] = scenarioExclusionFilter;
		}

		/// <summary>
		/// Sets whether EventService should devote a queue (and thread) to handling events received from the Engine.
		/// By default events are dropped if it is not consumed fast enough.
		/// </summary>
		/// <param name="properties">Config dictionary to update. This may be null to do nothing.</param>
		/// <param name="strong">Default value = false</param>
		public static void SetStrongDataInboundEventQueue(Dictionary<string, object> properties, bool strong)
		{
			// The flag is stored boxed as bool, and a later call replaces it.
			if (null == properties) { /* no-op */ }
			else properties[ScenarioServiceConstants.ConfigStrongDataInboundEventQueue] = strong;
		}

		/// <summary>
		/// Whether to use the "data" channel for transport of inbound acknowledged data.
		/// The default is false, which means that inbound acknowledged data will be communicated over the normal EventService control channel.
		/// When connecting to older Almevex versions which do not understand the "data" channel, it must be set to false.
		/// This property must not be changed from within callback methods.
		/// </summary>
		/// <param name="properties">Config dictionary to update. This may be null to do nothing.</param>
		/// <param name="useRawData">Default value = false</param>
		public static void SetUseRawDataChannel(Dictionary<string, object> properties, bool useRawData)
		{
			// Same null and overwrite rules as above. The flag is stored boxed as bool.
			if (null == properties) { /* no-op */ }
			else properties[ScenarioServiceConstants.ConfigUseRawDataChannel] = useRawData;
		}

		/// <summary>
		/// Sets the timeout for acknowledged data outputs.
		/// If set to 0 then no acknowledgments are requested at all.
		/// If the connection is disconnected or the connection's acknowledged data queue fills up (10000 outstanding acked messages),
		/// then this timer will cause unacked anonymous messages to be dropped and named acked messages to be discarded with rejected == true if they are not acknowledged within the timeout period.
		/// </summary>
		/// <param name="properties">Config dictionary to update. This may be null to do nothing.</param>
		/// <param name="timeout">Default value = 60000ms</param>
		public static void SetAckDataTimeout(Dictionary<string, object> properties, long timeout)
		{
			// Stored as a boxed long. A reader must unbox it as long: casting the stored object
			// straight to int throws InvalidCastException, even for 60000.
			if (null == properties) { /* no-op */ }
			else properties[ScenarioServiceConstants.ConfigAckDataTimeout] = timeout;
		}

		/// <summary>
		/// Sets whether to disconnect a connection when it is slow.
		/// By default, when the application appears to be slow consuming the events (or collectively taking too long to call onOutputChanged for all scenario instances, if a listener for scenario output is registered) so that there are more than 20,000 scenario outputs waiting to be consumed then the old outputs which have not been read are dropped from the queue.
		/// Set this parameter to true to override that default behavior and to disconnect the ScenarioService connection, causing all scenarios to be lost instead.
		/// This property should be set if a client truly requires no scenario output events to be dropped. Best practice is to reduce the number of scenario instances and the amount of work done in onOutputChanged so that the queue is not overrun.
		/// </summary>
		/// <param name="properties">Config dictionary to update. This may be null to do nothing.</param>
		/// <param name="disconnectIfSlow">Default value = false to drop events instead of disconnecting.</param>
		public static void SetDisconnectIfSlow(Dictionary<string, object> properties, bool disconnectIfSlow)
		{
			// A later call replaces the flag. false keeps the drop-oldest behaviour described
			// above.
			if (null == properties) { /* no-op */ }
			else properties[ScenarioServiceConstants.ConfigDisconnectIfSlow] = disconnectIfSlow;
		}

		/// <summary>
		/// Sets the period to pause between reconnect attempts in milliseconds.
		/// </summary>
		/// <param name="properties">Config dictionary to update. This may be null to do nothing.</param>
		/// <param name="reconnectPeriod">Default value = 1000ms. Equivalent to property <code>-DreconnectPeriod=1000</code> in the engine</param>
		public static void SetReconnectPeriod(Dictionary<string, object> properties, long reconnectPeriod)
		{
			// Also a boxed long, in milliseconds, so the same unboxing rule as the ack timeout
			// applies. For example, 1000 means a one second pause.
			if (null == properties) { /* no-op */ }
			else properties[ScenarioServiceConstants.ConfigReconnectPeriod] = reconnectPeriod;
		}

		/// <summary>
		/// Configures scenario discovery to enable scenario lifecycle events to control whether onAvailableScenariosChanged() should include the lifecycle -i.e. allows running scenarios to be sent to the inspector.
		/// Note that inspector clients using this configuration should be prepared to handle a single scenarioInstance not belonging to a Scenario because they may call getScenarios() when there are already scenario instance(s) found.
		/// </summary>
		/// <param name="properties">Config dictionary to update. This may be null to do nothing.</param>
		/// <param name="autoInstanceDiscovery">Default value = false</param>
		public static void SetAutoInstanceDiscovery(IDictionary properties, bool autoInstanceDiscovery)
		{
			// Takes the non-generic IDictionary, so any map implementing it can be passed. A null
			// map is still ignored.
			if (null == properties) { /* no-op */ }
			else properties[ScenarioServiceConstants.ConfigAutoInstanceDiscovery] = autoInstanceDiscovery;
		}

		/// <summary>
		/// Sets the user name filter for the service from the updated configuration properties.
		/// </summary>
		/// <param name="properties">Config dictionary to update. This may be null to do nothing.</param>
		/// <param name="owner">Name of scenario instance owner user.</param>
		public static void SetUserNameFilter(IDictionary properties, string owner)
		{
			// A null owner sets the entry to null. It does not remove the key.
			if (null == properties) { /* no-op */ }
			else properties[ScenarioServiceConstants.ConfigFilterUser] = owner;
		}
	}
}
