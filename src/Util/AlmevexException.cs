using System;

namespace Almevex.Util
{
	/// <summary>
	/// The base class of the exceptions this library throws.
	/// </summary>
	public class AlmevexException : Exception
	{
		/// <summary>
		/// Every constructor requires a message; there is no parameterless form.
		/// </summary>
		public AlmevexException(string message) : base(message)
		{
		}

		public AlmevexException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
