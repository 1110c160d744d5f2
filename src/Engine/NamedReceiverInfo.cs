using System;

namespace Almevex.Engine
{
    /// <summary>
    /// This class provides information about a named receiver.
    /// </summary>
    /// @since 2.2.9
    public class NamedReceiverInfo : NameInfo
    {
        /// <summary>
        /// Stored as given, with no parsing of the network and port form; null or empty values are
        /// kept unchanged.
        /// </summary>
        private string mAddress;
        private uint mQueueSize;
        /// <summary>
        /// Same array object as the constructor argument; no copy is taken, and null is kept as
        /// null.
        /// </summary>
        private string[] mChannels;

        /// <summary>
        /// Constructs a named receiver information instance.
        /// </summary>
        /// <param name="name">Name attribute of receiver listed in engine status report.</param>
        /// <param name="package">The package name of receiver.</param>
        /// <param name="qualifiedName">QualifiedName attribute of receiver (engine specific).</param>
        /// <param name="address">The address (network and port) from which events were received.</param>
        /// <param name="queueSize">Number of events queued on input sub-listeners of this receiver.</param>
        /// <param name="channels">Channels that this receiver is connected to.</param>
        public NamedReceiverInfo(string name, string package, string qualifiedName, string address, uint queueSize, String[] channels)
            : base(name, package, qualifiedName)
        {
            mAddress = address;
            mQueueSize = queueSize;
            mChannels = channels;
        }

        /// <returns>the address (network and port) from which events were received.</returns>
        public string Address
        {
            get
            {
                return mAddress;
            }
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
                // Hands out the shared array, so a caller that edits elements changes what every
                // later call returns.
                return mChannels;
            }
        }
    }

} // end of namespace
