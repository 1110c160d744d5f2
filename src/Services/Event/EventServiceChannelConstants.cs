using System.Collections.Generic;

namespace Almevex.Services.Event
{
	/// <summary> Holds the constants used to set configuration parameters 
	/// related to EventService
	/// </summary>
	
	public struct EventServiceChannelConstants
	{
		/// <summary> Strict mode is on by default
		/// </summary>
		public const bool DefaultEnforceResponseSequencing = true;
		/// <summary>
		/// The unit is milliseconds. ChannelConfig stores a timeout under
		/// ConfigRequestResponseTimeout and ignores negative values.
		/// </summary>
		public const long DefaultRequestResponseTimeoutMs = 3000; // 3 seconds
		public const string DefaultMessageIdFieldName = "messageId";


        /// <summary>
        /// Null here means no soft-reference prefixes are set. ChannelConfig can store null under
        /// this key as well.
        /// </summary>
        public static readonly ICollection<string> DefaultInboundEventQueueSoftReferencePrefixes = null;
		/// <summary> Some configuration constants available
		/// </summary>

		public const string ConfigInboundEventQueueSoftReferencePrefixes = "inboundEventQueueSoftReferencePrefixes";
		/// <summary>
		/// <p>Defines specifically what should be emitted on a service's response
         /// channel. If strict, then for all events received that
         /// trigger the <tt>handleRequest</tt> callback a response <em>must</em>
         /// be generated in the callback exactly once, which can be achieved by calling
         /// either {@link MessageEvent#Reply(object, string, string)}
         /// or {@link MessageEvent#ReplyWithFailure(object, int, string, bool)}.
         /// If
         /// non-strict, this class will generate a {@link StatusEvent} for each 
         /// correlator master instance that has no subscribers with a
         /// <tt>status_</tt> prefix.
         /// </p>
		
		/// <p>
		/// If strict mode is on, then only a single response to the
		/// request event is allowed (e.g. an aggregation service should not send multiple
		/// events for each request it receives). The single non-fatal exception is requests 
		/// triggered via external sources (such as JMS/WS etc.) – these can trigger additional 
		/// messages on a service's response channel with other status 
		/// messages.
		/// </p>				
		/// </summary>
		public const string ConfigEnforceResponseSequencing = "enforceResponseSequencing";
		/// <summary>
		/// <p>This is the timeout period in milliseconds before
         /// to the {@link RequestListener#requestTimeout(InvalidationEvent)}.</p> 
		/// </summary>
		public const string ConfigRequestResponseTimeout = "defaultRequestResponseTimeout";
		/// <summary>
		/// The key for the message-id field name. ChannelConfig never stores a null or empty name
		/// under it, and DefaultMessageIdFieldName is "messageId".
		/// </summary>
		public const string ConfigMessageIdFieldName = "messageIdFieldName";
		/// <summary>
		/// Unlike the public configuration keys, this one is internal to the assembly and written
		/// in upper case.
		/// </summary>
		internal const System.String PropertyOverrideRequestResponseTimeout = "OVERRIDE_REQUEST_RESPONSE_TIMEOUT";
	}
}
