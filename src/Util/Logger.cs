using System;
using System.IO;
using System.Globalization;
using System.Reflection;
using Almevex.Engine;

namespace Almevex.Util
{
	/// <summary>
	/// An interface for logging facilities.
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// A system property that the logging framework checks for the logging level
		/// that will be used if none is specified in a logging configuration file.
		/// </summary>
		public const string LogLevelPropertyName = "ALMEVEX_LOG_LEVEL";
		/// <summary>
		/// The name of the logging level property in configuration files.
		/// </summary>
		public const string LogLevelConfigName = "logLevel";
		/// <summary>
		/// A system property that the logging framework checks for whether to truncate log files
		/// that will be used if none is specified in a logging configuration file.
		/// </summary>
		public const string LogTruncatePropertyName = "ALMEVEX_LOG_TRUNCATE";
		/// <summary>
		/// The name of the log truncation property in configuration files.
		/// </summary>
		public const string LogTruncateConfigName = "truncate";
		/// <summary>
		/// A system property that the logging framework checks for the base logging level
		/// that will be used if none is specified in a logging configuration file.
		/// </summary>
		public const string BaseLogLevelPropertyName = "ALMEVEX_BASE_LOG_LEVEL";
		/// <summary>
		/// The name of the base logging level property in configuration files.
		/// </summary>
		public const string BaseLogLevelConfigName = "baseLogLevel";
		/// <summary>
		/// A system property that the logging framework checks for whether to truncate the base log file
		/// that will be used if none is specified in a logging configuration file.
		/// </summary>
		public const string BaseLogTruncatePropertyName = "ALMEVEX_BASE_LOG_TRUNCATE";
		/// <summary>
		/// The name of the base log truncation property in configuration files.
		/// </summary>
		public const string BaseLogTruncateConfigName = "baseTruncate";
		/// <summary>
		/// A system property that the logging framework checks for the base log file
		/// that will be used if none is specified in a logging configuration file.
		/// </summary>
		public const string BaseLogFilePropertyName = "ALMEVEX_BASE_LOG_FILE";
		/// <summary>
		/// The name of the base log file property in configuration files.
		/// </summary>
		public const string BaseLogFileConfigName = "baseLogFile";
		/// <summary>
		/// Name of the property that the logging framework checks to find an alternate name for the log file. This 
		/// setting is ignored if a config file is specified.  Note that this property can still be overridden in 
		/// a logging configuration file.
		/// </summary>
		public const string LogFileNamePropertyName = "ALMEVEX_LOG_FILE";
		/// <summary>
		/// The name of the log file property in configuration files.
		/// </summary>
		public const string LogFileNameConfigName = "logFile";
		internal const string LogBreakLine = "================================================================================";

		/// <summary>
		/// The default log file name.
		/// </summary>
		public const String DefaultLogFileName = null;
		/// <summary>
		/// The default logging level.
		/// </summary>
		public const LogLevel DefaultLogLevel = LogLevel.WarnLevel;

		/// <summary>
		/// The default Base logging level.
		/// </summary>
		public const LogLevel DefaultBaseLogLevel = LogLevel.ErrorLevel;
		internal static readonly bool suppressLoggerInitializationMessages;
		/// <summary>
		/// System Property name for the logging implementation
		/// </summary>
		public const string LogImplementationPropertyName = "ALMEVEX_LOG_IMPL";
		/// <summary>
		/// Configuration Name of logging implementation.
		/// </summary>
		public const string LogImplementationConfigName = "loggerImpl";
		/// <summary>
		/// An comment containing information about the Almevex version running the current code.
		/// </summary>
		public static readonly string VersionComment = "Almevex Platform Version: " + Versions.BuildNumber;
		/// <summary>
		/// Static initializers run before the static constructor body, so this is the class-load
		/// time in local time, as shown in the banner.
		/// </summary>
		internal static readonly DateTime LOG_START_TIME = System.DateTime.Now;

		private static readonly string SIMPLE_LOG_IMPL = "SIMPLE";
		private static readonly string LOG4NET_LOG_IMPL = "LOG4NET";

		/// <summary>
		/// Must stay after SIMPLE_LOG_IMPL. Static fields initialize in textual order, so placed
		/// earlier this would read null; the same holds for the two type fields below.
		/// </summary>
		internal static readonly string DEFAULT_LOG_IMPL = SIMPLE_LOG_IMPL;
		private static readonly Type SIMPLE_LOGGER_TYPE = typeof(SimpleLogger);
		private static readonly Type LOG4NET_LOGGER_TYPE = typeof(Log4NetLogger);
		private static readonly Type DEFAULT_LOGGER_TYPE = SIMPLE_LOGGER_TYPE;
		private static Type _LoggerType = DEFAULT_LOGGER_TYPE;
		/// <summary>
		/// Gets or sets the logger type.
		/// </summary>
		/// <value>The type of the logger.</value>
		public static Type LoggerType
		{
			get { return _LoggerType; }
			// Only loggers created afterwards are affected; existing ones keep their delegate.
			set { _LoggerType = value; }
		}

		/// <summary>
		/// Static setup runs once, before the first logger is created. Every step sits in one try,
		/// so an exception from any config read ends the setup early. A truncate value other than
		/// "true" or "false" is one such case. The steps after it are then skipped, leaving the
		/// simple logger, no base level applied and the banner not suppressed.
		/// </summary>
		static Logger()
		{
			try
			{
				LoggerConfigHelper helper = new LoggerConfigHelper();
				string baseLogfilename = helper.BaseLogFile();
				LogLevel baselevel = helper.BaseLogLevel();
				bool truncateBaseFile = helper.BaseLogTruncate();

				// Convert.ToBoolean gives false for a missing variable and throws for anything
				// other than "true" or "false". Since the throw is caught with the flag still
				// false, only "true" in any case silences the banner.
				suppressLoggerInitializationMessages = Convert.ToBoolean(System.Environment.GetEnvironmentVariable("Almevex.Util.Logger.SuppressInitMessages"), CultureInfo.InvariantCulture);

				string loggerImpl = helper.LoggerType() ?? DEFAULT_LOG_IMPL;
				// Matching ignores case, so "log4net" and "Log4Net" both select the log4net
				// logger.
				if (LOG4NET_LOG_IMPL.ToUpper(CultureInfo.InvariantCulture).Equals(loggerImpl.ToUpper(CultureInfo.InvariantCulture)))
				{
					LoggerType = LOG4NET_LOGGER_TYPE;
				}
				else if (!SIMPLE_LOG_IMPL.ToUpper(CultureInfo.InvariantCulture).Equals(loggerImpl.ToUpper(CultureInfo.InvariantCulture)))
				{
					// Any other value is taken as a type name. An unknown name returns null and
					// keeps the current type. Whether the type fits is checked only when a logger
					// is constructed.
					Type loggertype = Type.GetType(loggerImpl, false);
					if(loggertype != null) LoggerType = loggertype;
				}

				// The base file is set only when one is configured, but the base level is always
				// applied, falling back to ErrorLevel.
				if (baseLogfilename != null)
                {
					Api.SetLogFile(baseLogfilename, truncateBaseFile);
                }
				Api.SetLogLevel(baselevel);
			}
			catch (Exception)
			{
			}
		    // Runs after the try, so the banner is written even when setup failed, using whatever
		    // logger type was chosen by then.
		    if (!suppressLoggerInitializationMessages)
		    {
                Logger logger = Logger.GetLogger();
                logger.Info("");
                logger.Info(LogBreakLine);
                logger.Info("Logging begins at: " + LOG_START_TIME);
                logger.Info(VersionComment + " on .NET version: " + System.Environment.Version);
                logger.Info(LogBreakLine);
                logger.Info("");
            }
		}

		private static void WriteStackTrace(Exception exception, TextWriter stream)
		{
			stream.Write(exception.StackTrace);
			stream.Flush();
		}

		// get default logger
		/// <summary>
		/// Get the logger for the default ("Default") category.
		/// </summary>
		/// <returns>The logger.</returns>
		public static Logger GetLogger()
		{
			return GetLogger("Default");
		}
		/// <summary>
		/// Get the logger for the specified category.
		/// </summary>
		/// <param name="name">The category name.</param>
		/// <returns>The logger.</returns>
		public static Logger GetLogger(string name)
		{
			// A new Logger and delegate are built by reflection on every call and nothing is
			// cached, so keeping the result avoids repeating that work.
			return new Logger(name);
		}
		/// <summary>
		/// Get the logger for the specified type.
		/// </summary>
		/// <param name="cls">The type.</param>
		/// <returns>The logger.</returns>
		public static Logger GetLogger(Type cls)
		{
			// cls must not be null; the category is the namespace-qualified type name.
			return GetLogger(cls.FullName);
		}

		private readonly ILogger _delegateLogger;
		private Logger(string name)
		{
			// IsAssignableFrom(null) is false, so a null type also falls back here. The reset
			// changes the shared static type for all later loggers.
			if (!typeof(ILogger).IsAssignableFrom(LoggerType))
				LoggerType = DEFAULT_LOGGER_TYPE;

			try
			{
				// NonPublic is included so a delegate type may keep its constructor non-public.
				// The constructor must take the category name as its only argument.
				_delegateLogger = (ILogger)Activator.CreateInstance(LoggerType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { name }, null);
			}
			catch
			{
				// A failed custom or log4net type is replaced globally by the simple logger, and
				// the new delegate records the switch as a warning. If the simple logger itself
				// fails, only a console line is written.
				if(LoggerType != DEFAULT_LOGGER_TYPE)
				{
					try
					{
						//Default to simpleLogger
						LoggerType = DEFAULT_LOGGER_TYPE;
						_delegateLogger = (ILogger)Activator.CreateInstance(LoggerType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { name }, null);
						_delegateLogger.Warn("Failed to create Logger, reverted to the Default Logger");
					}
					catch
					{
						System.Console.WriteLine("Failed to create logger");
					}
				}
				else
				{
					System.Console.WriteLine("Failed to create logger");
				}
			}
		}
		/// <summary>
		/// Sets the logging threshold for this logger.
		/// </summary>
		/// <param name="level">The verbosity level.</param>
		public void SetThreshold(LogLevel level)
		{
			_delegateLogger.SetThreshold(level);
		}

		/// <summary>
		/// Check whether debug level messages are enabled for this logger.
		/// </summary>
		/// <returns><code>true</code> if enabled, <code>false</code> otherwise.</returns>
		public virtual bool DebugEnabled()
		{
			return _delegateLogger.DebugEnabled();
		}

		/// <summary>
		/// Check whether info level messages are enabled for this logger.
		/// </summary>
		/// <returns><code>true</code> if enabled, <code>false</code> otherwise.</returns>
		public virtual bool InfoEnabled()
		{
			return _delegateLogger.InfoEnabled();
		}
		/// <summary>
		/// Check whether warning level messages are enabled for this logger.
		/// </summary>
		/// <returns><code>true</code> if enabled, <code>false</code> otherwise.</returns>
		public virtual bool WarnEnabled()
		{
			return _delegateLogger.WarnEnabled();
		}
		/// <summary>
		/// Check whether error level messages are enabled for this logger.
		/// </summary>
		/// <returns><code>true</code> if enabled, <code>false</code> otherwise.</returns>
		public virtual bool ErrorEnabled()
		{
			return _delegateLogger.ErrorEnabled();
		}
		/// <summary>
		/// Check whether fatal level messages are enabled for this logger.
		/// </summary>
		/// <returns><code>true</code> if enabled, <code>false</code> otherwise.</returns>
		public virtual bool FatalEnabled()
		{
			return _delegateLogger.FatalEnabled();
		}
		/// <summary>
		/// Check whether crit level messages are enabled for this logger.
		/// </summary>
		/// <returns><code>true</code> if enabled, <code>false</code> otherwise.</returns>
		public virtual bool CritEnabled()
		{
			return _delegateLogger.CritEnabled();
		}

		/// <summary>
		/// Check whether force level messages are enabled for this logger.
		/// </summary>
		/// <returns><code>true</code> if enabled, <code>false</code> otherwise.</returns>
		public virtual bool ForceEnabled()
		{
			return _delegateLogger.ForceEnabled();
		}

        /// <summary>
        /// Formats only when arguments are given, so a message with no args is logged verbatim:
        /// Info("{x}") writes "{x}" rather than throwing. A bad format, such as "{1}" with one
        /// argument, is logged unformatted with a note giving the argument count and the exception
        /// message. A null args array fails its Length check inside the try and is reported as 0
        /// arguments.
        /// </summary>
        private static string maybeFormat(string msg, object[] args) {
            try {
                if (args.Length > 0)
                    return String.Format(CultureInfo.InvariantCulture, msg, args);
            } catch (Exception e) {
                if (args == null) args = new object[0];
                return msg+" (failed to format "+args.Length+" message format argument(s) due to: "+e.Message+")";
            }
            return msg;
        }

        /// <summary>
        /// Log debug level message.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="args">The arguments.</param>
        public void Debug(string msg, params object[] args)
        {
            // The enabled check is made only when there are arguments, to skip formatting that
            // would be discarded. A plain message goes straight to the delegate, which applies its
            // own threshold.
            if (args.Length > 0 && !_delegateLogger.DebugEnabled()) return;
            _delegateLogger.Debug(maybeFormat(msg, args));
        }

        /// <summary>
        /// Log debug level message/exception.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="ex">Exception.</param>
        /// <param name="args">The message arguments.</param>
        public void Debug(string msg, Exception ex, params object[] args)
        {
            if (args.Length > 0 && !_delegateLogger.DebugEnabled()) return;
            _delegateLogger.Debug(maybeFormat(msg, args), ex);
        }

        /// <summary>
        /// Log an info level message.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="args">The message arguments.</param>
        public void Info(string msg, params object[] args)
        {
            // Unlike Debug, Info and the levels above it format their arguments even when the
            // level is off.
            _delegateLogger.Info(maybeFormat(msg, args));
        }

        /// <summary>
        /// Log an info level message/exception.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="ex">Exception.</param>
        /// <param name="args">The message arguments.</param>
        public void Info(string msg, Exception ex, params object[] args)
        {
            _delegateLogger.Info(maybeFormat(msg, args), ex);
        }

        /// <summary>
        /// Log a warning level message.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="args">The message arguments.</param>
        public void Warn(string msg, params object[] args)
        {
            _delegateLogger.Warn(maybeFormat(msg, args));
        }

        /// <summary>
        /// Log a warning level message/exception.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="ex">Exception.</param>
        /// <param name="args">The message arguments.</param>
        public void Warn(string msg, Exception ex, params object[] args)
        {
            _delegateLogger.Warn(maybeFormat(msg, args), ex);
        }

        /// <summary>
        /// Log a warning level message/exception, but only include the stack trace at debug log level.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="ex">Exception, whose stack trace will be included at Debug level only.</param>
        /// <param name="args">The message arguments.</param>
        public void WarnWithDebugStackTrace(string msg, Exception ex, params object[] args)
        {
            // Nothing is written, not even the Debug entry, unless Warn is enabled. The exception
            // text is appended with no separator, so the format should end with one. For example,
            // "Save failed: " gives "Save failed: disk full". ex must not be null.
            if (_delegateLogger.WarnEnabled())
            {
                string message = maybeFormat(msg, args);
                _delegateLogger.Warn(message + getMessageFromException(ex));
                _delegateLogger.Debug(message, ex);
            }
        }


        /// <summary>
        /// Log an error level message.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="args">The message arguments.</param>
        public void Error(string msg, params object[] args)
        {
            _delegateLogger.Error(maybeFormat(msg, args));
        }

        /// <summary>
        /// Log an error level message/exception.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="ex">Exception.</param>
        /// <param name="args">The message arguments.</param>
        public void Error(string msg, Exception ex, params object[] args)
        {
            _delegateLogger.Error(maybeFormat(msg, args), ex);
        }

        /// <summary>
        /// Log a error level message/exception, but only include the stack trace at debug log level.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="ex">Exception, whose stack trace will be included at Debug level only.</param>
        /// <param name="args">The message arguments.</param>
        public void ErrorWithDebugStackTrace(string msg, Exception ex, params object[] args)
        {
            // Same pattern as WarnWithDebugStackTrace, gated on Error instead of Warn.
            if (_delegateLogger.ErrorEnabled())
            {
                string message = maybeFormat(msg, args);
                _delegateLogger.Error(message + getMessageFromException(ex));
                _delegateLogger.Debug(message, ex);
            }
        }


        /// <summary>
        /// Log a fatal level message.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="args">The message arguments.</param>
        public void Fatal(string msg, params object[] args)
        {
            _delegateLogger.Fatal(maybeFormat(msg, args));
        }

        /// <summary>
        /// Log a fatal level message/exception.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="ex">Exception.</param>
        /// <param name="args">The message arguments.</param>
        public void Fatal(string msg, Exception ex, params object[] args)
        {
            _delegateLogger.Fatal(maybeFormat(msg, args), ex);
        }


        /// <summary>
        /// Log a crit level message.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="args">The message arguments.</param>
        public void Crit(string msg, params object[] args)
        {
            _delegateLogger.Crit(maybeFormat(msg, args));
        }

        /// <summary>
        /// Log a crit level message/exception.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="ex">Exception.</param>
        /// <param name="args">The message arguments.</param>
        public void Crit(string msg, Exception ex, params object[] args)
        {
            _delegateLogger.Crit(maybeFormat(msg, args), ex);
        }

        /// <summary>
        /// Log a force level message.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="args">The message arguments.</param>
        public void Force(string msg, params object[] args)
        {
            _delegateLogger.Force(maybeFormat(msg, args));
        }

        /// <summary>
        /// Log a force level message/exception.
        /// </summary>
        /// <param name="msg">The message format.</param>
        /// <param name="ex">Exception.</param>
        /// <param name="args">The message arguments.</param>
        public void Force(string msg, Exception ex, params object[] args)
        {
            _delegateLogger.Force(maybeFormat(msg, args), ex);
        }

		/// <summary>
		/// A null or empty message falls back to the full type name, e.g.
		/// "System.InvalidOperationException"; otherwise surrounding whitespace is trimmed.
		/// </summary>
		private static string getMessageFromException(Exception ex)
		{
			// Use the exception message, or the exception type name if there is none
			if(!String.IsNullOrEmpty(ex.Message))
			{
				return ex.Message.Trim();
			}
			else
			{
				return ex.GetType().FullName;
			}
		}

	} // Logger

}
