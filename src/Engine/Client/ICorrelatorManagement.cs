using Almevex.Net.Client;

namespace Almevex.Engine.Client
{
	/// <summary>
	/// A client that manages what runs in its engine: injects EPL, Java applications and deployment
	/// packages, deletes and kills names, and inspects the engine and its status.
	/// </summary>
	public interface ICorrelatorManagement : IBaseClient
	{
		void InjectMonitorScript(string script);

		void InjectMonitorScript(string script, string fileName);

		void InjectMonitorScript(MonitorScript script);

		/// <summary>
		/// A file name of "-" reads standard input. A missing path or a directory is an
		/// EngineException.
		/// </summary>
		void InjectMonitorScriptFromFile(params string[] filenames);

		void InjectMonitorScriptFromFile(string[] filenames, bool utf8);

		/// <summary>
		/// Only stops a read already in progress, because each file's reader clears the flag when
		/// it starts.
		/// </summary>
		void CancelInjectFileRead();

		void InjectJavaApplication(byte[] jarBytes);

		void InjectJavaApplicationsFromFile(string[] filenames);

		void InjectCDP(byte[] cdpBytes);

		void InjectCDP(byte[] cdpBytes, string filename);

		void InjectCDPsFromFile(string[] filenames);

		/// <summary>Deletes a name; force also deletes what uses it.</summary>
		void DeleteName(string name, bool force);

		void DeleteNames(string[] names, bool force);

		/// <summary>Deletes the names listed in files, one a line.</summary>
		void DeleteNamesFromFile(string[] filenames, bool force);

		void DeleteNamesFromFile(string[] filenames, bool force, bool utf8);

		void CancelDeleteFileRead();

		void DeleteAll();

		void KillName(string name);

		void KillNames(string[] names);

		void KillNamesFromFile(string[] filenames);

		/// <summary>
		/// Missing files are skipped. CancelDeleteFileRead also stops this read.
		/// </summary>
		void KillNamesFromFile(string[] filenames, bool utf8);

		/// <summary>Asks the engine what it holds now.</summary>
		EngineInfo GetRemoteEngineInfo();

		/// <summary>Asks the engine for its status now.</summary>
		EngineStatus GetRemoteStatus();

		/// <summary>The engine information the inspect polling thread last read (the "engineInfo" property).</summary>
		EngineInfo GetEngineInfo();

		int InspectPollingInterval { get; set; }

		/// <summary>
		/// Pings first, so it connects if needed and fails before any thread starts. A second start
		/// does nothing.
		/// </summary>
		void StartInspectPollingThread();

		void StopInspectPollingThread();

		/// <summary>The status the status polling thread last read (the "status" property).</summary>
		EngineStatus Status { get; }

		int StatusPollingInterval { get; set; }

		void StartStatusPollingThread();

		void StopStatusPollingThread();
	}

	/// <summary>
	/// A client of an engine: both messaging and management. Made by <see cref="EngineClientFactory"/>.
	/// </summary>
	public interface IEngineClient : IMessagingClient, ICorrelatorManagement
	{
	}
}
