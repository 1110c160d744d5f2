namespace Almevex.Services.Event.Internal {

        using System;
        using System.Collections.Generic;
        
        using Almevex.Engine.Client;
        using Almevex.Event;
        using Almevex.Event.Parser;
        using Almevex.Util;
        using System.Text;
        using System.Threading;
        using System.Collections;
        using System.Diagnostics.CodeAnalysis;
        using System.Runtime.CompilerServices;
        using System.Diagnostics;

        
        /// <summary>
        /// EventServiceChannel is a .NET friendly wrapper around an event consumer. Event consumers are the mechanism by which Almevex clients receive events
        /// and communicate with MOSS. Their primary responsibility is to receive events, queue the events for processing and make them available for processing
        /// by this Almevex client. It provides a simple mechanism for requesting an event and then synchronously or asynchronously waiting for a matching response event to arrive.
        /// It has a mechanism to allow clients to easily register interest in specific types of event, however this class should not be used for that.
        /// It is intended only to implement request/response style interactions.

        /// @see EventService#getDefaultChannel()
        /// @see EventService#getChannel(string)
        /// @see EventService#createChannel(string[])
        /// </summary>
        internal class EventServiceChannel : IEventServiceChannel {
            /// <summary>
            /// A channel runs three kinds of thread. The backend delivery thread calls
            /// ChannelEventListener.HandleEvents to enqueue events. One ReceiverThread drains the
            /// queue and dispatches events. Each AsyncRequestResponse call adds a thread that waits
            /// for its response. The queue is shared between them and is only touched while holding
            /// _inboundEventQueueLock.
            /// </summary>
            private static readonly Logger LOGGER = Logger.GetLogger(typeof(EventServiceChannel));

            /// <summary>
            /// <para> 
            /// This class implements the <code>AlmevexThread</code> class and is used by 
            /// <code>asyncRequestResponse()</code> to create a separate thread in which 
            /// the response will be asynchronously retrieved. 
            /// </para>
            /// </summary>
            private class AsyncRequestResponseThread : AlmevexThread {

                private readonly long messageId;
                private readonly IResponseListener responseListener;
                private readonly Event requestEvent;
                private readonly long timeout;
                private readonly EventServiceChannel channel;

                internal AsyncRequestResponseThread(EventServiceChannel channel, string name, long messageId, IResponseListener responseListener, Event requestEvent, long timeout) : base(name) {
                    this.messageId = messageId;
                    this.responseListener = responseListener;
                    this.requestEvent = requestEvent;
                    this.timeout = timeout;
                    this.channel = channel;
                }

                /// <summary>
                /// Every call into the client's IResponseListener is wrapped in its own try/catch,
                /// so an exception from client code is logged and never ends this thread before the
                /// finally block releases the wrapper.
                /// </summary>
                protected override void Run() {
                    // A messageId of 0 is what doRequestResponse_send returns when the channel is
                    // already destroyed, so nothing was sent and there is nothing to wait for. The
                    // listener is told through HandleException instead.
                    if(0L == messageId) {
                        try {
                            string errorMessage = "Missing messageId when attempting to asynchronously get response.";
                            LOGGER.Error("EventServiceChannel$AsyncRequestResponseRunnable.Run() - " + errorMessage);
                            responseListener.HandleException(new EventServiceException(errorMessage));
                        } catch (Exception e) {
                            LOGGER.ErrorWithDebugStackTrace("EventServiceChannel$AsyncRequestResponseRunnable.Run() - Exception while calling the client handleException() method: ", e);
                        }
                    }
                    else {
                        IResponseWrapper wrapper = null;
                        try {
                            // This blocks for up to timeout milliseconds. A timeout or an
                            // interrupt reaches the listener as an exception through the catch
                            // blocks below, not as a null response.
                            wrapper = channel.doRequestResponse_get(messageId, timeout);
                            // When no wrapper comes back, neither HandleResponse nor
                            // HandleException is called. Only the debug line in the finally block
                            // records it.
                            if(wrapper != null) {
                                try {
                                    responseListener.HandleResponse(requestEvent, wrapper.Event);
                                } catch (Exception e) {
                                    LOGGER.ErrorWithDebugStackTrace("EventServiceChannel$AsyncRequestResponseRunnable.Run() - Exception while calling the client handleResponse() method: ", e);
                                }
                            }
                        } catch (ResponseTimeoutException e) {
                            try {
                                responseListener.HandleException(e);
                            } catch (Exception e2) {
                                LOGGER.ErrorWithDebugStackTrace("EventServiceChannel$AsyncRequestResponseRunnable.Run() - Exception while calling the client handleException() method: ", e2);
                            }
                        } catch (ThreadInterruptedException e) {
                            LOGGER.Debug("EventServiceChannel$AsyncRequestResponseRunnable Interrupted: ", e);
                            try {
                                responseListener.HandleException(e);
                            } catch (Exception e2) {
                                LOGGER.ErrorWithDebugStackTrace("EventServiceChannel$AsyncRequestResponseRunnable.Run() - Exception while calling the client handleException() method: ", e2);
                            }
                        } finally {
                            //be sure to clean up any locks used to get our data
                            if(null != wrapper) {
                                // The lock is released after HandleResponse has returned or
                                // thrown, so the listener can read wrapper.Event while the lock is
                                // still held.
                                wrapper.ReleaseLock();
                            } else
                                LOGGER.Debug("EventServiceChannel$AsyncRequestResponseRunnable: no response wrapper for " + messageId);
                        }
                    }
                }
            }

            /// <summary>
            /// <p>
            /// This class implements the <code>AlmevexThread</code> class and is used by 
            /// the event service channel to manage the receipt of the events sent by the Almevex backend.
            /// </p>
            /// </summary>
            protected class ReceiverThread : AlmevexThread {
                private static readonly Logger LOGGER = Logger.GetLogger(typeof(EventServiceChannel.ReceiverThread));
                
                // read the events in batches to increase concurrency (consumer thread is not blocked by trying to get lock)
                private const int READ_BATCH_SIZE = 200;

                /// <summary>
                /// The queue, its lock and eventsReady are the channel's own objects, shared with
                /// ChannelEventListener. All queue access on both sides happens inside lock
                /// (inboundEventQueueLock).
                /// </summary>
                private object inboundEventQueueLock;
                private Queue<object> inboundEventQueue;
                private System.Threading.WaitHandle eventsReady;

                private EventServiceChannel eventServiceChannel = null;
                /// <summary>
                /// This counts weak-referenced events that were collected before they could be
                /// dequeued. It is a running total for the life of this thread and is only changed
                /// while holding the queue lock.
                /// </summary>
                private long droppedDataEvents = 0;

                public ReceiverThread(
                        EventServiceChannel eventServiceChannel,
                        Queue<object> inboundEventQueue,
                        object inboundEventQueueLock,
                        System.Threading.WaitHandle eventsReady
                )
                    : base(eventServiceChannel._consumerName + ".ReceiverThread") {
                    
                    // This thread is a background daemon
                    this.IsBackground = true;
                    LOGGER.Debug("EventServiceChannel$ReceiverThread.<init>");
                    this.eventServiceChannel = eventServiceChannel;
                    this.inboundEventQueue = inboundEventQueue;
                    this.inboundEventQueueLock = inboundEventQueueLock;
                    this.eventsReady = eventsReady;
                }

                /// <summary>
                /// The loop sleeps until either the listener signals eventsReady or Cancel()
                /// signals the cancellation handle. Cancellation is checked before the queue is
                /// drained, so once it is requested no further batch is started, even if both
                /// handles were set.
                /// </summary>
                protected override void Run() {
                    LOGGER.Info("EventServiceChannel$ReceiverThread.Run() - started");
                    try {
                        /*0: eventsAvailable WaitHandle
                         *1: CANCELLATION WaitHandle
                         */
                        WaitHandle[] waitHandles = { eventsReady, CancellationRequestWaitHandle };
                        //Keep going until cancelled
                        bool repeat = true;
                        while(repeat) {
                            // eventsReady is an AutoResetEvent, so waking consumes the signal.
                            // Several Set calls made while this thread was busy collapse into one
                            // wake, which is why the whole queue is drained each time.
                            WaitHandle.WaitAny(waitHandles);  //Blocks thread until one of the events in the wait set has been set
                            if(IsCancellationRequested) {
                                // Quit this thread (stop the receiver thread)
                                repeat = false;
                                break;
                            }

                            // This drains in batches until the queue is empty or cancellation is
                            // requested.
                            ProcessAllEventsInQueue();
                        }
                    } catch (ThreadInterruptedException e) {
                        LOGGER.Debug("EventServiceChannel$ReceiverThread.Run() - interrupted: ", e);
                    } catch (Exception e) {
                        LOGGER.Error("EventServiceChannel$ReceiverThread.Run() - Caught Exception: ", e);
                    } finally {
                        // clean up local memory references - Assists GC
                        eventServiceChannel = null;
                        inboundEventQueue = null;
                        inboundEventQueueLock = null;
                        LOGGER.Info("EventServiceChannel$ReceiverThread.Run() - completed");
                    }
                }

                #region Process event queue

                /// <summary>
                /// The first batch always runs. Later batches run only while the previous one
                /// reported more queued events. For example, 450 queued events take three batches
                /// of 200, 200 and 50.
                /// </summary>
                private void ProcessAllEventsInQueue() {
                    for (bool repeat = true; repeat && !IsCancellationRequested; repeat = ProcessNextBatchOfEvents()){
                    }
                }

                /// <returns> true if more events to process </returns>
		private bool ProcessNextBatchOfEvents() {
                    // The lock is held only while copying up to READ_BATCH_SIZE entries out of the
                    // queue. Dispatching happens after the lock is released, so the delivery
                    // thread can keep enqueuing while listeners run.
                    bool hasMoreEventsToProcess = false;
                    List<Event> eventsToProcess = null;

                    lock (inboundEventQueueLock) {
                        // how many events to dequeue this batch
                        int queueSize = inboundEventQueue.Count;
                        int eventsToProcessCount = System.Math.Min(READ_BATCH_SIZE, queueSize);

                        // queue limit reached --> prevents the agg RECEIVE calcs from getting further behind
                        if(EventServiceChannel.MAX_QUEUED_EVENTS > 0 && queueSize + eventsToProcessCount > EventServiceChannel.MAX_QUEUED_EVENTS)
                            eventsToProcessCount = System.Math.Min(eventsToProcessCount, EventServiceChannel.MAX_QUEUED_EVENTS);

                        // When a positive MAX_QUEUED_EVENTS is set, the batch count has been
                        // capped at that limit, so the list capacity is never larger than the
                        // limit or READ_BATCH_SIZE.
                        eventsToProcess = new List<Event>(eventsToProcessCount);
                        
                        // store events locally in the bach list and remove from main queue
                        long droppedAtStart = droppedDataEvents;
                        // The post-decrement runs the body exactly eventsToProcessCount times.
                        // Dequeue cannot run on an empty queue because that count is at most the
                        // Count read under this same lock.
                        while (eventsToProcessCount-- > 0) {
                            object o = inboundEventQueue.Dequeue();
                            Event evt;
                            // Weak references are only enqueued for events whose Text starts with
                            // one of the configured soft reference prefixes. Every other entry is
                            // the Event itself.
                            if (o is WeakReference) {//It's a SoftReference
                                WeakReference sr = (WeakReference)o;
                                evt = (Event)sr.Target;
                            } else { //It's a regular object
                                evt = (Event)o;
                            }
                            // A null target means the collector reclaimed the event while it was
                            // queued. It is counted and skipped rather than dispatched.
                            if(evt == null){
                                // it could have been GC-ed since the GC check before (or by another thread),
                                // but we no longer require it
                                droppedDataEvents++;
                            } else {
                                eventsToProcess.Add(evt);
                            }
                        }
                        
                        // more events?
                        hasMoreEventsToProcess = inboundEventQueue.Count > 0;
                        // Only batches that actually dropped something log a warning. The message
                        // gives the number dropped in this batch and the running total.
                        if(droppedDataEvents != droppedAtStart){
                            if(LOGGER.WarnEnabled()) LOGGER.Warn("EventServiceChannel$ReceiverThread.Run() - Dropped " + (droppedDataEvents - droppedAtStart) + " updates due to low memory (total " + droppedDataEvents + " updates dropped so far)");
                        }
                        
                        // Dequeuing freed space, so any delivery thread blocked in Monitor.Wait in
                        // HandleEvents is woken to recheck the limit. Without a limit nobody waits
                        // on the monitor, so the pulse is skipped.
                        if(EventServiceChannel.MAX_QUEUED_EVENTS > 0)
                            Monitor.PulseAll(inboundEventQueueLock); // wake up consumer threads
                    }

                    // process the batch outside the lock

                    if(!IsCancellationRequested) {
                        // Cancellation is rechecked before each event, so Destroy can stop
                        // dispatch in the middle of a batch. Events already dequeued for that
                        // batch are then discarded.
                        for (int j = 0; j < eventsToProcess.Count && !IsCancellationRequested; j++){
                            // Listener callbacks run on this thread, so a slow listener delays
                            // every later event on the channel.
                            eventServiceChannel.processEvent(eventsToProcess[j]);
                        }
                    }
                    // The flag was read under the lock. Events enqueued after it was read are
                    // still picked up, because the listener's eventsReady.Set wakes the next Run
                    // iteration.
                    return hasMoreEventsToProcess;
		}
                
                #endregion
            }
            
            /// <summary>
            /// This is the producer side of the inbound queue. It runs on the thread that delivers
            /// events from the consumer and hands them to ReceiverThread through the shared queue
            /// and eventsReady.
            /// </summary>
            protected class ChannelEventListener : EventListenerAdapter {
                private static readonly Logger LOGGER = Logger.GetLogger(typeof(EventServiceChannel.ChannelEventListener));

                private object inboundEventQueueLock;
                private Queue<Object> inboundEventQueue;
                private AutoResetEvent eventsReady;
                private List<string> softRefPrefixes;
                private string channelName;
                private string consumerName;

                public ChannelEventListener(Queue<Object> inboundEventQueue, object inboundEventQueueLock, AutoResetEvent eventsReady, List<string> softRefPrefixes, string channelName, string consumerName) {
                    if (LOGGER.DebugEnabled()) {
                        LOGGER.Debug("ChannelEventListener.<init>");
                    }
                    this.inboundEventQueue = inboundEventQueue;
                    this.inboundEventQueueLock = inboundEventQueueLock;
                    this.eventsReady = eventsReady;
                    this.softRefPrefixes = softRefPrefixes;
                    this.channelName = channelName;
                    this.consumerName = consumerName;
                }

                /// <summary>
                /// Events are expected only as arrays through HandleEvents. A single event
                /// delivered here is ignored.
                /// </summary>
                public override void HandleEvent(Event evt) {
                    // don't expect to be called for single events - Only expect a list of events from the Java backend
                }

                /// <summary>
                /// The whole array is enqueued under a single lock acquisition. The receiver
                /// therefore sees either none or all of the entries enqueued before a given wait
                /// ends.
                /// </summary>
                public override void HandleEvents(Event[] events) {
                    try {
                        //Insert all received events to the inboundEventQueue (which is shared between the listeners and the ReceiverThread thread)
                        if(events != null) {
                            lock (inboundEventQueueLock){
                                for (int i = 0; i < events.Length; i++) {
                                    // Null entries are skipped and never occupy a queue slot.
                                    if(events[i] == null)
                                        continue;
                                    
                                    // block here until some of the queued events have been processed...
                                    if(MAX_QUEUED_EVENTS > 0)
                                    while (inboundEventQueue.Count + 1 > MAX_QUEUED_EVENTS) {
                                        // With a positive limit, the delivery thread stops here
                                        // until there is room for one more entry. For example,
                                        // with a limit of 500 and 500 queued, it waits until at
                                        // least one has been dequeued. This blocking is what
                                        // applies back-pressure to the backend.
                                        LOGGER.Debug("EventServiceChannel$ChannelEventListener.handleEvents() - blocking until more of the queued events are processed...");
                                        Monitor.PulseAll(inboundEventQueueLock); // wake up the consumer thread(s)
                                        eventsReady.Set(); // ... and ensure that the consumer thread(s) is running
                                        // Monitor.Wait releases the queue lock while waiting,
                                        // which lets ReceiverThread take it, dequeue a batch and
                                        // pulse back. The loop condition is rechecked after every
                                        // wake.
                                        Monitor.Wait(inboundEventQueueLock);
                                    }

                                    bool softRef = false;
                                    // A null prefix list means every event is held by a strong
                                    // reference.
                                    if(!(null == softRefPrefixes)) {
                                        foreach (string prefix in softRefPrefixes) {
                                            if(events[i].Text.StartsWith(prefix)) {
                                                softRef = true;
                                                break;
                                            }
                                        }
                                    }
                                    if(softRef) {
                                        // A weakly held event can be reclaimed before it is
                                        // dequeued. ReceiverThread then drops it and counts it in
                                        // droppedDataEvents.
                                        inboundEventQueue.Enqueue(new WeakReference(events[i]));
                                    } else {// Just a standard event
                                        inboundEventQueue.Enqueue(events[i]);
                                    }
                                }
                                if(LOGGER.DebugEnabled()) {
                                    LOGGER.Debug("EventServiceChannel$ChannelEventListener.handleEvents() - Consumer: \"" + consumerName + "\", Channel: \"" + channelName + "\" - Added " + (events.Length) + " new events to the inboundEventQueue. New queue size is: " + inboundEventQueue.Count);
                                }
                                // Set is called once per array, after all its entries are queued.
                                // The receiver wakes only when it can already see them.
                                eventsReady.Set();
                            }
                        }
                    } catch (Exception e) {
                        LOGGER.Error("EventServiceChannel$ChannelEventListener.handleEvents() - Caught Throwable: ", e);
                        // The exception is rethrown after logging, so the delivery code that
                        // called this listener still sees the failure.
                        throw;
                    }
                }// End handleEvents()
            }

            
            
            /// <summary>
            /// This is shared by all channels and only advanced with Interlocked.Increment. The
            /// first channel gets instance id 1, so ids are never 0 within a process.
            /// </summary>
            private static long channelInstanceLastId = 0;
            
            /// <summary> 
            /// Clients can restrict the number of events queued on consumers by setting the AP_EVENT_SERVICE_MAX_QUEUED_EVENTS
            /// environment variable to a value greater than zero.
            /// As a special compatibility case, 0 (the default) means any number of events may be queued (via a Java synchronous queue with an 
            /// unbounded Queue implementation). 
            /// </summary>
            private static readonly int MAX_QUEUED_EVENTS = int.Parse(System.Environment.GetEnvironmentVariable("AP_EVENT_SERVICE_MAX_QUEUED_EVENTS") ?? "0");

            
            // Public API from the EventService class:
            
            protected bool _destroyed = true; //It should not be usable until it is initialized (when an event service is created the events are loaded from file before it is used)

            ///<summary> Gets the name of the EventService or EventServiceChannel. For an EventService this is the host:port:provider:channel name
            /// for an EventServiceChannel it is the channel name. </summary>
            public virtual string Name {
                get {
                    return _channelName;
                }
            }

            ///<summary> Gets the channels configuration. </summary>
            public virtual IDictionary<string, object> Config {
                get {
                    // readConfig reads these values only during construction. Later changes made
                    // through this dictionary do not alter the timeout, field name, sequencing or
                    // prefix settings already applied.
                    return _channelConfig.Underlying;
                }
            }

            /// <summary>
            /// Sets the listener that receives responses received after a request/response's timeout has
            /// occurred and after the response has been processed by the Service
            /// </summary>
            /// <remarks>
            /// Note: This listener is called before any listeners registered.
            /// </remarks>
            public virtual IEventListener LateResponseListener {
                set { 
                    if (LOGGER.DebugEnabled()) {
                        LOGGER.Debug("EventServiceChannel.setLateResponseListener() - called.");
                    }
                    // This replaces whatever listener was set, including one added through
                    // LateResponseReceived. Setting null removes it.
                    _lateResponseListener = value; 
                }
            }

            public event HandleEventCallback LateResponseReceived {
                add {
                    // Only one late-response listener can exist. Adding a delegate while any
                    // listener is set, whether by this event or by the property, throws.
                    if(_lateResponseListener != null) throw new InvalidOperationException("Cannot add more than one LateResponseReceived delegate at a time");
                    _lateResponseListener = new HandleEventCallbackImpl(value);
                }
                remove {
                    // The listener is cleared only when a new wrapper around the given delegate
                    // equals the current one. Otherwise removal does nothing.
                    if(new HandleEventCallbackImpl(value).Equals(_lateResponseListener))
                        _lateResponseListener = null; 
                }
            }

            /// <returns> True if this channel has been destroyed and should no longer be used </returns>
            public virtual bool Destroyed {
                get {
                    return _destroyed;
                }
            }

            // Private API for the eventService class, not expected to be used by end-clients

            ///<summary>
            /// Create a new Channel Instance.
            /// </summary>
            ///<param name="service"> The EventService creating this channel.</param>
            ///<param name="channelNames"> The names of the channels this channel selects on.</param>
            ///<param name="channelConfig"> The configuration for this channel.</param>
            ///<param name="disconnectSlow"> Whether this channel should disconnect if it receives too many events, or have events dropped.</param> 
            ///<exception cref="EngineException">Thrown upon failure of the directive to create the channel</exception>
            internal EventServiceChannel(EventService service, string[] channelNamesSet, IDictionary<string, object> channelConfig, bool disconnectSlow) {
                if (LOGGER.DebugEnabled()) {
                    LOGGER.Debug("EventServiceChannel.<init> - creating new instance...");
                }
                
                // Destroy unregisters the consumer through this same service, so the reference is
                // kept for the channel's whole life.
                _eventService = service; //Cyclic dependency, EventServices refer to their EventServiceChannels, which refer back to the EventService
                _channelName = EventService.GetChannelNameKey(channelNamesSet);
                _channelNames = channelNamesSet;
                if(channelConfig != null)
                    _channelConfig = new SafeDictionary<string, object>(channelConfig);
                else
                    _channelConfig = new SafeDictionary<string, object>();

                // Interlocked.Increment keeps ids unique across channels created concurrently,
                // which keeps _consumerName unique.
                _instanceId = Interlocked.Increment(ref channelInstanceLastId);
                _destroyed = false;
                _eventListeners = new EventListenerManager();
                _lateResponseListener = null;
                _configEnforceResponseSequencing = EventServiceChannelConstants.DefaultEnforceResponseSequencing;
                _configDefaultRequestResponseTimeout = EventServiceChannelConstants.DefaultRequestResponseTimeoutMs;
                _eventsReady = new AutoResetEvent(false);
                _configInboundEventQueueSoftReferencePrefixes = (List<string>)EventServiceChannelConstants.DefaultInboundEventQueueSoftReferencePrefixes;
                _configMessageIdFieldName = EventServiceChannelConstants.DefaultMessageIdFieldName;
                // The consumer name is built from the service's ToString() plus the instance id.
                // It is used both to add the consumer on the backend and to remove it.
                _consumerName = service + ".channel" + _instanceId; // unique name for the consumer

                // create the consumer on the backend - handles calling back to eventsReady when events new incoming.
                try {
                    if (LOGGER.DebugEnabled()) {
                        LOGGER.Debug("EventServiceChannel.<init> - adding consumer with name: \"" + _consumerName + "\", and for channels: \"" + _channelName + "\"...");
                    }
                    // The consumer is created before any local wiring. Its listener is attached
                    // only at the end of the constructor, so no events can reach this channel
                    // before its queue and thread exist.
                    _consumer = _eventService.MessagingClient.AddConsumer(_consumerName, _channelNames, disconnectSlow);
                } catch(EngineException e) {
                    if (LOGGER.ErrorEnabled()) {
                        LOGGER.Error("EventServiceChannel.<init> - FAILED to add consumer. Will rethrow exception after ensuring removal of consumer. Detail: " + e.Message);
                    }
                    // The consumer is removed even though adding it failed, so no half-created
                    // consumer is left registered under this name before the exception propagates.
                    _eventService.MessagingClient.RemoveConsumer(_consumerName);
                    LOGGER.Debug("EventServiceChannel.<init> - Rethrowing exception (as EngineException)...");
                    throw;
                }

                // Need to read the channel config before we call the constructor for anythng that
                // uses it, e.g. ResponseHandler
                readConfig();

                // readConfig has already run, so the handler gets the configured default timeout
                // rather than the constant default.
                _responseHandler = new RequestResponseHandler(_configDefaultRequestResponseTimeout);

                _receiverThread = new ReceiverThread(this, _inboundEventQueue, _inboundEventQueueLock, _eventsReady);

                // now all the objects are created, wire them up together
                _channelEventListener = new ChannelEventListener(_inboundEventQueue, _inboundEventQueueLock, _eventsReady, _configInboundEventQueueSoftReferencePrefixes, _channelName, _consumerName);
                // Attaching the listener before starting the thread is harmless. Anything enqueued
                // in between leaves eventsReady set, and the thread's first WaitAny returns at
                // once.
                _consumer.AddEventListener(_channelEventListener);

                _receiverThread.Start(); //Calls run() in a separate Thread

                // MAX_QUEUED_EVENTS is parsed once per process from the environment. Zero or any
                // negative value disables the limit, because every check tests for a value greater
                // than 0. A non-numeric value makes int.Parse throw inside the static initializer.
                if(MAX_QUEUED_EVENTS > 0)
                    LOGGER.Debug("EventServiceChannel.<init> - new channel has maximum queued events set to: " + MAX_QUEUED_EVENTS);

                LOGGER.Debug("EventServiceChannel.<init> - new instance created.");
            }

            /// <summary>
            /// <p>
            /// Read and apply the configuration for this channel.
            /// <p>
            /// </summary>
            protected virtual void readConfig()
            {
                object o = null;
                StringBuilder s;
                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("EventServiceChannel.readConfig() - entered. Configuration contains " + _channelConfig.Count + " entries.");
                    if (_channelConfig.Count > 0)
                    {
                        s = new StringBuilder();
                        s.Append("[");
                        foreach (string key in _channelConfig.Keys)
                        {
                            if (s.Length > 1)
                                s.Append(", ");
                            s.Append("\"").Append(key).Append("\"");
                        }
                        s.Append("]");
                        LOGGER.Debug("EventServiceChannel.readConfig() - Configuration keys: " + s.ToString());
                    }
                }

                // read "enforceResponseSequencing" setting
                o = _channelConfig[EventServiceChannelConstants.ConfigEnforceResponseSequencing];
                // Each setting is applied only if the stored object has exactly the expected type.
                // Otherwise the constructor's default stays.
                if (o != null && o is bool)
                {
                    _configEnforceResponseSequencing = (bool)o;
                }
                if (LOGGER.InfoEnabled())
                {
                    LOGGER.Info("EventServiceChannel.readConfig() - configEnforceResponseSequencing: " + _configEnforceResponseSequencing);
                }

                // read "defaultRequestResponseTimeout" setting
                o = _channelConfig[EventServiceChannelConstants.ConfigRequestResponseTimeout];
                long timeout;
                // Only a boxed long counts. A boxed int is ignored, and a value of 0 or less keeps
                // the default timeout.
                if (o != null && o is long)
                {
                    timeout = (long)o;
                    if (0 < timeout)
                    {
                        _configDefaultRequestResponseTimeout = timeout;
                    }
                }
                if (LOGGER.InfoEnabled())
                {
                    LOGGER.Info("EventServiceChannel.readConfig() - configDefaultRequestResponseTimeout: " + _configDefaultRequestResponseTimeout);
                }

                // read "messageIdFieldName" setting
                o = _channelConfig[EventServiceChannelConstants.ConfigMessageIdFieldName];
                string fieldName;
                // An empty string keeps the default field name.
                if (o != null && o is string)
                {
                    fieldName = (string)o;
                    if (0 < fieldName.Length)
                    {
                        _configMessageIdFieldName = fieldName;
                    }
                }
                if (LOGGER.InfoEnabled())
                {
                    LOGGER.Info("EventServiceChannel.readConfig() - configMessageIdFieldName: " + _configMessageIdFieldName);
                }

                // read "inboundEventQueueSoftRefPrefixes" setting
                o = _channelConfig[EventServiceChannelConstants.ConfigInboundEventQueueSoftReferencePrefixes];
                // The list stored in the configuration is used and edited directly, not copied.
                if (o != null && o is List<string>)
                {
                    _configInboundEventQueueSoftReferencePrefixes = (List<string>)o;
                    // The loop runs over an array copy because items are removed from the list
                    // while it is being walked. Strings that are empty or all whitespace are
                    // removed.
                    foreach(var prefix in _configInboundEventQueueSoftReferencePrefixes.ToArray()){
                        if(0 == prefix.Trim().Length){
                            LOGGER.Warn("EventServiceChannel.readConfig() - configInboundEventQueueSoftReferencePrefixes. Found an invalid String item. Removing this item.");
                            _configInboundEventQueueSoftReferencePrefixes.Remove(prefix);
                        }
                    }

                    if(0 == _configInboundEventQueueSoftReferencePrefixes.Count) {
                        LOGGER.Warn("EventServiceChannel.readConfig() - configInboundEventQueueSoftReferencePrefixes. Empty set. Removing this configuration property.");
                        // Null means ChannelEventListener never wraps events in weak references.
                        // The key is also removed from the configuration so Config no longer
                        // reports an empty list.
                        _configInboundEventQueueSoftReferencePrefixes = null;
                        _channelConfig.Remove(EventServiceChannelConstants.ConfigInboundEventQueueSoftReferencePrefixes);
                    }
                }
                if (LOGGER.InfoEnabled())
                {
                    LOGGER.Info("EventServiceChannel.readConfig() - configInboundEventQueueSoftReferencePrefixes: " + CollectionHelper.ToAlmevexString(_configInboundEventQueueSoftReferencePrefixes));
                }

                // read RequestResponse timeout overwrite from system properties
                long overrideRequestResponseTimeout;
                // The environment override is applied last, so it wins over both the default and
                // the channel configuration. A value that fails Int64.TryParse is ignored.
                if (null != System.Environment.GetEnvironmentVariable(EventServiceChannelConstants.PropertyOverrideRequestResponseTimeout))
                {
                    // try and register the timeout
                    if (Int64.TryParse(System.Environment.GetEnvironmentVariable(EventServiceChannelConstants.PropertyOverrideRequestResponseTimeout), out overrideRequestResponseTimeout))
                    {
                        LOGGER.Warn("EventServiceChannel.readConfig() - PropertyOverrideRequestResponseTimeout defined.  configDefaultRequestResponseTimeout is now set to  : {0}(ms)", overrideRequestResponseTimeout);
                        _configDefaultRequestResponseTimeout = overrideRequestResponseTimeout;
                    }
                }
            }

            #region Public API from the test utilities
            ///<summary> 
            /// Clear all events that have been received, but not yet processed by the event service.
            /// [For Tests only]
            ///</summary>
            public virtual void ClearProcessingQueue() {
                lock (_inboundEventQueueLock){
                    if (LOGGER.InfoEnabled()){
                        LOGGER.Info("EventServiceChannel.clearProcessingQueue() - flushing " + _inboundEventQueue.Count + " events");
                    }
                    // Discarded entries are never dispatched, including requests' responses still
                    // waiting in the queue. Clearing frees the whole limit, so blocked delivery
                    // threads are pulsed to recheck it.
                    _inboundEventQueue.Clear();
                    
                    // in case a thread is blocked on the queue limit
                    if(MAX_QUEUED_EVENTS > 0)
                        Monitor.PulseAll(_inboundEventQueueLock);
                }
            }

            #endregion

            #region Event to Response map (request/response support)

            /// <summary>
            /// <p>
            /// This implementation simply calls the corresponding requestResponse()
            /// method using {@link #getDefaultRequestResponseTimeout() getDefaultRequestResponseTimeout()} 
            /// to determine how long to wait for a response.
            /// </p> 
            /// </summary>
            /// <seealso cref="IEventServiceChannel.RequestResponse(Almevex.Event.Event, Almevex.Event.Parser.EventType)">
            /// requestResponse(Event, EventType)</seealso>
            /// <seealso cref="GetDefaultRequestResponseTimeout()">getDefaultRequestResponseTimeout()</seealso>
            public virtual IResponseWrapper RequestResponse(Event requestEvent, EventType responseEventType) {
                if (LOGGER.DebugEnabled()) {
                    LOGGER.Debug("EventServiceChannel.requestResponse(Event, EventType) - called.");
                }
                // The timeout used here is the one decided by readConfig, including any
                // environment override.
                return RequestResponse(requestEvent, responseEventType, _configDefaultRequestResponseTimeout);
            }

            /// <summary>
            /// <p>
            /// This implementation calls the doRequestResponse_send() to send the request
            /// and then calls competeRequestResponse_complete() to wait for a response  
            /// for up to the number of milliseconds specified by the timeout argument.
            /// </p> 
            /// </summary>
            /// <seealso cref="IEventServiceChannel.RequestResponse(Almevex.Event.Event, Almevex.Event.Parser.EventType, long)">
            /// requestResponse(Event, EventType, timeout)
            /// </seealso>
            /// <seealso cref="doRequestResponse_send(Event, EventType, long)"> doRequestResponse_send(Event, EventType, timeout)</seealso>
            /// <seealso cref="doRequestResponse_get(long, long)"> doRequestResponse_get(long, timeout)</seealso>
            public virtual IResponseWrapper RequestResponse(Event requestEvent, EventType responseEventType, long timeout) {
                // send the request
                long messageId = doRequestResponse_send(requestEvent, responseEventType);
                // get the response
                IResponseWrapper response = null;
                // A messageId of 0 means the channel was destroyed and nothing was sent, so null
                // is returned without waiting.
                if(!(0 == messageId)) {
                    response = doRequestResponse_get(messageId, timeout);
                }
                return response;
            }

            /// <summary>
            /// <p>
            /// This method takes a callback listener object (which will be called asynchronously when the response event arrives),
            /// the request event required to trigger a particular response, and event type for which to watch. As soon as the
            /// request has been sent an independent thread is created to handle the synchronous part of the request/response.
            /// The method then returns allowing the caller to continue. If an object is registered as the function of any
            /// exceptions encountered when the thread is sleeping waiting for the response to arrive (ie. timeout or interrupt )
            /// then the exception will be forwarded to the IResponseListener.HandleException( Exception e ) method,
            /// otherwise the b/e will send the response event to HandleResponse( RequestEvent req, ComponentEvent response ).
            /// </p>
            /// <para>
            /// Note: Unlike its synchronous counter-part such as the requestResponse() call. This method does not
            /// return a ComponentEvent object, instead the response must be obtained via the callback interface.
            /// </para>
            /// <p>
            /// This implementation simply calls the corresponding asyncRequestResponse()
            /// method using {@link #getDefaultRequestResponseTimeout() getDefaultRequestResponseTimeout()} 
            /// to determine how long to wait for a response.
            /// </p>
            /// </summary>
            /// <seealso cref="doRequestResponse_send(Event, EventType)"/>
            /// <seealso cref="GetDefaultRequestResponseTimeout()" />
            /// <seealso cref="AsyncRequestResponse(IResponseListener, Event, EventType, long)" />
            /// <seealso cref="IEventServiceChannel.AsyncRequestResponse"/>
            public virtual void AsyncRequestResponse(IResponseListener responseListener, Event requestEvent, EventType responseEventType) {
                if (LOGGER.DebugEnabled()) {
                    LOGGER.Debug("EventServiceChannel.asyncRequestResponse(IResponseListener, Event, EventType) - called.");
                }
                AsyncRequestResponse(responseListener, requestEvent, responseEventType, _configDefaultRequestResponseTimeout);
            }

            /// <summary>
            /// <p>
            /// This method takes a callback listener object (which will be called asynchronously when the response event arrives),
            /// the request event required to trigger a particular response, and event type for which to watch. As soon as the
            /// request has been sent an independent thread is created to handle the synchronous part of the request/response.
            /// The method then returns allowing the caller to continue. If an object is registered as the function of any
            /// exceptions encountered when the thread is sleeping waiting for the response to arrive (ie. timeout or interrupt )
            /// then the exception will be forwarded to the IResponseListener.HandleException( Exception e ) method,
            /// otherwise the b/e will send the response event to Object HandleResponse( RequestEvent req, ComponentEvent response ).
            /// </p>
            /// <para>
            /// Note: Unlike its synchronous counter-part such as the requestResponse() call. This method does not
            /// return a ComponentEvent object, instead the response must be obtained via the callback interface.
            /// </para>
            /// <p>
            /// This implementation calls the doRequestResponse_send() to send the request and then creates 
            /// a new independent thread of execution to call the competeRequestResponse_compete() which will wait
            /// for up to the number of milliseconds specified by the timeout argument to receive a response. Once the
            /// request has been sent this method will return to allow the client to continue their own processing.
            /// </p>
            /// </summary>
            /// <seealso cref="doRequestResponse_send(Event, EventType, long)"/>
            /// <seealso cref="doRequestResponse_get(long, long)" />
            /// <seealso cref="IEventServiceChannel.AsyncRequestResponse(IResponseListener, Event, EventType, long)"/>
            public virtual void AsyncRequestResponse(IResponseListener responseListener, Event requestEvent, EventType responseEventType, long timeout) {
                LOGGER.Debug("EventServiceChannel.asyncRequestResponse(IResponseListener, Event, EventType, timeout) - called.");
                // send the request - Note: per the javadoc, ANY exceptions thrown by doRequestResponse_send() should be thrown back to the caller 
                long messageId = doRequestResponse_send(requestEvent, responseEventType);
                // The request is sent on the caller's thread, so exceptions from sending reach the
                // caller. Only the wait for the response moves to the new thread, whose name
                // carries a per-channel counter.
                AlmevexThread requestResponseThread = new AsyncRequestResponseThread(this, _consumerName + ".AsyncRequestResponseThread_" + Interlocked.Increment(ref asyncRRThreadId), messageId, responseListener, requestEvent, timeout);
                requestResponseThread.Start();
                // Registering the thread lets Destroy pass every async wait to the caller's
                // ThreadJoinManager.
                activeAsyncThreads.RegisterThread(requestResponseThread);
            }
            private long asyncRRThreadId = 0;
            private readonly ThreadJoinManager activeAsyncThreads = new ThreadJoinManager(int.MaxValue);
            
            /// <summary> 
            /// <p> 
            /// This method handles the sending part of the request/response mechanism, it is separated to make
            /// it easier for sub-classes to override it. It sends the request to the host and then registers
            /// a new request with the RequestResponseHandler which monitors and waits for the response.
            /// Once the response has arrived the calling thread can retrieve the response by calling the
            /// doRequestResponse_get() method implemented in this class.
            /// </p>
            /// </summary>
            /// <seealso cref="doRequestResponse_get(long, long)" />
            /// <param name="requestEvent"> The event to send. Must not be null </param>
            /// <param name="responseEventType"> The type of event we are expecting as a response. Must not be null </param>
            /// <returns> The unique code that identifies the response </returns>
            /// <exception cref="EventServiceException"> if the messageId field is not present
            /// on the "request" event, or if the eventService is shutdown.
            /// @since 1.2.2 </exception>
            /// <exception cref="EngineException"> If the request could not be sent </exception>
            protected virtual long doRequestResponse_send(Event requestEvent, EventType responseEventType) {
                if (LOGGER.DebugEnabled()) {
                    LOGGER.Debug("EventServiceChannel.doRequestResponse_send(Event, EventType, timeout) - called.");
                }
                
                // 0 is the sentinel for "not sent". Both RequestResponse and
                // AsyncRequestResponseThread check for it.
                if(_destroyed) {
                    LOGGER.Warn("EventServiceChannel.doRequestResponse_send(Event, EventType, timeout) - the service is shutdown - returning null");
                    return 0;
                }
                
                long? messageId = null;
                // The response type is registered before sending, and recorded in
                // _responseEventTypes, so processEvent routes a fast reply to the response handler
                // and not just to listeners.
                RegisterEventType(responseEventType); // ensure we can create events of this type
                _responseEventTypes[responseEventType.Name] = responseEventType;

                // Holding the send lock across reading the field, registering, stamping and
                // sending means requests leave in the same order their ids are registered.
                lock (_requestResponseSendLock) {
                    requestEvent.SetEventParser(_eventService.GetEventParser());
                    
                    // the messageId in the response must match a known request (which is sent as a messageId field in the request)
                    try {
                        // The field must exist in the event's type. Its current value, which may
                        // be null, is handed to RegisterRequest, and the id it returns is written
                        // back into the event.
                        messageId = (long?)requestEvent.GetField(_configMessageIdFieldName);
                    } catch (ParserRuntimeException e) {
                        LOGGER.Warn("EventServiceChannel.doRequestResponse_send(Event, EventType, timeout) - the Request event does not contain a messageId field (get). Detail: " + e.Message);
                        throw new EventServiceException(e.Message, e);
                    }
                    // get a unique correlation id to match the request with the response.
                    messageId = _responseHandler.RegisterRequest(messageId);
                    try {
                        //Write the code value
                        requestEvent.SetField(_configMessageIdFieldName, messageId);
                    } catch (ParserRuntimeException e) {
                        // The request was registered but will never be sent, so it is cancelled so
                        // that no waiter is left for an id nobody answers.
                        _responseHandler.CancelRequest(messageId.Value);
                        LOGGER.Warn("EventServiceChannel.doRequestResponse_send(Event, EventType, timeout) - the Request event does not contain a messageId field (set). Detail: " + e.Message);
                        throw new EventServiceException(e.Message, e);
                    }
                    
                    if (LOGGER.DebugEnabled()) {
                        LOGGER.Debug("EventServiceChannel.doRequestResponse_send(Event, EventType, timeout) - Making request with code " + messageId + ", for request type " + requestEvent.Name);
                    }
                    
                    // send the request...
                    try {
                        if (LOGGER.DebugEnabled()) {
                            LOGGER.Debug("EventServiceChannel.doRequestResponse_send(Event, EventType, timeout) - sending event: " + requestEvent);
                        }
                        _eventService.SendEvent(requestEvent);
                    } catch (EngineException) {
                        // The same applies when sending fails. The registration is undone before
                        // the EngineException is rethrown.
                        _responseHandler.CancelRequest(messageId.Value);
                        throw;
                    }
                } //End synchronized (requestResponseSendLock)

                return messageId.Value;
            }

            #endregion //Request/Response stuff

            /// <summary> 
            /// <p> 
            /// This method handles the "get" part of the request/response mechanism, it is separated to make
            /// it easier for sub-classes to override it. It waits for a response to arrive for a given request
            /// (which is identified by the requestId argument). If the response does not arrive within the 
            /// specified timeout time this call will return null.
            /// </p>
            /// </summary>
            /// <seealso cref="doRequestResponse_send(Event, EventType, long)"/>
            /// <param name="messageId">The unique correlation identifier that identifies the request and corresponding response. As returned by 
            /// the previous doRequestResponse_send() call.</param>
            /// <param name="timeout">How long the caller is prepared to wait for a response in milliseconds</param>
            /// <returns> The response if it arrives within the given timeout time span. </returns>
            /// <expection cref="EngineException"> If the connection closes before the request is complete</expection>
            protected virtual IResponseWrapper doRequestResponse_get(long messageId, long timeout) {
                // This blocks the calling thread for up to timeout milliseconds. The response's
                // Event name is only read for logging when a response actually came back.
                IResponseWrapper response = _responseHandler.GetResponse(messageId, timeout);
                if(LOGGER.DebugEnabled()) {
                    LOGGER.Debug("EventServiceChannel.doRequestResponse_get(Long messageId, long timeout) - Received response for code " + messageId + ", for response type " + (response != null ? response.Event.Name : "[response=NULL]"));
                }
                return response;
            }
            ///<summary>
            /// The common guts of processing all conntected component events.
            ///</summary>
            ///<param name="evt">The received event to process.</param>
            protected virtual void processEvent(Event evt) {
                // A null event is ignored.
                if (null == evt) {
                } else { //we only care about named events, pubSub, Request Response or otherwise
                    evt.SetEventParser(_eventService.GetEventParser());
                    string etype = evt.Name;
                    string report = evt.Text;
                    // Events whose name the parser has no type for are ignored. Types become known
                    // through RegisterEventType.
                    EventType eventType = _eventService.GetEventParser().GetEventType(etype);
                    if (null == eventType) {
                        //we don't care
                        if (LOGGER.DebugEnabled()) {
                            LOGGER.Debug("EventServiceChannel.processEvent() - Received event of unknown type: " + report);
                        }
                    } else { //process the event
                        if (LOGGER.DebugEnabled()) {
                            LOGGER.Debug("EventServiceChannel.processEvent() - processing event: " + report);
                        }

                        bool isResponseEvent = _responseEventTypes.ContainsKey(etype);
                        IEventListener[] eventListeners = _eventListeners.GetListeners(etype);

                        //if it is not a response event but there are no event listeners, drop event
                        if (!isResponseEvent && null == eventListeners) {
                            // An event that is neither an awaited response type nor watched by any
                            // listener is dropped here.
                            return;
                        }

                        //assume that events now are correctly returned with Integer objects rather than int.
                        if (isResponseEvent) {
                            try {
                                // PutResponse returning false means no request was waiting for
                                // this id, for example because it had already timed out. That
                                // event goes to the late-response listener, but not once the
                                // channel is destroyed. Listeners registered for the type still
                                // receive it afterwards.
                                if (!_responseHandler.PutResponse((long)evt.GetField(_configMessageIdFieldName), evt, _configEnforceResponseSequencing)
                                        && _lateResponseListener != null && !Destroyed) {
                                    _lateResponseListener.HandleEvent(evt);
                                }
                            } catch (ParserRuntimeException) {
                                LOGGER.Warn("EventServiceChannel.processEvent() - Registered acknowledgement event: " + etype + " does not have parameter: " + _configMessageIdFieldName);
                            } catch (Exception e) {
                                LOGGER.Error("EventServiceChannel.processEvent() - unexpected error handling late response: ", e);
                            }
                        }

                        //dispatch events to listeners
                        if (eventListeners != null) {
                            // Each listener call is isolated, so one failing listener neither
                            // stops the others nor ends ReceiverThread.
                            for (int j = 0; j < eventListeners.Length; j++) {
                                try {
                                    eventListeners[j].HandleEvent(evt);
                                } catch (Exception e) {
                                    LOGGER.Error("EventServiceChannel.processEvent() - unexpected error in event handler: " + (string.IsNullOrEmpty(e.Message) ? e.GetType().FullName : e.Message.Trim()), e);
                                }
                            }
                        }
                    }
                }
            }

            #region Event and Listener management

            // central handling of event listener, which also handles corresponding messages to the Almevex backend
            protected EventListenerManager _eventListeners;
            
            public void AddEventListener(HandleEventCallback callback) {
                AddEventListener(new HandleEventCallbackImpl(callback));
            }

            public void AddEventListener(HandleEventCallback callback, EventType eventType) {
                AddEventListener(new HandleEventCallbackImpl(callback), eventType);
            }

            public void RemoveEventListener(HandleEventCallback callback) {
                RemoveEventListener(new HandleEventCallbackImpl(callback));
            }

            public void RemoveEventListener(HandleEventCallback callback, EventType eventType) {
                RemoveEventListener(new HandleEventCallbackImpl(callback), eventType);
            }


            /// <summary>
            /// Add an event listener for all events that are delivered on this channel.
            /// This method does not cause the listener to become subscribed to events on the channel - it only registers
            /// a client interest for when delivered.
            /// @see #addEventListener(IEventListener, EventType)
            /// </summary>
            /// <param name="eventListener"> The listener to add.
            /// </param>
            ///<seealso cref="RemoveEventListener(IEventListener)"/>
            public virtual void AddEventListener(IEventListener eventListener) {
                if (LOGGER.DebugEnabled()) {
                    LOGGER.Debug("EventServiceChannel.AddEventListener() - called.");
                }
                _eventListeners.AddEventListener(eventListener);
            }

            /// <summary>
            /// Add an event listener specifically for triggered by a specific event type.
            /// @see #addEventListener(IEventListener)
            /// </summary>
            /// <param name="eventListener"> The listener to add.
            /// </param>
            ///<seealso cref="RemoveEventListener(IEventListener, EventType)"/>
            public virtual void AddEventListener(IEventListener eventListener, EventType eventType) {
                if (LOGGER.DebugEnabled()) {
                    LOGGER.Debug("EventServiceChannel.AddEventListener() - called.");
                }
                // The type must also be registered with the service's parser, or processEvent
                // would not recognise events of this name and would drop them.
                RegisterEventType(eventType);
                _eventListeners.AddEventListener(eventType.Name, eventListener);
            }

            /// <summary>
            /// Remove an event listener that was added for all responses that are delivered on this channel.
            /// </summary>
            /// <remarks>
            /// This method does not unsubscribe the listener from receiving any events on this channel, this must be achieved
            /// by calling the EventType.send() method from the EventType object used in the call to addEventListener    
            /// </remarks>
            /// <param name="eventListener"> The listener to remove.
            /// </param>
            ///<seealso cref="AddEventListener(IEventListener)"/>
            public virtual void RemoveEventListener(IEventListener eventListener) {
                if (LOGGER.DebugEnabled()) {
                    LOGGER.Debug("EventServiceChannel.removeEventListener() - called.");
                }
                _eventListeners.RemoveEventListener(eventListener);
            }

            /// <summary>
            /// Remove an event listener specifically for triggered by a specific event type. 
            /// Removing an event listener will not unsubscribe from the given event type. The EventType.send() method
            /// should be used to inform the backend of things the componet is no longer interested in.
            /// </summary>
            /// <param name="eventListener"> The listener to remove.
            /// </param>
            ///<seealso cref="AddEventListener(IEventListener, EventType)"/>
            public virtual void RemoveEventListener(IEventListener eventListener, EventType eventType) {
                if (LOGGER.DebugEnabled()) {
                    LOGGER.Debug("EventServiceChannel.removeEventListener() - called.");
                }
                _eventListeners.RemoveEventListener(eventType.Name, eventListener);
            }

            #endregion // Event and listener methods

            #region Event type registration methods

            // map of all the events which are registered with this event service and not explicitly destroyed
            protected readonly SafeDictionary<string, EventType> _eventTypes = new SafeDictionary<string, EventType>();
            // map of just the "response" events (which are a subset of the events in the events map)
            protected readonly SafeDictionary<string, EventType> _responseEventTypes = new SafeDictionary<string, EventType>();

            /// <summary>
            /// The method is used to create and register all the events the client information can subscribe to and send to the event service.
            /// This should be called before open() if the client sends event types to the consumer (directives only are sent the consumer open request)
            /// </summary>
            ///<param name="eventType">The event to register. May be called multiple times for more than one event.</param>.
            ///<seealso cref="UnregisterEventType(EventType)"/>
            /// <seealso cref="EventType"/>
            ///<exception cref="EngineException"> If the connection is closed before the event registration completes, or an error
            /// message is returned from the backend. The underlying exception will contain more detail. </exception>
            public virtual void RegisterEventType(EventType eventType) {
                if (LOGGER.DebugEnabled()) {
                    LOGGER.Debug("EventServiceChannel.registerEventType() [\"" + _consumerName + "\": \"" + _channelName + "\"] - called for type: \"" + eventType.Name + "\".");
                }
                //Register the type with the Event. It will be packaged when the event is sent.
                _eventService.GetEventParser().RegisterEventType(eventType);
                // A later registration with the same name replaces the earlier EventType.
                _eventTypes[eventType.Name] = eventType;
            }

            /// <summary>
            /// This method unregisters an Event type so that the event service will no longer accept request/responses of this type. 
            /// This method will throw an EngineException if the eventservice is closed or closing.
            /// </summary>
            /// <param name="eventType"> The EventType describing the event details.</param>
            /// <seealso cref="RegisterEventType(EventType)"/>
            public virtual void UnregisterEventType(EventType eventType) {//throws EngineException
                if (LOGGER.DebugEnabled()) {
                    LOGGER.Debug("EventServiceChannel.unregisterEventType() - called.");
                }
                // Once the parser deregisters the type, later events of this name are ignored by
                // processEvent.
                _eventService.GetEventParser().DeregisterEventType(eventType);
                _eventTypes.Remove(eventType.Name);
            }

            #endregion //Event type registration methods

            #region Destroy
            protected readonly object _requestResponseSendLock = new object();
            protected long _configDefaultRequestResponseTimeout;
            protected RequestResponseHandler _responseHandler;
            internal virtual void Destroy(ThreadJoinManager threadJoinManager) {
                //Will throw EngineException if the connection is down, when we already thought it was destroyed, or is trying to shutdown if connection is closing.
                string errorMessage;
                // Locking on the instance makes Destroy run once. A second call, even one racing
                // the first, finds _destroyed set and throws EngineException.
                lock (this) {
                    if (_destroyed) {
                        errorMessage = "This EventServiceChannel has already been destroyed and cannot be used.";
                        LOGGER.Warn("EventServiceChannel.Destroy() - " + errorMessage);
                        throw new EngineException(errorMessage);
                    }
                    if (LOGGER.InfoEnabled())
                    {
                        LOGGER.Info("Removing EventService channel: " + ToString());
                    }
                    // This is set first, so requests sent from other threads during teardown
                    // return 0 instead of registering with a handler that is about to be
                    // destroyed.
                    _destroyed = true; // no need to lock or worry - we synchronize the whole method.
                    
                    // Detaching the listener first stops the delivery thread from enqueuing more
                    // events for this channel.
                    _consumer.RemoveAllEventListeners();
                    _channelEventListener = null;
                    
                    // This signals the cancellation handle, which wakes ReceiverThread from
                    // WaitAny and also stops dispatch between events.
                    _receiverThread.Cancel(); // Send the singnal to end the event dispatcher thread.
                    
                    _eventService.MessagingClient.RemoveConsumer(_consumerName);
                    _consumer = null;
                    
                    // Clearing the queue also pulses any delivery thread blocked on the queue
                    // limit, so it is not left waiting on a channel that no longer drains.
                    ClearProcessingQueue(); // ensure the consumer thread wakes up, in case waiting on empty queue
                    
                    // now that the server is no longer going to send us any events, we can clean up without race conditions
                    _eventListeners.Clear();
                    _lateResponseListener = null;
                    // This runs after the consumer is removed, so no response can arrive while the
                    // handler is torn down.
                    _responseHandler.Destroy();
                    _eventTypes.Clear();
                    _responseEventTypes.Clear();
                    LOGGER.Debug("EventServiceChannel.Destroy() - done.");
                } // done with the synchronisation - now the rest is unsynchronised clean up that can't deadlock		

                // in case the event listeners ignore the cancellation, give them a short
                // grace period to finish before we exit.
                // We won't wait if we are on that thread as it would just be a timeout
                // However we still register the thread, so that if the user adds us on another event listener, we will wait.
                if(!_receiverThread.IsSameThread(Thread.CurrentThread)) {
                    // Join is skipped when Destroy is called from a listener running on the
                    // receiver thread, because a thread joining itself would only wait out the
                    // full 1000ms.
                    _receiverThread.Join(1000); // wait 1000ms until it completes
                    if (_receiverThread.IsAlive){// Catch the timeout.
                        LOGGER.Info("EventService timed out waiting for event listeners to complete after 1000ms for removed channel: " + ToString());
                    }
                }
                
                // The receiver and async threads are always handed to the caller's manager, even
                // after the join above, so one that is still running can be waited on later.
                threadJoinManager.RegisterThread(_receiverThread);
                threadJoinManager.RegisterThreadsFromManager(activeAsyncThreads);
            } //End destroy()

            public override string ToString() {
                return _consumerName + "<" + _channelName + ">";
            }
            #endregion //Destroy()

            /// <summary>
            /// Sets the listener that receives responses received after a request/response's timeout has
            /// occurred and after the response has been processed by the Service
            /// </summary>
            /// <remarks>
            /// Note: This listener is called before any listeners registered.
            /// </remarks>
            protected IEventListener _lateResponseListener;

            protected bool _configEnforceResponseSequencing;

            protected AutoResetEvent _eventsReady;
            protected readonly ReceiverThread _receiverThread;
            protected readonly object _inboundEventQueueLock = new object();
            protected readonly Queue<Object> _inboundEventQueue = new Queue<Object>();
            protected string _configMessageIdFieldName;
            // references to the Engine classes that are wrapped by this channel:
            protected EventService _eventService;
            protected IConsumerOperations _consumer;
            protected readonly string _consumerName;
            protected readonly long _instanceId;
            protected ChannelEventListener _channelEventListener;
            protected List<string> _configInboundEventQueueSoftReferencePrefixes;

            protected readonly string _channelName;
            protected readonly string[] _channelNames;
            protected readonly SafeDictionary<string, Object> _channelConfig;
            
            
        }
        
}
