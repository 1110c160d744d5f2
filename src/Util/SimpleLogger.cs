using System;
using System.IO;
using System.Text;
using System.Threading;
using Almevex.Engine;

namespace Almevex.Util
{
	/// <summary>
	/// A simple logger writing to the console or to a log file.
	/// </summary>
	internal class SimpleLogger : ILogger
	{
		/// <summary>
		/// Sets the logging threshold for this logger.
		/// </summary>
		public void SetThreshold(LogLevel level)
		{
			lock(this)
			{
				// Initialize all to false
				LOG_DEBUG = false;
				LOG_INFO = false;
				LOG_WARN = false;
				LOG_ERROR = false;
				LOG_FATAL = false;
				LOG_CRIT = false;
				LOG_FORCE = false;

				// Turn On selected Logging.
				LOG_DEBUG 	= (level == LogLevel.DebugLevel);
				// Each flag is on if the level is its own or any lower one. For WarnLevel, DEBUG
				// and INFO are off and WARN through FORCE are on.
				LOG_INFO 	= LOG_DEBUG 	|| (level == LogLevel.InfoLevel);
				LOG_WARN 	= LOG_INFO 		|| (level == LogLevel.WarnLevel);
				LOG_ERROR 	= LOG_WARN 		|| (level == LogLevel.ErrorLevel);
				LOG_FATAL 	= LOG_ERROR 	|| (level == LogLevel.FatalLevel);
				LOG_CRIT 	= LOG_FATAL 	|| (level == LogLevel.CritLevel);
				LOG_FORCE	= LOG_CRIT 		|| (level == LogLevel.ForceLevel);

				// This runs while holding this object's lock and then takes writerLock. The
				// logging methods take only writerLock, so the order is always this then
				// writerLock.
				Debug("SimpleLogger.SetThreshold(String) - [" + _name + "] - Log level set to DEBUG.");
			}
		}

		/// <summary>
		/// Check the logger is switched On for the Debug level.
		/// </summary>
		public virtual bool DebugEnabled()
		{
			return LOG_DEBUG;
		}
		/// <summary>
		/// Check the logger is switched On for the Info level.
		/// </summary>
		public virtual bool InfoEnabled()
		{
			return LOG_INFO;
		}
		/// <summary>
		/// Check the logger is switched On for the Warning level.
		/// </summary>
		public virtual bool WarnEnabled()
		{
			return LOG_WARN;
		}
		/// <summary>
		/// Check the logger is switched On for the Error level.
		/// </summary>
		public virtual bool ErrorEnabled()
		{
			return LOG_ERROR;
		}
		/// <summary>
		/// Check the logger is switched On for the Fatal level.
		/// </summary>
		public virtual bool FatalEnabled()
		{
			return LOG_FATAL;
		}
		/// <summary>
		/// Check the logger is switched On for the Crit level.
		/// </summary>
		public virtual bool CritEnabled()
		{
			return LOG_CRIT;
		}

		/// <summary>
		/// Check the logger is switched On for the Force level.
		/// </summary>
		public virtual bool ForceEnabled()
		{
			return LOG_FORCE;
		}

		// Cache the stream references.
		private static TextWriter s_debugWriter;
		private static TextWriter s_infoWriter;
		private static TextWriter s_warnWriter;
		private static TextWriter s_errorWriter;
		private static TextWriter s_fatalWriter;
		private static TextWriter s_critWriter;
		private static TextWriter s_forceWriter;
		private static object writerLock;

		/// <summary>
		/// These defaults (ERROR and above on) hold only until the constructor calls SetThreshold.
		/// </summary>
		private bool LOG_DEBUG = false;
		private bool LOG_INFO = false;
		private bool LOG_WARN = false;
		private bool LOG_ERROR = true;
		private bool LOG_FATAL = true;
		private bool LOG_CRIT = true;
		private bool LOG_FORCE = true;
		private string _name;

		static SimpleLogger()
		{
			// Initialize the stream properties. We want to ensure a non-null value at all times.
			s_debugWriter  =  Console.Out;
			s_infoWriter   =  Console.Out;
			s_warnWriter   =  Console.Out;
			s_errorWriter  =  Console.Error;
			s_fatalWriter  =  Console.Error;
			s_critWriter   =  Console.Out;
			s_forceWriter  =  Console.Out;
			writerLock     = new object();

			// Runs after the console defaults are set, so a failed redirect leaves every writer on
			// the console and never null.
			initOutputStream();
		}

		internal SimpleLogger(string name)
		{
			// Used when the config helper throws, since that error is swallowed.
			LogLevel logLevel = LogLevel.WarnLevel;

			_name = name;

			try
			{
				LoggerConfigHelper helper = new LoggerConfigHelper();
				logLevel = helper.LogLevel();
			}
			catch (Exception)
			{
				// Ignore the error.
			}

			SetThreshold(logLevel);
		}

		private static void logMessage(TextWriter writer, string level, string message, Exception ex)
		{
			// The message must not be null, since its Length sizes the buffer. The extra 30
			// characters cover the timestamp, level and thread tag.
			StringBuilder sb = new StringBuilder(message.Length + 30); // Note: allow for threadname overflowing slightly
			// Timestamps are in UTC, formatted as "yyyy-MM-dd HH:mm:ss.fff".
			sb.Append(DateTime.Now.ToUniversalTime().ToString("yyyy'-'MM'-'dd HH':'mm':'ss'.'fff"));
			sb.Append(' ');
			// Padding aligns the columns: "INFO" becomes "INFO ", and "ERROR" and "#####" are
			// already five characters. A line reads "<timestamp> WARN  [7] - text".
			sb.Append(level.PadRight(5));
			sb.Append(" [");

			// Unnamed threads fall back to the managed thread id.
			if (null != Thread.CurrentThread.Name && Thread.CurrentThread.Name.Length != 0)
				sb.Append(Thread.CurrentThread.Name);
			else
				sb.Append(Thread.CurrentThread.ManagedThreadId);

			sb.Append(']');		sb.Append(" - ");
			sb.Append(message);

			if(ex != null)
			{
				sb.Append(Environment.NewLine);
				sb.Append(ex.ToString());
			}

			writer.WriteLine(sb);
			// Flushing after every line keeps output from being lost if the process ends abruptly.
			writer.Flush();
		}

        static private void initOutputStream() {
            String logfilename = null;
            bool truncate = false;
            try {
                try {
                    logfilename = System.Environment.GetEnvironmentVariable(Logger.LogFileNamePropertyName);
                    // Convert.ToBoolean treats a missing variable as false. Any value other than
                    // "true" or "false" throws and is swallowed, leaving truncate false while the
                    // file name already read is kept.
                    truncate = Convert.ToBoolean(System.Environment.GetEnvironmentVariable(Logger.LogTruncatePropertyName));
                } catch (Exception) {
                }

                // A blank or whitespace-only name counts as unset, and logging stays on the
                // console.
                if (logfilename == null || 0 == logfilename.Trim().Length) {
                    logfilename = null;
                }

                if (logfilename != null) {
                    logfilename = logfilename.Trim();

                    TextWriter logfile = null;
                    // "stdout" and "stderr" are matched case-insensitively and send every level to
                    // that console stream.
                    if (logfilename.Equals("stdout", StringComparison.InvariantCultureIgnoreCase)) {
                        logfile = Console.Out;
                    } else if (logfilename.Equals("stderr", StringComparison.InvariantCultureIgnoreCase)) {
                        logfile = Console.Error;
                    } else if (logfilename.Length > 0 && !logfilename.Equals("stdout") && !logfilename.Equals("stderr")) {
                        FileInfo tempFile = new FileInfo(logfilename);
                        try {
                            // The append argument is !truncate, so the file is appended to unless
                            // truncation was requested.
                            logfile = new StreamWriter(logfilename, !truncate, System.Text.Encoding.Default);
                        } catch (System.IO.IOException) {
                            // On an open failure the writers keep their console defaults.
                            Console.Error.WriteLine("ERROR : Logger.SimpleLogger.InitOutputStream() - " +
                                "Failed to open log file for writing. FileName: " + tempFile.FullName);
                        }
                    }
                    if (logfile != null) {
                        // All levels share one writer, so error output also goes to the file
                        // instead of stderr.
                        s_debugWriter  = logfile;
                        s_infoWriter   = logfile;
                        s_warnWriter   = logfile;
                        s_errorWriter  = logfile;
                        s_fatalWriter  = logfile;
                        s_critWriter   = logfile;
                        s_forceWriter  = logfile;
                    }
                }
            } catch (System.Exception) {
            }
        }// InitOutputStream

		/// <summary>
		/// Log a debug level message.
		/// </summary>
		public virtual void Debug(string msg)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_DEBUG)
				{
					logMessage(s_debugWriter, "DEBUG", msg,null);
				}
			}
		}

		/// <summary>
		/// Log a debug level message and exception.
		/// </summary>
		public virtual void Debug(string msg, System.Exception ex)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_DEBUG)
				{
					logMessage(s_debugWriter, "DEBUG", msg, ex);
				}
			}
		}


		/// <summary>
		/// Log an info level message.
		/// </summary>
		public virtual void Info(string msg)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_INFO)
				{
					logMessage(s_infoWriter, "INFO", msg, null);
				}
			}
		}

		/// <summary>
		/// Log an info level message and exception.
		/// </summary>
		public virtual void Info(string msg, System.Exception ex)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_INFO)
				{
					logMessage(s_infoWriter, "INFO", msg, ex);
				}
			}
		}

		/// <summary>
		/// Log a warn level message.
		/// </summary>
		public virtual void Warn(string msg)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_WARN)
				{
					logMessage(s_warnWriter, "WARN", msg, null);
				}
			}
		}

		/// <summary>
		/// Log a warn level message and exception.
		/// </summary>
		public virtual void Warn(string msg, System.Exception ex)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_WARN)
				{
					logMessage(s_warnWriter, "WARN", msg, ex);
				}
			}
		}

		/// <summary>
		/// Log an error level message.
		/// </summary>
		public virtual void Error(string msg)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_ERROR)
				{
					logMessage(s_errorWriter, "ERROR", msg, null);
				}
			}
		}

		/// <summary>
		/// Log an error level message and exception.
		/// </summary>
		public virtual void Error(string msg, System.Exception ex)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_ERROR)
				{
					logMessage(s_errorWriter, "ERROR", msg, ex);
				}
			}
		}
		/// <summary>
		/// Log a fatal level message.
		/// </summary>
		public virtual void Fatal(string msg)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_FATAL)
				{
					logMessage(s_fatalWriter, "FATAL", msg, null);
				}
			}
		}
		/// <summary>
		/// Log a fatal level message and exception.
		/// </summary>
		public virtual void Fatal(string msg, System.Exception ex)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_FATAL)
				{
					logMessage(s_fatalWriter, "FATAL", msg, ex);
				}
			}
		}
		/// <summary>
		/// Log a crit level message.
		/// </summary>
		public virtual void Crit(string msg)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_CRIT)
				{
					logMessage(s_critWriter, "CRIT", msg, null);
				}
			}
		}
		/// <summary>
		/// Log a crit level message and exception.
		/// </summary>
		public virtual void Crit(string msg, System.Exception ex)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_CRIT)
				{
					logMessage(s_critWriter, "CRIT", msg, ex);
				}
			}
		}

		/// <summary>
		/// Log a force level message.
		/// </summary>
		public virtual void Force(string msg)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_FORCE)
				{
					logMessage(s_forceWriter, "#####", msg, null);
				}
			}
		}
		/// <summary>
		/// Log a force level message and exception.
		/// </summary>
		public virtual void Force(string msg, System.Exception ex)
		{
			// make this class thread-safe - basically we want to make sure all the logging calls happen sequentially.
			lock(writerLock)
			{
				if (LOG_FORCE)
				{
					logMessage(s_forceWriter, "#####", msg, ex);
				}
			}
		}



	} // SimpleLogger

} // namespace
