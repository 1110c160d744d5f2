using System;

namespace Almevex.Engine
{
    /// <summary>
    /// This class provides information about a named context.
    /// </summary> 
    /// @since 2.2.9
    public class NamedContextInfo : NameInfo
    {
        /// <summary>
        /// Counts are unsigned, so a negative value cannot be stored; zero means no running monitor
        /// instances in the context.
        /// </summary>
        private uint mNumSubMonitors;
        private uint mQueueSize;
        /// <summary>
        /// Holds the caller's array reference rather than a copy, so later changes to that array
        /// show through Channels.
        /// </summary>
        private string[] mChannels;

        /// <summary>
        /// Constructs a named context information instance.
        /// </summary>
        /// <param name="name">Name attribute of context listed in engine status report.</param>
        /// <param name="package">The package name of components deployed in the context.</param>
        /// <param name="qualifiedName">QualifiedName attribute of the context (engine specific).</param>
        /// <param name="numSubMonitors">Number of running monitor's instances within context.</param>
        /// <param name="queueSize">Number of events queued on listeners in this context.</param>
        /// <param name="channels">Channels that this context is connected to.</param>
        public NamedContextInfo(string name, string package, string qualifiedName, uint numSubMonitors, uint queueSize, String[] channels)
            : base(name, package, qualifiedName)
        {
            mNumSubMonitors = numSubMonitors;
            mQueueSize = queueSize;
            mChannels = channels;
        }

        /// <returns>Number of running monitor's instances within context.</returns>
        public uint NumSubMonitors
        {
            get
            {
                return mNumSubMonitors;
            }
        }

        /// <returns>Number of events queued on listeners in this context.</returns>
        public uint QueueSize
        {
            get
            {
                return mQueueSize;
            }
        }

        /// <returns>Channels that this context is connected to.</returns>
        public String[] Channels
        {
            get
            {
                // Returns the stored array itself, which is null if null was passed in; writes to
                // its elements change this instance.
                return mChannels;
            }
        }
    }

} // end of namespace
