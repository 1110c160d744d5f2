using System;

namespace Almevex.Util {
	/// <summary>
	/// Helper class that provides various time operations
	/// </summary>
	/// <version>Adapter Framework 5.2.2</version>
	internal class TimeHelper
	{

    /** Make the constructor private. */
		private TimeHelper()
		{
		}

    /** The single instance. */
    private static TimeHelper instance = new TimeHelper();
    
		/**
		 * Get the current time since Epoc in milliseconds.
		 * 
		 * @return the current time since Epoc in milliseconds.
     * @version Adapter Framework 5.2.2
		 */
		public long CurrentTimeMillis
		{
			get
			{
        // Ticks are 100 ns units. After the Unix epoch is subtracted, dividing by 10,000 gives
        // whole UTC milliseconds since 1970, with the remainder dropped.
        return (DateTime.UtcNow.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
			}
		}
    
    /**
     * Get the {@link TimeHelper} instance.
     */
		public static TimeHelper GetInstance()
		{
      return instance;
		}
    
	}
}
