using System;
using Almevex.Util;
using Almevex.Event.Parser;
using Almevex.Services.Scenario.Internal;

namespace Almevex.Services.Scenario
{
	/// <summary>
	/// Helper class for converting between ParameterType instances and 
	/// String representations in other type systems.
	/// </summary>
	public static class ParameterTypeHelper
	{
		/// <summary>
		/// One logger per class, used here only for the parse warnings in CanConvertString.
		/// </summary>
		private static readonly Logger LOGGER = Logger.GetLogger(typeof(ParameterTypeHelper));
		
		/// <summary>
		/// Converts a type in scenario inspector syntax (e.g. "boolean") into a ParameterType instance.
		/// @deprecated This method is not intended for public use, and will be removed in a future release.
		/// </summary>
		/// <param name="value">The scenario inspector type. Must not be null.</param>
		/// <returns>The corresponding ParameterType.
		/// <exception cref="ArgumentException"> when conversion fails due to unknown type or null input.</exception></returns>
		[System.Obsolete("This method is not intended for public use, and will be removed in a future release.")]
		public static ParameterType FromScenarioType(string value)
		{
			// Matching is exact and case-sensitive, so "Boolean" throws. A null value reaches
			// default and throws ArgumentException as well. ToScenarioType must stay the inverse
			// of this mapping.
			switch (value)
			{
				case "boolean":
					return ParameterType.Boolean;
				case "enumeration":
					return ParameterType.Enumeration;
				case "float":
					return ParameterType.Float;
				case "decimal":
					return ParameterType.Decimal;
				case "integer":
					return ParameterType.Integer;
				case "string":
					return ParameterType.String;
				default:
					throw new ArgumentException("ParameterType.FromScenarioType() - unknown type: " + value);
			}
		}
		
		/// <summary>
		/// Converts a ParameterType into a type string in scenario inspector syntax (e.g. "boolean").
		/// @deprecated This method is not intended for public use, and will be removed in a future release.
		/// </summary>
		/// <param name="value">The input ParameterType. Must not be null.</param>
		/// <returns>The corresponding scenario inspector type.
		/// <exception cref="ArgumentException"> when conversion fails due to unknown type or null input.</exception></returns>
		[System.Obsolete("This method is not intended for public use, and will be removed in a future release.")]
		public static string ToScenarioType(ParameterType value)
		{
			// A ParameterType outside the named members, such as one cast from an int, reaches
			// default and throws ArgumentException.
			switch (value)
			{
				case ParameterType.Boolean:
					return "boolean";
				case ParameterType.Enumeration:
					return "enumeration";
				case ParameterType.Float:
					return "float";
				case ParameterType.Decimal:
					return "decimal";
				case ParameterType.Integer:
					return "integer";
				case ParameterType.String:
					return "string";
				default:
					throw new ArgumentException("ParameterType.ToScenarioType() - unknown type: " + value);
			}
		}
		
		/// <summary>
		/// Converts a ParameterType into a type string in Monitorscript syntax (e.g. "string").
		/// </summary>
		/// <param name="value">The input ParameterType. Must not be null.</param>
		/// <returns>The corresponding Monitorscript type.
		/// <exception cref="ArgumentException"> when conversion fails due to unknown type or null input.</exception></returns>
		public static string ToMonitorScriptType(ParameterType value)
		{
			// Uses ToMonitorScriptFieldType's mapping, so Enumeration also yields the string
			// type's name.
			return ToMonitorScriptFieldType(value).Name;
		}
		
		/// <summary>
		/// Converts a ParameterType into a FieldType (e.g. <code>monitorscript.fieldType.StringFieldType.getType()</code>).
		/// </summary>
		/// <param name="value">The input ParameterType. Must not be null.</param>
		/// <returns>The corresponding monitorscript FieldType.
		/// <exception cref="ArgumentException"> when conversion fails due to unknown type or null input.</exception></returns>
		public static FieldType ToMonitorScriptFieldType(this ParameterType value)
		{
			switch (value)
			{
				case ParameterType.Boolean:
					return FieldTypes.Boolean;
				// Enumeration choices are carried as MonitorScript strings.
				case ParameterType.Enumeration:
				case ParameterType.String:
					return FieldTypes.String;
				case ParameterType.Float:
					return FieldTypes.Float;
				case ParameterType.Decimal:
					return FieldTypes.Decimal;
				case ParameterType.Integer:
					return FieldTypes.Integer;
				default:
					// Undefined values throw ScenarioServiceException here, not ArgumentException.
					throw new ScenarioServiceException("ParameterType.ToMonitorScriptFieldType() - unknown type: " + value);
			}
		}

		/// <summary>
		/// Converts a String typed value as specified in scenario inspector syntax into a typed CLR object. e.g. "123" into Integer 123.
		/// @deprecated This method is not intended for public use, and will be removed in a future release.
		/// </summary>
		/// <param name="value">The scenario inspector value. Must not be null.</param>
		/// <param name="parameterType">The corresponding ParameterType to convert the value into.</param>
		/// <returns>The corresponding CLR object (e.g. a Boolean, Enumeration, Float, Integer or String).
		/// <exception cref="ArgumentException"> when conversion fails due to unknown type or null input.</exception>
		/// <exception cref="FormatException"> when conversion fails for a specific ParameterType (i.e. See ParameterType.CanConvertString().</exception></returns>
		[System.Obsolete("This method is not intended for public use, and will be removed in a future release.")]
		public static object ConvertString(string value, ParameterType parameterType)
		{
			return ScenarioDefinition.eplStringToValue(value, parameterType);
		}

		/// <summary>
		/// Checks whether the specified String value can be converted into a CLR object.
		/// @deprecated This method is not intended for public use, and will be removed in a future release.
		/// </summary>
		/// <param name="value">The scenario inspector value. Can be null.</param>
		/// <returns>true if the supplied string value can be converted forward into a CLR object, otherwise false.
		/// <exception cref="ArgumentException"> when conversion fails due to unknown type or null input.</exception></returns>
		[System.Obsolete("This method is not intended for public use, and will be removed in a future release.")]
		public static bool CanConvertString(string value, ParameterType parameterType)
		{
			switch (parameterType)
			{
				case ParameterType.Boolean:
					try
					{
						// Null is rejected before parsing for the boolean and numeric types, with
						// no warning logged. Only ParserRuntimeException is caught, so any other
						// exception from the parser propagates.
						if (value == null) return false;
						BooleanFieldType.Type.Parse(value);
						return true;
					}
					catch (ParserRuntimeException)
					{
						// The rejected value is logged in full as a warning.
						LOGGER.Warn("CanConvertString() - parsing error when interpreting value as a " + parameterType + ". Supplied value: \"" + value + "\".");
						return false;
					}
				// Enumeration and String do no parsing, so every value is accepted, null included.
				case ParameterType.Enumeration:
					return true;
				case ParameterType.Float:
					try
					{
						if (value == null) return false;
						FloatFieldType.Type.Parse(value);
						return true;
					}
					catch (ParserRuntimeException)
					{
						LOGGER.Warn("CanConvertString() - parsing error when interpreting value as a " + parameterType + ". Supplied value: \"" + value + "\".");
						return false;
					}
				case ParameterType.Decimal:
					try
					{
						if (value == null) return false;
						DecimalFieldType.Type.Parse(value);
						return true;
					}
					catch (ParserRuntimeException)
					{
						LOGGER.Warn("CanConvertString() - parsing error when interpreting value as a " + parameterType + ". Supplied value: \"" + value + "\".");
						return false;
					}
				case ParameterType.Integer:
					try
					{
						if (value == null) return false;
						IntegerFieldType.Type.Parse(value);
						return true;
					}
					catch (ParserRuntimeException)
					{
						LOGGER.Warn("CanConvertString() - parsing error when interpreting value as a " + parameterType + ". Supplied value: \"" + value + "\".");
						return false;
					}
				case ParameterType.String:
					return true;
				default:
					// An undefined ParameterType throws ScenarioServiceException rather than
					// returning false.
					throw new ScenarioServiceException("ParameterType.CanConvertString() - unknown type: " + parameterType);
			}
		}
	}
}
