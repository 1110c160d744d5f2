namespace Almevex.Engine { 
    /// <summary>
    /// This class provides information about all components within an engine.
    /// </summary>
    /// @since 2.2
    public class EngineInfo
    {
        /// <summary>
        /// Each count property casts the matching array's Length to uint. Length is never negative,
        /// so the value is unchanged; for example, 3 monitors give NumMonitors 3.
        /// </summary>
        private NamedMonitorInfo[]          mMonitors;
        private NamedJavaApplicationInfo[]  mJavaApplications;
        private NamedEventTypeInfo[]        mEventTypes;
        private NamedTimerInfo[]            mTimers;
        private NamedContextInfo[]          mContexts;
        private NamedAggregateInfo[]        mAggregates;
        private NamedReceiverInfo[]         mReceivers;
        private NamedPluginReceiverInfo[]    mPluginReceivers;

        /// <summary>
        /// No argument is checked here. A null array is accepted and only fails later, with a
        /// NullReferenceException, when its count property is read. Empty arrays give counts of
        /// zero.
        /// </summary>
        internal EngineInfo(
            NamedMonitorInfo[]          mons,
            NamedJavaApplicationInfo[]  javas,
            NamedEventTypeInfo[]        eventTypes,
            NamedTimerInfo[]            timers,
            NamedContextInfo[]          contexts,
            NamedAggregateInfo[]        aggregates,
            NamedReceiverInfo[]         receivers, 
            NamedPluginReceiverInfo[]    pluginReceivers)
        {
            // The arrays are kept as given, not copied, and the properties below hand out these
            // same references. Changes made through any of them show up everywhere, and the counts
            // always equal the current array lengths.
            mMonitors          = mons;
            mJavaApplications  = javas;
            mEventTypes        = eventTypes;
            mTimers            = timers;
            mContexts          = contexts;
            mAggregates        = aggregates;
            mReceivers         = receivers;
            mPluginReceivers    = pluginReceivers;
        }

        /// Returns the number of monitors within the engine.
        /// <returns>the number of monitors <returns \>
       public uint NumMonitors { get{ return (uint)mMonitors.Length;} }

        /// Returns the number of Java applications within the engine.
        /// <returns>the number of Java applications <returns \>
        public uint NumJavaApplications { get { return (uint)mJavaApplications.Length; } }

        /// Returns the number of event types within the engine.
        /// <returns>the number of event types <returns \>
        public uint NumEventTypes { get { return (uint)mEventTypes.Length; } }

        /// Returns the number of timers within the engine.
        /// <returns>the number of timers <returns \>
        public uint NumTimers { get { return (uint)mTimers.Length; } }

        /// Returns the number of aggregates within the engine.
        /// <returns>the number of aggregates <returns \>
        public uint NumAggregates { get { return (uint)mAggregates.Length; } }

        /// Returns the number of contexts within the engine.
        /// <returns>the number of contexts <returns \>
        public uint NumContexts { get { return (uint)mContexts.Length; } }

        /// Returns the number of receivers within the engine.
        /// <returns>the number of receivers <returns \>
        public uint NumReceivers { get { return (uint)mReceivers.Length; } }

        /// Returns the number of Adapter Runtime InjectableComponents within the engine.
        /// <returns>the number of Adapter Runtime InjectableComponents <returns \>
        public uint NumPluginReceivers { get { return (uint)mPluginReceivers.Length; } }

        /// <returns>a list of named information for all the monitor instances within the engine.</returns>
        public NamedMonitorInfo[] Monitors { get { return mMonitors; } }

        /// <returns>a list of named information for all the Java applications within the engine.</returns>
        public NamedJavaApplicationInfo[] JavaApplications { get { return mJavaApplications; } }

        /// <returns>a list of named information for all the event types within the engine.</returns>
        public NamedEventTypeInfo[] EventTypes { get { return mEventTypes; } }

        /// <returns>a list of named information for all the timers within the engine.</returns>
        public NamedTimerInfo[] Timers { get { return mTimers; } }

        /// <returns>a list of named information for all the aggregates within the engine.</returns>
        public NamedAggregateInfo[] Aggregates { get { return mAggregates; } }

        /// <returns>a list of named information for all the contexts within the engine.</returns>
        public NamedContextInfo[] Contexts { get { return mContexts; } }

        /// <returns>a list of named information for all the receiver within the engine.</returns>
        public NamedReceiverInfo[] Receivers { get { return mReceivers; } }

        /// <returns>a list of named information for all the Adapter Runtime InjectableComponents within the engine.</returns>
        public NamedPluginReceiverInfo[] PluginReceivers { get { return mPluginReceivers; } }

    }

} // end of namespace
