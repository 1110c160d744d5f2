using System;

namespace Almevex.Util
{
	/// <summary>Called when a property of a client, consumer or service changes.</summary>
	public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);

	/// <summary>Called when the process exits, before the engine is shut down.</summary>
	public delegate void ShutdownHookMethodEventHandler(object sender, EventArgs e);
}
