/*
 * Keeps a client-side catalogue of scenario definitions announced over an event service, and fires
 * property-change notifications as scenarios appear, disappear or the discovery state moves. Each
 * time the connection comes up, HandleReconnection subscribes a common channel and a freshly named
 * private channel. A background DiscoveryThread then keeps sending a RequestScenarios event every
 * two seconds until a Scenario event arrives, discovery completes, or the thread is cancelled or
 * the service destroyed. Incoming Scenario events pass through addScenario, which filters and
 * validates them before storing each definition under its id and its display name. Disconnection
 * and disposal tear the channels down and drop all definitions as if the remote service had
 * unloaded. Changes to the two maps, the ack flag and, after construction, the discovery status
 * are made under one lock, the instance itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Configuration;
using System.Threading;

using Almevex.Services.Event;
using Almevex.Event;
using Almevex.Util;
using Almevex.Net;
using System.Text;

namespace Almevex.Services.Scenario.Internal
{
    /// <summary>
    /// Lives from construction until Dispose and is driven in between by connection-change
    /// callbacks; the three convenience constructors also make it the owner of the event service it
    /// creates.
    /// </summary>
    internal class ScenarioService : IScenarioService, IDisposable
    {
        private static readonly Logger LOGGER = Logger.GetLogger(typeof(ScenarioService));
        /// <summary>
        /// Set to this in the constructor, so the nested RequestScenariosDoneEventListener and this
        /// class lock the same monitor; Monitor locks are reentrant, which lets locked handlers
        /// here call other locked methods.
        /// </summary>
        private readonly object scenarioServiceLock;
        /// <summary>
        /// Starts true and only becomes false partway through the constructor, so
        /// HandleReconnection, which returns early while Destroyed is true, does nothing until
        /// setup is done; volatile because DiscoveryThread polls it without the lock.
        /// </summary>
        private volatile bool _destroyed = true;
        /// <summary>
        /// True only through the three convenience constructors, which build their own event
        /// service; Dispose disposes the event service only in that case.
        /// </summary>
        private readonly bool _shouldDestroyEventService;
        private IEventService _eventService;
        private IEventServiceChannel _commonEventServiceChannel;
        /// <summary>
        /// Name of the private channel made by the latest HandleReconnection; kept so a later
        /// reconnection or a disconnection can remove that channel if
        /// RequestScenariosDoneEventListener has not already done so.
        /// </summary>
        private string _privateChannelName = null;
        /// <summary>
        /// Second index over the same ScenarioDefinition objects as _scenariosById, keyed by
        /// display name; the two are written and cleared together under the lock.
        /// </summary>
        private readonly SafeDictionary<string, IScenarioDefinition> _scenariosByDisplayName = new SafeDictionary<string, IScenarioDefinition>();
        /// <summary>
        /// Primary index: an id already present here makes addScenario ignore any further Scenario
        /// event for it.
        /// </summary>
        private readonly SafeDictionary<string, IScenarioDefinition> _scenariosById = new SafeDictionary<string, IScenarioDefinition>();
        /// <summary>
        /// Private copy of the constructor's config map, so later changes by the caller reach
        /// neither ReadConfig nor the channel configs built from it.
        /// </summary>
        private readonly SafeDictionary<string, Object> _scenarioServiceConfig;
        /// <summary>
        /// Listener for the current private channel; replaced on each reconnection pass that builds
        /// a new private channel.
        /// </summary>
        private IEventListener _requestScenariosDoneListener;

        /// <summary>
        /// Created after ReadConfig but before the first DiscoveryStatus assignment, because the
        /// setter fires through it.
        /// </summary>
        private PropertyChangeSupport _propertyChangeSupport;
        /// <summary>
        /// Null means no inclusion filtering; addScenario shows how the two filters combine.
        /// </summary>
        private ICollection<string> _configScenarioInclusionFilter;
        private ICollection<string> _configScenarioExclusionFilter;
        private bool _configStrongDataInboundEventQueue;
        private bool _configUseRawDataChannel;
        private bool _configAutoInstanceDiscovery = true;
        private bool _configSlowDisconnect;
        private long _configReconnectPeriod;
        private long _configAckDataTimeout;
        private bool _configUseUserDataChannel;
        private string _configUserFilter;
        private DiscoveryStatus _discoveryStatus;
        /// <summary>
        /// Set true by any Scenario event and reset to false when a new DiscoveryThread is about to
        /// start; the thread stops resending RequestScenarios once it reads true. Read and written
        /// only under the lock.
        /// </summary>
        bool requestScenariosAcked = false;

        /// <summary>
        /// Draws from the shared Counter instance; used as the numeric part of private channel
        /// names.
        /// </summary>
        protected internal static long NextMessageId()
        {
            return Counter.Instance.NextValue();
        }

        /// <summary>
        /// Builds an event service for the given host and port with a fixed process name and passes
        /// true, so Dispose disposes that event service too.
        /// </summary>
        internal ScenarioService(String socketHostName, int socketPort, Dictionary<string, Object> scenarioServiceConfig, PropertyChangedEventHandler listener)
            : this(Almevex.Services.Event.EventServiceFactory.CreateEventService(socketHostName, socketPort, "ScenarioService Client"), true, scenarioServiceConfig, listener)
        {
        }

        /// <summary>
        /// Same as above, but the event service is created with the caller's process name.
        /// </summary>
        internal ScenarioService(String socketHostName, int socketPort, String processName, Dictionary<string, Object> scenarioServiceConfig, PropertyChangedEventHandler listener)
            : this(Almevex.Services.Event.EventServiceFactory.CreateEventService(socketHostName, socketPort, processName), true, scenarioServiceConfig, listener)
        {
        }

        /// <summary>
        /// Wraps an existing messaging client in a new event service that this instance owns and
        /// disposes.
        /// </summary>
        internal ScenarioService(Almevex.Engine.Client.IMessagingClient messagingClient, Dictionary<string, Object> scenarioServiceConfig, PropertyChangedEventHandler listener)
            : this(Almevex.Services.Event.EventServiceFactory.CreateEventService(messagingClient), true, scenarioServiceConfig, listener)
        {
        }

        /// <summary>
        /// Main constructor. Order matters: config defaults, then ReadConfig overrides, then the
        /// property-change support, then the first status change to Pending, and only then
        /// subscription to connection changes and, if already connected, an immediate reconnection
        /// pass. When shouldDestroyEventService is false the caller keeps ownership of
        /// eventService.
        /// </summary>
        internal ScenarioService(IEventService eventService, bool shouldDestroyEventService, Dictionary<string, Object> scenarioServiceConfig, PropertyChangedEventHandler listener)
        {
            LOGGER.Info("ScenarioService.<init>(IEventService) - called.");
            String message;

            this.scenarioServiceLock = this;

            // A null eventService is rejected before any state is set, so a failed construction
            // leaves no subscription behind.
            if (null == eventService)
            {
                message = "ScenarioService.<init>(IEventService) - the eventService parameter must be non-null.";
                LOGGER.Error(message);
                throw new ArgumentNullException(message);
            }

            this._shouldDestroyEventService = shouldDestroyEventService;

            _eventService = eventService;

            // Copied rather than stored; a null map becomes an empty one, and ReadConfig then
            // keeps every default.
            if (scenarioServiceConfig == null)
                _scenarioServiceConfig = new SafeDictionary<String, Object>();
            else
                _scenarioServiceConfig = new SafeDictionary<String, Object>(scenarioServiceConfig);

            // Must be cleared before HandleReconnection below, which returns at once while
            // Destroyed is true.
            _destroyed = false;

            ScenarioService.ScenarioConfigHelper configHelper = new ScenarioService.ScenarioConfigHelper();

            // Defaults that ReadConfig may replace; the ack timeout default itself comes from an
            // environment variable or the application config section through the helper.
            _configScenarioInclusionFilter = ScenarioServiceConstants.DefaultScenarioInclusionFilter;
            _configScenarioExclusionFilter = ScenarioServiceConstants.DefaultScenarioExclusionFilter;
            _configStrongDataInboundEventQueue = true;
            _configUseRawDataChannel = false;
            _configAutoInstanceDiscovery = ScenarioServiceConstants.DefaultAutoInstanceDiscovery;
            _configUseUserDataChannel = false;
            _configAckDataTimeout = (long)configHelper.AckDataTimeout();
            _configSlowDisconnect = ScenarioServiceConstants.DefaultDisconnectIfSlow;
            _configReconnectPeriod = ScenarioServiceConstants.DefaultReconnectPeriod;
            // Overwrites only those defaults for which the config map holds a value of the
            // expected type.
            ReadConfig();
            _propertyChangeSupport = new PropertyChangeSupport(this);
            if (null != (Object)listener)
            {
                LOGGER.Debug("ScenarioService.<init>(IEventService) - adding listener");
                _propertyChangeSupport.AddPropertyChangeListener(listener);
            }
            else
            {
                LOGGER.Debug("ScenarioService.<init>(IEventService) - no listener provided");
            }
            // Fires a status change from the field's initial value to Pending; a listener passed
            // to the constructor is already registered and receives it.
            this.DiscoveryStatus = DiscoveryStatus.Pending;

            // Subscribed before IsConnected is checked, so a connection that comes up after the
            // check still triggers HandleReconnection through the event.
            eventService.IsConnectedChanged += onConnectedPropertyChange;

            // An already open connection raises no change event, so the reconnection work runs
            // here directly.
            if (eventService.IsConnected)
            {
                LOGGER.Debug("ScenarioService.<init>(IEventService) - EventService is already connected. Performing same actions as on reconnection...");
                HandleReconnection();
            }

            LOGGER.Debug("ScenarioService.<init>(IEventService) - done.");
        }

        /// <summary>
        /// Subscribes the shared COMMON_EVENT_PACKAGE channel and wires the service-unloaded,
        /// Scenario and scenario-unloaded handlers to it. Called from HandleReconnection under the
        /// lock; any exception propagates there and ends that reconnection attempt.
        /// </summary>
        protected internal virtual void InitCommonChannel()
        {
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioService.initCommonChannel() - entered.");
            }

            // The channel gets a copy of the service config with the soft-reference-prefixes and
            // message-id-field-name keys set to null, so those two settings from the caller are
            // not applied to this channel.
            SafeDictionary<String, Object> channelConfig = new SafeDictionary<String, Object>(this._scenarioServiceConfig.Underlying);
            channelConfig[EventServiceChannelConstants.ConfigInboundEventQueueSoftReferencePrefixes] = null;
            channelConfig[EventServiceChannelConstants.ConfigMessageIdFieldName] = null;
            // Applies the slow-disconnect and reconnect-period values read by ReadConfig; the cast
            // requires the event service's messaging client to implement IEngineClient, and throws
            // InvalidCastException if it does not.
            _eventService.SetDisconnectIfSlow(this._configSlowDisconnect);
            ((Almevex.Engine.Client.IEngineClient)_eventService.MessagingClient).SetReconnectPeriod(this._configReconnectPeriod);
            String[] channels = { Constants.COMMON_EVENT_PACKAGE };
            _commonEventServiceChannel = _eventService.AddChannel(channels, channelConfig);

            _commonEventServiceChannel.AddEventListener(scenarioServiceUnloadedListener, Constants.EVENTTYPE_SCENARIO_SERVICE_UNLOADED);
            // Scenario events can arrive on this common channel as well as on the private one;
            // both routes go through scenarioListener.
            _commonEventServiceChannel.AddEventListener(scenarioListener, Constants.EVENTTYPE_SCENARIO);
            _commonEventServiceChannel.AddEventListener(scenarioUnloadedListener, Constants.EVENTTYPE_SCENARIO_UNLOADED);
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioService.initCommonChannel() - done.");
            }
        }

        /// <summary>
        /// Returns a fresh Dictionary on each call, so callers can change it without affecting this
        /// service.
        /// </summary>
        public virtual System.Collections.Generic.Dictionary<string, object> Config
        {
            get
            {
                return new System.Collections.Generic.Dictionary<string, object>(this._scenarioServiceConfig.Underlying);
            }
        }

        public virtual IEventService EventService
        {
            get
            {
                return _eventService;
            }
        }

        /// <summary>
        /// Snapshot taken under the lock; the returned array does not follow later additions or
        /// removals.
        /// </summary>
        public virtual IScenarioDefinition[] GetScenarios()
        {
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioService.getScenarios() - called.");
            }
            lock (this.scenarioServiceLock)
            {
                return new List<IScenarioDefinition>(_scenariosById.Values).ToArray();
            }
        }

        /// <summary>
        /// Snapshot of the ids under the lock, in the map's enumeration order.
        /// </summary>
        public virtual String[] GetScenarioIds()
        {
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioService.getScenarioIds() - called.");
            }
            lock (this.scenarioServiceLock)
            {
                return new List<string>(_scenariosById.Keys).ToArray();
            }
        }

        /// <summary>
        /// Snapshot of the display-name index keys, taken under the lock.
        /// </summary>
        public virtual String[] GetScenarioNames()
        {
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioService.getScenarioNames() - called.");
            }
            lock (this.scenarioServiceLock)
            {
                return new List<string>(_scenariosByDisplayName.Keys).ToArray();
            }
        }

        /// <summary>
        /// Turns a Scenario event into a ScenarioDefinition and registers it, entirely under the
        /// lock. The event is dropped when discovery is Pending, when the id is null or already
        /// known, when the filters reject it, when a required field is null or the parallel arrays
        /// differ in length, or when ScenarioDefinition construction throws.
        /// </summary>
        private void addScenario(Almevex.Event.Event evt)
        {
            lock (this.scenarioServiceLock)
            {
                LOGGER.Debug("ScenarioService.addScenario(Event) - called.");
                // Pending is set on disconnection and before the first reconnection; events still
                // delivered in that state by a lingering receiver thread are discarded.
                if (DiscoveryStatus.Pending == this._discoveryStatus)
                {
                    LOGGER.Debug("ScenarioService.addScenario(Event) - A discovery state of PENDING means we are effectively disconnected, but an EventServiceChannel$ReceiverThread thread for ScenarioDiscovery is still active. Returning without adding so that the thread will complete.");
                    return;
                }
                String scenarioId = GetField<String>(Constants.FIELDNAME_SCENARIO_ID, evt);
                // The ContainsKey test makes repeat announcements of a known id no-ops, for
                // example the same Scenario event arriving on both the common and the private
                // channel.
                if (null != scenarioId && !_scenariosById.ContainsKey(scenarioId))
                {
                    String displayName = GetField<String>(Constants.FIELDNAME_DISPLAY_NAME, evt);
                    // A non-null inclusion filter is a whitelist and decides alone: with inclusion
                    // {"A"} and exclusion {"A","B"}, id "A" is accepted and "B" rejected, and the
                    // exclusion set is never consulted.
                    if (null != _configScenarioInclusionFilter && !_configScenarioInclusionFilter.Contains(scenarioId))
                    {
                        if (LOGGER.DebugEnabled())
                        {
                            LOGGER.Debug("ScenarioService.addScenario(Event) - " + scenarioId + " does not belong to the scenarioInclusionfilter set.");
                        }
                        return;
                    }
                    // The exclusion filter only applies when no inclusion filter is set: with
                    // inclusion null and exclusion {"B"}, id "B" is dropped and "C" accepted.
                    if (null == _configScenarioInclusionFilter)
                    {
                        if (null != _configScenarioExclusionFilter && _configScenarioExclusionFilter.Contains(scenarioId))
                        {
                            if (LOGGER.DebugEnabled())
                            {
                                LOGGER.Debug("ScenarioService.addScenario(Event) - " + scenarioId + " ignored for it exists in the scenarioExclusionfilter set.");
                            }
                            return;
                        }
                    }
                    // GetField yields null for a field it cannot read or convert, and the check
                    // below then rejects the event.
                    String description = GetField<String>(Constants.FIELDNAME_DESCRIPTION, evt);
                    String[] inputNames = GetField<String[]>(Constants.FIELDNAME_INPUT_NAMES, evt);
                    String[] inputTypes = GetField<String[]>(Constants.FIELDNAME_INPUT_TYPES, evt);
                    String[] inputConstraints = GetField<String[]>(Constants.FIELDNAME_INPUT_CONSTRAINTS, evt);
                    String[] inputDefaults = GetField<String[]>(Constants.FIELDNAME_INPUT_DEFAULTS, evt);
                    String[] outputNames = GetField<String[]>(Constants.FIELDNAME_OUTPUT_NAMES, evt);
                    String[] outputTypes = GetField<String[]>(Constants.FIELDNAME_OUTPUT_TYPES, evt);
                    // displayName and extraParams are not part of the check below, so either may
                    // be null when handed to ScenarioDefinition.
                    Dictionary<string, string> extraParams = GetField<Dictionary<string, string>>(Constants.FIELDNAME_EXTRA_PARAMS, evt);

                    // Inputs are four parallel arrays and outputs two, matched by index: 3 input
                    // names need exactly 3 types, 3 constraints and 3 defaults, and 2 output names
                    // need 2 output types. Any mismatch, or any null among these, rejects the
                    // event.
                    if (null != scenarioId && null != description && null != inputNames
                            && null != inputTypes && null != inputConstraints
                            && null != inputDefaults && inputNames.Length == inputTypes.Length
                            && inputNames.Length == inputConstraints.Length
                            && inputNames.Length == inputDefaults.Length
                            && null != outputNames && null != outputTypes
                            && outputNames.Length == outputTypes.Length)
                    {

                        IScenarioDefinition newScenarioDefinition = null;
                        // A ScenarioServiceException reports bad field contents; any other
                        // exception is logged with its stack trace at debug level; either way
                        // nothing is stored.
                        try
                        {
                            newScenarioDefinition = new ScenarioDefinition(scenarioId, displayName, description, inputNames, inputTypes, inputConstraints, inputDefaults, outputNames, outputTypes, extraParams, this);
                        }
                        catch (ScenarioServiceException sse1)
                        {
                            LOGGER.Warn("ScenarioService.addScenario(Event) - One or more fields of the Scenario event contains invalid data. Detail: " + sse1.Message);
                            return;
                        }
                        catch (Exception t)
                        {
                            LOGGER.WarnWithDebugStackTrace("ScenarioService.addScenario(Event) - Failed to create/initialize ScenarioDefinition object for scenarioId: \"" + scenarioId + "\". Detail: ", t);
                            return;
                        }
                        // Stored only after construction succeeded, so the maps hold no half-built
                        // definition.
                        _scenariosById[scenarioId] = newScenarioDefinition;
                        _scenariosByDisplayName[displayName] = newScenarioDefinition;

                        // The finally block starts instance discovery even when a
                        // PropertyScenarioAdded listener throws; that exception still propagates
                        // out of addScenario afterwards, with the definition already stored.
                        try
                        {
                            LOGGER.Debug("ScenarioService.addScenario(Event) - notifying listeners about new ScenarioDefinition...");
                            _propertyChangeSupport.FireChange(ScenarioServiceConstants.PropertyScenarioAdded, null, newScenarioDefinition);
                        }
                        finally
                        {
                            // With auto instance discovery off, no instances are requested here.
                            if (_configAutoInstanceDiscovery)
                            {
                                if (LOGGER.DebugEnabled())
                                {
                                    LOGGER.Debug("ScenarioService.addScenario(Event) - starting instances discovery for new ScenarioDefinition...");
                                }
                                ((ScenarioDefinition)newScenarioDefinition).RequestInstances();
                            }
                        }
                    }
                    else
                    {
                        LOGGER.Warn("ScenarioService.addScenario(Event) - One or more fields of the Scenario event contains invalid data.");
                    }
                }
            }
        }

        /// <summary>
        /// Removes one definition from both maps, destroys it, then fires PropertyScenarioRemoved
        /// with the definition as new value. Null input returns at once. If the id is no longer
        /// mapped it only logs, so a second removal of the same definition fires nothing.
        /// </summary>
        protected internal virtual void RemoveScenario(ScenarioDefinition scenarioDefinition)
        {
            if (scenarioDefinition == null) return;
            lock (this.scenarioServiceLock)
            {
                String scenarioId = scenarioDefinition.Id;

                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioService.removeScenario(scenarioDefinition) - (id=\"" + scenarioId + "\")");
                }
                // The lookup result is read before Remove so the code can tell whether this call
                // is the one doing the removal.
                Object removedItem = _scenariosById[scenarioId];
                _scenariosById.Remove(scenarioId);
                if (null != removedItem)
                {
                    // Removed under the definition's own DisplayName, the same key addScenario
                    // stored it under.
                    _scenariosByDisplayName.Remove(scenarioDefinition.DisplayName);
                    if (LOGGER.DebugEnabled())
                    {
                        LOGGER.Debug("ScenarioService.removeScenario(scenarioDefinition) - destroying the ScenarioDefinition...");
                    }
                    scenarioDefinition.Destroy();

                    if (LOGGER.DebugEnabled())
                    {
                        LOGGER.Debug("ScenarioService.removeScenario(scenarioDefinition) - firing PropertyScenarioRemoved for \"" + scenarioId + "\".");
                    }
                    _propertyChangeSupport.FireChange(ScenarioServiceConstants.PropertyScenarioRemoved, null, scenarioDefinition);
                }
                else
                {
                    if (LOGGER.InfoEnabled())
                    {
                        LOGGER.Info("ScenarioService.removeScenario(scenarioDefinition) - (id=\"" + scenarioId + "\") ScenarioDefinition has already been removed.");
                    }
                }
            }
        }

        /// <summary>
        /// Drops every known scenario as if the remote scenario service had gone away. For each id
        /// it fires PropertyScenarioRemoved first and then removes and destroys the definition, so
        /// listeners see it before Destroy; afterwards both maps are cleared and
        /// PropertyScenarioServiceUnloaded is fired with this service as new value.
        /// </summary>
        private void handle_scenarioServiceUnloaded()
        {
            lock (this.scenarioServiceLock)
            {
                LOGGER.Info("ScenarioService.handle_scenarioServiceUnloaded() - entered");
                // Iterates over a copy of the keys because the loop removes entries from the map
                // it walks.
                List<String> scenarioIds = new List<String>(_scenariosById.Keys);
                ScenarioDefinition scenario;
                foreach (String scenarioId in scenarioIds)
                {
                    scenario = (ScenarioDefinition)_scenariosById[scenarioId];
                    if (LOGGER.DebugEnabled())
                    {
                        LOGGER.Debug("ScenarioService.handle_scenarioServiceUnloaded() - firing PropertyScenarioRemoved for \"" + scenario.Id + "\".");
                    }
                    _propertyChangeSupport.FireChange(ScenarioServiceConstants.PropertyScenarioRemoved, null, scenario);
                    _scenariosById.Remove(scenarioId);
                    scenario.Destroy();
                }
                // The loop only removes from the id map; clearing here also empties the
                // display-name index.
                _scenariosById.Clear();
                _scenariosByDisplayName.Clear();

                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioService.handle_scenarioServiceUnloaded() - firing PropertyScenarioServiceUnloaded.");
                }
                _propertyChangeSupport.FireChange(ScenarioServiceConstants.PropertyScenarioServiceUnloaded, null, this);
                LOGGER.Debug("ScenarioService.handle_scenarioServiceUnloaded() - done.");
            }
        }

        /// <summary>
        /// Builds the name from a fixed prefix, the next counter value and the milliseconds between
        /// DateTime.Now and the Unix epoch; counter value 7 gives "com.almevex.scenario.private_7_"
        /// followed by that millisecond count. HandleReconnection calls this on every pass, so each
        /// pass gets a different counter part.
        /// </summary>
        internal static String GenerateNewPrivateChannelName()
        {
            String newName = "com.almevex.scenario.private_" + NextMessageId() + "_" + (System.DateTime.Now.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioService.generateNewPrivateChannelName() - generated new name: \"" + newName + "\".");
            }
            return newName;
        }

        /// <summary>
        /// Overrides the constructor defaults from _scenarioServiceConfig. Each key is applied only
        /// when its value has the expected runtime type; otherwise the default stays without any
        /// message. The environment or the application config section, through
        /// ScenarioConfigHelper, can then override the user filter and the ack timeout.
        /// </summary>
        protected internal virtual void ReadConfig()
        {
            Object obj = null;
            ScenarioService.ScenarioConfigHelper configHelper = new ScenarioService.ScenarioConfigHelper();
            LOGGER.Debug("ScenarioService.ReadConfig() - created configHelper");

            // The key list is only built when debug logging is on; keys a and b are logged as
            // ["a", "b"], the comma being added only once the builder holds more than the opening
            // bracket.
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioService.readConfig() - entered. Configuration contains " + _scenarioServiceConfig.Count + " entries.");
                if (0 < _scenarioServiceConfig.Count)
                {
                    StringBuilder keyList = new StringBuilder(); keyList.Append("[");
                    foreach (String k in _scenarioServiceConfig.Keys)
                    {
                        if (keyList.Length > 1)
                            keyList.Append(", ");
                        keyList.Append("\"").Append(k).Append("\"");
                    }
                    keyList.Append("]");
                    LOGGER.Debug("ScenarioService.readConfig() - Configuration keys: " + keyList.ToString());
                }
            }

            // Only the inclusion-filter read is guarded; an ArgumentNullException there is logged
            // at debug level and the default filter stays.
            try
            {
                LOGGER.Debug("ScenarioService.ReadConfig() - configScenarioInclusionFilter");
                obj = _scenarioServiceConfig[ScenarioServiceConstants.ConfigScenarioInclusionFilter];

                // Any ICollection<String> is accepted and kept by reference, so the Contains test
                // in addScenario is that collection's own lookup.
                if (null != obj && obj is ICollection<String>)
                {
                    LOGGER.Debug("ScenarioService.ReadConfig() - property=" + obj);
                    _configScenarioInclusionFilter = (ICollection<String>)obj;
                }

                if (LOGGER.InfoEnabled())
                {
                    LOGGER.Info("ScenarioService.readConfig() - configScenarioInclusionFilter: " + ((null == _configScenarioInclusionFilter) ? "NULL" : CollectionHelper.ToAlmevexString(new List<string>(_configScenarioInclusionFilter))));
                }
                LOGGER.Debug("ScenarioService.ReadConfig() - created configHelper");
            }
            catch (ArgumentNullException ane)
            {
                LOGGER.Debug("Caught ArgumentNullException with msg: " + ane.Message);
                LOGGER.Debug(ane.StackTrace);
            }
            obj = _scenarioServiceConfig[ScenarioServiceConstants.ConfigScenarioExclusionFilter];
            if (null != obj && obj is ICollection<String>)
            {
                _configScenarioExclusionFilter = (ICollection<String>)obj;
            }
            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioService.readConfig() - configScenarioExclusionFilter: " + ((null == _configScenarioExclusionFilter) ? "NULL" : CollectionHelper.ToAlmevexString(new List<String>(_configScenarioExclusionFilter))));
            }
            obj = _scenarioServiceConfig[ScenarioServiceConstants.ConfigStrongDataInboundEventQueue];
            // Needs a boxed bool; a string such as "true" is ignored and the default stays.
            if (null != obj && obj is bool)
            {
                _configStrongDataInboundEventQueue = (bool)obj;
            }
            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioService.readConfig() - configStrongDataInboundEventQueue: " + _configStrongDataInboundEventQueue);
            }
            obj = _scenarioServiceConfig[ScenarioServiceConstants.ConfigUseRawDataChannel];
            if (null != obj && obj is bool)
            {
                _configUseRawDataChannel = (bool)obj;
            }
            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioService.readConfig() - configUseRawDataChannel: " + _configUseRawDataChannel);
            }
            obj = _scenarioServiceConfig[ScenarioServiceConstants.ConfigAutoInstanceDiscovery];
            if (null != obj && obj is bool)
            {
                _configAutoInstanceDiscovery = (bool)obj;
            }
            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioService.readConfig() - configAutoInstanceDiscovery: " + _configAutoInstanceDiscovery);
            }

            // A string value in the config map switches on the user data channel and becomes the
            // filter.
            obj = _scenarioServiceConfig[ScenarioServiceConstants.ConfigFilterUser];
            if (null != obj && obj is String)
            {
                _configUseUserDataChannel = true;
                _configUserFilter = obj.ToString();
            }

            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioService.readConfig() - configUseUserDataChannel: " + _configUseUserDataChannel);
            }

            // Checked after the config map, so an environment variable or application config entry
            // replaces the filter taken from the map.
            if (configHelper.DoFilterUser())
            {
                _configUseUserDataChannel = true;
                _configUserFilter = configHelper.FilterUser();
            }

            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioService.readConfig() - system property configUseUserDataChannel: " + _configUseUserDataChannel);
            }

            obj = _scenarioServiceConfig[ScenarioServiceConstants.ConfigDisconnectIfSlow];
            if (null != obj && obj is bool)
            {
                _configSlowDisconnect = (bool)obj;
            }
            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioService.readConfig() - configSlowDisconnect: " + _configSlowDisconnect);
            }
            obj = _scenarioServiceConfig[ScenarioServiceConstants.ConfigReconnectPeriod];
            // Needs a boxed long exactly: an int 5000 fails the is-long test and the default
            // reconnect period stays.
            if (null != obj && obj is long)
            {
                _configReconnectPeriod = (long)obj;
            }
            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioService.readConfig() - configReconnectPeriod: " + _configReconnectPeriod);
            }
            obj = _scenarioServiceConfig[ScenarioServiceConstants.ConfigAckDataTimeout];
            // Unlike the reconnect period, any value type is accepted and passed through
            // Convert.ToInt64, so an int 30000 becomes 30000L.
            if (null != obj && obj is System.ValueType)
            {
                _configAckDataTimeout = Convert.ToInt64((System.ValueType)obj);
            }
            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioService.readConfig() - configAckDataTimeout: " + _configAckDataTimeout);
            }
            // Only a warning; both channel configs built in this class set this key to null
            // anyway.
            obj = _scenarioServiceConfig[EventServiceChannelConstants.ConfigMessageIdFieldName];
            if (null != obj && obj is String)
            {
                LOGGER.Warn("ScenarioService.readConfig() - The configMessageIdFieldName has been changed - DON'T DO THAT. The ScenarioService requires the default field name for the MessageId.");
            }
            // Applied last, so an override from the environment or application config beats both
            // the default and the config-map value.
            if (configHelper.DoOverrideAckDataTimeout())
            {
                _configAckDataTimeout = (long)configHelper.OverrideAckDataTimeout();
                if(LOGGER.WarnEnabled())
                {
                    LOGGER.Warn("ScenarioService.readConfig() - PropOverrideAckDataTimeout defined.  configAckDataTimeout is now set to : " + _configAckDataTimeout + " (ms)");
                }
            }            
        }


        /// <summary>
        /// The setter fires PropertyScenarioDiscoveryStatus with the old and new values on every
        /// assignment and takes no lock itself; apart from the constructor, this class assigns it
        /// while holding the lock, and DiscoveryThread reads it without the lock.
        /// </summary>
        public virtual DiscoveryStatus DiscoveryStatus
        {
            get
            {
                return this._discoveryStatus;
            }
            protected internal set
            {
                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioService.setDiscoveryStatus() - new status is: " + value);
                }
                DiscoveryStatus oldDiscoveryStatus = this._discoveryStatus;
                this._discoveryStatus = value;
                this._propertyChangeSupport.FireChange(ScenarioServiceConstants.PropertyScenarioDiscoveryStatus, oldDiscoveryStatus, value);
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the event service raises EngineException; other
        /// exceptions propagate. DiscoveryThread ignores the result and simply tries again on its
        /// next pass.
        /// </summary>
        protected internal virtual bool SendEvent(Almevex.Event.Event evt)
        {
            try
            {
                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioService.sendEvent() - called.");
                }
                _eventService.SendEvent(evt);
            }
            catch (EngineException e)
            {
                LOGGER.Error("ScenarioService.sendEvent() - Failed to send event to Correlator: " + evt);
                LOGGER.Debug("ScenarioService.sendEvent() - ", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a field and coerces it to T. Returns default(T) when reading throws. A value
        /// already assignable to T is returned as is; an IList is copied into a new array of T's
        /// element type; an IDictionary is copied into a new Dictionary built from T's generic
        /// arguments. If no rule fits or a copy throws, it logs and returns default(T), which is
        /// null for the string, array and dictionary types used here.
        /// </summary>
        protected internal static T GetField<T>(String field, Almevex.Event.Event evt)
        {
            Object value;
            try
            {
                value = evt.GetField(field);
            }
            catch (Exception t)
            {
                LOGGER.ErrorWithDebugStackTrace("ScenarioService cannot parse event due to mismatch between the EPL event definition and the ScenarioService client: ", t);
                return default(T);
            }
            if (typeof(T).IsAssignableFrom(value.GetType()))
                return (T)value;

            // convert ilists to arrays if needed
            if (typeof(T).IsArray && (value is IList))
            {
                // A List<object> holding "x" and "y" with T = String[] becomes a two-element
                // String[]; an element of another type makes SetValue throw, which is caught and
                // leads to the failure path below.
                IList IL = (IList)value;
                Array array = Array.CreateInstance(typeof(T).GetElementType(), IL.Count);

                try
                {
                    for (int i = 0; i < IL.Count; i++)
                    {
                        array.SetValue(IL[i], i);
                    }
                    return (T)(Object)array;
                }
                catch (Exception) { }
            }

            // convert maps to dictionaries if needed
            if (typeof(IDictionary).IsAssignableFrom(typeof(T)))
            {
                // Keys are first copied into an array of T's key type, then each key and its value
                // are added to a new Dictionary made from T's generic arguments; an Add that
                // throws, for example on a value of the wrong type, leads to the failure path.
                IDictionary dict = (IDictionary)value;
                Type[] generics = typeof(T).GetGenericArguments();
                Array keys = Array.CreateInstance(generics[0], dict.Keys.Count);
                dict.Keys.CopyTo(keys, 0);

                IDictionary gDict = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(generics));
                try
                {
                    for (int i = 0; i < keys.Length; i++) {
                        gDict.Add(keys.GetValue(i), dict[keys.GetValue(i)]);
                    }
                    return (T)(Object)gDict;
                }
                catch (Exception) { }
            }

            // otherwise fall through to failure
            LOGGER.Error("ScenarioService.getField() - Cannot return field value as a " + typeof(T).FullName);
            LOGGER.Debug("ScenarioService.getField() - Field \"" + field + "\" value \"" + value + "\" is a " + value.GetType() + " not a "
                        + typeof(T).FullName);
            return default(T);
        }

        /// <summary>
        /// Reads the display-name index under the lock, so the lookup cannot interleave with
        /// addScenario or a removal.
        /// </summary>
        public virtual IScenarioDefinition GetScenarioByName(String displayName)
        {
            if (LOGGER.DebugEnabled()) LOGGER.Debug("ScenarioService.getScenarioByName(displayName) - called.");
            lock (this.scenarioServiceLock)
            {
                return _scenariosByDisplayName[displayName];
            }
        }

        /// <summary>
        /// Also used by scenarioUnloadedListener, which treats a null result as an unknown id.
        /// </summary>
        public virtual IScenarioDefinition GetScenarioById(String scenarioId)
        {
            if (LOGGER.DebugEnabled()) LOGGER.Debug("ScenarioService.getScenarioById(scenarioId) - called.");
            lock (this.scenarioServiceLock)
            {
                return (IScenarioDefinition)_scenariosById[scenarioId];
            }
        }

        /// <summary>
        /// NewValue carries the new connected state as a boxed bool; true runs the reconnection
        /// setup and false the teardown.
        /// </summary>
        private void onConnectedPropertyChange(Object sender, PropertyChangedEventArgs evt)
        {
            bool connected = (bool)evt.NewValue;
            LOGGER.Debug("ScenarioService.PropertyChange() - PROPERTY_CONNECTED new value: " + connected);
            if (connected)
            {
                HandleReconnection();
            }
            else
            {
                HandleDisconnection();
            }
        }

        /// <summary>
        /// Returns the service to its undiscovered state: cancels the retry thread, sets Pending so
        /// late Scenario events are dropped, removes the common channel and any leftover private
        /// channel, then runs the remote-unload teardown so listeners get a removal for every
        /// scenario. Also called from Dispose.
        /// </summary>
        protected internal virtual void HandleDisconnection()
        {
            LOGGER.Info("ScenarioService was disconnected from the Correlator");
            lock (this.scenarioServiceLock)
            {
                LOGGER.Debug("ScenarioService.handleDisconnection() - entered.");

                // Cancel only asks the thread to stop; it may still be finishing its current pass
                // when this method returns.
                if (_discoveryRetryThread != null)
                    _discoveryRetryThread.Cancel();

                this.DiscoveryStatus = DiscoveryStatus.Pending;
                LOGGER.Debug("ScenarioService.handleDisconnection() - removing the common channel...");
                _eventService.RemoveChannel(Constants.COMMON_EVENT_PACKAGE);


                // The private channel is normally removed by RequestScenariosDoneEventListener; it
                // is still present here only when that round had not completed.
                if (null != _privateChannelName)
                {
                    String[] privateChannels = { _privateChannelName };
                    if (null != _eventService.GetChannel(privateChannels))
                    {
                        if (LOGGER.DebugEnabled())
                        {
                            LOGGER.Debug("ScenarioService.handleDisconnection() - removing the orphan private channel...");
                        }
                        _eventService.RemoveChannel(privateChannels);
                    }
                }
                LOGGER.Debug("ScenarioService.handleDisconnection() - simulating scenarioServiceUnloaded...");
                handle_scenarioServiceUnloaded();
                LOGGER.Debug("ScenarioService.handleDisconnection() - done.");
            }
        }

        /// <summary>
        /// Same as Dispose.
        /// </summary>
        public void Destroy()
        {
            Dispose();
        }

        /// <summary>
        /// Idempotent: the _destroyed check under the lock makes every call after the first return
        /// at once. The retry thread is joined outside the lock because that thread takes the same
        /// lock in IsRequestScenariosAckReceived, so joining while holding it could keep the thread
        /// from finishing until the join times out. The event service is disposed last, and only
        /// when this instance created it.
        /// </summary>
        public void Dispose()
        {
            AlmevexThread discoveryThread = null;
            lock (this.scenarioServiceLock)
            {
                if (_destroyed) return;
                LOGGER.Info("ScenarioService.Destroy() - destroying this instance...");
                _destroyed = true;
                LOGGER.Debug("ScenarioService.Destroy() - removing CONNECTED listener...");
                // Unsubscribed with _destroyed already true, so connection changes cannot start
                // new reconnection work during teardown.
                _eventService.IsConnectedChanged -= onConnectedPropertyChange;

                HandleDisconnection();

                LOGGER.Debug("ScenarioService.Destroy() - removing all property change listeners...");
                if (null != _propertyChangeSupport)
                {
                    // Cleared after HandleDisconnection so listeners still receive the removal and
                    // unload notifications it fires.
                    _propertyChangeSupport.Clear();
                }

                // Captured under the lock and joined below once the lock is released.
                discoveryThread = this._discoveryRetryThread;
            }
            if(discoveryThread != null && discoveryThread.IsAlive)
            {
                LOGGER.Debug("Waiting for DiscoveryRetryThread to terminate");
                discoveryThread.Join((int)ConnectionConstants.ENGINE_CLIENT_THREAD_JOIN_MILLIS);
                if (discoveryThread.IsAlive) LOGGER.Warn(discoveryThread.Name + " did not terminate within the expected time");
            }
            if (this._shouldDestroyEventService) this._eventService.Dispose();
            LOGGER.Debug("ScenarioService.Destroy() - done.");
        }

        /// <summary>
        /// Registers for one named property only; throws ArgumentNullException if either argument
        /// is null, whereas RemoveListener ignores nulls.
        /// </summary>
        public virtual void AddListener(String propertyName, PropertyChangedEventHandler listener)
        {

            if (null != (Object)listener && null != (Object)propertyName)
            {
                _propertyChangeSupport.AddPropertyChangeListener(propertyName, listener);
            }
            else
            {
                throw new ArgumentNullException("ScenarioService.AddListener() - All parameters must be non-null.");
            }
        }

        /// <summary>
        /// Registers for every property change this service fires; a null listener throws
        /// ArgumentNullException.
        /// </summary>
        public virtual void AddListener(PropertyChangedEventHandler listener)
        {
            if (null != (Object)listener)
            {
                _propertyChangeSupport.AddPropertyChangeListener(listener);
            }
            else
            {
                throw new ArgumentNullException("ScenarioService.AddListener() - The listener parameter must be non-null.");
            }
        }

        /// <summary>
        /// A null listener is ignored without error.
        /// </summary>
        public virtual void RemoveListener(PropertyChangedEventHandler listener)
        {
            if (null != (Object)listener)
            {
                _propertyChangeSupport.RemovePropertyChangeListener(listener);
            }
        }

        public virtual void RemoveListener(String propertyName, PropertyChangedEventHandler listener)
        {
            if (null != (Object)listener && null != (Object)propertyName)
            {
                _propertyChangeSupport.RemovePropertyChangeListener(propertyName, listener);
            }
        }

        /// <summary>
        /// Read without the lock; the field is volatile, so DiscoveryThread sees the write made by
        /// Dispose.
        /// </summary>
        public virtual bool Destroyed
        {
            get
            {
                return this._destroyed;
            }
        }

        /// <summary>
        /// Runs at construction when already connected and on each connected change to true. Does
        /// nothing after Dispose or while discovery is Active. Otherwise it creates the common
        /// channel, replaces any leftover private channel with a newly named one carrying the
        /// Scenario and RequestScenariosDone listeners, marks discovery Active and starts a
        /// DiscoveryThread that sends RequestScenarios naming that channel. A failure while
        /// creating a channel or the event logs and returns.
        /// </summary>
        private void HandleReconnection()
        {
            LOGGER.Info("ScenarioService has reconnected to the Correlator");
            lock (this.scenarioServiceLock)
            {
                if (Destroyed) return;
                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioService.HandleReconnection() - entered");
                }
                // Active means a round is already running on the live connection, so a repeated
                // connected notification does not start a second one; Pending and Complete both
                // allow a new round.
                if (DiscoveryStatus != DiscoveryStatus.Active)
                {
                    //Earliest opportunity to create the common channel is immediately after we reconnect.:
                    Exception e;
                    try
                    {
                        InitCommonChannel();
                    }
                    catch (Exception t)
                    {
                        e = t;
                        LOGGER.Error("ScenarioService.HandleReconnection() - Error creating common channel via the EventService. Reconnection attempt is terminated. Detail: " + e.Message);
                        LOGGER.Error(e.StackTrace);
                        return;
                    }

                    // prepare event
                    Almevex.Event.Event requestScenariosEvent = new Almevex.Event.Event(Constants.EVENTTYPE_REQUEST_SCENARIOS);

                    // A private channel left from an earlier round is removed before its name is
                    // overwritten, since after that it could no longer be found by name.
                    if (null != _privateChannelName)
                    {
                        String[] privateChannels = { _privateChannelName };
                        if (null != _eventService.GetChannel(privateChannels))
                        {
                            if (LOGGER.DebugEnabled())
                            {
                                LOGGER.Debug("ScenarioService.HandleReconnection() - removing the orphan private channel...");
                            }
                            _eventService.RemoveChannel(privateChannels);
                        }
                    }

                    if (LOGGER.DebugEnabled())
                    {
                        LOGGER.Debug("ScenarioService.HandleReconnection() - creating private channel, and adding listeners...");
                    }

                    _privateChannelName = GenerateNewPrivateChannelName();
                    try
                    {
                        // The event names the private channel on which the listeners added below
                        // wait for Scenario and RequestScenariosDone events.
                        requestScenariosEvent.SetField(Constants.FIELDNAME_CHANNEL, _privateChannelName);
                    }
                    catch (Exception t)
                    {
                        e = t;
                        LOGGER.Fatal("ScenarioService.HandleReconnection() - Error creating RequestScenarios Event");
                        LOGGER.Debug("ScenarioService.HandleReconnection()", e);
                        return;
                    }

                    // Same adjustments as the common channel's config: soft-reference prefixes and
                    // message-id field name set to null.
                    SafeDictionary<String, Object> channelConfig = new SafeDictionary<String, Object>(this._scenarioServiceConfig.Underlying);
                    channelConfig[EventServiceChannelConstants.ConfigInboundEventQueueSoftReferencePrefixes] = null;
                    channelConfig[EventServiceChannelConstants.ConfigMessageIdFieldName] = null;

                    IEventServiceChannel privateEventServiceChannel;

                    try
                    {
                        String[] channels = { _privateChannelName };
                        privateEventServiceChannel = _eventService.AddChannel(channels, channelConfig);
                        privateEventServiceChannel.AddEventListener(scenarioListener, Constants.EVENTTYPE_SCENARIO);
                    }
                    catch (Exception t)
                    {
                        e = t;
                        LOGGER.Error("ScenarioService.HandleReconnection() - Error creating private channel via the EventService. Reconnection attempt is terminated. Detail: " + e.Message);
                        return;
                    }

                    // The listener keeps the channel it belongs to, so it removes exactly that
                    // channel when RequestScenariosDone arrives.
                    _requestScenariosDoneListener = new RequestScenariosDoneEventListener(this, privateEventServiceChannel);

                    privateEventServiceChannel.AddEventListener(_requestScenariosDoneListener, Constants.EVENTTYPE_REQUEST_SCENARIOS_DONE);

                    // Set before the thread starts, so DiscoveryThread's loop condition and the
                    // Pending check in addScenario both see the new round.
                    DiscoveryStatus = DiscoveryStatus.Active;

                    LOGGER.Debug("ScenarioService.HandleReconnection() - sending RequestScenarios event...");

                    // The old thread is cancelled and also handed to the new one, which waits up
                    // to the join timeout for it to end before sending anything.
                    if(_discoveryRetryThread != null)
                    {
                        _discoveryRetryThread.Cancel();
                    }
                    _discoveryRetryThread = new DiscoveryThread(this, requestScenariosEvent, _discoveryRetryThread);
                    // Reset before Start, so an acknowledgement from an earlier round cannot end
                    // the new thread's loop at once.
                    SetRequestScenariosAckReceived(false);
                    _discoveryRetryThread.Start();
                }

                LOGGER.Debug("ScenarioService.HandleReconnection() - done.");
            }
        }
        /// <summary>
        /// Lock-guarded write of the flag that DiscoveryThread polls.
        /// </summary>
        private void SetRequestScenariosAckReceived(bool ackReceived)
        {
            lock (this.scenarioServiceLock)
            {
                this.requestScenariosAcked = ackReceived;
            }
        }

        /// <summary>
        /// Lock-guarded read called by DiscoveryThread on each pass of its loop.
        /// </summary>
        private bool IsRequestScenariosAckReceived()
        {
            lock (this.scenarioServiceLock)
            {
                return this.requestScenariosAcked;
            }
        }

        /// <summary>
        /// Any Scenario event on either channel counts as an answer to RequestScenarios and stops
        /// further resends, even if addScenario then rejects it.
        /// </summary>
        private void scenarioListener(Almevex.Event.Event evt)
        {
            SetRequestScenariosAckReceived(true);
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioService.initCommonChannel()$EventListenerAdapter.handleEvent() - received a " + Constants.EVENTTYPE_SCENARIO.Name + ".");
            }
            addScenario(evt);
        }
        /// <summary>
        /// Bound to the common channel: the remote service announcing its own unload drops every
        /// known scenario here.
        /// </summary>
        private void scenarioServiceUnloadedListener(Almevex.Event.Event evt)
        {
            lock (this.scenarioServiceLock)
            {
                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioService.initCommonChannel()$EventListenerAdapter.handleEvent() - received a " + Constants.EVENTTYPE_SCENARIO_SERVICE_UNLOADED.Name + ".");
                }
                handle_scenarioServiceUnloaded();
            }
        }

        /// <summary>
        /// Removes the one scenario whose id the event carries; an id not held is only logged at
        /// debug level.
        /// </summary>
        private void scenarioUnloadedListener(Almevex.Event.Event evt)
        {
            lock (this.scenarioServiceLock)
            {
                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioService.initCommonChannel()$EventListenerAdapter.handleEvent() - received a " + Constants.EVENTTYPE_SCENARIO_UNLOADED.Name + ".");
                }
                string scenarioId = GetField<String>(Constants.FIELDNAME_SCENARIO_ID, evt);

                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioDefinition.handle_scenarioUnloaded() - (id=\"" + scenarioId + "\") called");
                }

                ScenarioDefinition scenarioDefinition = (ScenarioDefinition)GetScenarioById(scenarioId);
                if(scenarioDefinition!=null)
                    RemoveScenario(scenarioDefinition);
                else
                    LOGGER.Debug("ScenarioDefinition.handle_scenarioUnloaded(): ignoring request to remove unknown scenario: " + scenarioId);

                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioDefinition.handle_scenarioUnloaded() - done.");
                }
            }
        }

        /// <summary>
        /// Background retry loop for one discovery round. Each pass checks that the remote engine
        /// has the RequestScenarios type loaded, sends the event when it has or when that check
        /// fails, then sleeps 2000 ms. It stops on cancellation, when the service or its event
        /// service is destroyed, once the status is Complete, or once any Scenario event has been
        /// received.
        /// </summary>
        private class DiscoveryThread : AlmevexThread
        {
            
            private readonly Almevex.Event.Event requestScenariosEvent;
            private readonly ScenarioService parentInstance;
            private readonly AlmevexThread threadToJoin;
            /// <summary>
            /// Thread names use a per-service counter incremented atomically: an instance's first
            /// thread is "Scenario.DiscoveryThread_1", the next "_2". IsBackground keeps the thread
            /// from holding the process open.
            /// </summary>
            public DiscoveryThread(ScenarioService parentInstance, Almevex.Event.Event requestScenarioEvent, AlmevexThread threadToJoin) :
                base("Scenario.DiscoveryThread_" + System.Threading.Interlocked.Increment(ref parentInstance.discoveryRetryTaskId))
            {
                IsBackground = true;
                this.requestScenariosEvent = requestScenarioEvent;
                this.parentInstance = parentInstance;
                this.threadToJoin = threadToJoin;
            }

            protected override void Run()
            {
                // Waits at most ENGINE_CLIENT_THREAD_JOIN_MILLIS for the cancelled predecessor,
                // then carries on even if it is still alive, logging a warning.
                if(threadToJoin != null && threadToJoin.IsAlive)
                {
                    LOGGER.Debug("Waiting for previous DiscoveryRetryThread to terminate");
                    threadToJoin.Join((int)ConnectionConstants.ENGINE_CLIENT_THREAD_JOIN_MILLIS);
                    if (threadToJoin.IsAlive) LOGGER.Warn(threadToJoin.Name + " did not terminate within the expected time");
                }
                try
                {
                    while (!IsCancellationRequested && !parentInstance.Destroyed && parentInstance.DiscoveryStatus != DiscoveryStatus.Complete)
                    {
                        // Re-checked inside the loop with the event service's own Destroyed flag
                        // added, so a torn-down service ends the thread without sending.
                        if (parentInstance.Destroyed || parentInstance.EventService.Destroyed)
                            return;
                        // An ack breaks out of the loop rather than returning, so the completion
                        // message below is still logged.
                        if (parentInstance.IsRequestScenariosAckReceived())
                        {
                            break;
                        }
                        LOGGER.Debug("DiscoveryRetryTask.Run() - inspecting the engine to check that RequestScenarios event type is loaded before sending it...");
                        bool isLoaded = false;

                        //there are valid reasons why this may fail, for example because the engine is temporarily stopped.
                        //We should carry on waiting and try again goig into this loop
                        //and not just give up

                        //Blocking network IO.
                        try
                        {
                            // Asks the engine for its loaded event types and looks for
                            // RequestScenarios by fully qualified name; if it is absent this pass
                            // only warns and tries again after the sleep.
                            var engineInfo = parentInstance.EventService.CorrelatorManagement.GetRemoteEngineInfo();
                            foreach (var namedEventTypeInfo in engineInfo.EventTypes)
                            {
                                if (Constants.EVENTTYPE_REQUEST_SCENARIOS.Name.Equals(namedEventTypeInfo.FullyQualifiedName))
                                {
                                    isLoaded = true;
                                    break;
                                }
                            }
                        }
                        catch (EngineException e)
                        {
                            LOGGER.WarnWithDebugStackTrace("ScenarioService.handleReconnection() - Failed to inspect Correlator before sending RequestScenarios (will send the event anyway): ", e);
                            // A failed inspection counts as loaded, so the event is sent anyway
                            // instead of waiting on a check that could not run.
                            isLoaded = true;
                        }

                        if (!isLoaded)
                        {
                            LOGGER.Warn("ScenarioService.handleReconnection() - Not sending initial Scenario Service " + Constants.EVENTTYPE_REQUEST_SCENARIOS.Name + " event, because the event type is not loaded yet");
                        }
                        else
                        {
                            if (LOGGER.DebugEnabled())
                            {
                                LOGGER.Debug("ScenarioService.DiscoveryTimerTask.Run() - sending RequestScenarios event...");
                            }
                            parentInstance.SendEvent(requestScenariosEvent);
                        }
                        // Two-second retry interval; the sleep ends early on cancellation, and the
                        // loop condition then ends the thread.
                        SleepUnlessCancelled(2000);
                    }
                    LOGGER.Debug("ScenarioService.DiscoveryTimerTask.Run() - RequestScenarios completed...");
                }

                catch (System.InvalidOperationException ioe)
                {
                    //This exception gets thrown as part of process shutdown. Suppress if it's expected and the updater has shut down 
                    var mc = parentInstance.EventService.MessagingClient as Almevex.Engine.Client.Internal.EngineClient;
                    // The InvalidOperationException is swallowed only when the messaging client is
                    // an EngineClient that reports it is shutting down; in every other case it is
                    // rethrown and ends the thread.
                    if (mc != null && mc.isShuttingDown())
                        LOGGER.Debug("Suppressing exception during process exit caused by ScenarioService not being disposed properly: ", ioe);
                    else
                        throw;
                }
            }

        }
        /// <summary>
        /// Reads settings kept outside the config map: an environment variable first, then the
        /// application config section named after IScenarioService's full type name, then a
        /// built-in default. Each helper reads that section once, in its constructor.
        /// </summary>
        private class ScenarioConfigHelper
        {

            private IDictionary appConfig;

            public ScenarioConfigHelper()
            {
                // The section may be absent, leaving appConfig null; every method below checks for
                // that before using it.
                appConfig = (IDictionary)System.Configuration.ConfigurationManager.GetSection(typeof(IScenarioService).FullName);
            }

            /// <summary>
            /// With the environment variable set to "30000" the result is 30000; a non-numeric
            /// value makes long.Parse throw FormatException, which escapes the ScenarioService
            /// constructor. An application config value must be a boxed long for the cast to
            /// succeed.
            /// </summary>
            public long AckDataTimeout()
            {
                String s = System.Environment.GetEnvironmentVariable(ScenarioServiceConstants.PropDefaultAckDataTimeout);
                if (null != s)
                    return long.Parse(s);
                else if ((null != appConfig) && appConfig.Contains(ScenarioServiceConstants.ConfigAckDataTimeout))
                    return (long)appConfig[ScenarioServiceConstants.ConfigAckDataTimeout];
                else
                    return ScenarioServiceConstants.DefaultAckDataTimeout;
            }

            /// <summary>
            /// Same lookup order as AckDataTimeout; ReadConfig only calls this after
            /// DoOverrideAckDataTimeout has returned true.
            /// </summary>
            public long OverrideAckDataTimeout()
            {
                String s = System.Environment.GetEnvironmentVariable(ScenarioServiceConstants.PropOverrideAckDataTimeout);
                if (null != s)
                    return long.Parse(s);
                else if ((null != appConfig) && (appConfig.Contains(ScenarioServiceConstants.ConfigOverrideAckDataTimeout)))
                    return (long)appConfig[ScenarioServiceConstants.ConfigOverrideAckDataTimeout];
                else
                    return 120000L;
            }

            /// <summary>
            /// True when either the environment variable or the application config key is present,
            /// whatever its value.
            /// </summary>
            public bool DoOverrideAckDataTimeout()
            {
                String s = System.Environment.GetEnvironmentVariable(ScenarioServiceConstants.PropOverrideAckDataTimeout);
                if (null != s)
                    return true;
                else if ((null != appConfig) && (appConfig.Contains(ScenarioServiceConstants.ConfigOverrideAckDataTimeout)))
                    return true;
                else
                    return false;
            }

            /// <summary>
            /// Returns the empty string only when neither source is set; ReadConfig calls it only
            /// after DoFilterUser has returned true.
            /// </summary>
            public String FilterUser()
            {
                String s = System.Environment.GetEnvironmentVariable(ScenarioServiceConstants.PropFilterUser);
                if (null != s)
                    return s;
                else if ((null != appConfig) && (appConfig.Contains(ScenarioServiceConstants.ConfigFilterUser)))
                    return (String)appConfig[ScenarioServiceConstants.ConfigFilterUser];
                else
                    return "";
            }

            /// <summary>
            /// Checks the same two sources as FilterUser, by presence only.
            /// </summary>
            public bool DoFilterUser()
            {
                String s = System.Environment.GetEnvironmentVariable(ScenarioServiceConstants.PropFilterUser);
                if (null != s)
                    return true;
                else if ((null != appConfig) && (appConfig.Contains(ScenarioServiceConstants.ConfigFilterUser)))
                    return true;
                else
                    return false;
            }

        }

        /// <summary>
        /// These getters expose, to other types in the assembly, values fixed by the constructor
        /// and ReadConfig; nothing in this class changes them afterwards.
        /// </summary>
        protected internal long ReconnectPeriod
        {
            get
            {
                return this._configReconnectPeriod;
            }
        }
        
        protected internal bool ConfigStrongDataInboundEventQueue
        {
            get
            {
                return _configStrongDataInboundEventQueue;
            }
        }

        protected internal bool ConfigUseRawDataChannel
        {
            get
            {
                return _configUseRawDataChannel;
            }
        }

        protected internal long ConfigAckDataTimeout
        {
            get
            {
                return _configAckDataTimeout;
            }
        }

        protected internal bool ConfigSlowDisconnect
        {
            get
            {
                return _configSlowDisconnect;
            }
        }
        
        protected internal bool ConfigUseUserDataChannel
        {
            get
            {
                return _configUseUserDataChannel;
            }
        }

        protected internal bool ConfigAutoInstanceDiscovery
        {
            get
            {
                return _configAutoInstanceDiscovery;
            }
        }

        protected internal String ConfigUserFilter
        {
            get
            {
                return _configUserFilter;
            }
        }

        /// <summary>
        /// Changed only through Interlocked.Increment in DiscoveryThread's constructor, numbering
        /// this instance's threads.
        /// </summary>
        private int discoveryRetryTaskId;
        /// <summary>
        /// The current discovery thread: replaced by HandleReconnection, cancelled by
        /// HandleDisconnection and read by Dispose under the lock.
        /// </summary>
        private DiscoveryThread _discoveryRetryThread;

        /// <summary>
        /// Ends one discovery round; each instance is bound to the private channel of the
        /// reconnection pass that created it.
        /// </summary>
        internal class RequestScenariosDoneEventListener : EventListenerAdapter
        {
            private ScenarioService _enclosingInstance;
            private IEventServiceChannel _privateEventServiceChannel = null;

            internal RequestScenariosDoneEventListener(ScenarioService enclosingInstance, IEventServiceChannel privateChannel)
            {
                this._enclosingInstance = enclosingInstance;
                this._privateEventServiceChannel = privateChannel;
            }

            /// <summary>
            /// Removes itself and then the whole private channel, then marks discovery Complete
            /// under the service lock unless the status has meanwhile been reset to Pending by a
            /// disconnection, in which case the next reconnection starts a fresh round.
            /// </summary>
            public override void HandleEvent(Almevex.Event.Event evt)
            {
                if (ScenarioService.LOGGER.DebugEnabled())
                {
                    ScenarioService.LOGGER.Debug("ScenarioService$RequestScenariosDoneEventListener.handleEvent() - received a " + Constants.EVENTTYPE_REQUEST_SCENARIOS_DONE.Name + ". Cleaning up (removing) this private channel...");
                }
                _privateEventServiceChannel.RemoveEventListener(this, Constants.EVENTTYPE_REQUEST_SCENARIOS_DONE);
                _enclosingInstance._eventService.RemoveChannel(new String[] { _privateEventServiceChannel.Name });
                lock (_enclosingInstance.scenarioServiceLock)
                {
                    if (DiscoveryStatus.Pending != _enclosingInstance._discoveryStatus)
                        _enclosingInstance.DiscoveryStatus = DiscoveryStatus.Complete;
                }
            }
        }
    }
}
