/*
 * Static helpers that write event service channel settings into a caller-supplied property
 * dictionary under the EventServiceChannelConstants keys, replacing any earlier value; each does
 * nothing when the dictionary is null.
 */
using System;
using System.Collections.Generic;

namespace Almevex.Services.Event {
    public sealed class ChannelConfig {
        /// <summary>
        /// The private constructor keeps the class from being instantiated.
        /// </summary>
        private ChannelConfig() {
        }

        public static void SetEnforceResponseSequencing(Dictionary<string, object> properties, bool enforce) {
            if (null == properties) {
                return;
            }
            properties[EventServiceChannelConstants.ConfigEnforceResponseSequencing] = enforce;
        }

        public static void SetInboundEventQueueSoftReferencePrefixes(Dictionary<string, object> properties, ICollection<string> prefixes) {
            if (null == properties) {
                return;
            }
            // The collection is stored as given, null included.
            properties[EventServiceChannelConstants.ConfigInboundEventQueueSoftReferencePrefixes] = prefixes;
        }

        public static void SetDefaultRequestResponseTimeout(Dictionary<string, object> properties, long timeoutMs) {
            if (null == properties) return;
            // Negative timeouts are ignored and leave any existing entry; zero is stored, so -1
            // changes nothing while 0 sets the value to 0.
            if (0 > timeoutMs) {
                return;
            }
            properties[EventServiceChannelConstants.ConfigRequestResponseTimeout] = timeoutMs;
        }

        public static void SetMessageIdFieldName(Dictionary<string, object> properties, String fieldName) {
            if (null == properties) return;
            // A null or empty field name is ignored rather than stored.
            if (null == fieldName || 0 == fieldName.Length) {
                return;
            }
            properties[EventServiceChannelConstants.ConfigMessageIdFieldName] = fieldName;
        }
    }
}
