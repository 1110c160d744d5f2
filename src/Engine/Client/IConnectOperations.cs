namespace Almevex.Engine.Client
{
	/// <summary>
	/// Connecting a client to its engine, and keeping it connected.
	/// </summary>
	public interface IConnectOperations
	{
		/// <summary>Connects now; an <see cref="EngineException"/> if no engine answers.</summary>
		void ConnectNow();

		/// <summary>Connects now to the engine at host:port.</summary>
		void ConnectNow(string host, int port);

		/// <summary>Starts the polling thread that connects once an engine is there, and reconnects after it comes back.</summary>
		void ConnectInBackground();

		/// <summary>
		/// Stops the polling thread, disconnects every consumer without removing it, and fires
		/// "connected" false.
		/// </summary>
		void Disconnect();

		/// <summary>True while connected to the engine (the "connected" property).</summary>
		bool IsConnected { get; }

		/// <summary>Milliseconds between the polling thread's checks of the connection.</summary>
		int ConnectionPollingInterval { get; set; }

		/// <summary>Replaces the policy that decides when the client may reconnect (null: always).</summary>
		void SetReconnectPolicy(IReconnectPolicy policy);

		/// <summary>Waits this many milliseconds after a disconnection before reconnecting (0: no wait).</summary>
		void SetReconnectPeriod(long period);

		/// <summary>
		/// Connects first if there is no connection. A failed ping reconnects, and a failed
		/// reconnect throws.
		/// </summary>
		void PingServer();
	}

	/// <summary>
	/// Decides whether a client may reconnect to its engine now.
	/// </summary>
	public interface IReconnectPolicy
	{
		/// <summary>
		/// Asked under the client's connect lock before every reconnect. False makes that attempt
		/// throw an EngineException, and the polling thread tries again after its interval.
		/// </summary>
		bool CanConnectNow(IEngineClient client);

		/// <summary>Called when the policy is replaced on the client.</summary>
		void Deregister(IEngineClient client);
	}
}
