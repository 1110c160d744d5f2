using System;

namespace Almevex.Engine
{
    /// <summary>
    /// This class provides information about a named Adapter Runtime InjectableComponent.
    /// </summary>
    /// @since 2.2.9
    public class NamedPluginReceiverInfo : NameInfo
    {
        private uint mQueueSize;
        /// <summary>
        /// Kept as the same array object the caller passed, not a copy; it may be null.
        /// </summary>
        private string[] mChannels;

        /// <summary>
        /// Constructs a named receiver information instance.
        /// </summary>
        /// <param name="name">Name attribute of receiver listed in engine status report.</param>
        /// <param name="package">The package name of receiver.</param>
        /// <param name="qualifiedName">QualifiedName attribute of receiver (engine specific).</param>
        /// <param name="queueSize">Number of events queued on input sub-listeners of this receiver.</param>
        /// <param name="channels">Channels that this receiver is connected to.</param>
        public NamedPluginReceiverInfo(string name, string package, string qualifiedName, uint queueSize, String[] channels)
            : base(name, package, qualifiedName)
        {
            mQueueSize = queueSize;
            mChannels = channels;
        }

        /// <returns>Number of events queued on input sub-listeners of this receiver.</returns>
        public uint QueueSize
        {
            get
            {
                return mQueueSize;
            }
        }

        /// <returns>Channels that this receiver is connected to.</returns>
        public String[] Channels
        {
            get
            {
                // Returns the shared array, so editing its elements here also changes the caller's
                // array and what later reads see.
                return mChannels;
            }
        }
    }

} // end of namespace
