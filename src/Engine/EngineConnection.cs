namespace Almevex.Engine
{
	using System.Collections.ObjectModel;

/// <summary>
/// Used to pass connection information to IMessagingClient.CreateConnection()
/// in order to create a Connection and associated Session to an Engine. 
/// </summary>
public class EngineConnection {
	private string host;
	private int    port;
	private ReadOnlyCollection<string> channels;
	private bool disconnectSlow;
	private EngineManagement.ConnectMode connectMode;
	
	/// <summary>Get the default client-side channel subscriptions for this connection.</summary>
	virtual public ReadOnlyCollection<string> Channels { get { return channels; } }
	/// <summary> Get the host to connect to. </summary>
	virtual public string Host { get { return host; } }
	/// <summary> Get the port to connect to. </summary>
	virtual public int Port { get { return port; } }
	/// <summary> Return whether or not to disconnect a slow receiver </summary>
	virtual public bool DisconnectSlow { get { return disconnectSlow; } }
	/// <summary> Return how the connection was established as legacy, parallel, or other (ie. unknown). </summary>
	virtual public EngineManagement.ConnectMode ConnectMode  { get { return connectMode; } }

	/// <summary> 
	/// Create a new set of EngineConnection data with the given host, port, and default channel subscriptions.
	/// </summary>
		public EngineConnection(string host, int port, string[] channels)
			: this(host, port, false, EngineManagement.ConnectMode.CONNECT_LEGACY, channels)
		{
		}

	/// <summary> 
	/// Create a new set of EngineConnection data with the given host, port, disconnectSlow flag, and default channel subscriptions.
	/// </summary>
	/// <exception cref="EngineException">Thrown if any arguments are bogus</exception>
		public EngineConnection(string host, int port, bool disconnectSlow, EngineManagement.ConnectMode connectMode, string[] channels) {
		// All checks run before any field is set, so a failed call never leaves a partly filled
		// connection. An empty channels array passes and means no default subscriptions.
		if(host == null || channels == null)
			throw new EngineException("EngineConnection cannot be created with null host or channels");
		// Null entries are rejected here so that consumers of Channels never meet a null name.
		foreach (string ch in channels)
		{
			if (ch == null)
				throw new EngineException("EngineConnection cannot be created with a channels array containing null elements");
		}
		
		this.host = host;
		this.port = port;
		// ReadOnlyCollection wraps the caller's array without copying it, so later writes to that
		// array still show through Channels.
		this.channels = new ReadOnlyCollection<string>(channels);
		this.disconnectSlow = disconnectSlow;
		this.connectMode = connectMode;
	}
	/// <summary>
	/// Show EngineConnection as string.
	/// </summary>
	public override string ToString() {
		// Only parallel mode is named. Legacy and unknown modes both print as " on channels", for
		// example "EngineConnection to h:15903 on channels ...".
		return "EngineConnection to " + host + ":" + port 
		    + (disconnectSlow ? " diconnectSlow" : "")
		    + " on" + (connectMode == EngineManagement.ConnectMode.CONNECT_PARALLEL ? " parallel" : "")
		    + " channels " + Almevex.Util.ArrayUtil.ToString(channels);
	}
}

}
