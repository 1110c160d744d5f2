/*
 * Handles the decimal field type through one shared instance, storing values as DecimalFieldValue.
 * Formatting and assignment checks both accept a DecimalFieldValue, a .NET decimal or a string,
 * and the last two are converted by wrapping them in a DecimalFieldValue. Parsing turns the
 * constructor's failures into ParserRuntimeException.
 */
using System;
using Almevex.Util;

namespace Almevex.Event.Parser
{
    /// <summary>
    /// This class represents an Almevex DecimalFieldType
    /// </summary>
    public class DecimalFieldType : ReferenceFieldType<DecimalFieldValue>
    {
        private static readonly Logger logger = Logger.GetLogger(typeof(DecimalFieldType));

        private static readonly DecimalFieldType _TYPE = new DecimalFieldType();

        /// <summary>
        /// Returns the singleton datatype.
        /// </summary>
        public static DecimalFieldType Type
        {
            get { return _TYPE; }
        }

        private DecimalFieldType()
            : base("decimal", typeof(DecimalFieldValue))
        {
        }

        /// <summary>
        /// A decimal or string is wrapped first, so all three forms come out through
        /// DecimalFieldValue.ToString; null formats as "0.0".
        /// </summary>
        internal override String InternalFormat(Object value, FieldTypeFormatHelper fh, bool cyclicRefs)
        {
            if (value is DecimalFieldValue)
            {
                return ((DecimalFieldValue)value).ToString() ;
            }
            else if (value is decimal)
            {
                return new DecimalFieldValue((decimal)value).ToString();
            }
            else if (value is String)
            {
                return new DecimalFieldValue((String)value).ToString();
            }
            else
                if (value != null)
                {
                    throw new ParserRuntimeException("Almevex decimal field value cannot be assigned from an object" +
                        " of type \"" + value.GetType().ToString() + "\"");
                }
                else
                {
                    return "0.0";
                }
        }

        internal override void assertAssignable(Object c, String fieldName)
        {
            // Accepts the same three types InternalFormat can format, so any value that passes
            // here can later be written out; null passes.
            if (c != null && (!(c is DecimalFieldValue) && !(c is decimal) && !(c is String)))
            {
                throw new ParserRuntimeException("Invalid value type for \"" + fieldName + "\".  Expecting type" +
                    " of " + Type.TypeClass.FullName + " or System.Decimal, or System.String, but parameter value type is " + c.GetType().FullName);
            }
        }

        /// <summary>
        /// Convert a String to a decimal
        /// 
        /// </summary>
        public override DecimalFieldValue Parse(String value)
        {
            // The string goes straight to the DecimalFieldValue constructor; a FormatException or
            // ArgumentNullException from it is rethrown as ParserRuntimeException carrying the
            // input, and other exceptions pass through unchanged.
            try
            {
                return new DecimalFieldValue(value);
            }
            catch (FormatException f)
            {
                throw new ParserRuntimeException("DecimalType: invalid decimal value: " + value, f);
            }
            catch (ArgumentNullException e)
            {
                throw new ParserRuntimeException("DecimalType: decimal value argument is null: " + value, e);
            }
        }

        /// <summary>
        /// A new instance is built on each call.
        /// </summary>
        public override DecimalFieldValue DefaultValue()
        {
            return new DecimalFieldValue("0.0");
        }
    }
}
