using System;

namespace Almevex
{
	using Almevex.Util;
	/// <summary>
	/// This exception will be raised, whenever accessing an engine fails either due to prerequisites not being fulfilled or 
	/// because of communication problems.
	/// </summary>
	/// @since 2.2.9
	public class EngineException : AlmevexException
	{
		/// <summary>
		/// Stays null unless the internal constructor with warnings is used, so GetWarnings returns
		/// null for the public constructors.
		/// </summary>
		private string[] m_warnings = null;

		/// <summary>
		/// Constructs a new EngineException instance.
		/// </summary>
		/// <param name="message">The detail message.</param>
		public EngineException(string message) : base(message)
		{
		}

		/// <summary>
		/// Constructs a new EngineException instance.
		/// </summary>
		/// <param name="message">The detail message.</param>
		/// <param name="warnings">Array of warning strings.</param>
		internal EngineException(string message, string[] warnings) : base(message)
		{
			m_warnings = warnings;
		}

		/// <summary>
		/// Constructs a new EngineException instance.
		/// </summary>
		/// <param name="message">The detail message.</param>
		/// <param name="innerException">Inner exception encapsulated inside this EngineException instance.</param>
		public EngineException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <returns>Log messages returned from the Engine.</returns>
		public string[] GetWarnings()
		{
			// Returns the stored array itself, not a copy; callers must handle null when no
			// warnings were supplied.
			return m_warnings;
		}
	}

}
