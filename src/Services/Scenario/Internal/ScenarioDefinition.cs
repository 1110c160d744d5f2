using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Almevex.Engine.Client;
using Almevex.Event;
using Almevex.Event.Parser;
using Almevex.Services.Event;
using Almevex.Services.Scenario.Internal.Validation;
using Almevex.Util;
using Almevex.Services.Scenario;

namespace Almevex.Services.Scenario.Internal
{
    using Event = Almevex.Event.Event;

    /// <summary>
    /// This provides the basic API for creating and editing <see cref="ScenarioInstance"/> objects.
    /// ScenarioDefinition objects must be created using <see cref="ScenarioService.GetScenarios"/>.
    /// 
    /// Checked exceptions have been converted to runtime exceptions. These include:
    /// 
    /// EngineCommunicationException,
    /// InvalidInputParameterException,
    /// EngineRequestTimeoutException,
    /// </summary>
    internal class ScenarioDefinition : IComparable, IScenarioDefinition
    {
        private static readonly Logger LOGGER = Logger.GetLogger(typeof(ScenarioDefinition));

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected ScenarioType _scenarioType;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected EventType _eventTypeReadyAck;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected EventType _eventTypeWebInit;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected EventType _eventTypeInstalled;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected readonly string _displayName;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected readonly string _scenarioId;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected readonly string _description;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected readonly ReadOnlyCollection<string> _inputNames;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected readonly ReadOnlyCollection<ParameterType> _inputTypes;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected readonly ReadOnlyCollection<string> _inputConstraints;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected readonly ReadOnlyCollection<object> _inputDefaults;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected readonly ReadOnlyCollection<string> _outputNames;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected readonly ReadOnlyCollection<ParameterType> _outputTypes;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected readonly SafeDictionary<string, string> _extraParams;


        private readonly ScenarioService _scenarioService;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected string controlChannelName;
        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected string[] dataAndDiscoveryChannelNames;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected IEventServiceChannel controlEventServiceChannel;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected IEventServiceChannel dataEventServiceChannel;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected string requestInstancesPrivateChannelName;

        /// <summary>
        /// Instances keyed by instance id. Compound operations (check then add, lookup then remove,
        /// snapshot) take lock (_instances), and handle_instanceCreated also pulses waiters on it.
        /// </summary>
        private readonly SafeDictionary<long, ScenarioInstance> _instances = new SafeDictionary<long, ScenarioInstance>();

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected bool _destroyed = true;

        /// <summary>Destroyed - Has this ScenarioDefinition been destroyed.
        /// </summary>
        /// <returns>the destroyed</returns>
        public virtual bool Destroyed
        {
            get
            {
                return _destroyed;
            }
        }

        /// <summary>The id of this definition.</summary>
        public virtual string Id
        {
            get
            {
                return _scenarioId;
            }
        }

        /// <summary>The display name of this definition.</summary>
        public virtual string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        /// <summary>The description of this definition.</summary>
        public virtual string Description
        {
            get
            {
                return _description;
            }
        }

        /// <summary>The input parameter names.</summary>
        public virtual ReadOnlyCollection<string> InputParameterNames
        {
            get
            {
                return _inputNames;
            }
        }

        /// <summary>The input parameter types.</summary>
        public virtual ReadOnlyCollection<ParameterType> InputParameterTypes
        {
            get
            {
                return _inputTypes;
            }
        }

        /// <summary>The input parameter constraints.</summary>
        public virtual ReadOnlyCollection<string> InputParameterConstraints
        {
            get
            {
                return _inputConstraints;
            }
        }

        /// <summary>The input parameter default values.</summary>
        public virtual ReadOnlyCollection<object> InputParameterDefaults
        {
            get
            {
                return _inputDefaults;
            }
        }

        /// <summary>The output parameter names.</summary>
        public virtual ReadOnlyCollection<string> OutputParameterNames
        {
            get
            {
                return _outputNames;
            }
        }

        /// <summary>The output parameter types.</summary>
        public virtual ReadOnlyCollection<ParameterType> OutputParameterTypes
        {
            get
            {
                return _outputTypes;
            }
        }

        /// <summary>Is this definition read-only, as given by the "isReadOnly" extra parameter.</summary>
        public virtual bool IsReadOnly
        {
            get
            {
                // Throws if "isReadOnly" is absent or is not "true" or "false" (in any case).
                return bool.Parse(_extraParams["isReadOnly"]);
            }
        }

        /// <summary>A copy of the extra parameters obtained during the registration.</summary>
        public virtual Dictionary<string, string> ExtraParams
        {
            get
            {
                // A fresh copy on each read, so callers cannot change the stored parameters.
                return new Dictionary<string, string>(_extraParams);
            }
        }

        /// <summary>The type of this definition.</summary>
        public virtual ScenarioType Type
        {
            get
            {
                return _scenarioType;
            }
        }


        private PropertyChangeSupport propertyChangeSupport;

        /// <summary>
        /// In-flight create, edit and delete exchanges keyed by message id. An entry is removed by
        /// waitForCompletion or failed.
        /// </summary>
        private readonly SafeDictionary<long, AckResponseSynchroniser> _responseWaiters = new SafeDictionary<long, AckResponseSynchroniser>();


        private HandleEventCallback _createdEventCallback;
        private HandleEventCallback _instanceDiedEventCallback;
        private HandleEventCallback _editedEventCallback;
        private HandleEventCallback _deletedEventCallback;
        private HandleEventCallback _updateEventCallback;
        private HandleEventCallback _stateChangeEventCallback;

        /// <summary>
        /// Used to end a request to instances channel
        /// </summary>
        private IEventListener _requestInstancesDoneListener;

        private Thread _processingThread;

        /// <warning>
        /// These are not considered part of the API, must not be relied upon, and
        /// will very likely change signature in the future releases.
        /// </warning>
        protected DiscoveryStatus _discoveryStatus;

        /// <summary>
        /// Created lazily in validateInputParameters.
        /// </summary>
        private InputParamValidator _validator;

        /// <summary>
        /// Constructor for this object.
        /// </summary>
        /// <param name="scenarioId">The id.</param>
        /// <param name="displayName">The display name.</param>
        /// <param name="description">The description of this definition.</param>
        /// <param name="inputNames">The input parameter names.</param>
        /// <param name="inputTypes">The input parameter types.</param>
        /// <param name="inputConstraints">The input parameter constraints.</param>
        /// <param name="inputDefaults">The input parameter default values.</param>
        /// <param name="outputNames">The output parameter names.</param>
        /// <param name="outputTypes">The output parameter types.</param>
        /// <param name="extraParams">A dictionary of extra parameters obtained during the registration.</param>
        /// <param name="scenarioService">The <see cref="ScenarioService"/> that is using this
        /// ScenarioDefinition. This provides access to the event service
        /// that will eventually receive this ScenarioDefinition's instances.</param>
        /// <exception cref="ArgumentException">If the defaults cannot be parsed.</exception>
        protected internal ScenarioDefinition(string scenarioId, string displayName, string description, string[] inputNames, string[] inputTypes, string[] inputConstraints, string[] inputDefaults, string[] outputNames, string[] outputTypes, Dictionary<string, string> extraParams, ScenarioService scenarioService)
        {
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioDefinition.<init>(...) - (id=\"" + scenarioId + "\") called."
                    );
            }
            _scenarioId = scenarioId;
            _displayName = displayName;
            _description = description;
            _inputNames = new ReadOnlyCollection<string>(inputNames);
            _inputConstraints = new ReadOnlyCollection<string>(inputConstraints);
            _outputNames = new ReadOnlyCollection<string>(outputNames);
            _extraParams = new SafeDictionary<string, string>(extraParams);
            _scenarioService = scenarioService;

            string type;
            // Matching is case-sensitive. Any type value other than "dataview" or "query", or no
            // type at all, gives Unknown.
            if (_extraParams.ContainsKey("type"))
            {
                type = _extraParams["type"];
                if (type.Equals("dataview"))
                {
                    _scenarioType = ScenarioType.DataView;
                }
                else if (type.Equals("query"))
                {
                    _scenarioType = ScenarioType.Query;
                }
                else
                {
                    _scenarioType = ScenarioType.Unknown;
                }
            }
            else
            {
                _scenarioType = ScenarioType.Unknown;
            }

            List<ParameterType> tmpInputTypes = new List<ParameterType>(inputTypes.Length);
            for (int i = 0; i < inputTypes.Length; ++i)
            {
                tmpInputTypes.Add(ParameterTypeHelper.FromScenarioType(inputTypes[i]));
            }
            _inputTypes = new ReadOnlyCollection<ParameterType>(tmpInputTypes);

            List<ParameterType> tmpOutputTypes = new List<ParameterType>(outputTypes.Length);
            for (int i = 0; i < outputTypes.Length; ++i)
            {
                tmpOutputTypes.Add(ParameterTypeHelper.FromScenarioType(outputTypes[i]));
            }
            _outputTypes = new ReadOnlyCollection<ParameterType>(tmpOutputTypes);

            List<object> tmpDefaults = new List<object>(inputDefaults.Length);
            for (int i = 0; i < inputDefaults.Length; ++i)
            {
                // Each default is parsed with the type at the same index, so inputDefaults must
                // not be longer than inputTypes. An empty or null default becomes the type's
                // default value.
                tmpDefaults.Add(eplStringToValue(inputDefaults[i], _inputTypes[i]));
            }
            _inputDefaults = new ReadOnlyCollection<object>(tmpDefaults);

            // _destroyed starts true and is cleared only once every field has been built.
            _destroyed = false;

            // Must exist before SetDiscoveryStatus, which fires through it.
            propertyChangeSupport = new PropertyChangeSupport(this);
            // leave the channel setup and request instances until someone starts using it
            SetDiscoveryStatus(DiscoveryStatus.Pending);

            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioDefinition.<init>(...) - done."
                    );
            }
        }

        /// <summary>
        /// Destroys this ScenarioDefinition and all child ScenarioInstances.
        /// </summary>
        public virtual void Destroy()
        {
            // Lock order is MessagingClient first, then this, matching CreateInstance and
            // InitChannels so the two paths cannot lock in opposite orders.
            lock (_scenarioService.EventService.MessagingClient)
            {
                lock (this)
                {
                    // A second Destroy throws rather than returning quietly.
                    if (_destroyed)
                    {
                        String msg = "(id=\"" + _scenarioId + "\") This ScenarioDefinition has already been destroyed and cannot be used.";
                        LOGGER.Warn("ScenarioDefinition.Destroy() - " + msg);
                        throw new EngineException(msg);
                    }
                    if (LOGGER.InfoEnabled())
                    {
                        LOGGER.Info("ScenarioDefinition.Destroy() - destroying this instance (id=\"" + _scenarioId + "\")...");
                    }
                    _destroyed = true;
                    // mark scenario definitions as stale, require a new RequestInstances to ensure users find out
                    SetDiscoveryStatus(DiscoveryStatus.Pending);
                    channelsInitialized = false;

                    // remove our channels
                    if (LOGGER.DebugEnabled()) LOGGER.Debug("ScenarioDefinition.Destroy() - (id=\"" + _scenarioId + "\") removing control channel");
                    String[] ccn = { controlChannelName };
                    // Removes the same names that initControlChannel added.
                    _scenarioService.EventService.RemoveChannel(ccn);
                    if (LOGGER.DebugEnabled()) LOGGER.Debug("ScenarioDefinition.Destroy() - (id=\"" + _scenarioId + "\") removing data channel");
                    // Removes the exact set built in initDataChannel, including the private
                    // discovery channel.
                    _scenarioService.EventService.RemoveChannel(dataAndDiscoveryChannelNames);

                    // shut down instance objects
                    List<ScenarioInstance> tmpList;
                    lock (_instances)
                    {
                        // Iterates over a copy because entries are removed from _instances inside
                        // the loop.
                        tmpList = new List<ScenarioInstance>(_instances.Values);

                        foreach (ScenarioInstance item in tmpList)
                        {
                            if (LOGGER.DebugEnabled())
                            {
                                LOGGER.Debug("ScenarioDefinition.Destroy() - (id=\"" + _scenarioId + "\") destroying instance \"" + item.Id + "\".");
                            }
                            _instances.Remove(item.Id);
                            item.Destroy();
                        }
                        _instances.Clear();
                    }

                    // now remove all remaining listeners, in case they added any themselves
                    if (LOGGER.DebugEnabled()) LOGGER.Debug("ScenarioDefinition.Destroy() - removing all property change listeners...");

                    if ((null != propertyChangeSupport))
                    {
                        // Cleared last, so listeners see the status change fired above before they
                        // are dropped.
                        propertyChangeSupport.Clear();
                    }
                    if (LOGGER.DebugEnabled())
                    {
                        LOGGER.Debug("ScenarioDefinition.Destroy() - (id=\"" + _scenarioId + "\") done.");
                    }
                }
            }
        }

        /// <warning>
        /// Not considered part of the supported API, may change between releases without
        /// any warning.
        /// </warning>
        public virtual DiscoveryStatus DiscoveryStatus
        {
            get
            {
                return _discoveryStatus;
            }
        }

        /// <warning>
        /// Not considered part of the supported API, may change between releases without
        /// any warning.
        /// </warning>
        /// <param name="status">The new status to set.</param>
        protected virtual void SetDiscoveryStatus(DiscoveryStatus status)
        {
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioDefinition.SetDiscoveryStatus() - (id=\"" + _scenarioId + "\") new status is: " + status);
            }
            DiscoveryStatus old = _discoveryStatus;
            _discoveryStatus = status;
            // Fires the old and new values under this property name, so listeners registered for
            // that name see each transition.
            propertyChangeSupport.FireChange("Almevex.Services.Scenario.IScenarioDefinition.InstanceDiscoveryStatus", old, status);
        }

        /// <summary>
        /// Guarded by lock (this) in InitChannels. Destroy clears it so the channels are built
        /// again on next use.
        /// </summary>
        private bool channelsInitialized = false;
        /// <summary>
        /// Idempotent under lock (this). The control channel is set up before the data channel, and
        /// the flag is set only after both succeed.
        /// </summary>
        private void InitChannels()
        {
            lock (this)
            {
                if (channelsInitialized)
                {
                    return;
                }
                initControlChannel();
                initDataChannel();
                channelsInitialized = true;
            }
        }

        /// <summary>
        /// Request the instances from the server. This is called lazily after the first
        /// call to create, or it can be called explicitly once this object has been
        /// created.
        /// </summary>
        public void RequestInstances()
        {
            // Only a Pending definition sends the request. Active and Complete return here, and
            // Destroy resets the status to Pending so discovery can run again.
            if (this.DiscoveryStatus != DiscoveryStatus.Pending)
            {
                return;
            }
            // Must run before dataEventServiceChannel and requestInstancesPrivateChannelName are
            // read below.
            InitChannels();
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioDefinition.RequestInstances() - entered.");
            }
            long messageId = ScenarioService.NextMessageId();
            IEventServiceChannel eventChannel = dataEventServiceChannel;
            /*
             * Want to ensure that the Instance listener is registered first.
             */
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.RequestInstances() - adding listeners..."); }

            // Both listeners filter on this messageId and are added before the event is sent, so
            // no reply can arrive unheard.
            InstanceEventListener instanceEventListener = new InstanceEventListener(this, messageId);
            eventChannel.AddEventListener(instanceEventListener, Constants.EVENTTYPE_INSTANCE);

            _requestInstancesDoneListener = new RequestInstancesDoneEventListener(this, eventChannel, instanceEventListener);
            eventChannel.AddEventListener(_requestInstancesDoneListener, Constants.EVENTTYPE_REQUEST_INSTANCES_DONE);

            Event reqInstsEvent;
            if (_scenarioService.ConfigUseUserDataChannel)
            {
                reqInstsEvent = new Event(Constants.EVENTTYPE_REQUEST_INSTANCES_ON_CHANNEL_BY_USER);
                try
                {
                    reqInstsEvent.SetField(Constants.FIELDNAME_OWNER, _scenarioService.ConfigUserFilter);
                }
                catch (Exception ex)
                {
                    LOGGER.Fatal("ScenarioDefinition.RequestInstances() - Error creating RequestInstancesOnChannel Event");
                    LOGGER.Debug("ScenarioDefinition.RequestInstances()", ex);
                    // Returns with the status still Pending, so a later call will try again.
                    return;
                }
            }
            else
            {
                reqInstsEvent = new Event(Constants.EVENTTYPE_REQUEST_INSTANCES_ON_CHANNEL);
            }

            try
            {
                reqInstsEvent.SetField(Constants.FIELDNAME_SCENARIO_ID, _scenarioId);
                reqInstsEvent.SetField(Constants.FIELDNAME_MESSAGE_ID, messageId);
                reqInstsEvent.SetField(Constants.FIELDNAME_CHANNEL, requestInstancesPrivateChannelName);
            }
            catch (Exception ex)
            {
                LOGGER.Fatal("ScenarioDefinition.RequestInstances() - Error creating RequestInstancesOnChannel Event");
                LOGGER.Debug("ScenarioDefinition.RequestInstances()", ex);
                return;
            }
            // set status after constructing the event but before sending it
            SetDiscoveryStatus(Almevex.Services.Scenario.DiscoveryStatus.Active);
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioDefinition.RequestInstances() - (id=\"" + _scenarioId + "\") sending RequestInstances event...");
            }
            _scenarioService.SendEvent(reqInstsEvent);
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.RequestInstances() - done."); }

        }

        /// <summary>
        /// Returns the instance with the given instance Id.
        /// </summary>
        /// <param name="instanceId">Id of the instance.</param>
        /// <returns>The requested instance or null if id is invalid.</returns>
        public virtual IScenarioInstance GetInstance(long instanceId)
        {
            // Returns null for an unknown id (see the map note in the handlers).
            return _instances[instanceId];
        }

        /// <summary>
        /// Return all the instances that belong to the given owner.
        /// </summary>
        /// <param name="ownerId">Owner of the instances.</param>
        /// <returns>A collection containing all the owner's instances or an empty collection if the owner has no instances.</returns>
        public virtual ICollection<IScenarioInstance> GetInstancesForOwner(string ownerId)
        {
            List<IScenarioInstance> result = new List<IScenarioInstance>();
            if ((null != ownerId))
            {
                lock (_instances)
                {
                    foreach (IScenarioInstance instance in _instances.Values)
                    {
                        // Matching is exact and case-sensitive, so a null ownerId returns an empty
                        // collection.
                        if (ownerId.Equals(instance.Owner))
                        {
                            result.Add(instance);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns all instances.
        /// </summary>
        /// <returns>An array of the instances.</returns>
        public virtual IScenarioInstance[] GetInstances()
        {
            lock (_instances)
            {
                // Returns a snapshot taken under the lock, so later changes to _instances do not
                // show in it.
                return new List<ScenarioInstance>(_instances.Values).ToArray();
            }
        }

        /// <summary>
        /// Convenience method to determine whether a specified parameter is a valid input parameter.
        /// </summary>
        /// <param name="param">The parameter to check.</param>
        public virtual bool IsInputParameter(string param)
        {
            return _inputNames.Contains(param);
        }

        /// <summary>
        /// Convenience method to determine whether a specified parameter is a valid output parameter.
        /// </summary>
        /// <param name="param">The parameter to check.</param>
        public virtual bool IsOutputParameter(string param)
        {
            return _outputNames.Contains(param);
        }

        /// <summary>
        /// Adds a listener to listen for changes in this definition's instances.
        /// Use the <see cref="EventService"/> methods for adding more fine-grained listeners.
        /// </summary>
        public virtual void AddListener(PropertyChangedEventHandler listener)
        {
            if (null != listener)
            {
                propertyChangeSupport.AddPropertyChangeListener(listener);
            }
            else
            {
                // Null listeners are rejected here, but RemoveListener ignores null.
                throw new ArgumentNullException("ScenarioDefinition.addListener() - The listener parameter must be non-null.");
            }
        }

        /// <summary>
        /// Adds a listener to be notified when the Event Service wishes to notify listeners
        /// about an event. The listener will be notified if the given property matches
        /// the property defined by the Event Service, which will be the same as either
        /// the <code>propertyName</code> field and "value" that was entered.
        /// Use the <see cref="EventService"/> methods for adding more fine-grained listeners.
        /// </summary>
        public virtual void AddListener(String propertyName, PropertyChangedEventHandler listener)
        {
            if (null != listener && null != propertyName)
            {
                propertyChangeSupport.AddPropertyChangeListener(propertyName, listener);
            }
            else
            {
                throw new ArgumentNullException("ScenarioDefinition.addListener() - All parameters must be non-null.");
            }
        }

        /// <summary>
        /// Removes a previously added <see cref="PropertyChangedEventHandler"/>.
        /// </summary>
        public virtual void RemoveListener(PropertyChangedEventHandler listener)
        {
            if (null != listener)
            {
                propertyChangeSupport.RemovePropertyChangeListener(listener);
            }
        }

        /// <summary>
        /// Removes a previously added <see cref="PropertyChangedEventHandler"/>.
        /// </summary>
        public virtual void RemoveListener(String propertyName, PropertyChangedEventHandler listener)
        {
            if (null != listener && null != propertyName)
            {
                propertyChangeSupport.RemovePropertyChangeListener(propertyName, listener);
            }
        }

        /// <summary>
        /// Create an instance of this definition. This is a convenience method equivalent to call
        /// createInstance(owner, null, null, null).
        /// </summary>
        /// <param name="owner">The owner of the instance. This is typically a session id or the string "Monitoring_Web" for web clients.</param>
        /// <returns>The new instance.</returns>
        public virtual IScenarioInstance CreateInstance(string owner)
        {
            return CreateInstance(owner, null, null, null);
        }

        /// <summary>
        /// Create an instance of this definition. This is a convenience method equivalent to call
        /// createInstance(owner, inputParameters, null, null).
        /// <param name="owner">The owner of the instance. This is typically a session id or the string "Monitoring_Web" for web clients. If null, an empty string will be used as the owner.</param>
        /// <param name="inputParameters">The dictionary that contains the input parameter values for this instance. These values will override any defaults.</param>
        /// 
        /// @return the new instance.
        /// </summary>
        public virtual IScenarioInstance CreateInstance(string owner, Dictionary<String, Object> inputParameters)
        {
            return CreateInstance(owner, inputParameters, null, null);
        }


        /// <summary>
        /// Create an instance of this definition. This is a convenience method equivalent to call
        /// createInstance(owner, inputParameters, null, listener).
        /// <param name="owner">The owner of the instance. This is typically a session id or the string "Monitoring_Web" for web clients. If null, an empty string will be used as the owner.</param>
        /// <param name="inputParameters">The dictionary that contains the input parameter values for this instance. These values will override any defaults.</param>
        /// <param name="listener">A PropertyChangedEventHandler to listen to updates on this created instance. Only instances created with a non-null listener will be monitered for updates.</param>
        /// @return the new instance.
        /// </summary>
        public virtual IScenarioInstance CreateInstance(string owner, Dictionary<String, Object> inputParameters, PropertyChangedEventHandler listener)
        {
            return CreateInstance(owner, inputParameters, null, listener);
        }

        /// <summary>
        /// Create an instance of this definition. The value types are checked before sending to the server.
        /// </summary>
        /// <param name="owner">The owner of the instance. This is typically a session id or the string "Monitoring_Web" for web clients. If null, an empty string will be used as the owner.</param>
        /// <param name="inputParameters">The dictionary that contains the input parameter values for this instance. These values will override any defaults.</param>
        /// <param name="property">An optional property for the listener</param>
        /// <param name="listener">A PropertyChangedEventHandler to listen to updates on this created instance. Only instances created with a non-null listener will be monitered for updates.</param>
        /// <returns>The new instance, or null if the request to create failed.
        /// </returns>
        /// <exception cref="InvalidInputParameterException">If the Input Parameters are not valid for instance creation.</exception>
        public virtual IScenarioInstance CreateInstance(string owner, Dictionary<string, Object> inputParameters, string property, PropertyChangedEventHandler listener)
        {
            // Each handler records its thread in _processingThread. A create from that thread
            // would wait for a Created event that only this same thread could deliver, so it could
            // only end by timeout.
            if (IsProcessingThread())
            {
                throw new IllegalCallingThreadException("create");
            }
            // Lock order is MessagingClient, then this (taken inside InitChannels), the same order
            // Destroy uses.
            lock (_scenarioService.EventService.MessagingClient)
            {
                InitChannels();
            }
            if (null == owner)
            {
                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("ScenarioDefinition.createInstance() - owner param is null, using empty string instead.");
                }
                owner = "";
            }
            // With a user-filtered data channel, only the "<data>:<user>" and "<data>:*"
            // sub-channels are subscribed (see initDataChannel). A Created event for any other
            // owner would never reach this client.
            if (_scenarioService.ConfigUseUserDataChannel && owner != _scenarioService.ConfigUserFilter && owner != "*")
            {
                throw new InvalidInputParameterException("Cannot create for another user when filtering by user");
            }

            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioDefinition.createInstance() - (id=\"" + _scenarioId + "\") called for ScenarioId: " + _scenarioId + ", owner: " + owner);
            }
            validateInputParameters(inputParameters, false, false);
            Event e = new Event(Constants.EVENTTYPE_CREATE);
            if (inputParameters == null)
            {
                // A null map means every input falls through to its default below.
                inputParameters = new Dictionary<string, Object>(_inputNames.Count);
            }
            long msgId = ScenarioService.NextMessageId();
            try
            {
                e.SetField(Constants.FIELDNAME_SCENARIO_ID, _scenarioId);
                e.SetField(Constants.FIELDNAME_MESSAGE_ID, msgId);
                e.SetField(Constants.FIELDNAME_OWNER, owner);
                List<String> tmpInputValues = new List<String>(_inputNames.Count);
                // Values are sent by position in _inputNames order, one string per input, and
                // collectInputFieldValues reads them back by the same index. With inputs [a, b]
                // and only b supplied, the list is [format(default a), format(b)].
                for (int i = 0; i < _inputNames.Count; ++i)
                {
                    // the input parameter name we are populating
                    String key = _inputNames[i];
                    // the input parameter type for this input parameter name
                    ParameterType type = _inputTypes[i];

                    if (inputParameters.ContainsKey(key))
                    {
                        // if the input value was supplied, use it
                        Object value = inputParameters[key];
                        // convert it to something the event type will recognise
                        String valueStr = valueToEplString(value, type);
                        tmpInputValues.Add(valueStr);
                    }
                    else
                    {
                        // otherwise use the default value
                        if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.createInstance() - (id=\"" + _scenarioId + "\") No value supplied for input param, using default value. Param name: " + key); }
                        // Defaults are stored already parsed (eplStringToValue in the constructor)
                        // and are formatted back to strings here.
                        Object value = _inputDefaults[i];
                        // convert it to something the event type will recognise
                        tmpInputValues.Add(valueToEplString(value, type));
                    }
                }
                e.SetField(Constants.FIELDNAME_INPUT_FIELD_VALUES, tmpInputValues);
            }
            catch (Exception ex)
            {
                LOGGER.ErrorWithDebugStackTrace("ScenarioDefinition.createInstance() - Error creating Create event: ", ex);
                return null;
            }

            var synchroniser = new AckResponseSynchroniser(this, msgId, property, listener);
            // Registered before the request is sent, so a Created event that arrives before
            // RequestResponse returns still finds its synchroniser by message id.
            _responseWaiters[msgId] = synchroniser;

            IResponseWrapper wrapper = null;
            try
            {
                try
                {
                    wrapper = controlEventServiceChannel.RequestResponse(e, Constants.EVENTTYPE_ACKNOWLEDGE);
                }
                catch (Exception ex)
                {
                    LOGGER.ErrorWithDebugStackTrace("ScenarioDefinition.createInstance() - (id=\"" + _scenarioId + "\") Error during request-response for Create event. Detail: ", ex);
                    return null;
                }

                Event replyEvent = wrapper.Event;
                bool success;
                try
                {
                    success = (bool)replyEvent.GetField(Constants.FIELDNAME_SUCCESS);
                }
                catch (Exception ex)
                {
                    LOGGER.ErrorWithDebugStackTrace("ScenarioDefinition.createInstance() - Could not get success parameter from acknowledge event: ",
                            ex);
                    return null;
                }

                if (success)
                {
                    LOGGER.Debug("ScenarioDefinition.createInstance() - Processing Acknowledge with success=true...");
                    long instanceId;
                    try
                    {
                        instanceId = (long)replyEvent.GetField(Constants.FIELDNAME_SCENARIO_INSTANCE_ID);
                    }
                    catch (Exception ex)
                    {
                        LOGGER.ErrorWithDebugStackTrace("ScenarioDefinition.createInstance() - Could not get scenario id from acknowledge event: ",
                                ex);
                        return null;
                    }

                    // The ack is recorded before the wrapper is released and before waiting, so a
                    // handler that already called gotResponse sees finished() become true.
                    synchroniser.gotAck(success);

                    // done reading message so release the wrapper
                    if ((null != wrapper))
                    {
                        wrapper.ReleaseLock();
                        // Nulled so the finally block does not release the wrapper a second time.
                        wrapper = null;
                    }

                    // The wait gives handle_instanceCreated time to store the instance and attach
                    // any listener before it is looked up.
                    synchroniser.waitForCompletion();

                    // Looks the instance up after the wait. If the wait timed out or the Created
                    // event could not be processed, nothing is stored under instanceId.
                    return _instances[instanceId];

                }
                else
                {
                    LOGGER.Warn("ScenarioDefinition.createInstance() - (id=\"" + _scenarioId + "\") Failed to create new instance (NACK)");
                    // A NACK finishes the synchroniser and removes it from _responseWaiters.
                    synchroniser.failed();
                }
            }
            finally
            {
                if ((null != wrapper))
                {
                    wrapper.ReleaseLock();
                }
                // On every exit path that leaves the exchange unfinished (send failure, unreadable
                // ack, early return), marking it failed removes the waiter and wakes a handler
                // thread blocked on it.
                if (!synchroniser.finished())
                {
                    synchroniser.failed();
                }

            }
            return null;
        }

        /// <returns>Was the invoking thread the event delivery thread?</returns>
        private bool IsProcessingThread()
        {
            // _processingThread holds the last thread that ran a data handler. It is null before
            // the first event, so no thread matches then.
            return (Thread.CurrentThread == _processingThread);
        }

        public override String ToString()
        {
            return _displayName;
        }


        /// <summary>CompareTo - As we don't know the type, we'll just compare the ids.
        /// </summary>
        /// <param name="o"> </param>
        /// <returns></returns>
        public virtual int CompareTo(Object o)
        {
            // Ordinal comparison on ids. Anything that is not an IScenarioDefinition, including
            // null, makes this one sort first.
            if (o is IScenarioDefinition)
                return string.CompareOrdinal(_scenarioId, ((IScenarioDefinition)o).Id);
            return -1;
        }

        /// <summary>
        /// Add an instance to the internal map.
        /// </summary>
        /// <param name="instance">The instance.</param>
        protected virtual void addInstance(ScenarioInstance instance)
        {
            // An existing entry with the same id is replaced.
            _instances[instance.Id] = instance;
        }

        /// <summary>
        /// Request from server to edit this instance with the given parameters.
        /// </summary>
        /// <param name="instance">The instance to edit.</param>
        /// <param name="parameters">The new dictionary of inputs and their values to use. Inputs that are not specified keep the instance's current values.</param>
        /// <returns>Was the edit successful?</returns>
        protected internal virtual bool EditInstance(ScenarioInstance instance, Dictionary<String, Object> parameters)
        {
            if (IsProcessingThread())
            {
                throw new IllegalCallingThreadException("edit");
            }
            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioDefinition.editInstance() - called for ScenarioId: {0}, owner: {1}, instanceId: {2}",
                        _scenarioId, instance.Owner, instance.Id);
            }
            // The edit flag is passed so the validator can treat an edit differently from a
            // create.
            validateInputParameters(parameters, false, true);
            Event e = new Event(Constants.EVENTTYPE_EDIT);

            long msgId = ScenarioService.NextMessageId();

            try
            {
                e.SetField(Constants.FIELDNAME_SCENARIO_ID, _scenarioId);
                e.SetField(Constants.FIELDNAME_MESSAGE_ID, msgId);
                e.SetField(Constants.FIELDNAME_SCENARIO_INSTANCE_ID, instance.Id);
                // The Edit event carries the full input list, so inputs not being changed are
                // filled from the instance's current values.
                List<String> tmpInputValues = new List<String>();
                for (int i = 0; i < _inputNames.Count; ++i)
                {
                    // the input parameter name we are populating
                    String key = _inputNames[i];
                    // the input parameter type for this input parameter name
                    ParameterType type = _inputTypes[i];

                    if (parameters.ContainsKey(key))
                    {
                        // if the input value was supplied, use it
                        Object value = parameters[key];
                        // convert it to something the event type will recognise
                        String valueStr = valueToEplString(value, type);
                        tmpInputValues.Add(valueStr);
                    }
                    else
                    {
                        // otherwise keep the instance's current value
                        tmpInputValues.Add(valueToEplString(instance.GetValue(key), type));
                    }
                }
                e.SetField(Constants.FIELDNAME_INPUT_FIELD_VALUES, tmpInputValues);
            }
            catch (Exception ex)
            {
                LOGGER.ErrorWithDebugStackTrace("ScenarioDefinition.editInstance() - Error creating Edit event: ",
                        ex);
                return false;
            }

            IResponseWrapper wrapper = null;

            // register for the response before sending the edit

            var synchroniser = new AckResponseSynchroniser(this, msgId);

            _responseWaiters[msgId] = synchroniser;

            try
            {
                try
                {
                    wrapper = controlEventServiceChannel.RequestResponse(e, Constants.EVENTTYPE_ACKNOWLEDGE);
                }
                catch (Exception ex)
                {
                    LOGGER.ErrorWithDebugStackTrace("ScenarioDefinition.editInstance() - (id=\"" + _scenarioId + "\") Error sending Edit event: ",
                            ex);
                    return false;
                }

                Event replyEvent = wrapper.Event;
                bool success;
                try
                {
                    success = (bool)replyEvent.GetField(Constants.FIELDNAME_SUCCESS);
                }
                catch (Exception ex)
                {
                    LOGGER.ErrorWithDebugStackTrace("ScenarioDefinition.editInstance() - Could not get success parameter from acknowledge event: ",
                            ex);
                    return false;
                }

                synchroniser.gotAck(success);
                if (wrapper != null)
                {
                    wrapper.ReleaseLock();
                    wrapper = null;
                }
                // Both conditions are needed: a positive ack and the matching Edited event within
                // TIMEOUT.
                return synchroniser.waitForCompletion() && success;
            }
            finally
            {
                if ((null != wrapper))
                {
                    wrapper.ReleaseLock();
                }
                // Same clean-up as in CreateInstance: an unfinished synchroniser is failed so it
                // leaves _responseWaiters and wakes any waiter.
                if (!synchroniser.finished())
                {
                    synchroniser.failed();
                }
            }
        }

        /// <summary>
        /// The validator is built on first use and reused after that.
        /// </summary>
        private void validateInputParameters(Dictionary<string, object> parameters, bool stopAtFirstError, bool edit)
        {
            if (_validator == null)
            {
                _validator = new InputParamValidator(this);
            }
            _validator.ValidateParameters(parameters, stopAtFirstError, edit);
        }


        /// <summary>
        /// Request from server to delete this instance.
        /// </summary>
        /// <param name="instance">The instance to remove.</param>
        /// <returns>Was the deletion successful?</returns>
        protected internal virtual bool DeleteInstance(ScenarioInstance instance)
        {
            if (LOGGER.InfoEnabled())
            {
                LOGGER.Info("ScenarioDefinition.deleteInstance() - called for ScenarioId: " + _scenarioId + ", owner: " + instance.Owner
                        + ", instanceId: " + instance.Id);
            }
            Event e = new Event(Constants.EVENTTYPE_DELETE);

            if (IsProcessingThread())
            {
                throw new IllegalCallingThreadException("delete");
            }

            long msgId = ScenarioService.NextMessageId();
            try
            {
                e.SetField(Constants.FIELDNAME_SCENARIO_ID, _scenarioId);
                e.SetField(Constants.FIELDNAME_MESSAGE_ID, msgId);
                e.SetField(Constants.FIELDNAME_SCENARIO_INSTANCE_ID, instance.Id);
            }
            catch (Exception ex)
            {
                LOGGER.Error("ScenarioDefinition.deleteInstance() - Error creating Delete event");
                LOGGER.Debug("ScenarioDefinition.deleteInstance()", ex);
                return false;
            }

            IResponseWrapper wrapper = null;

            var synchroniser = new AckResponseSynchroniser(this, msgId);

            _responseWaiters[msgId] = synchroniser;

            try
            {
                try
                {
                    wrapper = controlEventServiceChannel.RequestResponse(e, Constants.EVENTTYPE_ACKNOWLEDGE);
                }
                catch (Exception ex)
                {
                    LOGGER.Error("ScenarioDefinition.deleteInstance() - (id=\"" + _scenarioId + "\") Error sending Delete event");
                    LOGGER.Debug("ScenarioDefinition.deleteInstance()", ex);
                    return false;
                }

                Event replyEvent = wrapper.Event;
                bool success;
                try
                {
                    success = (bool)replyEvent.GetField(Constants.FIELDNAME_SUCCESS);
                }
                catch (Exception ex)
                {
                    LOGGER.Error("ScenarioDefinition.deleteInstance() - (id=\"" + _scenarioId + "\") Could not get success parameter from acknowledge event");
                    LOGGER.Debug("ScenarioDefinition.deleteInstance()", ex);
                    return false;
                }

                synchroniser.gotAck(success);

                if (wrapper != null)
                {
                    wrapper.ReleaseLock();
                    wrapper = null;
                }

                // Both conditions are needed: a positive ack and the matching Deleted event within
                // TIMEOUT.
                return synchroniser.waitForCompletion() && success;
            }
            finally
            {
                if ((null != wrapper))
                {
                    wrapper.ReleaseLock();
                }
                if (!synchroniser.finished())
                {
                    synchroniser.failed();
                }
            }
        }


        private void handle_instanceDied(Event evt)
        {
            // Each data handler records its thread so IsProcessingThread can reject create, edit
            // and delete calls from inside a listener.
            _processingThread = Thread.CurrentThread;
            long instanceId = ScenarioService.GetField<long>(Constants.FIELDNAME_SCENARIO_INSTANCE_ID, evt);
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.handle_instanceDied() - called with instanceId = " + instanceId); }
            // the map returns null if the value is not stored
            ScenarioInstance instance = _instances[instanceId];
            if (instance == null)
            {
                LOGGER.Error("ScenarioDefinition.handle_instanceDied() - (id=\"" + _scenarioId + "\") Got InstanceDied event for unknown Scenario instance with id=" + instanceId);
            }
            else
            {
                LOGGER.Info("ScenarioDefinition.handle_instanceDied() - Got instance Died for instance " + instance);
                // Only fires a definition-level event; the instance stays in _instances.
                propertyChangeSupport.FireChange("Almevex.Services.Scenario.IScenarioDefinition.InstanceDied", null, instance);
            }

            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.handle_instanceDied() - done."); }

        }

        private void handle_instanceStateChange(Event evt)
        {
            _processingThread = Thread.CurrentThread;
            long instanceId = ScenarioService.GetField<long>(Constants.FIELDNAME_SCENARIO_INSTANCE_ID, evt);
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.handle_instanceStateChange() called with instanceId = " + instanceId); }
            // the map returns null if the value is not stored
            ScenarioInstance instance = _instances[instanceId];
            if (instance == null)
            {
                LOGGER.Error("ScenarioDefinition.handle_instanceStateChange() - (id=\"" + _scenarioId + "\") Got StateChange event for unknown Scenario instance with id=" + instanceId);
            }
            else
            {
                String state = (String)evt.GetField(Constants.FIELDNAME_STATE);
                // The parsed state is stored on the instance before listeners are told, so they
                // read the new value.
                instance.State = InstanceStateHelper.Parse(state);
                // if we have listeners on the def, fire new state
                propertyChangeSupport.FireChange("Almevex.Services.Scenario.IScenarioDefinition.InstanceStateChanged", null, instance);
            }
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.handle_instanceStateChange() - done."); }
        }

        private void handle_instanceCreated(Event evt)
        {
            _processingThread = Thread.CurrentThread;
            AckResponseSynchroniser synchroniser = null;
            // Monitor.Enter is used explicitly so the finally block can PulseAll on _instances
            // before releasing it, whichever path leaves the try. The lock (_instances) below
            // re-enters the same monitor.
            Monitor.Enter(_instances);
            try
            {
                long instanceId = ScenarioService.GetField<long>(Constants.FIELDNAME_SCENARIO_INSTANCE_ID, evt);
                if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.handle_instanceCreated() - Event: " + evt); }
                if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.handle_instanceCreated(" + _scenarioId + ") called with instanceId = " + instanceId); }
                long messageId = ScenarioService.GetField<long>(Constants.FIELDNAME_MESSAGE_ID, evt);
                // Null when the Created or Instance event was not started by CreateInstance on
                // this object, for example a discovery reply or another client's create.
                synchroniser = _responseWaiters[messageId];
                ScenarioInstance instance = null;
                bool newInstance = false;
                lock (_instances)
                {
                    // A repeated event for an id already held keeps the existing object. In that
                    // case InstanceAdded is not fired, but a requested listener is still attached.
                    if (!_instances.ContainsKey(instanceId))
                    {
                        String itemOwner = ScenarioService.GetField<String>(Constants.FIELDNAME_OWNER, evt);
                        Dictionary<String, Object> fieldVals = new Dictionary<String, Object>();
                        try
                        {
                            collectInputFieldValues(evt, fieldVals);
                        }
                        catch (ParserRuntimeException ex)
                        {
                            LOGGER.ErrorWithDebugStackTrace("ScenarioDefinition.handle_instanceCreated() - (id=\"" + _scenarioId + "\") Unable to process the Created event input values. Detail: ", ex);
                            // The early return still runs the finally block, so a waiting creator
                            // is released, but no instance is stored under instanceId.
                            return;
                        }

                        // next we need to record the output values we got in the original event, as there might not be a subsequent Update event
                        try
                        {
                            // Outputs are read from the Created event as well as inputs, so the
                            // new instance has output values even if no Update follows.
                            collectOutputFieldValues(evt, fieldVals);
                        }
                        catch (ParserRuntimeException ex)
                        {
                            LOGGER.ErrorWithDebugStackTrace("ScenarioDefinition.handle_instanceCreated() - (id=\"" + _scenarioId + "\") Unable to process the Created event output values. Detail: ", ex);
                            return;
                        }

                        String state = ScenarioService.GetField<String>(Constants.FIELDNAME_STATE, evt);
                        InstanceState instanceState;
                        try
                        {
                            instanceState = InstanceStateHelper.Parse(state);
                        }
                        catch (ArgumentException ex)
                        {
                            LOGGER.ErrorWithDebugStackTrace("ScenarioDefinition.handle_instanceCreated() - Instance event has unrecognised value for state field: " + state + ": ", ex);
                            return;
                        }

                        instance = new ScenarioInstance(this,
                            instanceId,
                            itemOwner,
                            instanceState,
                            fieldVals,
                            (long)(evt.Time * 1000));
                        _instances[instanceId] = instance;
                        newInstance = true;
                    }
                    else
                    {
                        instance = _instances[instanceId];
                    }
                }

                if (newInstance)
                {
                    propertyChangeSupport.FireChange("Almevex.Services.Scenario.IScenarioDefinition.InstanceAdded", null, instance);
                }
                // The listener supplied to CreateInstance is attached here, before gotResponse, so
                // the requesting thread never gets the instance back before the listener is on it.
                if ((null != synchroniser)
                && null != synchroniser.PropertyListener)
                {
                    if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.handle_instanceCreated() - Adding property listener to instance"); }
                    if (null != synchroniser.Property)
                    {
                        instance.AddListener(synchroniser.Property, synchroniser.PropertyListener);
                    }
                    else
                    {
                        instance.AddListener(synchroniser.PropertyListener);
                    }
                }
            }
            finally
            {
                // always notify waiting threads
                Monitor.PulseAll(_instances);
                Monitor.Exit(_instances);

                // Done after Monitor.Exit so this handler does not hold _instances while it waits
                // up to TIMEOUT for the requester's ack.
                if ((null != synchroniser))
                {
                    synchroniser.gotResponse();
                    // Blocks the event delivery thread until the requesting thread has called
                    // gotAck, or until TIMEOUT. The requester in turn waits for gotResponse, so
                    // each side releases the other.
                    synchroniser.waitForCompletion();
                }
            }
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("ScenarioDefinition.handle_instanceCreated() - done.");
            }
        }


        private void handle_instanceEdited(Event evt)
        {
            _processingThread = Thread.CurrentThread;
            try
            {
                long instanceId = ScenarioService.GetField<long>(Constants.FIELDNAME_SCENARIO_INSTANCE_ID, evt);
                if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.handle_instanceEdited() - called with instanceId = " + instanceId); }
                // the map returns null if the value is not stored
                ScenarioInstance instance = _instances[instanceId];
                if (instance == null)
                {
                    LOGGER.Error("ScenarioDefinition.handle_instanceEdited() - (id=\"" + _scenarioId + "\") Got Edited event for unknown Scenario instance with id=" + instanceId);
                }
                else
                {
                    // event sends us all the parameters back
                    Dictionary<String, Object> updatedFieldValues = new Dictionary<String, Object>();
                    try
                    {
                        collectInputFieldValues(evt, updatedFieldValues);
                    }
                    catch (ParserRuntimeException ex)
                    {
                        LOGGER.ErrorWithDebugStackTrace("ScenarioDefinition.handle_instanceEdited() - (id=\"" + _scenarioId + "\") Unable to process the Edited event input values. Detail: ", ex);
                        return;
                    }
                    // pass to instance to process the update
                    instance.ApplyUpdates(updatedFieldValues, (long)(evt.Time * 1000));

                    propertyChangeSupport.FireChange("Almevex.Services.Scenario.IScenarioDefinition.InstanceEdited", null, instance);
                }
            }
            finally
            {
                // Edits started elsewhere have no waiter for this message id, so the lookup gives
                // null and nothing waits.
                long msgId = ScenarioService.GetField<long>(Constants.FIELDNAME_MESSAGE_ID, evt);
                AckResponseSynchroniser synchroniser = (AckResponseSynchroniser)_responseWaiters[msgId];
                if ((null != synchroniser))
                {
                    synchroniser.gotResponse();
                    synchroniser.waitForCompletion();
                }
            }
        }


        private void handle_instanceDeleted(Event evt)
        {
            _processingThread = Thread.CurrentThread;
            long instanceId;
            ScenarioInstance instance;
            try
            {
                instanceId = ScenarioService.GetField<long>(Constants.FIELDNAME_SCENARIO_INSTANCE_ID, evt);
                if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.handle_instanceDeleted() - called with instanceId = " + instanceId); }
                instance = null;
                lock (_instances)
                {
                    // The lookup and the removal happen under one lock, so a concurrent Destroy
                    // cannot handle the same instance twice.
                    instance = _instances[instanceId];
                    if (instance != null)
                    {
                        _instances.Remove(instanceId);
                    }
                }
                if (instance == null)
                {
                    LOGGER.Error("ScenarioDefinition.handle_instanceDeleted() - (id=\"" + _scenarioId + "\") Got Deleted event for unknown Scenario instance with id=" + instanceId);
                }
                else
                {
                    // The instance is destroyed before InstanceRemoved is fired, so listeners
                    // receive an already destroyed instance.
                    instance.Destroy();
                    propertyChangeSupport.FireChange("Almevex.Services.Scenario.IScenarioDefinition.InstanceRemoved", null, instance);
                }
            }
            finally
            {
                // As with edits, only deletes issued through DeleteInstance find a waiter here.
                long msgId = ScenarioService.GetField<long>(Constants.FIELDNAME_MESSAGE_ID, evt);
                AckResponseSynchroniser synchroniser = (AckResponseSynchroniser)_responseWaiters[msgId];
                if ((null != synchroniser))
                {
                    synchroniser.gotResponse();
                    synchroniser.waitForCompletion();
                }
            }
        }

        private void handle_instanceUpdated(Event evt)
        {
            _processingThread = Thread.CurrentThread;

            long instanceId;
            try
            {
                // A direct unboxing cast, so the field must hold a long.
                instanceId = (long)evt.GetField(Constants.FIELDNAME_SCENARIO_INSTANCE_ID);
                if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.handle_instanceUpdated() - (id=\"" + _scenarioId + "\") called with instanceId = " + instanceId); }
            }
            catch (ParserRuntimeException ex)
            {
                LOGGER.Error("ScenarioDefinition.handle_instanceUpdated() - (id=\"" + _scenarioId + "\") Update event has unknown parameter: scenarioInstanceId");
                LOGGER.Debug("ScenarioDefinition.handle_instanceUpdated()", ex);
                return;
            }
            // the map returns null if the value is not stored
            ScenarioInstance instance = _instances[instanceId];
            if (instance == null)
            {
                if (LOGGER.InfoEnabled()) { LOGGER.Info("ScenarioDefinition.handle_instanceUpdated() - " + _scenarioId + ", Got Update for unknown Scenario instance with id=" + instanceId); }
            }
            else
            {
                Dictionary<String, Object> updatedFieldValues = new Dictionary<string, Object>();

                try
                {
                    collectOutputFieldValues(evt, updatedFieldValues);
                }
                catch (ParserRuntimeException ex)
                {
                    LOGGER.Error("ScenarioDefinition.handle_instanceUpdated() - (id=\"" + _scenarioId + "\") Unable to process the Update event output values. Detail: " + ex.Message);
                    return;
                }

                // Update events take their time from the timestamp field, in seconds, rather than
                // evt.Time as Created and Edited do. 2.5 s becomes 2500 ms.
                double timestampSec = (double)evt.GetField(Constants.FIELDNAME_TIMESTAMP);
                instance.ApplyUpdates(updatedFieldValues, (long)(timestampSec * 1000));

                propertyChangeSupport.FireChange("Almevex.Services.Scenario.IScenarioDefinition.InstanceUpdated", null, instance);
            }
        }

        private void collectInputFieldValues(Event srcEvent, Dictionary<String, Object> targetMap)
        {
            string fieldName = null;
            object newValue = null;
            IList newValues = null;
            try
            {
                newValues = (IList)srcEvent.GetField(Constants.FIELDNAME_INPUT_FIELD_VALUES);
            }
            catch (ParserRuntimeException)
            {
                LOGGER.Error("ScenarioDefinition.collectInputFieldValues() - Unknown field: " + Constants.FIELDNAME_INPUT_FIELD_VALUES);
                throw;
            }

            // The loop stops at the shortest of the three lists. Surplus values are ignored, and
            // if fewer values arrive, the trailing names are not put in the map at all. For
            // example, 2 values against 3 names leaves the third name absent rather than
            // defaulted.
            for (int i = 0; (i < newValues.Count && i < _inputNames.Count && i < _inputTypes.Count); ++i)
            {
                // the input parameter name
                fieldName = _inputNames[i];
                // its value, parsed according to its type
                newValue = eplStringToValue((string)newValues[i], _inputTypes[i]);
                // add everything to the map as Object, not as String
                targetMap[fieldName] = newValue;
            }
        }

        private void collectOutputFieldValues(Event srcEvent, Dictionary<String, Object> targetMap)
        {
            string fieldName = null;
            object newValue = null;
            IList newValues = null;
            try
            {
                newValues = (IList)srcEvent.GetField(Constants.FIELDNAME_OUTPUT_FIELD_VALUES);
            }
            catch (ParserRuntimeException)
            {
                LOGGER.Error("ScenarioDefinition.collectOutputFieldValues() - Unknown field: " + Constants.FIELDNAME_OUTPUT_FIELD_VALUES);
                throw;
            }

            // Same positional rule as collectInputFieldValues, applied to outputs.
            for (int i = 0; (i < newValues.Count && i < _outputNames.Count && i < _outputTypes.Count); ++i)
            {
                // the output parameter name
                fieldName = _outputNames[i];
                // its value, parsed according to its type
                newValue = eplStringToValue((string)newValues[i], _outputTypes[i]);
                // add everything to the map as Object, not as String
                targetMap[fieldName] = newValue;
            }
        }

        /// <warning>
        /// Not considered part of the supported API, may change between releases without
        /// any warning.
        /// </warning>
        private void defineControlEventTypes()
        {
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.defineEventTypes() - called"); }
            // The event type names are built from this definition, so each definition registers
            // its own set.
            _eventTypeReadyAck = new EventType(Constants.makeSpecificEventTypeName(this, Constants.EVENTNAME_READY_ACK), Constants.FIELDS_READY_ACK);
            Field[] eventTypeInstalled = new Field[]{
                    new Field(Constants.FIELDNAME_INSTALLATION_TIME, FloatFieldType.Type),
                    new Field(Constants.FIELDNAME_API_HASH, StringFieldType.Type)
            };
            _eventTypeInstalled = new EventType(Constants.makeSpecificEventTypeName(this, Constants.EVENTNAME_INSTALLED), eventTypeInstalled);
            // WebInit has a field of the Installed type, so Installed is created first and also
            // registered before WebInit below.
            Field[] eventTypeWebInit = new Field[]{
                    new Field(Constants.FIELDNAME_INSTALLED, _eventTypeInstalled),
                    new Field(Constants.FIELDNAME_INSTANCES, new SequenceFieldType(Constants.EVENTTYPE_INSTANCE))
            };
            _eventTypeWebInit = new EventType(Constants.makeSpecificEventTypeName(this, Constants.EVENTNAME_WEBINIT), eventTypeWebInit);
            controlEventServiceChannel.RegisterEventType(_eventTypeReadyAck);
            controlEventServiceChannel.RegisterEventType(_eventTypeInstalled);
            controlEventServiceChannel.RegisterEventType(_eventTypeWebInit);
            // The control channel must know the acknowledge type, because create, edit and delete
            // wait for it via RequestResponse.
            controlEventServiceChannel.RegisterEventType(Constants.EVENTTYPE_ACKNOWLEDGE);
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.defineEventTypes() - done."); }
        }

        /// <summary>
        /// Creates a separate event service channel for Control events and
        /// start it up.
        /// </summary>
        private void initControlChannel()
        {
            SafeDictionary<string, object> controlChannelConfig =
                new SafeDictionary<string, object>(_scenarioService.Config);

            // explicitly clear these settings for the control channel, since they're needed only for the data channel
            controlChannelConfig[EventServiceChannelConstants.ConfigInboundEventQueueSoftReferencePrefixes] = null;
            controlChannelConfig[EventServiceChannelConstants.ConfigMessageIdFieldName] = null;

            if (LOGGER.DebugEnabled())
                LOGGER.Debug("ScenarioDefinition.initControlChannel() - (id=\"" + _scenarioId + "\") creating control channel...");
            // The name is the scenario id plus the control suffix, and Destroy removes it by the
            // same name.
            controlChannelName = _scenarioId + Constants.CHANNELNAMESUFFIX_CONTROL;
            String[] channelNames = { controlChannelName };
            controlEventServiceChannel = _scenarioService.EventService.AddChannel(channelNames, controlChannelConfig);


            // define special types and events as we need them
            defineControlEventTypes();

            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.initControlChannel() - adding listeners for event types..."); }
        }

        /// <summary>
        /// Creates a separate event service channel for Data events and
        /// start it up.
        /// </summary>
        private void initDataChannel()
        {
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.initDataChannel() - (id=\"" + _scenarioId + "\") creating data channel..."); }
            // sets up our default config
            Dictionary<string, object> dataChannelConfig =
                new Dictionary<string, object>(_scenarioService.Config);
            // either set up to use strong data listeners or the soft default
            if (_scenarioService.ConfigStrongDataInboundEventQueue)
            {
                // Null clears the soft-reference prefix list for the data channel.
                dataChannelConfig[EventServiceChannelConstants.ConfigInboundEventQueueSoftReferencePrefixes] = null;
            }
            else
            {
                List<string> softDataChannelConfigPrefixesInner = new List<string>();
                // Only event types starting with this prefix are listed under the soft-reference
                // setting; other data events are not listed.
                softDataChannelConfigPrefixesInner.Add("com.almevex.scenario.Update");
                dataChannelConfig[EventServiceChannelConstants.ConfigInboundEventQueueSoftReferencePrefixes] = softDataChannelConfigPrefixesInner;
            }
            List<string> dataAndDiscoveryChannels = new List<string>();
            // the channel name we will use for Data events
            string dataChannelName = null;
            if (_scenarioService.ConfigUseRawDataChannel)
            {
                dataChannelName = _scenarioId + Constants.CHANNELNAMESUFFIX_DATA_RAW;
            }
            else
            {
                dataChannelName = _scenarioId + Constants.CHANNELNAMESUFFIX_DATA;
            }
            // add to list of channels, with user filter if configured
            if (_scenarioService.ConfigUseUserDataChannel)
            {

                // Subscribes to both the user's own sub-channel and the "*" sub-channel. With
                // filter u1 the names are "<data>:u1" and "<data>:*", which is why CreateInstance
                // accepts only those two owners.
                dataAndDiscoveryChannels.Add(dataChannelName + ":" + _scenarioService.ConfigUserFilter);
                dataAndDiscoveryChannels.Add(dataChannelName + ":*");
            }
            else
            {
                dataAndDiscoveryChannels.Add(dataChannelName);
            }

            // we don't need the message id field on the data channel
            dataChannelConfig[EventServiceChannelConstants.ConfigMessageIdFieldName] = null;

            // we need the private channel for the instance discovery too
            requestInstancesPrivateChannelName = ScenarioService.GenerateNewPrivateChannelName() + Constants.CHANNELNAMESUFFIX_INSTANCEDISCOVERY;
            dataAndDiscoveryChannels.Add(requestInstancesPrivateChannelName);
            LOGGER.Info("ScenarioDefinition.initDataChannel(...) - Data and Instance-discovery channel names: \"" + dataAndDiscoveryChannels + "\"");

            // Kept so Destroy can remove exactly these channel names.
            dataAndDiscoveryChannelNames = dataAndDiscoveryChannels.ToArray();

            dataEventServiceChannel = _scenarioService.EventService.AddChannel(dataAndDiscoveryChannelNames, dataChannelConfig);

            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.initDataChannel(...) - adding listeners for event types..."); }

            // Each callback is kept in a field as well as registered on the data channel.
            _updateEventCallback = new HandleEventCallback(handleEvent_InstanceUpdated);
            dataEventServiceChannel.AddEventListener(_updateEventCallback, Constants.EVENTTYPE_UPDATE);

            _stateChangeEventCallback = new HandleEventCallback(handleEvent_StateChange);
            dataEventServiceChannel.AddEventListener(_stateChangeEventCallback, Constants.EVENTTYPE_STATE_CHANGE);

            _createdEventCallback = new HandleEventCallback(handleEvent_InstanceCreated);
            dataEventServiceChannel.AddEventListener(_createdEventCallback, Constants.EVENTTYPE_CREATED);

            _editedEventCallback = new HandleEventCallback(handleEvent_InstanceEdited);
            dataEventServiceChannel.AddEventListener(_editedEventCallback, Constants.EVENTTYPE_EDITED);

            _deletedEventCallback = new HandleEventCallback(handleEvent_InstanceDeleted);
            dataEventServiceChannel.AddEventListener(_deletedEventCallback, Constants.EVENTTYPE_DELETED);

            _instanceDiedEventCallback = new HandleEventCallback(handleEvent_InstanceDied);
            dataEventServiceChannel.AddEventListener(_instanceDiedEventCallback, Constants.EVENTTYPE_INSTANCE_DIED);
        }

        private void handleEvent_InstanceUpdated(Event evt)
        {
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.initDataChannel()$EventListenerAdapter.handleEvent() - [" + _scenarioId + "] received a " + Constants.EVENTTYPE_UPDATE.Name + "."); }
            handle_instanceUpdated(evt);
        }
        private void handleEvent_StateChange(Event evt)
        {
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.initDataChannel()$EventListenerAdapter.handleEvent() - [" + _scenarioId + "] received a " + Constants.EVENTTYPE_STATE_CHANGE.Name + "."); }
            handle_instanceStateChange(evt);
        }
        private void handleEvent_InstanceCreated(Event evt)
        {
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.initDataChannel()$EventListenerAdapter.handleEvent() - [" + _scenarioId + "] received a " + Constants.EVENTTYPE_CREATED.Name + "."); }
            handle_instanceCreated(evt);
        }
        private void handleEvent_InstanceEdited(Event evt)
        {
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.initDataChannel()$EventListenerAdapter.handleEvent() - [" + _scenarioId + "] received a " + Constants.EVENTTYPE_EDITED.Name + "."); }
            // Extra logging only; the handling happens in handle_instanceEdited.
            handle_instanceEdited(evt);
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.initDataChannel()$EventListenerAdapter.handleEvent() - [" + _scenarioId + "] received a " + Constants.EVENTTYPE_EDITED.Name + ". Done."); }
        }
        private void handleEvent_InstanceDeleted(Event evt)
        {
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.initDataChannel()$EventListenerAdapter.handleEvent() - [" + _scenarioId + "] received a " + Constants.EVENTTYPE_DELETED.Name + "."); }
            handle_instanceDeleted(evt);
        }
        private void handleEvent_InstanceDied(Event evt)
        {
            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition.initDataChannel()$EventListenerAdapter.handleEvent() - [" + _scenarioId + "] received a " + Constants.EVENTTYPE_INSTANCE_DIED.Name + "."); }
            handle_instanceDied(evt);
        }

        internal static Object eplStringToValue(string epl, ParameterType paramType)
        {
            // A null or empty string yields the type's default value without being parsed.
            if (null == epl || epl == "")
                return ParameterTypeHelper.ToMonitorScriptFieldType(paramType).GetDefaultValue();
            else if (paramType == ParameterType.String || paramType == ParameterType.Enumeration)
                return epl;
            else try
                {
                    return ParameterTypeHelper.ToMonitorScriptFieldType(paramType).ParseObject(epl);
                }
                catch (ParserRuntimeException e)
                {
                    LOGGER.WarnWithDebugStackTrace("ScenarioDefinition.eplStringToValue failed to parse '" + epl + "' as a " + paramType + " (will return default value instead): ", e);
                    // A parse failure is logged and replaced by the type's default, so one bad
                    // value does not abort the whole event.
                    return ParameterTypeHelper.ToMonitorScriptFieldType(paramType).GetDefaultValue();
                }
        }

        internal static String valueToEplString(Object value, ParameterType paramType)
        {
            // strings are sent exactly as supplied
            if (value is String)
            {
                return ((string)value);
            }
            else
            {
                // otherwise give the datatypes formatted as an EPL string for consistency
                return ParameterTypeHelper.ToMonitorScriptFieldType(paramType).Format(value);
            }
        }

        /// <summary>
        /// Passes Instance events from one RequestInstances call into handle_instanceCreated. No
        /// waiter is normally registered under the discovery message id, so no synchroniser is
        /// involved.
        /// </summary>
        internal class InstanceEventListener : EventListenerAdapter
        {
            private readonly ScenarioDefinition _enclosingInstance;

            internal readonly long _filterMessageId;
            internal InstanceEventListener(ScenarioDefinition enclosingInstance, long? filterMessageId)
            {
                _enclosingInstance = enclosingInstance;
                if (!filterMessageId.HasValue) LOGGER.Debug("filterMessageId parameter must be non-null");
                // A missing id is logged and becomes 0.
                _filterMessageId = filterMessageId??0;
            }

            public override void HandleEvent(Event evt)
            {
                if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition$InstanceEventListener.handleEvent() - received a " + Constants.EVENTTYPE_INSTANCE.Name + "."); }
                string scenarioId = ScenarioService.GetField<string>(Constants.FIELDNAME_SCENARIO_ID, evt);
                if (!_enclosingInstance._scenarioId.Equals(scenarioId))
                {
                    if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition$InstanceEventListener.handleEvent() - [" + _enclosingInstance._scenarioId + "]  - Instance event was for a different ScenarioDefinition."); }
                    return;
                }
                else
                {
                    try
                    {
                        long messageId = (long)evt.GetField(Constants.FIELDNAME_MESSAGE_ID);
                        // ignore those instance creations that we didn't ask for
                        if (_filterMessageId == messageId)
                        {
                            _enclosingInstance.handle_instanceCreated(evt);
                        }
                        else
                        {
                            if (LOGGER.DebugEnabled()) { LOGGER.Debug("ScenarioDefinition$InstanceEventListener.handleEvent() - Instance event was intended for some other client. filterMessageId: " + _filterMessageId + ", messageId: " + messageId); }

                        }
                    }
                    catch (ParserRuntimeException)
                    {
                        LOGGER.Warn("ScenarioDefinition$InstanceEventListener.handleEvent() - Failed to read messageId from a " + Constants.EVENTTYPE_INSTANCE.Name + ".");
                    }
                }
            }
        }

        /// <summary>
        /// Ends one RequestInstances call: it removes its own listener and the matching
        /// InstanceEventListener, then marks discovery Complete.
        /// </summary>
        internal class RequestInstancesDoneEventListener : EventListenerAdapter
        {
            private ScenarioDefinition _enclosingInstance;
            private readonly long _filterMessageId;
            private IEventServiceChannel _requestInstancesEventServiceChannel = null;
            private InstanceEventListener _instanceEventListener = null;
            internal RequestInstancesDoneEventListener(ScenarioDefinition enclosingInstance,
                IEventServiceChannel channel,
                InstanceEventListener instanceListener)
            {
                _enclosingInstance = enclosingInstance;
                _requestInstancesEventServiceChannel = channel;
                _instanceEventListener = instanceListener;
                // Copied from the instance listener so both listeners filter on the same request.
                _filterMessageId = _instanceEventListener._filterMessageId;
            }

            public override void HandleEvent(Event evt)
            {
                string scenarioId = ScenarioService.GetField<string>(Constants.FIELDNAME_SCENARIO_ID, evt);
                if (!_enclosingInstance._scenarioId.Equals(scenarioId))
                {
                    if (LOGGER.DebugEnabled()) LOGGER.Debug("ScenarioDefinition$RequestInstancesDoneEventListener.handleEvent() - [" + _enclosingInstance._scenarioId + "]  - RequestInstancesDone event was for a different ScenarioDefinition.");
                    return;
                }
                else
                {
                    try
                    {
                        long messageId = (long)evt.GetField(Constants.FIELDNAME_MESSAGE_ID);
                        // ignore install done events for other currently waiting instances of the same definition
                        if (_filterMessageId == messageId)
                        {
                            if (LOGGER.DebugEnabled())
                            {
                                LOGGER.Debug("ScenarioDefinition$RequestInstancesDoneEventListener.handleEvent() - received a " + Constants.EVENTTYPE_REQUEST_INSTANCES_DONE.Name + ". Cleaning up listeners...");
                            }
                            // we're done no need to process any more events for RequestInstances

                            _requestInstancesEventServiceChannel.RemoveEventListener(_instanceEventListener, Constants.EVENTTYPE_INSTANCE);
                            _requestInstancesEventServiceChannel.RemoveEventListener(this, Constants.EVENTTYPE_REQUEST_INSTANCES_DONE);
                            _enclosingInstance.SetDiscoveryStatus(DiscoveryStatus.Complete);
                        }
                        else
                        {
                            if (LOGGER.DebugEnabled()) LOGGER.Debug("ScenarioDefinition$RequestInstancesDoneEventListener.handleEvent() - RequestInstancesDone event was intended for some other client. filterMessageId: " + _filterMessageId + ", messageId: " + messageId);
                        }
                    }
                    catch (ParserRuntimeException)
                    {
                        LOGGER.Warn("ScenarioDefinition$RequestInstancesDoneEventListener.handleEvent() - Failed to read messageId from a " + Constants.EVENTTYPE_REQUEST_INSTANCES_DONE.Name + ".");
                    }
                }
            }
        }

        /// <summary>
        /// Handles response-request operations for push style updates
        /// </summary>
        internal class AckResponseSynchroniser
        {
            /// <summary>
            /// Read once from ConfigAckDataTimeout when the synchroniser is created; it is used as
            /// a millisecond timeout for Monitor.Wait.
            /// </summary>
            public readonly long TIMEOUT;
            private ScenarioDefinition _enclosingInstance;

            internal long _messageId;

            internal string _property;
            public virtual string Property
            {
                get
                {
                    return _property;
                }
            }

            internal PropertyChangedEventHandler _listener;
            public virtual PropertyChangedEventHandler PropertyListener
            {
                get
                {
                    return _listener;
                }
            }

            internal bool _ackReceived = false;


            internal bool _success = false;

            internal bool _responseReceived = false;

            internal AckResponseSynchroniser(ScenarioDefinition enclosingInstance, long messageId)
            {
                _enclosingInstance = enclosingInstance;
                TIMEOUT = enclosingInstance._scenarioService.ConfigAckDataTimeout;
                _messageId = messageId;
            }

            internal AckResponseSynchroniser(ScenarioDefinition enclosingInstance, long messageId, string property, PropertyChangedEventHandler listener)
            {
                _enclosingInstance = enclosingInstance;
                TIMEOUT = enclosingInstance._scenarioService.ConfigAckDataTimeout;
                _property = property;
                _listener = listener;
                _messageId = messageId;
            }

            /// <summary>
            /// Sets the success flag and the ack flag together under the lock, then wakes a waiter
            /// if that completes the exchange.
            /// </summary>
            internal virtual void gotAck(bool success)
            {
                lock (this)
                {
                    LOGGER.Debug("AckResponseSynchroniser[" + _messageId + "].gotAck(" + success + ")");
                    _success = success;
                    _ackReceived = true;
                    checkForNotify();
                }
            }

            /// <summary>
            /// Called by the data handler once its event has been processed. It completes the
            /// exchange only if a positive ack has already been recorded.
            /// </summary>
            internal virtual void gotResponse()
            {
                lock (this)
                {
                    LOGGER.Debug("AckResponseSynchroniser[" + _messageId + "].gotResponse()");
                    _responseReceived = true;
                    checkForNotify();
                }
            }

            internal virtual void failed()
            {
                lock (this)
                {
                    LOGGER.Debug("AckResponseSynchroniser[" + _messageId + "].failed()");
                    // Recording a negative ack makes finished() true and pulses any waiter, so a
                    // handler thread blocked in waitForCompletion returns early. The nested lock
                    // on this is re-entrant.
                    gotAck(false);
                    // Dropping the entry means a data event arriving later for this message id
                    // finds no synchroniser and skips the gotResponse/wait step.
                    _enclosingInstance._responseWaiters.Remove(_messageId);
                }
            }

            private void checkForNotify()
            {
                LOGGER.Debug("AckResponseSynchroniser[" + _messageId + "].checkForNotify()");
                if (finished())
                {
                    // Monitor.Pulse needs the lock on this to be held, so this must only be
                    // reached from inside lock (this), as gotAck and gotResponse do. Pulse wakes a
                    // single waiter.
                    Monitor.Pulse(this);
                }
            }

            /// <summary>
            /// Read under the lock from inside this class. It is also called from the finally
            /// blocks of the requesting methods.
            /// </summary>
            internal virtual bool finished()
            {
                LOGGER.Debug("AckResponseSynchroniser[" + _messageId + "].finished() = " + ((_ackReceived && !_success)
                                || (_ackReceived && _responseReceived)));
                // Completion rule: a negative ack finishes at once, and a positive ack finishes
                // only once the matching data event has also arrived. For example, gotAck(true)
                // alone gives false, a later gotResponse() makes it true, and gotAck(false) gives
                // true whether or not a response ever comes.
                return ((_ackReceived && !_success)
                        || (_ackReceived && _responseReceived));
            }

            /// <summary>
            /// Callable by both the requester and the handler. The entry is removed from
            /// _responseWaiters whichever of them returns first.
            /// </summary>
            internal virtual bool waitForCompletion()
            {
                LOGGER.Debug("AckResponseSynchroniser[" + _messageId + "].waitForCompletion()");
                try
                {
                    lock (this)
                    {
                        try
                        {
                            if (!finished())
                            {
                                // The wait is bounded by TIMEOUT, which Monitor.Wait takes as
                                // milliseconds, and it happens once rather than in a loop. The
                                // result is whatever finished() reports afterwards, so a timeout
                                // with the second half still missing returns false.
                                Monitor.Wait(this, (int)TIMEOUT);
                            }
                            LOGGER.Debug("AckResponseSynchroniser[" + _messageId + "].waitForCompletion() - wait finished");
                            return finished();
                        }
                        finally
                        {
                            // whatever happens, we're done so remove ourselves from the collection
                            _enclosingInstance._responseWaiters.Remove(_messageId);
                        }
                    }
                }
                catch (ThreadInterruptedException)
                {
                    LOGGER.Info("Interrupted in AckResponseSynchroniser[" + _messageId + "]");
                    return false;
                }
            }
        }
    }
}
