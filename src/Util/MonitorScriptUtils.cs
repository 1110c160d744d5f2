using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Almevex.Event;

namespace Almevex.Util
{
    /// <summary>
    /// Some constant variables used by the Scenario services and general monitor script utilities.
    /// </summary>
    internal static class MonitorScriptUtils
    {
        internal const string SCENARIO_SERVICE_DATA_CHANNEL_SUFFIX = "Data";
        internal const string SCENARIO_SERVICE_RAW_DATA_CHANNEL_SUFFIX = SCENARIO_SERVICE_DATA_CHANNEL_SUFFIX + ".Raw";
        internal const string SCENARIO_SERVICE_CONTROL_CHANNEL_SUFFIX = "Control";

        internal const string SCENARIO_SERVICE_PACKAGE = "com.almevex.scenario";
        
        /// <summary>The name of the common channel used by the almevex 'Scenario Service.mon' scenario service library. 
        /// All data by default goes down this channel.
        /// </summary>
        public static string ScenarioServiceCommonChannel
        {
            // Returns the package name, so the common channel and the package are the same string.
            get { return SCENARIO_SERVICE_PACKAGE; }
        }
        /// <summary>The name of the package in which the 'Scenario Service.mon' files are located (available to user code to import).
        /// </summary>
        public static string ScenarioServicePackage
        {
            get { return SCENARIO_SERVICE_PACKAGE; }
        }
        /// <summary>The control channel suffix of a scenario - i.e. the characters shared by all scenario control channels immediately following the scenario name
        /// and preceding the package name.
        /// </summary>
        public static string ScenarioServiceControlChannelSuffix
        {
            get { return SCENARIO_SERVICE_CONTROL_CHANNEL_SUFFIX; }
        }

        /// <summary>The data channel suffix of a scenario - i.e. the characters shared by all data channels immediately following the scenario name
        /// and preceding the package name.
        /// </summary>
        public static string ScenarioServiceDataChannelSuffix
        {
            get { return SCENARIO_SERVICE_DATA_CHANNEL_SUFFIX; }
        }

        /// <summary>The raw-data channel suffix of a scenario - i.e. the characters shared by all raw-data channels immediately following the scenario name
        /// and preceding the package name.
        /// </summary>
        public static string ScenarioServiceRawDataChannelSuffix
        {
            get { return SCENARIO_SERVICE_RAW_DATA_CHANNEL_SUFFIX; }
        }
        
        
        /// <summary>
        /// Takes an unescaped string and escapes characters using the same rules as the monitorscripts.
        /// </summary>
        /// <param name="original">The String to escape. Can be null</param>
        /// <returns>The escaped String</returns>
        public static string GetEscapedString(string original)
        {
            if (null == original) return null;

            // Capacity covers the worst case, where every character gains a backslash.
            StringBuilder sb = new StringBuilder(original.Length * 2);
            for (int i = 0; i < original.Length; i++)
            {
                char c = original[i];
                switch (c)
                {
                    // Only these four characters are escaped. '\r' passes through raw, and
                    // GetUnescapedString returns it unchanged, so escaping then unescaping gives
                    // back the original.
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            
            return sb.ToString();
        }
        
        /// <summary>
        /// Takes a string possibly containing escaped characters (using the same rules as monitorscipt) and
        /// returns a string with the same meaning but unescaped.
        /// </summary>
        /// <param name="original">The string to unescape. Can be null.</param>
        /// <returns>The unescaped string</returns>
        public static string GetUnescapedString(string original)
        {
            if(null == original) return null;
            // With no backslash, the same instance is returned without copying.
            if(-1 == original.IndexOf('\\')) return original;
            
            StringBuilder sb = new StringBuilder(original.Length);
                for (int i = 0; i<original.Length; i++)
                {
                    char c = original[i];
                    if (c == '\\')
                    {
                        // A trailing lone backslash is kept as a literal backslash rather than
                        // rejected, so "a\" stays "a\".
                        if (++i < original.Length)
                        {
                            c=original[i];
                            switch (c)
                            {
                                case 'n' : sb.Append('\n'); break;
                                case 't' : sb.Append('\t'); break;
                                case 'r' : sb.Append('\r'); break;
                                case '"' : sb.Append('"');  break;
                                case '\\': sb.Append('\\'); break;
                                // Any other escape, such as "\x", throws, so callers must handle
                                // ParserRuntimeException.
                                default  : throw new Event.Parser.ParserRuntimeException("Unknown Escape sequence");
                            }
                        }
                        else
                        {
                            sb.Append(c);
                        }
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }

                return sb.ToString();
            }
        
        /// <summary>
        /// Allows you to take a value (e.g. obtained from an AEI object) and wrap it in a comment block
        /// <pre>
        /// aei = new AEInitializer(GetSecuredSettings());
        /// host = GetCommentedString(aei.hostName);
        /// port = GetCommentedString(aei.port);
        /// </pre>
        /// This converts "*/" to "&#42;//&#42;" so that there is no way to escape the comment.
        /// </summary>
        /// <param name="original">Original string, may be null</param>
        /// <returns>The commented string, or null</returns>
        public static string GetCommentedString(string original) {
            if(null == original) return null;
            return "/*\n\n"+original.Replace("*/", "*//*")+"\n\n*/";
        }
        
        /// <summary>
        /// Converts the supplied string to a valid monitorscript identifier
        /// by replacing all non-alphanumeric characters with the appropriate
        /// sequence.
        /// <br/>Replacements are made according to the following rules:
        /// <ul>
        /// <li>any spaces replaced with underscores
        /// <li>any underscores are replaced with "$_"
        /// <li>any other non-alphanumeric characters are replaced with $ followed by their
        /// hexadecimal representation (padded where necessary to 4 hex digits).
        /// </ul>
        /// Other characters (alphanumerics [a-zA-Z0-9]) are left as-is. Exception: digits are not left as-as if they
        /// appear in the first character.
        /// <br/>In addition, the result is checked against a list of monitorscript 
        /// keywords. If it matches any of these, the result is prepended with a
        /// dollar ($) sign.
        /// </summary>
        /// <param name="str">The String to convert to a monitorscript identifier.</param>
        /// <returns>The converted monitorscript identifier.</returns>
        /// 
        public static string MakeIntoValidMonitorScriptIdentifier( string str ) {
            // str must not be null; an empty string returns "". Only ASCII letters, and digits
            // after the first position, pass through.
            StringBuilder retVal = new StringBuilder();
            for ( int i = 0; i < str.Length; i++ ) {
                char c = str[i];
                if ( (c >= 'A' && c <= 'Z') ||
                     (c >= 'a' && c <= 'z') ||
                     (c >= '0' && c <= '9' && i != 0)) 
                {
                    retVal.Append(c);
                }
                else if ( c == ' ' ) {
                    // Spaces and underscores map to different outputs ("a b" gives "a_b", "a_b"
                    // gives "a$_b"), so those two inputs stay distinct.
                    retVal.Append('_');
                }
                else if ( c == '_' ) {
                    retVal.Append("$_");
                }
                else {
                    // Hex is lowercase and each UTF-16 unit fits in four digits. For example, '-'
                    // becomes "$002d", a leading '1' becomes "$0031", and a character outside the
                    // BMP becomes two $xxxx groups.
                    string val = Convert.ToString((int)c, 16);
                    while (val.Length < 4) {
                        val = '0' + val;
                    }
                    retVal.Append("$" + val);
                }
            }
            
            string identifier = retVal.ToString();
            // Checked after conversion, so "if" becomes "$if" and "while" becomes "$while".
            return MonitorScriptKeywords.IsKeyword(identifier) ? "$" + identifier : identifier;
        }

        /// <summary>
        /// Get the Scenario's package name from its name.
        /// </summary>
        /// <param name="scenarioName">The name of the scenario</param>
        /// <returns>The scenario's package name.</returns>
        public static string GetScenarioPackage(string scenarioName) {
            // The "Scenario_" prefix keeps the package from starting with a digit or matching a
            // keyword. Example: "My Scenario" gives "Scenario_My_Scenario".
            return "Scenario_" + MakeIntoValidMonitorScriptIdentifier(scenarioName);
        }

        /// <summary>
        /// Get the Scenario's control channel from its name.
        /// </summary>
        /// <param name="scenarioName">The name of the scenario</param>
        /// <returns>The scenario's control channel.</returns>
        public static string GetScenarioControlChannel(string scenarioName) {
            // These literal suffixes repeat the suffix constants above and must change with them.
            // For example, "My Scenario" gives "Scenario_My_Scenario.Control".
            return GetScenarioPackage(scenarioName) + ".Control";
        }

        /// <summary>
        /// Get the Scenario's data channel from its name.
        /// </summary>
        /// <param name="scenarioName">The name of the scenario</param>
        /// <returns>The scenario's data channel.</returns>
        public static string GetScenarioDataChannel(string scenarioName) {
            return GetScenarioPackage(scenarioName) + ".Data";
        }
        
        /// <summary>
        /// Get the Scenario's raw data channel from its name.
        /// </summary>
        /// <param name="scenarioName">Name of the scenario.</param>
        /// <returns>The scenario's raw data channel</returns>
        public static string GetScenarioRawDataChannel(string scenarioName) {
            return GetScenarioPackage(scenarioName) + ".Data.Raw";
        }
        
        /// <summary>
        /// Utility method used to convert a dictionary into a string representation that will
        /// be consistent on both ATP and C#, for example for comparing dictionaries.
        /// </summary>
        /// <param name="dict">Dictionary to convert.</param>
        /// <returns>A string representing the dictionary.</returns>
        public static string GetDictionaryAsString(IDictionary dict)
        {
            // Starts with "{", so a length above 1 means an entry was already written and a
            // separator is due. Entries follow the dictionary's own enumeration order, and values
            // must not be null. Example: a nested dictionary gives "{a=1, b={c=2}}".
            StringBuilder retVal = new StringBuilder("{");
            
            foreach (DictionaryEntry e in dict)
            {
                if (retVal.Length > 1)
                    retVal.Append(", ");
                    
                string keyStr;
                if (e.Key is Event.Event)
                    keyStr = ((Event.Event)e.Key).ToString();
                else
                    keyStr = e.Key.ToString();
                    
                string valStr;
                if (e.Value is IDictionary)
                    valStr = GetDictionaryAsString((IDictionary)e.Value);
                else if (e.Value is Almevex.Event.Event)
                    valStr = ((Almevex.Event.Event)e.Value).ToString();
                else
                    valStr = e.Value.ToString();
                    
                retVal.Append(keyStr).Append("=").Append(valStr);
            }
            
            return retVal.Append("}").ToString();
        }

        /// <summary>
        /// Similar to GetDictionaryAsString(IDictionary) but where the keys are guaranteed to be strings, meaning that sorting can be applied
        /// to ensure demonstrably constant order.
        /// </summary>
        /// <param name="dict">The dictionary to convert</param>
        /// <returns>A string representing the dictionary</returns>
        public static string GetDictionaryAsString(IDictionary<string,object> dict)
        {
            StringBuilder retVal = new StringBuilder("{");

            // Order is whatever dict.Keys yields; no sorting is done here, so a stable result
            // needs an ordered dictionary. Values must not be null. Nested IDictionary values go
            // through the non-generic overload.
            foreach (string key in dict.Keys)
            {
                if (retVal.Length > 1)
                    retVal.Append(", ");

                object val = dict[key];

                string valStr;
                if (val is IDictionary)
                    valStr = GetDictionaryAsString((IDictionary)val);
                else if (val is Almevex.Event.Event)
                    valStr = ((Almevex.Event.Event)val).ToString();
                else
                    valStr = val.ToString();

                retVal.Append(key).Append("=").Append(valStr);
            }

            return retVal.Append("}").ToString();
        }
	}
}
