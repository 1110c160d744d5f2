namespace Almevex.Engine
{
    /// <summary>
    /// This class provides information about a named timer.
    /// </summary>
    /// @since 2.2.9
    public class NamedTimerInfo : NameInfo
    {
        /// <summary>
        /// Unsigned timer count, set only in the constructor because no other member assigns it.
        /// </summary>
        private uint mNumTimers;

        /// <summary>
        /// Constructs a named timer information instance.
        /// </summary>
        /// <param name="name">Name attribute of timer listed in engine status report.</param>
        /// <param name="package">The package name of timer.</param>
        /// <param name="qualifiedName">QualifiedName attribute of timer (engine specific).</param>
        /// <param name="numTimers">Number of timers of this type.</param>
        public NamedTimerInfo(string name, string package, string qualifiedName, uint numTimers)
            : base(name, package, qualifiedName)
        {
            // Zero is allowed and means no timers of this type.
            mNumTimers = numTimers;
        }

        /// <returns>number of timers.</returns>
        public uint NumTimers
        {
            get
            {
                return mNumTimers;
            }
        }
    }

} // end of namespace
