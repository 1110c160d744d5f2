/*
 * Maps the Almevex boolean type to .NET Boolean through one shared instance reached by the static
 * Type property. Parsing accepts only the words true and false, and formatting writes those same
 * words back, with null treated as false.
 */
using System;

namespace Almevex.Event.Parser
{
    public class BooleanFieldType : PrimitiveFieldType<Boolean>
    {
        private BooleanFieldType()
            : base("boolean", typeof(Boolean))
        {
        }

        /// <summary>
        /// A boxed Boolean picks one of the two stored words; null formats as "false" rather than
        /// failing, while a value of any other type throws.
        /// </summary>
        internal override String InternalFormat(Object value, FieldTypeFormatHelper fh, Boolean cyclicRefs)
        {
            if (value is Boolean)
            {
                return (value != null && (Boolean)value) ? TRUE_VALUE : FALSE_VALUE;
            }
            else
                if (value != null)
                {
                    throw new ParserRuntimeException("Almevex boolean field value cannot be assigned " +
                        "from an object of type \"" + value.GetType().ToString() + "\"");
                }
                else
                {
                    return FALSE_VALUE;
                }
        }

        /// <summary>
        /// Null passes; otherwise the value's runtime type must be assignable to Boolean.
        /// </summary>
        internal override void assertAssignable(Object c, String fieldName)
        {
            if (c != null && (!this.TypeClass.IsAssignableFrom(c.GetType())))
            {
                throw new ParserRuntimeException("Invalid value type for \"" + fieldName + "\".  Expecting type" +
                    " of " + Type.TypeClass.FullName + " but parameter value type is " + c.GetType().FullName);
            }
        }

        /// <summary>
        /// Trims, then compares ignoring case, so " TRUE " gives true; anything else, such as "1"
        /// or "yes", throws.
        /// </summary>
        public override Boolean Parse(String value)
        {
            String s = value.Trim();
            if (FALSE_VALUE.Equals(s, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
            else
                if (TRUE_VALUE.Equals(s, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            throw new ParserRuntimeException("BooleanType: invalid boolean value: " + s);
        }

        public override Boolean DefaultValue(){
            return false;
        }

        /// <summary>
        /// The constructor is private, so this is the only instance.
        /// </summary>
        private static BooleanFieldType _type = new BooleanFieldType();

        public static BooleanFieldType Type
        {
            get { return _type; }
        }

        private static String FALSE_VALUE = "false";

        private static String TRUE_VALUE = "true";

    }
}
