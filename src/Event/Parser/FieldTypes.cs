/*
 * Exposes the built-in field type instances and the factory methods for sequence, dictionary and
 * optional types, and defines the float, integer and location types. Each of these three types is
 * a single shared instance, made by a private constructor and reached through a static Type
 * property. Each formats values with the invariant culture, checks that an assigned value has an
 * accepted runtime type, and parses text back, turning parse failures into ParserRuntimeException.
 * A null value formats as "0.0", "0" or "(0,0,0,0)", depending on the type.
 */
using System;
using System.Collections.Generic;

namespace Almevex.Event.Parser
{
	/// <summary>
	/// Provides built-in field types and type constructors.
	/// </summary>
	public static class FieldTypes
	{
		#region Built-in primitive field types

		/// <summary>Type instance representing the Boolean field type.</summary>
        public static readonly PrimitiveFieldType<bool> Boolean = BooleanFieldType.Type;

		/// <summary>Type instance representing the Decimal field type.</summary>
        public static readonly ReferenceFieldType<DecimalFieldValue> Decimal = DecimalFieldType.Type;

		/// <summary>Type instance representing the Float field type.</summary>
        public static readonly PrimitiveFieldType<double> Float = FloatFieldType.Type;

		/// <summary>Type instance representing the Integer field type.</summary>
        public static readonly PrimitiveFieldType<long> Integer = IntegerFieldType.Type;

		/// <summary>Type instance representing the Location field type.</summary>
        public static readonly ReferenceFieldType<LocationType> Location = LocationFieldType.Type;

		/// <summary>Type instance representing the String field type.</summary>
        public static readonly ReferenceFieldType<String> String = StringFieldType.Type;

        /// <summary>Type instance representing the Channel field type.</summary>
        public static readonly ReferenceFieldType<String> Channel = ChannelFieldType.Type;

        /// <summary>Type instance representing the Context field type.</summary>
        public static readonly FieldType<String> Context = ContextFieldType.Type;


        #endregion

        #region Built-in primitive field type construction

        #region Sequence

        /// <summary>Creates a field type that holds a sequence of items of a given type.</summary>
        public static ReferenceFieldType<IList<E>> Sequence<E>(FieldType<E> elementType)
        {
            // Each call makes a new sequence type for the given element type.
            return new SequenceFieldType<E>(elementType);
        }

        #endregion

        #region Dictionary

        /// <summary>Creates a field type that holds a dictionary of key-value pairs.</summary>
        public static ReferenceFieldType<IDictionary<TKey, TValue>> Dictionary<TKey, TValue>(FieldType<TKey> keyType, FieldType<TValue> valueType)
        {
            // Each call makes a new dictionary type through its internal constructor.
            return new DictionaryFieldType<TKey, TValue>(keyType, valueType);
        }
        #endregion

        #region Optional
        /// <summary>Creates an Optional <code>FieldType</code> "container".</summary>
        public static FieldType<Nullable<T>> Optional<T>(PrimitiveFieldType<T> containedType) where T : struct
        {
            // For value types, the result holds Nullable<T>: Optional(FieldTypes.Integer) gives a
            // FieldType<long?>.
            return new OptionalFieldType<Nullable<T>, T>(containedType);
        }

        /// <summary>Creates an Optional <code>FieldType</code> "container".</summary>
        public static FieldType<T> Optional<T>(ReferenceFieldType<T> containedType) where T : class
        {
            // Reference types can already hold null, so the value type stays T.
            return new OptionalFieldType<T, T>(containedType);
        }
        #endregion
        #endregion
	}

    #region Built-in primitive field type definitions

    /// <summary>
    /// Describes the float type.
    /// </summary>
    public class FloatFieldType : PrimitiveFieldType<double>
    {
        /// <summary>
        /// The only instance, created when the class is first used.
        /// </summary>
        private static readonly FloatFieldType _TYPE = new FloatFieldType();

        private FloatFieldType():base("float", typeof(Double))
        {}

        public static FloatFieldType Type { get { return _TYPE; } }

        #region implementing methods
        /// <summary>
        /// The "R" format writes enough digits for the same value to be parsed back. Both double
        /// and float are accepted, null writes "0.0", and any other type throws.
        /// </summary>
        internal override string InternalFormat(object value, FieldTypeFormatHelper fh, bool cyclicRefs)
        {
            if (value is Double)
            {
                return ((Double)value).ToString("R", System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            else if (value is Single)
            {
                return ((Single)value).ToString("R", System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            else
            {
                if (value != null)
                {
                    throw new ParserRuntimeException("Almevex float field value cannot be assigned from an object of type \"" + value.GetType().ToString() + "\"");
                }
                else
                {
                    return "0.0";
                }
            }
        }

        /// <summary>
        /// Null, a boxed double or a boxed float is accepted; anything else throws.
        /// </summary>
        internal override void assertAssignable(object c, string fieldName)
        {
            if (c != null && !(c is Double || c is Single))
            {
                throw new ParserRuntimeException("Invalid value type for \"" + fieldName + "\".  Expecting type of " + Type.TypeClass.FullName +
                        " or System.float, but parameter value type is " + c.GetType().FullName);
            }
        }

        /// <summary>
        /// Parses with the invariant culture, so "1.5" reads the same on every machine. Bad text
        /// and out-of-range values both become ParserRuntimeException, keeping the original as the
        /// inner exception.
        /// </summary>
        public override Double Parse(string value)
        {
            try
            {
                return Double.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            catch (FormatException ex)
            {
                throw new ParserRuntimeException("FloatType: invalid float value: " + value, ex);
            }
            catch (OverflowException ex)
            {
                throw new ParserRuntimeException("FloatType: float value overflow: " + value, ex);
            }

        }

        /// <summary>
        /// Same value that a null field formats as.
        /// </summary>
        public override double DefaultValue()
        {
            return 0.0;
        }
        #endregion
    }

    /// <summary>
    /// Describes the long type.
    /// </summary>
    public class IntegerFieldType : PrimitiveFieldType<long>
    {
        /// <summary>
        /// The only instance, created when the class is first used.
        /// </summary>
        static IntegerFieldType _type = new IntegerFieldType();

        private IntegerFieldType():base("integer", typeof(Int64))
        {            
        }

        public static IntegerFieldType Type { get { return _type; } }

        #region implementing methods
        /// <summary>
        /// Accepts a 64-bit or 32-bit integer, writes null as "0", and throws for any other type.
        /// </summary>
        internal override string InternalFormat(object value, FieldTypeFormatHelper fh, bool cyclicRefs)
        {
            if (value is Int64)
            {
                return ((Int64)value).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            else if (value is int)
            {
                return ((int)value).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            else
            {
                if (value != null)
                {
                    throw new ParserRuntimeException("Almevex integer field value cannot be assigned from an object of type \"" + value.GetType().ToString() + "\"");
                }
                else
                {
                    return "0";
                }
            }
        }

        /// <summary>
        /// Null, Int64 or Int32 is accepted; anything else throws.
        /// </summary>
        internal override void assertAssignable(object c, string fieldName)
        {
            if (c != null && !(c is Int64 || c is int || c is long))
            {
				throw new ParserRuntimeException("Invalid value type for \"" + fieldName + "\".  Expecting type of " + Type.TypeClass.FullName +
						" or System.Int32, or System.long, but parameter value type is " + c.GetType().FullName);
			}
		}

        /// <summary>
        /// "1.0" fails with FormatException and "9223372036854775808" with OverflowException; both
        /// become ParserRuntimeException with the original as the inner exception.
        /// </summary>
        public override Int64 Parse(string value)
        {
            try
            {
                return Int64.Parse(value, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            catch (FormatException ex)
            {
                throw new ParserRuntimeException("IntegerType: invalid integer value: " + value, ex);
            }
            catch (OverflowException ex)
            {
                throw new ParserRuntimeException("IntegerType: integer value overflow: " + value, ex);
            }

        }
        /// <summary>
        /// Same value that a null field formats as.
        /// </summary>
        public override Int64 DefaultValue()
        {
            return 0L;
        }
        #endregion
    }
    #endregion


    /// <summary>
    /// Represents a field with type location.
    /// </summary> 
	public class LocationFieldType : ReferenceFieldType<LocationType>
	{
        /// <summary>
        /// The only instance, created when the class is first used.
        /// </summary>
        private static readonly LocationFieldType _TYPE = new LocationFieldType();

        private LocationFieldType():base("location", typeof(LocationType))
        {
		}

		public static LocationFieldType Type { get { return _TYPE; } }

		#region implementing methods
		/// <summary>
		/// Unlike the float and integer types, any value that is not a LocationType, including
		/// null, formats as "(0,0,0,0)" instead of throwing.
		/// </summary>
		internal override string InternalFormat(object value, FieldTypeFormatHelper fh, bool cyclicRefs)
		{
			if (value is LocationType) 
			{
				return (((LocationType) value).ToString());
			} 
			else return "(0,0,0,0)";
		}

		internal override void assertAssignable(object c, string fieldName)
        {
			if (c != null && !TypeClass.IsAssignableFrom(c.GetType()))
            {
				throw new ParserRuntimeException("Invalid value type for \"" + fieldName + "\".  Expecting type of " + (Type).TypeClass.FullName + 
						" but parameter value type is " + c.GetType().FullName);
			}
		}

        /// <summary>
        /// The trimmed text must be wrapped in parentheses and hold exactly four comma-separated
        /// numbers, each parsed with the invariant culture. "(1.5, 2, 3, 4)" parses because
        /// Double.Parse accepts the spaces after the commas, while "(1,2,3)" fails the count check.
        /// </summary>
        public override LocationType Parse(string value)
		{
			try
			{
				string str = value.Trim();
				if (!str.StartsWith("(") || !str.EndsWith(")"))
				{
					throw new ParserRuntimeException("LocationFieldType: invalid location format - missing parenthesis in '" + value + "'");
				}
				// Removes the outer parentheses before splitting on commas.
				string[] coordinates = str.Substring(1, str.Length - 2).Split(',');
				if (coordinates.Length != 4)
				{
					throw new ParserRuntimeException("LocationFieldType: invalid location format - incorrect number of items in '" + value + "'");
				}
				return new LocationType(Double.Parse(coordinates[0], System.Globalization.CultureInfo.InvariantCulture), Double.Parse(coordinates[1], System.Globalization.CultureInfo.InvariantCulture), Double.Parse(coordinates[2], System.Globalization.CultureInfo.InvariantCulture), Double.Parse(coordinates[3], System.Globalization.CultureInfo.InvariantCulture));
			}
			catch (FormatException)
			{
				throw new ParserRuntimeException("LocationFieldType: invalid location value: " + value);
			}
		}
		

        public override LocationType DefaultValue()
        {
            return new LocationType();
        }
		#endregion
    }
}
