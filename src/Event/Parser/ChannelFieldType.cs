/*
 * Validates and formats channel field values, which stay plain strings of the form
 * com.almevex.Channel(...). Parsing checks the bracket structure and hands back the trimmed text
 * itself rather than the name inside it, and formatting writes a string out unchanged.
 */
using System;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// Type representation of a channel in Almevex.  In the class paths all Almevex
    /// datatypes are constructed off of an abstract top level "FieldType" class.
    /// 
    /// A complete list of all fieldtypes is available.
    /// </summary>
    public class ChannelFieldType : ReferenceFieldType<String>
    {
        static readonly String PREFIX = "com.almevex.Channel";
        private static ChannelFieldType _type = new ChannelFieldType();

        private ChannelFieldType()
            : base("com.almevex.Channel", typeof(String))
        {
        }

        public static ChannelFieldType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Strings are written as they are; null becomes an empty string and other types throw.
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
                    throw new ParserRuntimeException("Almevex string field value cannot be assigned from an object " +
                        "of type \"" + value.GetType().ToString() + "\"");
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

        /// <summary>
        /// After the prefix, whitespace is skipped and brackets are counted from the opening one:
        /// that bracket lifts the count to 1, and a closing bracket met while the count is 1 stops
        /// the scan. So for "com.almevex.Channel((x))" the inner ')' only drops the count back to
        /// 1, and the scan ends on the last character.
        /// </summary>
        public override String Parse(String value)
        {
            Char c;
            int curIndex = 0;
            int stack = 0;
            String str = value.Trim();
            int valueLen = str.Length;
            if (str.IndexOf(PREFIX) == 0)
            {
                curIndex += PREFIX.Length;
                while (curIndex < valueLen && Char.IsWhiteSpace(str[curIndex]))
                    curIndex++;
                if (curIndex < valueLen && str[curIndex] == '(')
                {
                    for (; curIndex < valueLen; curIndex++)
                    {
                        c = str[curIndex];
                        if (c == ')')
                        {
                            if (stack == 1)
                            {
                                break;
                            }
                            stack--;
                        }
                        else if (c == '(')
                        {
                            stack++;
                        }
                    }
                }
            }
            // The value is accepted only if the scan stopped on the last character and that
            // character is ')', so any text after the matching bracket fails.
            if (curIndex != valueLen - 1 || str[curIndex] != ')')
                throw new ParserRuntimeException("Channel " + value + ": Could not be parsed");
            return str;
        }
        /// <summary>
        /// The default is a channel whose quoted name is empty.
        /// </summary>
        public override String DefaultValue(){
            return "com.almevex.Channel(\"\")";
        }
    }
}
