/*
 * Keeps a single shared instance behind a private constructor. Formatting accepts only strings or
 * null, writes null as an empty string, and puts the escaped text in double quotes; parsing trims,
 * requires the enclosing quotes and unescapes what lies between them. The default value is the
 * empty string, the same text that null is formatted as.
 */
using System;
using Almevex.Util;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// The Almevex string type: written in double quotes, with the monitorscript escapes.
    /// </summary>
    public class StringFieldType : ReferenceFieldType<String>
    {
        private static readonly StringFieldType _type = new StringFieldType();

        private StringFieldType() : base("string", typeof(String))
        {
        }

        public static StringFieldType Type
        {
            get { return _type; }
        }

        internal override String InternalFormat(Object value, FieldTypeFormatHelper fh, bool cyclicRefs)
        {
            if (value != null && !(value is String))
            {
                throw new ParserRuntimeException("Almevex string field value cannot be assigned from an object of type \"" + value.GetType().ToString() + "\"");
            }
            // Null and the empty string are both written as two double quotes, so both read back
            // as the empty string.
            return "\"" + MonitorScriptUtils.GetEscapedString((String)value ?? "") + "\"";
        }

        internal override void assertAssignable(Object c, String fieldName)
        {
            if (c != null && !(c is String))
            {
                throw new ParserRuntimeException("Invalid value type for \"" + fieldName + "\".  Expecting type of " + TypeClass.FullName + " but parameter value type is " + c.GetType().FullName);
            }
        }

        public override String Parse(String value)
        {
            String str = value.Trim();
            // A length below 2 rejects a lone quote, which would be both the opening and the
            // closing quote; white space around the quotes is allowed because of the trim.
            if (str.Length < 2 || str[0] != '"' || str[str.Length - 1] != '"')
            {
                throw new ParserRuntimeException("StringType: string value not enclosed in double quotes: " + value);
            }
            return MonitorScriptUtils.GetUnescapedString(str.Substring(1, str.Length - 2));
        }

        public override String DefaultValue()
        {
            return "";
        }
    }
}
