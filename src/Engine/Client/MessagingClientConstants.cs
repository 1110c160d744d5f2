namespace Almevex.Engine.Client
{
	using System.Collections.ObjectModel;
	
	/// <summary>
	/// Constants and default values used when connecting to the Almevex correlator with the messaging API.
	/// </summary>
	[
	 System.ObsoleteAttribute("Use EngineClientConstants instead")
	]
	public struct MessagingClientConstants
	{
		/// <summary>
		/// One shared, empty, read-only list is handed to every caller of DefaultChannels. It wraps
		/// a zero-length array, so no caller can add channels to it or change what other callers
		/// see. An empty list means no channel subscriptions by default.
		/// </summary>
		private static readonly ReadOnlyCollection<string> _DefaultChannels = new ReadOnlyCollection<string>(new string[0]);
		
		/// <summary>
		/// Obsolete. Histically in Almevex releases before 4.2.1 the default was to listen on the "" channel, but
		/// it is now always monitor only by default. 
		/// </summary>
		[
		 System.ObsoleteAttribute("Just use an empty string array instead of this property")
		]
		public static ReadOnlyCollection<string> DefaultChannels { get { return _DefaultChannels; } } 

		/// <summary> The propertyName used to indicate that the event consumer on this connection is using default channels. </summary>
		public const string PropertyAllConsumersConnected = "allConsumersConnected"; 
		/// <summary> The propertyName used to indicate that the consumer on this connection is monitor only. </summary>
		public const string PropertyMonitorOnly = "monitorOnly";
		/// <summary> The propertyName used to indicate that the consumer on this connection is receive only. </summary>
		public const string PropertyReceiveOnly = "receiveOnly";
		/// <summary> The default value for monitorOnly. </summary>
		public const bool DefaultMonitorOnly = false;
		/// <summary> The default value for receiveOnly. </summary>
		public const bool DefaultReceiveOnly = false;		
	} // end of struct MessagingClientConstants
}
