namespace Almevex.Services.Scenario
{
    using System;
    /// <summary>
    /// The operation text appears twice in the message. For example, "remove" yields "Unable to
    /// remove scenario instances...". A null operation concatenates as an empty string.
    /// </summary>
    [Serializable]
    public class IllegalCallingThreadException : SystemException
    {
	    
        /// <summary>
        /// Thrown when the client application tried to add/remove a scenario instance inside the data processing (callback)
        /// thread. This is not permitted because some data may arrive after the request, but be processed before the request,
        /// leading to loss of data.
        /// </summary>
        /// <param name="operation">The name of the attempted operation eg "addOrRemove"</param>
        public IllegalCallingThreadException(string operation) : base("Unable to " + operation
                + " scenario instances while in the data processing thread.  This is probably because you are attempting to "
                + operation + " the scenario instance from a PropertyChangeListener."
                + "  See the javadoc for " + typeof(IllegalCallingThreadException).FullName) {
        }
	    
    }
}
