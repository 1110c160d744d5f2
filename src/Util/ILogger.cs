/*
 * Declares the logging back end that Logger forwards to: a threshold setter, an enabled check for
 * each of seven levels (Debug, Info, Warn, Error, Fatal, Crit, Force), and, for each level, a
 * write with a message alone and a write with a message and an exception.
 */
using System;

namespace Almevex.Util
{
	/// <summary>
	/// A logging back end that <see cref="Logger"/> delegates to (see SimpleLogger and Log4NetLogger).
	/// </summary>
	public interface ILogger
	{
		void SetThreshold(LogLevel level);
		bool DebugEnabled();
		bool InfoEnabled();
		bool WarnEnabled();
		bool ErrorEnabled();
		bool FatalEnabled();
		bool CritEnabled();
		bool ForceEnabled();
		void Debug(string msg);
		void Debug(string msg, Exception ex);
		void Info(string msg);
		void Info(string msg, Exception ex);
		void Warn(string msg);
		void Warn(string msg, Exception ex);
		void Error(string msg);
		void Error(string msg, Exception ex);
		void Fatal(string msg);
		void Fatal(string msg, Exception ex);
		void Crit(string msg);
		void Crit(string msg, Exception ex);
		void Force(string msg);
		void Force(string msg, Exception ex);
	}
}
