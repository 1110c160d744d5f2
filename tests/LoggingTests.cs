/*
 * Checks that each logging implementation chosen by ALMEVEX_LOG_IMPL writes to the file named in
 * ALMEVEX_LOG_FILE, at the level in ALMEVEX_LOG_LEVEL, and honours a threshold set later. The
 * logger types come from a fresh collectible copy of the assembly, so the test reaches them only
 * by reflection and by their names, never through typeof.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace AlmevexTests
{
    /// <summary>
    /// The logger reads ALMEVEX_LOG_* once, when it is first used; each test loads a fresh copy of the
    /// library so that the variables it sets are the ones read.
    /// </summary>
    public class LoggingTests
    {
        /// <summary>
        /// The variables are set before the copy is loaded so its first use reads them, and they
        /// are cleared in finally so later tests inherit none. A Guid in the file name keeps runs
        /// apart, and the file is read only after the callback has logged.
        /// </summary>
        private static string LogThroughFreshLibrary(string impl, string level, Action<object, Type> log)
        {
            string file = Path.Combine(Path.GetTempPath(), "almevex-" + impl + "-" + Guid.NewGuid() + ".log");
            Environment.SetEnvironmentVariable("ALMEVEX_LOG_IMPL", impl);
            Environment.SetEnvironmentVariable("ALMEVEX_LOG_LEVEL", level);
            Environment.SetEnvironmentVariable("ALMEVEX_LOG_FILE", file);
            try
            {
                // Collectible and named after impl. Its types differ from the test's own copy of
                // Almevex, so the Logger and LogLevel types are fetched by name from this copy.
                AssemblyLoadContext context = new AssemblyLoadContext(impl, true);
                Assembly library = context.LoadFromAssemblyPath(typeof(Almevex.Util.Logger).Assembly.Location);
                Type loggerType = library.GetType("Almevex.Util.Logger");
                // The static GetLogger(string) is invoked with the name "test." plus the
                // implementation.
                object logger = loggerType.GetMethod("GetLogger", new[] { typeof(string) }).Invoke(null, new object[] { "test." + impl });
                log(logger, library.GetType("Almevex.LogLevel"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ALMEVEX_LOG_IMPL", null);
                Environment.SetEnvironmentVariable("ALMEVEX_LOG_LEVEL", null);
                Environment.SetEnvironmentVariable("ALMEVEX_LOG_FILE", null);
            }
            return File.ReadAllText(file);
        }

        private static void Call(object logger, string method, string message)
        {
            // The (string, object[]) overload is chosen explicitly and passed an empty argument
            // array, so the message goes out with no format arguments.
            logger.GetType().GetMethod(method, new[] { typeof(string), typeof(object[]) }).Invoke(logger, new object[] { message, new object[0] });
        }

        [Theory]
        [InlineData("SIMPLE")]
        [InlineData("LOG4NET")]
        public void LogsToTheFileAtTheConfiguredLevel(string impl)
        {
            // At INFO the debug line is dropped and the info line kept. After
            // SetThreshold(ErrorLevel) the warning is dropped and the error kept, so both the
            // configured level and a later threshold are checked.
            string log = LogThroughFreshLibrary(impl, "INFO", (logger, levels) =>
            {
                Call(logger, "Debug", "debug-hidden");
                Call(logger, "Info", "info-shown");
                logger.GetType().GetMethod("SetThreshold").Invoke(logger, new[] { Enum.Parse(levels, "ErrorLevel") });
                Call(logger, "Warn", "warn-hidden");
                Call(logger, "Error", "error-shown");
            });

            Assert.Contains("info-shown", log);
            Assert.Contains("error-shown", log);
            Assert.DoesNotContain("debug-hidden", log);
            Assert.DoesNotContain("warn-hidden", log);
        }
    }
}
