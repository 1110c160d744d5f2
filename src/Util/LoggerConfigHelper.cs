using System.Collections;
using System.Configuration;
using System;
using Almevex.Util;

namespace Almevex.Util
{
    internal class LoggerConfigHelper
    {
        private IDictionary appConfig;


        public LoggerConfigHelper() {
            // for "app.config" file
            try
            {
                object config = ConfigurationManager.GetSection(typeof(Logger).FullName);
                appConfig = config as IDictionary;
            }
            catch
            {
            }
        }




        public string LoggerType() {
            string str = Environment.GetEnvironmentVariable("ALMEVEX_LOG_IMPL");
            if (str != null)
                return str;
            if (appConfig != null && appConfig.Contains("loggerImpl"))
                return (string)appConfig["loggerImpl"];
            return Logger.DEFAULT_LOG_IMPL;
        }




        private String BaseLogLevelString()
		{
			String str = Environment.GetEnvironmentVariable("ALMEVEX_BASE_LOG_LEVEL");
			if (str != null)
				return str.ToUpperInvariant();
			if (appConfig != null && appConfig.Contains("baseLogLevel"))
				return ((string)appConfig["baseLogLevel"]).ToUpperInvariant();

			return null;
		}

	    
		public LogLevel BaseLogLevel()
		{
			try
			{
				return (LogLevel) Enum.Parse(typeof(LogLevel), BaseLogLevelString() + "Level", true);
			}
			catch
			{
				return Almevex.LogLevel.ErrorLevel;
			}
		}

	    
		public bool BaseLogTruncate()
		{
			string str = Environment.GetEnvironmentVariable("ALMEVEX_BASE_LOG_TRUNCATE");
			if (str != null)
				return Convert.ToBoolean(str);
			if (appConfig != null && appConfig.Contains("baseTruncate"))
				return Convert.ToBoolean(appConfig["baseTruncate"]);
			return false;
		}

	    
		public string BaseLogFile()
		{
			string str = Environment.GetEnvironmentVariable("ALMEVEX_BASE_LOG_FILE");
			if (str != null)
				return str;
			if (appConfig != null && appConfig.Contains("baseLogFile"))
				return (string)appConfig["baseLogFile"];
			return null;
		}



		public bool LogTruncate()
		{
			string str = Environment.GetEnvironmentVariable("ALMEVEX_LOG_TRUNCATE");
			if (str != null)
				return Convert.ToBoolean(str);
			if (appConfig != null && appConfig.Contains("truncate"))
				return Convert.ToBoolean(appConfig["truncate"]);
			return false;
		}
        


		public string LogFile()
		{
			string str = Environment.GetEnvironmentVariable("ALMEVEX_LOG_FILE");
			if (str != null)
				return str;
			if (appConfig != null && appConfig.Contains("logFile"))
				return (string)appConfig["logFile"];
			return null;
		}
        

        private String LogLevelString() {
            String str = Environment.GetEnvironmentVariable("ALMEVEX_LOG_LEVEL");
            if (str != null)
                return str;
            if (appConfig != null && appConfig.Contains("logLevel"))
                return (string)appConfig["logLevel"];
            return null;
        }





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
            return Log4NetLogger.Log4NetDefaultPattern;
        }




        public LogLevel LogLevel()
        {
            try
            {
                LogLevel level = (LogLevel)Enum.Parse(typeof(LogLevel), LogLevelString() + "Level", true);
                if (level == Almevex.LogLevel.TraceLevel)
                    return Almevex.LogLevel.DebugLevel;
                return level;
            }
            catch
            {
                return Almevex.LogLevel.WarnLevel;
            }
        }
    }
}
