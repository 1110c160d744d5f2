namespace Almevex
{
	/// <summary>
	/// The logging levels, from the most verbose to none; the native client library takes them as their int values.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// The order sets the ints passed on, TraceLevel being 0 and OffLevel 8, so inserting or
		/// reordering members changes them.
		/// </summary>
		TraceLevel,
		DebugLevel,
		InfoLevel,
		WarnLevel,
		ErrorLevel,
		FatalLevel,
		CritLevel,
		ForceLevel,
		OffLevel
	}
}
