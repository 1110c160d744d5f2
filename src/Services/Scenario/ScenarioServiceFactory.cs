using System.Collections.Generic;
using Almevex.Engine.Client;
using Almevex.Services.Event;
using Almevex.Services.Scenario.Internal;
using Almevex.Util;

namespace Almevex.Services.Scenario
{
	/// <summary>
	/// This class allows to create ScenarioService instances in different ways.
	/// <para>
	/// Instances of the <code>ScenarioService</code> interface can either be created by specifying parameters for connecting to a socket (hostname, port, service name), by passing a previously created instance of an IMessagingClient or an EventService.
	/// </para>
	/// Simple example: To create an instance connecting to the default port on localhost, supplying listeners and certain configurations:
	/// <code>EngineConfiguration engineConfig = new EngineConfiguration();
	/// engineConfig.EventTypeListener += new EngineEventTypeListener(MyEventTypeHandler);
	/// engineConfig.AnonymousMessageListener += new AnonymousMessageListener(anonymousListener.MyAnonymousMessageHandler);
	/// string processName = "localClient";
	/// Dictionary&lt;string, object&gt; config = new Dictionary&lt;string, object>();
	/// config["reconnectPeriod"] = 1500;
	/// engineConfig.Config = config;
	/// IEngineClient engine = EngineClientFactory.CreateEngineClient("localhost", (ushort)15903, processName, engineConfig);</code>
	/// In addition, you might want to specify a filter on which scenarios should be exposed, using the
	/// scenario inclusion and exclusion filter, in order to avoid being flooded by the full set of
	/// scenarios registered on the engine:
	/// <code>var props = new Dictionary&lt;string, object>();
	/// ScenarioServiceConfig.SetScenarioInclusionFilter(props, new List&lt;string&gt;() { "desiredScenarios", "myStuff" })
	/// ScenarioServiceConfig.SetScenarioExclusionFilter(props, new List&lt;string&gt;() { "osgi", "org.eclipse", "com.almevex.inspector", "calibrationScenario" })
	/// IScenarioService scenarioService = ScenarioServiceFactory.CreateScenarioService(engine, props, null);</code>
	/// </summary>
	/// <seealso cref="IScenarioService"/>
	/// <seealso cref="IScenario"/>
	/// <seealso cref="ScenarioParameter"/>
	/// <seealso cref="ScenarioOutput"/>
	public sealed class ScenarioServiceFactory
	{
		/// <summary>
		/// One logger shared by every factory call, created when the type is first used.
		/// </summary>
		private static readonly Logger LOGGER = Logger.GetLogger(typeof(ScenarioServiceFactory));

		// no instances, the class is just a set of static methods
		private ScenarioServiceFactory()
		{
		}

		/// <summary>
		/// Creates a scenario service instance using the specified host name, port, and scenario service configuration.
		/// </summary>
		/// <param name="socketHostName">The host name or IP address of the Engine to connect to.</param>
		/// <param name="socketPort">The port number to use on the remote host.</param>
		/// <param name="scenarioServiceConfig">The scenario service configuration dictionary.  May be null. Must not contain sensitive user data.</param>
		/// <param name="listener">The listener of properties changed. May be null to not receive any events on property changes.</param>
		/// <returns>A new ScenarioService instance with the specified host, port and scenario service configuration.</returns>
		/// <seealso cref="IScenarioService"/>
		public static IScenarioService CreateScenarioService(string socketHostName, int socketPort, Dictionary<string, object> scenarioServiceConfig, PropertyChangedEventHandler listener)
		{
			// Logged before construction, so the message appears even when the ScenarioService
			// constructor throws.
			LOGGER.Debug("ScenarioServiceFactory.createScenarioService(host,port,scenarioServiceConfig) - creating a ScenarioService instance for the given host, port and configuration properties...");
			// No argument checks happen in this method; host, port, configuration and listener go
			// straight to ScenarioService. The configuration and listener may both be null.
			return new ScenarioService(socketHostName, socketPort, scenarioServiceConfig, listener);
		}

		/// <summary>
		/// Creates a scenario service instance using the specified host name, port, process name, and scenario service configuration.
		/// </summary>
		/// <param name="socketHostName">The host name or IP address of the Engine to connect to.</param>
		/// <param name="socketPort">The port number to use on the remote host.</param>
		/// <param name="processName">The name of this EvenService. Must not be null or an empty string.</param>
		/// <param name="scenarioServiceConfig">The scenario service configuration dictionary.  May be null. Must not contain sensitive user data.</param>
		/// <param name="listener">The listener of properties changed. May be null to not receive any events on property changes.</param>
		/// <returns>A new ScenarioService instance with the specified host, port, process name, and scenario service configuration.</returns>
		/// <seealso cref="IScenarioService"/>
		public static IScenarioService CreateScenarioService(string socketHostName, int socketPort, string processName, Dictionary<string, object> scenarioServiceConfig, PropertyChangedEventHandler listener)
		{
			// Nothing in this method checks processName, so callers must keep it non-null and
			// non-empty before calling.
			LOGGER.Debug("ScenarioServiceFactory.createScenarioService(host,port,processName,scenarioServiceConfig,listener) - creating a ScenarioService instance for the given host, port and configuration properties...");
			// Same as the host and port overload, but with processName passed as well;
			// configuration and listener may still be null.
			return new ScenarioService(socketHostName, socketPort, processName, scenarioServiceConfig, listener);
		}

		/// <summary>
		/// Creates a scenario service instance using a given instance of an IMessagingClient and the specified scenario service configuration.
		/// </summary>
		/// <param name="messagingClient">The IMessagingClient instance for accessing the engine's scenario service. Must not be null.</param>
		/// <param name="scenarioServiceConfig">The scenario service configuration dictionary.  May be null. Must not contain sensitive user data.</param>
		/// <param name="listener">The listener of properties changed. May be null to not receive any events on property changes.</param>
		/// <returns>A new ScenarioService instance using the given messaging client and scenario service configuration.</returns>
		/// <seealso cref="IScenarioService"/>
		public static IScenarioService CreateScenarioService(IMessagingClient messagingClient, Dictionary<string, object> scenarioServiceConfig, PropertyChangedEventHandler listener)
		{
			LOGGER.Debug("ScenarioServiceFactory.createScenarioService(messagingClient, scenarioServiceConfig) - creating a ScenarioService instance for the given IMessagingClient and configuration properties...");
			// messagingClient must be non-null; this method passes it on without testing it. The
			// configuration and listener may be null.
			return new ScenarioService(messagingClient, scenarioServiceConfig, listener);
		}

		/// <summary>
		/// Creates a scenario service instance using a given instance of an EventService and the specified scenario service configuration.
		/// </summary>
		/// <param name="eventService">The EventService instance for accessing the engine's scenario service. Must not be null.</param>
		/// <param name="scenarioServiceConfig">The scenario service configuration dictionary.  May be null. Must not contain sensitive user data.</param>
		/// <param name="listener">The listener of properties changed. May be null to not receive any events on property changes.</param>
		/// <returns>A new ScenarioService instance using the given event service and scenario service configuration.</returns>
		/// @since 10.1
		/// <seealso cref="IScenarioService"/>
		public static IScenarioService CreateScenarioService (IEventService eventService, Dictionary<string, object> scenarioServiceConfig, PropertyChangedEventHandler listener)
		{
			// The DebugEnabled check skips the Debug call when debug output is off. The other
			// overloads call Debug without this check.
			if (LOGGER.DebugEnabled())
			{
				LOGGER.Debug("ScenarioServiceFactory.createScenarioService(eventService, scenarioServiceConfig) - creating a ScenarioService instance for the given EventService and configuration properties...");
			}
			// Unlike the other overloads, this one passes an extra boolean, always false here,
			// between the event service and the configuration. eventService must be non-null; it
			// is passed on untested.
			return new ScenarioService(eventService, false, scenarioServiceConfig, listener);
		}
	}
}
