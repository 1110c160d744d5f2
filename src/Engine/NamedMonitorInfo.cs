namespace Almevex.Engine
{
    /// <summary>
    /// This class provides information about a named monitor.
    /// </summary>
    /// @since 2.2.9
    public class NamedMonitorInfo : NameInfo
    {
        /// <summary>
        /// Assigned only in the constructor; the count is not updated when monitor instances later
        /// start or stop.
        /// </summary>
        private uint mNumSubMonitors;

        /// <summary>
        /// Constructs a named monitor information instance.
        /// </summary>
        /// <param name="name">Name attribute of monitor listed in engine status report.</param>
        /// <param name="package">The package name of monitor.</param>
        /// <param name="qualifiedName">QualifiedName attribute of monitor (engine specific).</param>
        /// <param name="numSubMonitors">Number of running monitor's instances of this type.</param>
        public NamedMonitorInfo(string name, string package, string qualifiedName, uint numSubMonitors)
            : base(name, package, qualifiedName)
        {
            // Unsigned, so zero is the lowest value and means no running instances of this
            // monitor.
            mNumSubMonitors = numSubMonitors;
        }

        /// <returns>Number of running monitor's instances of this type.</returns>
        public uint NumSubMonitors
        {
            get
            {
                return mNumSubMonitors;
            }
        }
    }

    
} // end of namespace
