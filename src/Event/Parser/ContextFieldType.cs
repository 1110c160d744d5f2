/*
 * Checks that a context value has the shape context(<integer>, <string>, <boolean>) and keeps it
 * as the trimmed string. Parse walks a position through the text, using FieldType.NextToken to cut
 * out each argument and the integer, string and boolean types to validate it, while
 * skipWhiteSpaces and nextSubTokenPos step over spaces and commas. The parsed parts are discarded;
 * only the shape is checked.
 */
using System;
using Almevex.Util;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// This class represents an Almevex context field datatype.  Instances of this class 
    /// are stored within a HashMap for access by a thread to handle an Event type.
    /// </summary>
    public class ContextFieldType : FieldType<String>
    {
        static readonly String PREFIX = "context";

        static readonly String PARSE_ERR_MSG =
            "Context value must be of format context(<integer>, <string>, <boolean>), got: ";

        private static ContextFieldType _type = new ContextFieldType();

        private ContextFieldType() : base("context", typeof(String))
        {
        }

        public static ContextFieldType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Strings are written unchanged; null gives an empty string and other types throw.
        /// </summary>
        internal override String InternalFormat(Object value, FieldTypeFormatHelper fh, bool cyclicRefs)
        {
            if (value is String)
            {
                return String.Format("{0}", value.ToString());
            }
            else
                if (value != null)
                {
                    throw new ParserRuntimeException("Almevex string field value cannot be assigned from an object" +
                        " of type \"" + value.GetType().ToString() + "\"");
                }
                else
                {
                    return "";
                }
        }

        internal override void assertAssignable(Object c, String fieldName)
        {
            if (c != null && (!this.TypeClass.IsAssignableFrom(c.GetType())))
            {
                throw new ParserRuntimeException("Invalid value type for \"" + fieldName + "\".  Expecting type" +
                    " of " + Type.TypeClass.FullName + " but parameter value type is " + c.GetType().FullName);
            }
        }
        //context (number, string, boolean)
        public override String Parse(String value)
        {
            int pos = 0;
            value = value.Trim();
            if (value.StartsWith(PREFIX))
            {
                pos += PREFIX.Length; 
                pos = skipWhiteSpaces(pos, value);
                if (value[pos] != '(')
                {
                    throw new ParserRuntimeException(PARSE_ERR_MSG + value);
                }
                pos++;
                pos = skipWhiteSpaces(pos, value);
            }
            else
            {
                throw new ParserRuntimeException(PARSE_ERR_MSG + value);
            }
            // Trace for context(1,"main",true): after the prefix and '(' pos is 8; the integer
            // token "1" moves it to 9, the comma to 10, the six-character string token to 16, the
            // next comma to 17, and "true" to 21, where ')' brings pos to 22, the full length.
            String str = FieldType.NextToken(value.Substring(pos), FieldTypes.Integer);
            IntegerFieldType.Type.Parse(str);
            pos += str.Length;
            pos = nextSubTokenPos(pos, value);

            str = FieldType.NextToken(value.Substring(pos), FieldTypes.String);
            StringFieldType.Type.Parse(str);
            pos += str.Length;
            pos = nextSubTokenPos(pos, value);

            // NextToken stops before the unmatched ')' here, so the closing bracket is left for
            // the check below.
            str = FieldType.NextToken(value.Substring(pos), FieldTypes.Boolean);
            BooleanFieldType.Type.Parse(str);
            pos += str.Length;

            pos = skipWhiteSpaces(pos, value);

            if (value[pos] == ')')
            {
                pos++;
            }
            else
            {
                throw new ParserRuntimeException(PARSE_ERR_MSG + value);
            }

            // Anything after the closing bracket makes the lengths differ and fails the parse.
            if (pos != value.Length)
                throw new ParserRuntimeException("context " + value + ": Could not be parsed");
            return value;
        }

        /// <summary>
        /// Throws when it runs off the end, so callers can read val[pos] on return without their
        /// own bounds check.
        /// </summary>
        private int skipWhiteSpaces(int pos, String val)
        {
            while (pos < val.Length && Char.IsWhiteSpace(val[pos]))
            {
                pos++;
            }

            if (pos >= val.Length)
            {
                throw new ParserRuntimeException(PARSE_ERR_MSG + val);
            }
            return pos;
        }

        /// <summary>
        /// Requires exactly one comma between arguments, with optional spaces around it; a trailing
        /// comma fails because the final skip reaches the end.
        /// </summary>
        private int nextSubTokenPos(int pos, String val)
        {
            pos = skipWhiteSpaces(pos, val);
            if (pos < val.Length && val[pos] == ',')
            {
                pos++;
            }
            else
            {
                throw new ParserRuntimeException(PARSE_ERR_MSG + val);
            }
            return skipWhiteSpaces(pos, val);
        }
        public override String DefaultValue(){
            return "context(0,\"main\",true)";
        }
    }
}
