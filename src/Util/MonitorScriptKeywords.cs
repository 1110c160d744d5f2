using System;

namespace Almevex.Util
{
    /**
     * Internal class holding the monitorscript keywords and literals.
     */
    internal static class MonitorScriptKeywords
    {
        /* The keyword set - This is basically copied from monitorscript.t */
        internal static readonly string[] keywordSet =
        {
            "package", "monitor", "import",	"as", "event", "wildcard", "float",
            "integer", "string", "boolean", "sequence", "dictionary", "action",
            "returns", "on", "if", "while", "call", "spawn", "die", "emit",
            "route", "enqueue", "break", "continue", "print", "log", "then",
            "else", "for", "in", "to", "return", "or",	"xor", "and", "all",
            "not", "within", "unmatched", "wait", "at", "currentTime", "new",
            "false", "true"
         };

        /**
         * Returns true if the specified string is a monitorscript keyword or
         * literal.
         * @param s The string to be tested.
         * @return true if the specified string is a keyword or literal; false otherwise.
         */
        public static bool IsKeyword(string s)
        {
            // Exact, case-sensitive match, so "For" is not a keyword while "currentTime" is. A
            // null string never matches.
            return Array.IndexOf(keywordSet, s) > -1;
        }
    }
}
