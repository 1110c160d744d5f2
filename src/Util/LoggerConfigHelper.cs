/*
 * Resolves logging settings for the Logger and Log4NetLogger classes by checking each setting
 * first in an environment variable, then in an application configuration section, and finally
 * falling back to a fixed default. The configuration section is read once, in the constructor,
 * while environment variables are read again on every getter call. Level strings become LogLevel
 * values by appending "Level" and parsing the result without regard to case. When parsing fails, a
 * fixed fallback level is returned instead.
 */
using System.Collections;
using System.Configuration;
using System;

namespace Almevex.Util
{
    internal class LoggerConfigHelper
    {
        /// <summary>
        /// Null when the section is absent, is not a dictionary, or could not be read; every getter
        /// checks for null before using it.
        /// </summary>
        private IDictionary appConfig;


        public LoggerConfigHelper() {
            // for "app.config" file
            try
            {
                // The section is looked up under the full type name of Logger, and any exception
                // while reading it is swallowed, so construction does not fail on bad
                // configuration.
                object config = ConfigurationManager.GetSection(typeof(Logger).FullName);
                appConfig = config as IDictionary;
            }
            catch
            {
            }
        }




        public string LoggerType() {
            string str = Environment.GetEnvironmentVariable(Logger.LogImplementationPropertyName);
            if (str != null)
                return str;
            if (appConfig != null && appConfig.Contains(Logger.LogImplementationConfigName))
                return (string)appConfig[Logger.LogImplementationConfigName];
            return Logger.DEFAULT_LOG_IMPL;
        }




        /// <summary>
        /// Uppercases whichever source supplies the value; null means neither source has it.
        /// </summary>
        private String BaseLogLevelString()
		{
			String str = Environment.GetEnvironmentVariable(Logger.BaseLogLevelPropertyName);
			if (str != null)
				return str.ToUpperInvariant();
			if (appConfig != null && appConfig.Contains(Logger.BaseLogLevelConfigName))
				return ((string)appConfig[Logger.BaseLogLevelConfigName]).ToUpperInvariant();

			return null;
		}

	    
		public LogLevel BaseLogLevel()
		{
			try
			{
				// The value plus "Level" is parsed ignoring case, so "warn" becomes WarnLevel;
				// anything that doesn't name a LogLevel member lands in the catch and yields
				// ErrorLevel.
				return (LogLevel) Enum.Parse(typeof(LogLevel), BaseLogLevelString() + "Level", true);
			}
			catch
			{
				return Almevex.LogLevel.ErrorLevel;
			}
		}

	    
		public bool BaseLogTruncate()
		{
			string str = Environment.GetEnvironmentVariable(Logger.BaseLogTruncatePropertyName);
			// Convert.ToBoolean parses "true" or "false" ignoring case; other text throws a
			// FormatException, which is not caught here.
			if (str != null)
				return Convert.ToBoolean(str);
			if (appConfig != null && appConfig.Contains(Logger.BaseLogTruncateConfigName))
				return Convert.ToBoolean(appConfig[Logger.BaseLogTruncateConfigName]);
			return false;
		}

	    
		public string BaseLogFile()
		{
			string str = Environment.GetEnvironmentVariable(Logger.BaseLogFilePropertyName);
			if (str != null)
				return str;
			if (appConfig != null && appConfig.Contains(Logger.BaseLogFileConfigName))
				return (string)appConfig[Logger.BaseLogFileConfigName];
			return null;
		}



		public bool LogTruncate()
		{
			string str = Environment.GetEnvironmentVariable(Logger.LogTruncatePropertyName);
			if (str != null)
				return Convert.ToBoolean(str);
			if (appConfig != null && appConfig.Contains(Logger.LogTruncateConfigName))
				return Convert.ToBoolean(appConfig[Logger.LogTruncateConfigName]);
			return false;
		}
        


		public string LogFile()
		{
			string str = Environment.GetEnvironmentVariable(Logger.LogFileNamePropertyName);
			if (str != null)
				return str;
			if (appConfig != null && appConfig.Contains(Logger.LogFileNameConfigName))
				return (string)appConfig[Logger.LogFileNameConfigName];
			return null;
		}
        

        private String LogLevelString() {
            String str = Environment.GetEnvironmentVariable(Logger.LogLevelPropertyName);
            if (str != null)
                return str;
            if (appConfig != null && appConfig.Contains(Logger.LogLevelConfigName))
                return (string)appConfig[Logger.LogLevelConfigName];
            return null;
        }





        /// <summary>
        /// True as soon as either source defines the key, even when its value is empty; Log4NetFile
        /// returns the value itself.
        /// </summary>
        public bool HasLog4NetFile() {
            string str = Environment.GetEnvironmentVariable(Log4NetLogger.Log4NetFilePropertyName);
            if (str != null)
                return true;
            if (appConfig != null && appConfig.Contains(Log4NetLogger.Log4NetFileConfigName))
                return true;
            return false;
        }


        public string Log4NetFile() {
            string str = Environment.GetEnvironmentVariable(Log4NetLogger.Log4NetFilePropertyName);
            if (str != null)
                return str;
            if (appConfig != null && appConfig.Contains(Log4NetLogger.Log4NetFileConfigName))
                return (string)appConfig[Log4NetLogger.Log4NetFileConfigName];
            return null;
        }


        public string Log4NetPattern() {
            string str = Environment.GetEnvironmentVariable(Log4NetLogger.Log4NetPatternPropertyName);
            if (str != null)
                return str;
            if (appConfig != null && appConfig.Contains(Log4NetLogger.Log4NetPatternConfigName))
                return (string)appConfig[Log4NetLogger.Log4NetPatternConfigName];
            // Unlike the other string getters here, this one falls back to the default pattern
            // rather than to null.
            return Log4NetLogger.Log4NetDefaultPattern;
        }




        public LogLevel LogLevel()
        {
            try
            {
                LogLevel level = (LogLevel)Enum.Parse(typeof(LogLevel), LogLevelString() + "Level", true);
                // TraceLevel is mapped down to DebugLevel, so a value of "trace" yields
                // DebugLevel.
                if (level == Almevex.LogLevel.TraceLevel)
                    return Almevex.LogLevel.DebugLevel;
                return level;
            }
            catch
            {
                // An unset or unparsable level string gives WarnLevel, a different fallback from
                // the ErrorLevel that BaseLogLevel returns.
                return Almevex.LogLevel.WarnLevel;
            }
        }
    }
}
