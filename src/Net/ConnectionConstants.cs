namespace Almevex.Net
{
	/// <summary>
	/// EventService hands this to its ThreadJoinManager, which bounds how long disposing waits on
	/// channel threads.
	/// </summary>
	internal static class ConnectionConstants
	{
		/// <summary>How long, in milliseconds, closing a client waits for each of its threads to end.</summary>
		public const int ENGINE_CLIENT_THREAD_JOIN_MILLIS = 5000;
	}
}
