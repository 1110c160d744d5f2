using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;
using log4net.Repository.Hierarchy;

// Logger implementation that works with Almevex's regular log properties controlled 
// by ALMEVEX_LOG_X and the log4net.dll provided by Apache.

namespace Almevex.Util
{
    internal class Log4NetLogger : ILogger
    {
        public const string Log4NetDefaultPattern = "%d %-5p [%t] - %m%n";
        public const string Log4NetPatternPropertyName = "ALMEVEX_LOG4NET_PATTERN";
        public const string Log4NetPatternConfigName = "log4netPattern";
        public const string Log4NetFilePropertyName = "ALMEVEX_LOG4NET_FILE";
        public const string Log4NetFileConfigName = "log4netFile";

        // Initial from the Logger constructor and never any other changes
        private string name;
        private log4net.ILog log4netLogger;


        // If log4net is used, use the parameters passed via Almevex.Util.Logger configuration;
        // so that ALMEVEX_LOG_* can override all the log4net parameters at app startup.
        // 
        // If log4net is configured via its own configuration mechanism (file), use the 
        // native log4net configuration, ignore the ALMEVEX_LOG_* variables.
        // Nevertheless, allow Logger.SetLogLevel() to work as it's the way
        // for users to use loggers in general. I.e. use the default ILogger.SetThreshold()
        // for non-log4net loggers from Logger.
        private static bool useALMEVEXLogLevel = true;


        // These are the needed non-standard logging levels
        static readonly Level CRIT_LEVEL = new Level(Level.Fatal.Value + 1, "CRIT");

        /// <summary>
        /// The custom levels order as Fatal &lt; CRIT (Fatal+1) &lt; FORCE (Fatal+2). A Fatal
        /// threshold still lets Crit and Force through, while a CRIT threshold blocks Fatal but not
        /// Force. The third argument is the display name used in output.
        /// </summary>
        static readonly Level FORCE_LEVEL = new Level(Level.Fatal.Value + 2, "FORCE",
                                                      "#####");

        /// <summary>
        /// Runs once, before the first instance is built, so the root repository is configured
        /// before any constructor fetches its log4net logger.
        /// </summary>
        static Log4NetLogger()
        {
            InitLoggingSystem();
        }


        // Sets the root logging level according to the values of specified properties.
        // Logging to console can not be turned off.
        private static void InitLoggingSystem()
        {
            // Log4net internal logger (very lazily, as Log4NetLogger.Info would cause recursion because log4net internal logger has no ALMEVEX_LOG4... specified)
            log4net.Repository.Hierarchy.Hierarchy hier = (Hierarchy) log4net.LogManager.GetRepository();

            // Registered before the config file is read, so that file can name CRIT and FORCE as
            // levels.
            hier.LevelMap.Add(CRIT_LEVEL);
            hier.LevelMap.Add(FORCE_LEVEL);
            ILog log4netInternalLogger = new LogImpl(hier.Root);

            string logFileName = null;
            log4net.Repository.Hierarchy.Logger root = hier.Root;

            // Configure from file
            LoggerConfigHelper loggerConfigHelper = new LoggerConfigHelper();
            string log4NetFile = loggerConfigHelper.Log4NetFile();
            if (log4NetFile != null)
            {
                try
                {
                    // A failure here is only reported. Root then has no appenders, so the
                    // ALMEVEX_LOG path below configures output instead.
                    XmlConfigurator.Configure(new FileInfo(log4NetFile));
                }
                catch (Exception)
                {
                    if (!Logger.suppressLoggerInitializationMessages)
                        log4netInternalLogger.Info("Log4NetLogger.InitLoggingSystem() - Failed to load log4net config file " + log4NetFile + ".");
                }
            }
            string log4NetPattern = loggerConfigHelper.Log4NetPattern();
            if (log4NetPattern == null)
                log4NetPattern = Log4NetDefaultPattern;
            // This layout is used only by the appenders created below. A log4net config file keeps
            // its own layouts.
            ILayout pattern = new PatternLayout(log4NetPattern);

            // Switch off useALMEVEXLogLevel if log4net was configured other than by ALMEVEX_LOG_X properties
            IAppender app = null;
            System.Collections.ICollection appenders = root.Appenders;
            // Only appenders on the root logger count. A config file that attaches appenders only
            // to named loggers leaves the ALMEVEX_LOG settings in force.
            if (appenders.Count > 0) 
            {
                // This flag is static and set during type initialization, so it covers every
                // instance: constructors then leave levels to the config file.
                useALMEVEXLogLevel = false;
                if (!Logger.suppressLoggerInitializationMessages)
                    log4netInternalLogger.Info("Log4NetLogger.InitLoggingSystem() - Configured logging based on a log4net config file. Using those setting and will IGNORE all ALMEVEX_LOG properties and environment variables.");
            } 

            // Configure the appender (kind of output channel) from ALMEVEX_LOG_X properties
            else 
            {
                // If the logfile property was defined, we'll try to create a FileAppender, otherwise default to console
                try
                {
                    // The file name is read only from the environment, not through
                    // LoggerConfigHelper.
                    logFileName = Environment.GetEnvironmentVariable(Logger.LogFileNamePropertyName);

                    if (null != logFileName)
                    {
                        logFileName = logFileName.Trim();
                        // The comparison runs after trimming and is case-sensitive. " stdout "
                        // selects the console, while "STDOUT" creates a file of that name.
                        if (logFileName.Length > 0 && !logFileName.Equals("stdout") && !logFileName.Equals("stderr"))
                        {
                            try
                            {
                                FileAppender fileAppender = new FileAppender();
                                fileAppender.Layout = pattern;
                                fileAppender.File = logFileName;
                                // Appends across runs instead of truncating, and writes UTF-8.
                                fileAppender.AppendToFile = true;
                                fileAppender.Encoding = System.Text.Encoding.UTF8;
                                fileAppender.ActivateOptions();
                                app = fileAppender;
                                BasicConfigurator.Configure(hier, app);
                                if (!Logger.suppressLoggerInitializationMessages)
                                    log4netInternalLogger.Info("Log4NetLogger.InitLoggingSystem() - Created a FileAppender for filename: \"" + logFileName + "\".");
                            }
                            catch (Exception)
                            {
                                app = new ConsoleAppender();
                                ((ConsoleAppender)app).Layout = pattern;
                                BasicConfigurator.Configure(hier, app);
                                // Unlike the other messages, this warning ignores
                                // suppressLoggerInitializationMessages.
                                log4netInternalLogger.Warn("Log4NetLogger.InitLoggingSystem() - Failed to create a FileAppender for filename: \"" + logFileName + "\".");
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Reached when the variable is unset or blank, is stdout or stderr, or reading it
                // threw. All of these cases end on the console.
                if (null == app)
                {
                    // File is not specified or not available: create a console appender
                    app = new ConsoleAppender();
                    ((ConsoleAppender)app).Layout = pattern;
                    BasicConfigurator.Configure(hier, app);
                    if (!Logger.suppressLoggerInitializationMessages)
                        log4netInternalLogger.Info("Log4NetLogger.InitLoggingSystem() - Created a ConsoleAppender.");
                }

                if (!Logger.suppressLoggerInitializationMessages)
                    log4netInternalLogger.Info("Log4NetLogger.InitLoggingSystem() - Configured logging based on ALMEVEX_LOG properties and environment variables.");

                // Report the log level to ALMEVEX_LOG_LEVEL property users expect.
                try
                {
                    // This only reports the level. The threshold is applied per logger in the
                    // constructor, not on root.
                    Level rootLogLevel = almevexLevelToLog4net(loggerConfigHelper.LogLevel());
                    if (!Logger.suppressLoggerInitializationMessages)
                        log4netInternalLogger.Info("Log4NetLogger.InitLoggingSystem() - Default log level will be: " + rootLogLevel.ToString());
                }
                catch (Exception)
                {
                }
            }
        }

        private static Level almevexLevelToLog4net(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.OffLevel:   return Level.Off;
                case LogLevel.ForceLevel: return FORCE_LEVEL;
                case LogLevel.CritLevel:  return CRIT_LEVEL;
                case LogLevel.FatalLevel: return Level.Fatal;
                case LogLevel.ErrorLevel: return Level.Error;
                case LogLevel.WarnLevel:  return Level.Warn;
                case LogLevel.InfoLevel:  return Level.Info;
                case LogLevel.DebugLevel: return Level.Debug;
                // Unknown values fall back to Warn, the same level the constructor uses when the
                // configuration cannot be read.
                default:                  return Level.Warn;
            }
        }


        // Constructor. Sets the threshold from the configured log level
        // unless log4net was configured from its own file.
        //
        // @param name Name of the logger, usually the name of the class or object.
        internal Log4NetLogger(string name)
        {
            this.name = name;
            // Hierarchy loggers are unique by name, so instances with the same name share one
            // level.
            log4netLogger = LogManager.GetLogger(name);

            // Used to define logging level for this object
            if (useALMEVEXLogLevel)
            {
                // Warn is kept if LoggerConfigHelper throws.
                LogLevel level = LogLevel.WarnLevel;
                try
                {
                    LoggerConfigHelper loggerConfigHelper = new LoggerConfigHelper();
                    level = loggerConfigHelper.LogLevel();
                }
                catch (Exception)
                {
                }
                SetThreshold(level);
            }
        }


        // The methods that are specified by ILogger.cs

        //
        // Threadsafe method to set the Threshold
        //
        // @param level the LogLevel to set the threshold to.
        //
        public void SetThreshold(LogLevel level)
        {
            // Locks the same object as the logging methods, so a level change and a message from
            // this instance never interleave.
            lock (log4netLogger)
            {
                // The cast below holds because the repository is a Hierarchy. The DEBUG message is
                // filtered by the new threshold, so it appears only when the level now admits
                // debug.
                Level enumeratedSetting = almevexLevelToLog4net(level);
                ((log4net.Repository.Hierarchy.Logger)log4netLogger.Logger).Level = enumeratedSetting;
                // This "double-logging" is intentional. Some user reported to miss the info that the log level is now debug for AlmevexLogHandler.
                Debug("Log4NetLogger.SetThreshold(String) - [" + name + "] - Log level set to DEBUG.");
            }
        }


        /// <summary>
        /// Returns true if debug level enabled.
        /// </summary>
        /// <returns></returns>
        public virtual bool DebugEnabled()
        {
            return log4netLogger.IsDebugEnabled;
        }

        /// <summary>
        /// Returns true if info level enabled.
        /// </summary>
        /// <returns></returns>
        public virtual bool InfoEnabled()
        {
            return log4netLogger.IsInfoEnabled;
        }

        /// <summary>
        /// Returns true if warn level enabled.
        /// </summary>
        /// <returns></returns>
        public virtual bool WarnEnabled()
        {
            return log4netLogger.IsWarnEnabled;
        }

        /// <summary>
        /// Returns true if error level enabled.
        /// </summary>
        /// <returns></returns>
        public virtual bool ErrorEnabled()
        {
            return log4netLogger.IsErrorEnabled;
        }

        /// <summary>
        /// Returns true if fatal level enabled.
        /// </summary>
        /// <returns></returns>
        public virtual bool FatalEnabled()
        {
            return log4netLogger.IsFatalEnabled;
        }


        // Returns true if crit level enabled.
        // @return True if crit level logging is enabled.
        public virtual bool CritEnabled()
        {
            // Checks against the custom level's value, so this is true under the default Warn
            // threshold.
            return log4netLogger.Logger.IsEnabledFor(CRIT_LEVEL);
        }


        // Returns true if force level enabled.
        // @return True if force level logging is enabled.
        public virtual bool ForceEnabled()
        {
            return log4netLogger.Logger.IsEnabledFor(FORCE_LEVEL);
        }


        /// <summary>
        /// Logs a debug message with the configured logger.
        /// The use of string.Format() is discouraged at debug level for performance reasons. Instead,
        /// the string should be pre-formatted and passed to this method.
        /// </summary>
        /// <param name="msg">The pre-formatted message to log.</param>
        public virtual void Debug(string msg)
        {
            lock (log4netLogger)
            {
                log4netLogger.Debug(msg);
            }
        }

        /// <summary>
        /// Logs a debug message and a stacktrace with the configured logger.
        /// The use of string.Format() is discouraged at debug level for performance reasons. Instead,
        /// the string should be pre-formatted and passed to this method.
        /// </summary>
        /// <param name="msg">The pre-formatted message to log.</param>
        /// <param name="ex">An Exception to print.</param>
        public virtual void Debug(string msg, Exception ex)
        {
            lock (log4netLogger)
            {
                log4netLogger.Debug(msg, ex);
            }
        }

        /// <summary>
        /// Logs an info message with the configured logger.
        /// </summary>
        /// <param name="msg">The pre-formatted message to log.</param>
        public virtual void Info(string msg)
        {
            lock (log4netLogger)
            {
                log4netLogger.Info(msg);
            }
        }

        /// <summary>
        /// Logs a info message and a stacktrace with the configured logger.
        /// </summary>
        /// <param name="msg">The pre-formatted message to log.</param>
        /// <param name="ex">An Exception to print.</param>
        public virtual void Info(string msg, Exception ex)
        {
            lock (log4netLogger)
            {
                log4netLogger.Info(msg, ex);
            }
        }

        /// <summary>
        /// Logs a warning message with the configured logger.
        /// </summary>
        /// <param name="msg">The pre-formatted message to log.</param>
        public virtual void Warn(string msg)
        {
            lock (log4netLogger)
            {
                log4netLogger.Warn(msg);
            }
        }

        /// <summary>
        /// Logs a warning message and a stacktrace with the configured logger.
        /// </summary>
        /// <param name="msg">The pre-formatted message to log.</param>
        /// <param name="ex">An Exception to print.</param>
        public virtual void Warn(string msg, Exception ex)
        {
            lock (log4netLogger)
            {
                log4netLogger.Warn(msg, ex);
            }
        }

        /// <summary>
        /// Logs an error message with the configured logger.
        /// </summary>
        /// <param name="msg">The pre-formatted message to log.</param>
        public virtual void Error(string msg)
        {
            lock (log4netLogger)
            {
                log4netLogger.Error(msg);
            }
        }

        /// <summary>
        /// Logs an error message and a stacktrace with the configured logger.
        /// </summary>
        /// <param name="msg">The pre-formatted message to log.</param>
        /// <param name="ex">An Exception to print.</param>
        public virtual void Error(string msg, Exception ex)
        {
            lock (log4netLogger)
            {
                log4netLogger.Error(msg, ex);
            }
        }

        /// <summary>
        /// Logs a fatal error message with the configured logger.
        /// </summary>
        /// <param name="msg">The pre-formatted message to log.</param>
        public virtual void Fatal(string msg)
        {
            lock (log4netLogger)
            {
                log4netLogger.Fatal(msg);
            }
        }

        /// <summary>
        /// Logs a fatal error message and a stacktrace with the configured logger.
        /// </summary>
        /// <param name="msg">The pre-formatted message to log.</param>
        /// <param name="ex">An Exception to print.</param>
        public virtual void Fatal(string msg, Exception ex)
        {
            lock (log4netLogger)
            {
                log4netLogger.Fatal(msg, ex);
            }
        }


        // Logs a message at crit level with the configured logger.
        // @param msg The pre-formatted message to log.
        public virtual void Crit(string msg)
        {
            lock (log4netLogger)
            {
                // ILog has no crit method, so the event is built by hand. GetType() marks the
                // stack boundary log4net uses to find the caller.
                log4netLogger.Logger.Log(new LoggingEvent(GetType(), log4netLogger.Logger.Repository, log4netLogger.Logger.Name, CRIT_LEVEL, msg, null));
            }
        }


        // Logs a message and stacktrace at crit level with the configured logger.
        // @param msg The pre-formatted message to log.
        // @param ex  An exception to log.
        public virtual void Crit(string msg, Exception ex)
        {
            lock (log4netLogger)
            {
                log4netLogger.Logger.Log(new LoggingEvent(GetType(), log4netLogger.Logger.Repository, log4netLogger.Logger.Name, CRIT_LEVEL, msg, ex));
            }
        }


        // Logs a message at force level with the configured logger.
        // @param msg The pre-formatted message to log.
        public virtual void Force(string msg)
        {
            lock (log4netLogger)
            {
                // Same as Crit, but at FORCE_LEVEL.
                log4netLogger.Logger.Log(new LoggingEvent(GetType(), log4netLogger.Logger.Repository, log4netLogger.Logger.Name, FORCE_LEVEL, msg, null));
            }
        }


        // Logs a message and stacktrace at force level with the configured logger.
        // @param msg The pre-formatted message to log.
        // @param ex  An exception to log.
        public virtual void Force(string msg, Exception ex)
        {
            lock (log4netLogger)
            {
                log4netLogger.Logger.Log(new LoggingEvent(GetType(), log4netLogger.Logger.Repository, log4netLogger.Logger.Name, FORCE_LEVEL, msg, ex));
            }
        }
    }
}
