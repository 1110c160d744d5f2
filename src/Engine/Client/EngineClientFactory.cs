using Almevex.Engine.Client.Internal;

namespace Almevex.Engine.Client
{
  /// <summary>
  /// A factory for instantiating the different interfaces provided by this library.
  /// </summary>
  public sealed class EngineClientFactory
  {
    /// <summary>
    /// A default log4net logger.
    /// </summary>
    private static readonly Almevex.Util.Logger LOGGER = Almevex.Util.Logger.GetLogger(typeof(EngineClientFactory));

    /// <summary>
    /// Private constructor, since EngineClientFactory is a factory.
    /// </summary>
    private EngineClientFactory()
    {
      // Do nothing.
    }

    /// <summary>
    /// The factory method that instantiates the IMessagingClient interface.
    /// </summary>
    /// <returns>IMessagingClient an instance of the IMessagingClient interface wrapped 
    /// around an EngineClient.</returns>
    public static IMessagingClient CreateMessagingClient()
    {
      // The guard skips the Debug call entirely when debug output is off. Both messaging overloads
      // log the same text, so the log does not show which overload ran or which host was targeted.
      if ( LOGGER.DebugEnabled() )
      {
        LOGGER.Debug( "EngineClientFactory.createMessagingClient() - creating an IMessagingClient instance...");
      }
      // A new EngineClient is built on every call and nothing is cached here, so each caller gets
      // its own instance. What the parameterless constructor connects to is left to EngineClient.
      return new EngineClient();
    }
    
    /// <summary>
    /// The factory method that instantiates the IMessagingClient interface.
    /// </summary>
    /// <param name="host">The hostname or IP address of a running correlator to connect to.</param>
    /// <param name="port">The port on which the correlator is listening.</param>
    /// <param name="processName">A client-side name to assign to this client, to be shown when listing
    /// all of the processes connected to a correlator.  The actual processName of the running correlator process 
    /// will be appended to the end of the clientName specified here, so as to make debug messages
    /// easier to decipher.</param>
    /// <returns>IMessagingClient an instance of  the IMessagingClient interface wrapped 
    /// around an EngineClient.</returns>
    public static IMessagingClient CreateMessagingClient(string host, int port, string processName) {
      // Passing false means a client built through this overload does not ask to be disconnected
      // when it falls behind. Logging happens once, in the four-argument overload this delegates
      // to, so this method logs nothing itself.
      return CreateMessagingClient(host, port, processName, false);
    }
    
    /// <summary>
    /// The factory method that instantiates the IMessagingClient interface.
    /// </summary>
    /// <param name="host">The hostname or IP address of a running correlator to connect to.</param>
    /// <param name="port">The port on which the correlator is listening.</param>
    /// <param name="processName">A client-side name to assign to this client, to be shown when listing
    /// all of the processes connected to a correlator.  The actual processName of the running correlator process 
    /// will be appended to the end of the clientName specified here, so as to make debug messages
    /// easier to decipher.</param>
    /// <param name="disconnectSlowReceiver">
    /// If this flag is set to true and this client falls behind receiving messages (e.g. it is still processing a previous
    /// message and the correlator has another message to send us) the connection will be closed. This is useful in cases where the 
    /// correlator produces messages which should not be lost or delayed.
    /// </param>
    /// <returns>IMessagingClient an instance of  the IMessagingClient interface wrapped 
    /// around an EngineClient.</returns>
    public static IMessagingClient CreateMessagingClient(string host, int port, string processName, bool disconnectSlowReceiver)
    {
      // Same message as the parameterless overload; host, port and name are not included in the
      // log line.
      if ( LOGGER.DebugEnabled() )
      {
        LOGGER.Debug( "EngineClientFactory.createMessagingClient() - creating an IMessagingClient instance...");
      }
      // host, port and processName are passed on exactly as given, with no checks here, so a null
      // name or an out-of-range port reaches the EngineClient constructor unchanged.
      return new EngineClient(host, port, processName, disconnectSlowReceiver);
    }

    /// <summary>
    /// The factory method that instantiates the ICorrelatorManagement interface.
    /// </summary>
    /// <returns>ICorrelatorManagement an instance of  the ICorrelatorManagement interface wrapped 
    /// around an EngineClient. </returns>
    public static ICorrelatorManagement CreateCorrelatorManagement()
    {
      if (LOGGER.DebugEnabled())
      {
        LOGGER.Debug("EngineClientFactory.createCorrelatorManagement() - creating an ICorrelatorManagement instance...");
      }
      // The same EngineClient type backs ICorrelatorManagement, IMessagingClient and
      // IEngineClient, so every factory method here returns a fresh instance of one class viewed
      // through a different interface.
      return new EngineClient();
    }
    
    /// <summary>
    /// The factory method that instantiates the ICorrelatorManagement interface.
    /// </summary>
    /// <param name="host">The hostname or IP address of a running correlator to connect to.</param>
    /// <param name="port">The port on which the correlator is listening.</param>
    /// <param name="processName">A client-side name to assign to this client, to be shown when listing
    /// all of the processes connected to a correlator.  The actual processName of the running correlator process 
    /// will be appended to the end of the clientName specified here, so as to make debug messages
    /// easier to decipher.</param>
    /// <returns>ICorrelatorManagement an instance of  the ICorrelatorManagement interface wrapped 
    /// around an EngineClient. </returns>
    public static ICorrelatorManagement CreateCorrelatorManagement(string host, int port, string processName) {
      // As with the messaging overload, false is the default for disconnectSlowReceiver, and the
      // single debug line comes from the four-argument overload.
      return CreateCorrelatorManagement(host, port, processName, false);
    }

    /// <summary>
    /// The factory method that instantiates the ICorrelatorManagement interface.
    /// </summary>
    /// <param name="host">The hostname or IP address of a running correlator to connect to.</param>
    /// <param name="port">The port on which the correlator is listening.</param>
    /// <param name="processName">A client-side name to assign to this client, to be shown when listing
    /// all of the processes connected to a correlator.  The actual processName of the running correlator process 
    /// will be appended to the end of the clientName specified here, so as to make debug messages
    /// easier to decipher.</param>
    /// <param name="disconnectSlowReceiver">
    /// If this flag is set to true and this client falls behind receiving messages (e.g. it is still processing a previous
    /// message and the correlator has another message to send us) the connection will be closed. This is useful in cases where the 
    /// correlator produces messages which should not be lost or delayed.
    /// </param>
    /// <returns>ICorrelatorManagement an instance of  the ICorrelatorManagement interface wrapped 
    /// around an EngineClient. </returns>
    public static ICorrelatorManagement CreateCorrelatorManagement(string host, int port, string processName, bool disconnectSlowReceiver)
    {
      if (LOGGER.DebugEnabled())
      {
        LOGGER.Debug("EngineClientFactory.CreateCorrelatorManagement() - creating an ICorrelatorManagement instance...");
      }
      // Arguments go to the EngineClient constructor unvalidated, the same as in the messaging
      // overload.
      return new EngineClient(host, port, processName, disconnectSlowReceiver);
    }
    
    /// <summary>
    /// The factory method that instantiates the IEngineClient interface.
    /// </summary>
    /// <returns>IEngineClient an instance of  the IEngineClient interface wrapped 
    /// around an EngineClient. </returns>
    public static IEngineClient CreateEngineClient()
    {
      if (LOGGER.DebugEnabled())
      {
        LOGGER.Debug("EngineClientFactory.CreateEngineClient() - creating an IEngineClient instance...");
      }
      // Each call returns a separate EngineClient, as with the other parameterless factory
      // methods.
      return new EngineClient();
    }
    
    /// <summary>
    /// The factory method that instantiates the IEngineClient interface.
    /// </summary>
    /// <param name="host">The hostname or IP address of a running correlator to connect to.</param>
    /// <param name="port">The port on which the correlator is listening.</param>
    /// <param name="processName">A client-side name to assign to this client, to be shown when listing
    /// all of the processes connected to a correlator.  The actual processName of the running correlator process 
    /// will be appended to the end of the clientName specified here, so as to make debug messages
    /// easier to decipher.</param>
    /// <returns>IEngineClient an instance of  the IEngineClient interface wrapped 
    /// around an EngineClient. </returns>
    public static IEngineClient CreateEngineClient(string host, int port, string processName) {
      // Defaults disconnectSlowReceiver to false, and leaves logging to the four-argument overload
      // so each creation is logged once.
      return CreateEngineClient(host, port, processName, false);
    }
    
    /// <summary>
    /// The factory method that instantiates the IEngineClient interface.
    /// </summary>
    /// <param name="host">The hostname or IP address of a running correlator to connect to.</param>
    /// <param name="port">The port on which the correlator is listening.</param>
    /// <param name="processName">A client-side name to assign to this client, to be shown when listing
    /// all of the processes connected to a correlator.  The actual processName of the running correlator process 
    /// will be appended to the end of the clientName specified here, so as to make debug messages
    /// easier to decipher.</param>
    /// <param name="disconnectSlowReceiver">
    /// If this flag is set to true and this client falls behind receiving messages (e.g. it is still processing a previous
    /// message and the correlator has another message to send us) the connection will be closed. This is useful in cases where the 
    /// correlator produces messages which should not be lost or delayed.
    /// </param>
    /// <returns>IEngineClient an instance of  the IEngineClient interface wrapped 
    /// around an EngineClient. </returns>
    public static IEngineClient CreateEngineClient(string host, int port, string processName, bool disconnectSlowReceiver)
    {
      if (LOGGER.DebugEnabled())
      {
        LOGGER.Debug("EngineClientFactory.CreateEngineClient() - creating an IEngineClient instance...");
      }
      // No validation or defaulting happens here; every argument, including
      // disconnectSlowReceiver, is handed straight to EngineClient.
      return new EngineClient(host, port, processName, disconnectSlowReceiver);
    }
  }
}
