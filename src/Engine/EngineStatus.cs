using System;

namespace Almevex.Engine
{
    using Almevex.Util;

    /// <summary>
    /// This class provides information about engine resources.
    /// </summary>
    /// @since 2.2.9
    public class EngineStatus
    {
        private static readonly Logger LOGGER = Logger.GetLogger(typeof(EngineStatus));
        /// <summary>
        /// AllValues hands out this same instance, so any change a caller makes to it is seen by
        /// every typed getter below.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, string> mPropertyMap;
        private readonly string displayString;

        private EngineStatus()
        {
        }
        
        /// <summary>
        /// Both arguments are kept by reference. ToString returns displayString as given, so it is
        /// not rebuilt from the map and can differ from it if the map is changed later.
        /// </summary>
        internal EngineStatus(System.Collections.Generic.Dictionary<string, string> propertyMap, string displayString)
        {
            mPropertyMap = propertyMap;
            this.displayString = displayString;
        }

        /// <summary>
        /// Returns all the engine status keys and values in a dictionary. This will include all the specific properties described below 
        /// together with any additional ones that the engine returns. 
        /// Those additional properties should be considered unstable, and extremely unlikely to be present in future releases, unless and until they are explicitly documented here. 
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> AllValues
        {
            get
            {
                return mPropertyMap;
            }

        }

        /// <summary>
        /// Returns the engine uptime in milliseconds.
        /// </summary>
        public ulong Uptime
        {
            get
            {
                // The typed counters share these rules: a key absent from the map throws
                // KeyNotFoundException, non-numeric text throws FormatException, and a negative or
                // too-large value throws OverflowException. A null stored value converts to 0.
                return Convert.ToUInt64(mPropertyMap["uptime"]);
            }
        }

        /// <summary>
        /// Returns the number of contexts in the engine.
        /// </summary>
        public uint NumContexts
        {
            get
            {
                // Parsed with the invariant provider, so the result does not depend on the thread
                // culture.
                return Convert.ToUInt32(mPropertyMap["numContexts"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// Returns the number of monitor instances running in the engine.
        /// </summary>
        public uint NumMonitors
        {
            get
            {
                return Convert.ToUInt32(mPropertyMap["numMonitors"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// Returns the number of creators of contexts and monitor instances (this includes monitors). 
        /// </summary>
        public uint NumProcesses
        {
            get
            {
                return Convert.ToUInt32(mPropertyMap["numProcesses"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }

        }

        /// <summary>
        /// Returns the number of Java applications running
        /// </summary>
        public uint NumJavaApplications
        {
            get
            {
                return Convert.ToUInt32(mPropertyMap["numJavaApplications"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// Returns the number of public listeners in the engine (including the fast-track listener).
        /// </summary>
        public uint NumListeners
        {
            get
            {
                return Convert.ToUInt32(mPropertyMap["numListeners"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// Returns the number of sub-listeners in the engine (including the fast-track sub-listener).
        /// </summary>
        public uint NumSubListeners
        {
            get
            {
                return Convert.ToUInt32(mPropertyMap["numSubListeners"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// Returns the number of event types in the engine
        /// </summary>
        public uint NumEventTypes
        {
            get
            {
                return Convert.ToUInt32(mPropertyMap["numEventTypes"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// Returns the total number of events queued on fast-track sub-listeners
        /// </summary>
        public uint NumQueuedFastTrack
        {
            get
            {
                // Queue lengths are read as uint, so a reported value above 4294967295 throws
                // OverflowException; the cumulative event totals below use ulong instead.
                return Convert.ToUInt32(mPropertyMap["numQueuedFastTrack"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }

        }

        /// <summary>
        /// Returns the number of events queued on all non-fast-track sub-listeners
        /// </summary>
        public uint NumQueuedInput
        {
            get
            {
                return Convert.ToUInt32(mPropertyMap["numQueuedInput"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// Returns the number of events received from public listeners
        /// </summary>
        public ulong NumReceived
        {
            get
            {
                return Convert.ToUInt64(mPropertyMap["numReceived"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }
        
        /// <summary>
        /// Returns the number of events processed from all non-fast-track sub-listeners.
        /// </summary>
        public ulong NumProcessed
        {
            get
            {
                return Convert.ToUInt64(mPropertyMap["numProcessed"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }

        }

        /// <summary>
        /// Returns the number of events processed from public listeners and sent onto fast-track sub-listeners.
        /// </summary>
        public ulong NumFastTracked
        {
            get
            {
                return Convert.ToUInt64(mPropertyMap["numFastTracked"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }

        }

        /// <summary>
        /// Returns the number of public output channel consumers (i.e. subscribers of some name)
        /// </summary>
        public uint NumConsumers
        {
            get
            {
                return Convert.ToUInt32(mPropertyMap["numConsumers"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }

        }

        /// <summary>
        /// Returns the number of events queued on output channel consumers
        /// </summary>
        public uint NumOutEventsQueued
        {
            get
            {
                return Convert.ToUInt32(mPropertyMap["numOutEventsQueued"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }

        }

        /// <summary>
        /// Returns the number of events emitted on all output channels
        /// </summary>
        public ulong NumOutEventsCreated
        {
            get
            {
                // The property name and the map key differ: this reads "numEmits", not
                // "numOutEventsCreated", so renaming either side must keep the key the engine
                // supplies.
                return Convert.ToUInt64(mPropertyMap["numEmits"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }

        }

        /// <summary>
        /// Returns the number of events sent out on all output channels
        /// </summary>
        public ulong NumOutEventsSent
        {
            get
            {
                return Convert.ToUInt64(mPropertyMap["numOutEventsSent"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }

        }

        /// <summary>
        /// Returns the number of events queued within the non-fast-track sub-listeners of all injectable plugins. These are listeners that 
        /// are created by adapters in addition to the ordinary listeners created by the monitors.
        /// </summary>
        public uint NumInputQueuedInput
        {
            get
            {
                return Convert.ToUInt32(mPropertyMap["numInputQueuedInput"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }

        }

        /// <summary>
        /// Returns the name of the context containing the listener with the most queued events.
        /// </summary>
        public string MostBackedUpInput
        {
            get
            {
                // Returned without conversion. An absent key throws KeyNotFoundException rather
                // than the EngineException the user getters raise.
                return mPropertyMap["mostBackedUpInputContext"];
            }

        }

        /// <summary>
        /// Returns the number of events queued against the most backed-up queue (which is named by MostBackedUpInput above)
        /// </summary>
        public uint MostBackedUpQSize
        {
            get
            {
                // The map key here is "mostBackedUpICQueueSize"; it pairs with the context that
                // MostBackedUpInput reads from "mostBackedUpInputContext".
                return Convert.ToUInt32(mPropertyMap["mostBackedUpICQueueSize"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }

        }

        /// <summary>
        /// Returns the name of the receiver containing the listener with the most queued events.
        /// </summary>
        public string SlowestReceiver
        {
            get
            {
                return mPropertyMap["slowestReceiver"];
            }

        }

        /// <summary>
        /// Returns the number of events queued against the most backed-up receiver.  This is the most loaded receiver, named by SlowestReceiver above.
        /// </summary>
        public uint SlowestReceiverQueueSize
        {
            get
            {
                // Pairs with SlowestReceiver; both are read from the same map on each call.
                return Convert.ToUInt32(mPropertyMap["slowestReceiverQueueSize"], System.Globalization.NumberFormatInfo.InvariantInfo);
            }

        }

        /// <summary>
        /// Returns a human-readable string representation of the status.
        /// </summary>
        /// <returns>All engine status values in a string representation.</returns>
        public override string ToString()
        {
            // Returns the string supplied at construction, not a rendering of AllValues.
            return displayString;
        }

        /// <summary>
        /// Every user lookup goes through this prefix: key "count" is looked up as "user-count". A
        /// null key concatenates as the empty string, so it looks up "user-".
        /// </summary>
        private string userKey(string key)
        {
            return "user-" + key;
        }

		/// <summary>
        /// Gets a String value which the user has injected into the engine status. 
		/// </summary>
        /// <exception cref="EngineException">If the key couldn't be found, or couldn't be parsed into the requested type.</exception>
        /// <param name="key">The string key (unique to a channel) in which the value was saved with. These will be of the form user-key in the engine status.</param>
        /// <returns>The string representation of the user-key pair.</returns>
        public string getUserString(string key)
        {
            string value;
            if (mPropertyMap.TryGetValue(userKey(key), out value))
            {
                return value;
            }
            // The message carries the prefixed key as stored in the map, not the key the caller
            // passed.
            throw new EngineException("Key not found, key: " + userKey(key));
        }

        /// <summary>
        /// Gets a string value which the user has injected into the engine status.
        /// </summary>
        /// <param name="key">The string key (unique to a channel) in which the value was saved with. These will be of the form user-key in the engine status.</param>
        /// <param name="alt">Value to return if the query returns null.</param>
        /// <returns>The string representation of the user-key pair, or 'alt' if the query returned null.</returns>
        public string getUserStringOr(string key, string alt)
        {
            string value;
            if (mPropertyMap.TryGetValue(userKey(key), out value))
            {
                return value;
            }
            // A missing key is the only case that falls back to alt, and it is logged at debug
            // level only.
            LOGGER.Debug("Key not found, key: " + userKey(key));
            return alt;
        }

        /// <summary>
        /// Returns an int that the user has injected into the engine status.
        /// </summary>
        /// <param name="key">The string key (unique to a channel) in which the value was saved with. These will be of the form user-key in the engine status.</param>
        /// <returns>An int, the value that the user has injected into the channel.</returns>
        /// <exception cref="EngineException">If the key couldn't be found, or couldn't be parsed into the requested type.</exception>
        public int getUserInt(string key)
        {
            string value;
            if (mPropertyMap.TryGetValue(userKey(key), out value))
            {
                try
                {
                    // Only FormatException becomes EngineException. An out-of-range value such as
                    // "3000000000" raises OverflowException, and a null stored value raises
                    // ArgumentNullException; both reach the caller unchanged. The invariant
                    // provider keeps parsing independent of the thread culture. The default
                    // integer style allows surrounding whitespace and a leading sign but no group
                    // separators, so "1,000" fails.
                    return int.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
                }
                catch (FormatException)
                {
                    throw new EngineException("Parsing error");
                }
            }
            throw new EngineException("Key not found, key: " + userKey(key));
        }

        /// <summary>
        /// Returns an int the user has injected into the engine status.
        /// </summary>
        /// <exception cref="EngineException">If couldn't be parsed into the requested type.</exception> 
        /// <param name="key">The string key (unique to a channel) in which the value was saved with. These will be of the form user-key in the engine status.</param>
        /// <param name="alt">Value to return if the query returns null.</param>
        /// <returns>An int the user has injected into the engine status, or 'alt' if the query returned null.</returns>
        public int getUserIntOr(string key, int alt)
        {
            string value;
            if (mPropertyMap.TryGetValue(userKey(key), out value))
            {
                try
                {
                    // A key that exists but does not parse still throws rather than returning alt,
                    // and an overflowing value escapes as OverflowException.
                    return int.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
                }
                catch (FormatException)
                {
                    throw new EngineException("Parsing error");
                }
            }
            LOGGER.Debug("Key not found, key: " + userKey(key));
            return alt;
        }

        /// <summary>
        /// Reached only after float.Parse has thrown FormatException. Exactly three spellings are
        /// accepted, compared ordinally and case-sensitively, so "nan" or "inf" still end in
        /// EngineException.
        /// </summary>
        private float handleNaN(string s)
        {
            if (string.Equals(s, "NaN")) return float.NaN;
            if (string.Equals(s, "Infinity")) return float.PositiveInfinity;
            if (string.Equals(s, "-Infinity")) return float.NegativeInfinity;
            throw new EngineException("Parsing error");
        }

        /// <summary>
        /// Returns a float the user has injected into the engine status.
        /// </summary>
        /// <exception cref="EngineException">If the key couldn't be found, or couldn't be parsed into the requested type.</exception>
        /// <param name="key">The string key (unique to a channel) in which the value was saved with. These will be of the form user-key in the engine status.</param>
        /// <returns>float the user has injected into the engine status.</returns>
        public float getUserFloat(string key)
        {
            string value;
            if (mPropertyMap.TryGetValue(userKey(key), out value))
            {
                try
                {
                    return float.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
                }
                catch (FormatException)
                {
                    // Only NaN and the two infinity spellings survive a FormatException; any other
                    // text becomes EngineException from handleNaN.
                    return handleNaN(value);
                }
            }
            throw new EngineException("Key not found, key: " + userKey(key));
        }

        /// <summary>
        /// Returns a float the user has injected into the engine status.
        /// </summary>
        /// <exception cref="EngineException">If couldn't be parsed into the requested type.</exception> 
        /// <param name="key">The string key (unique to a channel) in which the value was saved with. These will be of the form user-key in the engine status.</param>
        /// <param name="alt">Value to return if the query returns null.</param>
        /// <returns>A float the user has injected into the engine status, or 'alt' if the query returned null.</returns>
        public float getUserFloatOr(string key, float alt)
        {
            string value;
            if (mPropertyMap.TryGetValue(userKey(key), out value))
            {
                try
                {
                    return float.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
                }
                catch (FormatException)
                {
                    // handleNaN throws for anything outside its three spellings, so a stored value
                    // that does not parse throws here even though alt was given.
                    return handleNaN(value);
                }
            }
            LOGGER.Debug("Key not found, key: " + userKey(key));
            return alt;
        }

        /// <summary>
        /// Returns a bool the user has injected into the engine status.
        /// </summary>
        /// <exception cref="EngineException">If the key couldn't be found, or couldn't be parsed into the requested type.</exception>
        /// <param name="key">The string key (unique to a channel) in which the value was saved with. These will be of the form user-key in the engine status.</param>
        /// <returns>A bool the user has injected into the engine status.</returns>
        public bool getUserBool(string key)
        {
            string value;
            if (mPropertyMap.TryGetValue(userKey(key), out value))
            {
                try
                {
                    // bool.Parse ignores case and surrounding whitespace, so "TRUE" and " false "
                    // parse, but "1", "0" and "yes" do not.
                    return bool.Parse(value);
                }
                catch (FormatException)
                {
                    throw new EngineException("Parsing error");
                }
            }
            throw new EngineException("Key not found, key: " + userKey(key));
        }

        /// <summary>
        /// Returns a bool the user has injected into the engine status.
        /// </summary>
        /// <exception cref="EngineException">If couldn't be parsed into the requested type.</exception> 
        /// <param name="key">The string key (unique to a channel) in which the value was saved with. These will be of the form user-key in the engine status.</param>
        /// <param name="alt">Value to return if the query returns null.</param>
        /// <returns>A bool the user has injected into the engine status, or 'alt' if the query returned null.</returns>
        public bool getUserBoolOr(string key, bool alt)
        {
            string value;
            if (mPropertyMap.TryGetValue(userKey(key), out value))
            {
                try
                {
                    return bool.Parse(value);
                }
                catch (FormatException)
                {
                    throw new EngineException("Parsing error");
                }
            }
            LOGGER.Debug("Key not found, key: " + userKey(key));
            return alt;
        }
    }

} // end of namespace
