/*
 * Wraps one constraint XML element and exposes its attributes as typed constraint values for
 * string, integer, float, enumeration and boolean parameters. Nothing is cached: each getter reads
 * its attribute again and falls back to a ValidationConstants default when the attribute is absent
 * or does not parse. The InitializeFor and Set methods write attributes and child elements back
 * into the same node, creating them through its owner document, so ToXMLString reflects every
 * change. Several setters act only when Type already matches, which is why each InitializeFor
 * method writes the type attribute first. Equality compares effective constraint values, and
 * hashing uses only the type.
 */
using System;
using System.Xml;

namespace Almevex.Services.Scenario.Internal.Validation
{
    /// <summary>
    /// Model class to represent the validation xml enclosed in parameter tag.
    /// </summary>
    internal class ValidationConfigModel
    {
        /// <summary>
        /// A node which represents all the configurations. Child nodes of this elements are validation            
        /// configuration elements.
        /// </summary>

        private readonly XmlNode _root;

        /// <summary>
        /// Getter of parameter type.
        /// </summary>
        public string Type
        {
            // An absent type attribute reads as string; a present one is returned exactly as
            // written, with no case folding.
            get
            {
                XmlAttribute typeAttribute = _root.Attributes[ValidationConstants.TYPE_ATTRIBUTE];
                return typeAttribute == null ? ValidationConstants.DEFAULT_TYPE : typeAttribute.Value;
            }
            // The check runs before the write, so if it throws, the attribute keeps its old value.
            set
            {
                // Check it's a valid sting type
                ParameterTypeHelper.FromScenarioType(value);
                setAttribute(_root, ValidationConstants.TYPE_ATTRIBUTE, value);
            }
        }

        /// <summary>
        /// Getter of parameter type.
        /// </summary>
        public ParameterType ParameterType
        {
            get
            {
                // Recomputed from Type on every read.
                return ParameterTypeHelper.FromScenarioType(Type);
            }
        }

        public virtual bool Unique
        {
            get
            {
                XmlAttribute uniqueAttribute = _root.Attributes[ValidationConstants.UNIQUE_ATTRIBUTE];
                // Only a value spelled true in any letter case counts; an absent attribute or any
                // other text reads as false. SetUniqueConstraint writes True or False, which this
                // accepts.
                return uniqueAttribute != null && uniqueAttribute.Value.ToLower() == "true";
            }
        }

        public virtual string Mutability
        {
            get
            {
                XmlAttribute mutabilityAttribute = _root.Attributes[ValidationConstants.MUTABILITY_ATTRIBUTE];
                if (mutabilityAttribute == null)
                    return ValidationConstants.DEFAULT_MUTABILITY;

                string value = mutabilityAttribute.Value;
                // Matching is exact and case-sensitive, so "Immutable" is not recognized and reads
                // as mutable, the same as an absent attribute.
                switch (value)
                {
                    case ValidationConstants.IMMUTABLE: return ValidationConstants.IMMUTABLE;

                    case ValidationConstants.CONSTANT: return ValidationConstants.CONSTANT;

                    case ValidationConstants.MUTABLE: return ValidationConstants.MUTABLE;

                    default: return ValidationConstants.DEFAULT_MUTABILITY;
                }
            }
        }

        public virtual int? MinimumLength
        {
            get
            {
                XmlAttribute minLengthAttribute = _root.Attributes[ValidationConstants.MIN_LENGTH_ATTRIBUTE];
                int minLength;
                // Any text that does not parse as an int, including the empty string written by
                // SetMinLengthConstraint(null), reads as null, meaning no lower bound.
                if (minLengthAttribute != null && Int32.TryParse(minLengthAttribute.Value, out minLength))
                    return minLength;

                return ValidationConstants.DEFAULT_MINIMUM_LENGTH;
            }
        }

        public virtual int? MaximumLength
        {
            get
            {
                XmlAttribute maxLengthAttribute = _root.Attributes[ValidationConstants.MAX_LENGTH_ATTRIBUTE];
                int maxLength;
                // Same parse rule as MinimumLength: "12" gives 12, while "" or "twelve" give null
                // and so no upper bound.
                if (maxLengthAttribute != null && Int32.TryParse(maxLengthAttribute.Value, out maxLength))
                    return maxLength;

                return ValidationConstants.DEFAULT_MAXIMUM_LENGTH;
            }
        }

        public virtual string StringCase
        {
            get
            {
                XmlAttribute stringcaseAttribute = _root.Attributes[ValidationConstants.STRING_CASE_ATTRIBUTE];
                if (stringcaseAttribute == null)
                    return ValidationConstants.DEFAULT_STRING_CASE;

                string value = stringcaseAttribute.Value;
                // Unrecognized or differently cased values read as mixed, which applies no case
                // change.
                switch (value)
                {
                    case ValidationConstants.UPPER_CASE: return ValidationConstants.UPPER_CASE;

                    case ValidationConstants.LOWER_CASE: return ValidationConstants.LOWER_CASE;

                    case ValidationConstants.MIXED_CASE: return ValidationConstants.MIXED_CASE;

                    default: return ValidationConstants.DEFAULT_STRING_CASE;
                }
            }
        }

        public virtual bool TrimWhitespace
        {
            get
            {
                XmlAttribute trimWhitespaceAttribute = _root.Attributes[ValidationConstants.TRIM_WHITESPACE_ATTRIBUTE];
                // Trimming defaults to on: only a present attribute whose text is not true in any
                // case turns it off, e.g. "False" as written by SetStringTrimConstraint(false).
                return trimWhitespaceAttribute == null || trimWhitespaceAttribute.Value.ToLower() == "true";
            }
        }

        /// <summary>
        /// Getter for the minimum numerical value, used for float and int params.
        /// </summary>
        public virtual ValueType MinimumValue
        {
            get
            {
                XmlAttribute minValueAttribute = _root.Attributes[ValidationConstants.MIN_VALUE_ATTRIBUTE];

                // Try to parse as an int
                long iValue;
                // Whole-number text parses as a long first: "5" boxes a long, "5.5" falls through
                // to a double, and "" or a missing attribute gives null. Float bounds written as
                // whole numbers therefore read back as longs.
                if (minValueAttribute != null && Int64.TryParse(minValueAttribute.Value, out iValue))
                    return iValue;

                // Next try a float
                double fValue;
                if (minValueAttribute != null && Double.TryParse(minValueAttribute.Value, out fValue))
                    return fValue;

                return ValidationConstants.DEFAULT_MINIMUM_VALUE;
            }
        }

        /// <summary>
        /// Getter for the maximum numerical value, used for float and int params.
        /// </summary>
        public virtual ValueType MaximumValue
        {
            get
            {
                XmlAttribute maxValueAttribute = _root.Attributes[ValidationConstants.MAX_VALUE_ATTRIBUTE];

                // Try to parse as an int
                long iValue;
                // Same long-then-double parsing as MinimumValue, so the boxed type depends on the
                // text and not on the parameter type.
                if (maxValueAttribute != null && Int64.TryParse(maxValueAttribute.Value, out iValue))
                    return iValue;

                // Next try a float
                double fValue;
                if (maxValueAttribute != null && Double.TryParse(maxValueAttribute.Value, out fValue))
                    return fValue;

                return ValidationConstants.DEFAULT_MAXIMUM_VALUE;
            }
        }

        /// <summary>
        /// Getter for the allowed choices of enumeration params.
        /// </summary>
        public virtual String[] EnumerationValues
        {
            get
            {
                // Both lookups are relative child-element XPath selections, so only an enumeration
                // element directly under the root is read, and only the first one if there are
                // several.
                XmlNode enumerationNode = _root.SelectSingleNode(ValidationConstants.ENUMERATION_ELEMENT);
                if (enumerationNode != null)
                {
                    XmlNodeList enumValueElements = enumerationNode.SelectNodes(ValidationConstants.ENUM_VALUE_ELEMENT);
                    if (enumValueElements != null)
                    {
                        String[] choices = new String[enumValueElements.Count];
                        for (int i = 0; i < enumValueElements.Count; i++)
                        {
                            // Each enumvalue's label attribute becomes one choice in document
                            // order; an empty enumeration element yields a zero-length array
                            // rather than null.
                            choices[i] = enumValueElements[i].Attributes[ValidationConstants.LABEL_ATTRIBUTE].Value;
                        }
                        return choices;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Constructor takes in the "validation" element xml node form the scenario info from the service. 
        /// </summary>
        /// <param name="element"></param>
        public ValidationConfigModel(XmlNode element)
        {
            // The node is kept by reference, so later setters change the caller's document.
            _root = element;

            // Check the type is valid!
            ParameterTypeHelper.FromScenarioType(Type);
        }

        /// <summary>
        /// Compares the effective values from the getters rather than the raw XML, so an absent
        /// trim attribute equals trim="true" and an unrecognized mutability equals mutable.
        /// </summary>
        public override bool Equals(object o)
        {
            ValidationConfigModel bModel = o as ValidationConfigModel;
            // Any object that is not a ValidationConfigModel, null included, is unequal.
            if (bModel == null)
            {
                return false;
            }
            // The types need to be the same
            if (!bModel.Type.Equals(Type))
            {
                return false;
            }
            // The boolean flags need to be the same
            if (bModel.Unique ^ Unique)
            {
                return false;
            }
            // The mutability needs to be the same
            if (!bModel.Mutability.Equals(Mutability))
            {
                return false;
            }
            // Min Length can either be null, or the values are the same
            if (bModel.MinimumLength.HasValue ^ MinimumLength.HasValue ||
                (bModel.MinimumLength.HasValue && (!bModel.MinimumLength.Equals(MinimumLength))))
            {
                return false;
            }
            // Max Length can either be null or the values are the same
            if (bModel.MaximumLength.HasValue ^ MaximumLength.HasValue ||
                (bModel.MaximumLength.HasValue && (!bModel.MaximumLength.Equals(MaximumLength))))
            {
                return false;
            }
            // Min value is either null or the same
            if (bModel.MinimumValue == null ^ MinimumValue == null ||
                (bModel.MinimumValue != null && (!bModel.MinimumValue.Equals(MinimumValue))))
            {
                // Reached when only one side has a minimum or the boxed values differ; a long 5
                // from text "5" and a double 5.0 from text "5.0" count as different.
                return false;
            }
            // Max value is either null or the same
            if (bModel.MaximumValue == null ^ MaximumValue == null ||
                (bModel.MaximumValue != null && (!bModel.MaximumValue.Equals(MaximumValue))))
            {
                return false;
            }
            // Same case
            if (!bModel.StringCase.Equals(StringCase))
            {
                return false;
            }
            // Same trim
            if (bModel.TrimWhitespace ^ TrimWhitespace)
            {
                return false;
            }
            // Either both null, or same values
            object[] bChoices = bModel.EnumerationValues;
            // Choice lists match only when both are null, or when they have the same length and
            // the same labels in the same order, so [a, b] and [b, a] differ.
            object[] choices = EnumerationValues;
            if (!(bChoices == null && choices == null))
            {
                if (bChoices == null ^ choices == null || bChoices.Length != choices.Length)
                {
                    return false;
                }
                for (int i = 0; i < choices.Length; i++)
                {
                    if ((bChoices[i] == null ^ choices[i] == null) || (bChoices[i] != null && !bChoices[i].Equals(choices[i])))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the string type and the string constraints first, then uniqueness and mutability,
        /// which apply to every type.
        /// </summary>
        public virtual void InitializeForString(bool unique, string mutability, int? minLength, int? maxLength, string stringCase, bool trim)
        {
            InitializeForString(minLength, maxLength, stringCase, trim);
            SetUniqueConstraint(unique);
            SetMutabilityConstraint(mutability);
        }

        public virtual void InitializeForString(int? minLength, int? maxLength, string stringCase, bool trim)
        {
            // The type is written before the other setters because each of them does nothing
            // unless Type is already string.
            setAttribute(_root, ValidationConstants.TYPE_ATTRIBUTE, ValidationConstants.STRING);
            // A null length writes an empty attribute, which reads back as null, so passing null
            // clears that bound.
            SetMaxLengthConstraint(maxLength);
            SetMinLengthConstraint(minLength);
            // stringCase must be non-null, and an unrecognized value leaves any existing
            // stringcase attribute in place.
            SetStringCaseConstraint(stringCase);
            SetStringTrimConstraint(trim);
        }

        public virtual void InitializeForInteger(bool unique, string mutability, ValueType minValue, ValueType maxValue)
        {
            InitializeForInteger(minValue, maxValue);
            SetUniqueConstraint(unique);
            SetMutabilityConstraint(mutability);
        }

        public virtual void InitializeForInteger(ValueType minValue, ValueType maxValue)
        {
            // Writing the type first makes the value setters store these bounds as whole-number
            // text.
            setAttribute(_root, ValidationConstants.TYPE_ATTRIBUTE, ValidationConstants.INTEGER);
            SetMinValueConstraint(minValue);
            SetMaxValueConstraint(maxValue);
        }

        public virtual void InitializeForFloat(bool unique, string mutability, ValueType minValue, ValueType maxValue)
        {
            InitializeForFloat(minValue, maxValue);
            SetUniqueConstraint(unique);
            SetMutabilityConstraint(mutability);
        }

        public virtual void InitializeForFloat(ValueType minValue, ValueType maxValue)
        {
            // With the float type set, the bounds below are stored as double text.
            setAttribute(_root, ValidationConstants.TYPE_ATTRIBUTE, ValidationConstants.FLOAT);
            SetMinValueConstraint(minValue);
            SetMaxValueConstraint(maxValue);
        }

        public virtual void InitializeForEnumeration(bool unique, string mutability, object[] choices)
        {
            InitializeForEnumeration(choices);
            SetUniqueConstraint(unique);
            SetMutabilityConstraint(mutability);
        }

        public virtual void InitializeForEnumeration(object[] choices)
        {
            setAttribute(_root, ValidationConstants.TYPE_ATTRIBUTE, ValidationConstants.ENUMERATION);
            // A null choice list leaves any existing enumeration element unchanged.
            if (choices != null)
            {
                SetEnumerationChoices(choices);
            }
        }

        public virtual void InitializeForBoolean(bool unique, string mutability)
        {
            InitializeForBoolean();
            SetUniqueConstraint(unique);
            SetMutabilityConstraint(mutability);
        }

        public virtual void InitializeForBoolean()
        {
            // Only the type attribute is written; attributes such as minlength stay in the XML,
            // but validateBoolean ignores them.
            setAttribute(_root, ValidationConstants.TYPE_ATTRIBUTE, ValidationConstants.BOOLEAN);
        }

        public virtual string ToXMLString()
        {
            // Serializes the entire owner document, not just this element, so siblings and any
            // declaration are included.
            return _root.OwnerDocument.OuterXml;
        }

        public virtual void SetMaxLengthConstraint(int? value)
        {
            // Ignored unless the type is string.
            if (Type.Equals(ValidationConstants.STRING))
            {
                setAttribute(_root, ValidationConstants.MAX_LENGTH_ATTRIBUTE, value == null ? "" : value.Value.ToString());
            }
        }

        public virtual void SetMinLengthConstraint(int? value)
        {
            if (Type.Equals(ValidationConstants.STRING))
            {
                setAttribute(_root, ValidationConstants.MIN_LENGTH_ATTRIBUTE, value == null ? "" : value.Value.ToString());
            }
        }

        public virtual void SetMaxValueConstraint(ValueType value)
        {
            if (Type.Equals(ValidationConstants.FLOAT))
            {
                setAttribute(_root, ValidationConstants.MAX_VALUE_ATTRIBUTE, value == null ? "" : Convert.ToDouble(value).ToString());
            }
            else if (Type.Equals(ValidationConstants.INTEGER))
            {
                // Convert.ToInt64 rounds a fractional bound to the nearest whole number with ties
                // to even, e.g. 2.5 is stored as 2.
                setAttribute(_root, ValidationConstants.MAX_VALUE_ATTRIBUTE, value == null ? "" : Convert.ToInt64(value).ToString());
            }
        }

        public virtual void SetMinValueConstraint(ValueType value)
        {
            if (Type.Equals(ValidationConstants.FLOAT))
            {
                setAttribute(_root, ValidationConstants.MIN_VALUE_ATTRIBUTE, value == null ? "" : Convert.ToDouble(value).ToString());
            }
            else if (Type.Equals(ValidationConstants.INTEGER))
            {
                setAttribute(_root, ValidationConstants.MIN_VALUE_ATTRIBUTE, value == null ? "" : Convert.ToInt64(value).ToString());
            }
        }

        public virtual void SetUniqueConstraint(bool value)
        {
            // bool.ToString writes True or False, which the Unique getter reads
            // case-insensitively.
            setAttribute(_root, ValidationConstants.UNIQUE_ATTRIBUTE, value);
        }

        public virtual void SetMutabilityConstraint(string value)
        {
            // Any non-null string is stored as given; one other than mutable, immutable or
            // constant reads back as mutable.
            setAttribute(_root, ValidationConstants.MUTABILITY_ATTRIBUTE, value);
        }

        public virtual void SetStringCaseConstraint(string value)
        {
            if (Type.Equals(ValidationConstants.STRING))
            {
                // Only the three known case names are stored; any other value is ignored without
                // error.
                if (value.Equals(ValidationConstants.MIXED_CASE) || value.Equals(ValidationConstants.LOWER_CASE) || value.Equals(ValidationConstants.UPPER_CASE))
                    setAttribute(_root, ValidationConstants.STRING_CASE_ATTRIBUTE, value);
            }
        }

        public virtual void SetStringTrimConstraint(bool value)
        {
            if (Type.Equals(ValidationConstants.STRING))
            {
                // Stored as True or False, matching the case-insensitive read in TrimWhitespace.
                setAttribute(_root, ValidationConstants.TRIM_WHITESPACE_ATTRIBUTE, value);
            }
        }

        public virtual void SetEnumerationChoices(object[] value)
        {
            if (Type.Equals(ValidationConstants.ENUMERATION))
            {
                if (value != null)
                {
                    // The replacement element is fully built before the old ones are removed, and
                    // each label is the choice's ToString text, so every choice must be non-null.
                    XmlNode enumerationNode = _root.OwnerDocument.CreateElement(ValidationConstants.ENUMERATION_ELEMENT);

                    for (int i = 0; i < value.Length; i++)
                    {
                        XmlNode enumValueElement = _root.OwnerDocument.CreateElement(ValidationConstants.ENUM_VALUE_ELEMENT);
                        setAttribute(enumValueElement, ValidationConstants.LABEL_ATTRIBUTE, value[i]);
                        enumerationNode.AppendChild(enumValueElement);
                    }

                    // remove the existing nodes
                    foreach (XmlNode enumerationelement in _root.SelectNodes(ValidationConstants.ENUMERATION_ELEMENT))
                        _root.RemoveChild(enumerationelement);

                    // All existing enumeration children were removed above, so the model ends with
                    // exactly one enumeration element, placed last among the root's children.
                    _root.AppendChild(enumerationNode);
                }
            }
        }

        public override int GetHashCode()
        {
            // Hashing only the type keeps equal models in the same bucket, since Equals requires
            // matching types.
            return Type.GetHashCode();
        }

        private void setAttribute(XmlNode node, string name, object value)
        {
            // Updates an existing attribute in place or appends a new one; value is converted with
            // ToString, so it must not be null.
            if (node.Attributes[name] != null)
            {
                node.Attributes[name].Value = value.ToString();
            }
            else
            {
                // The attribute comes from the root's owner document, so node must belong to that
                // same document, as the enumvalue elements built in SetEnumerationChoices do.
                XmlAttribute newAttribute = _root.OwnerDocument.CreateAttribute(name);
                newAttribute.Value = value.ToString();
                node.Attributes.Append(newAttribute);
            }
        }

    }

    /// <summary>
    /// Holds the XML element and attribute names, the type and option names, and the defaults the
    /// getters fall back to.
    /// </summary>
    internal struct ValidationConstants
    {
        //
        // XML Elements and Attributes
        //
        public const string VALIDATION_ELEMENT = "validation";
        public const string ENUMERATION_ELEMENT = "enumeration";
        public const string ENUM_VALUE_ELEMENT = "enumvalue";
        public const string LABEL_ATTRIBUTE = "label";

        public const string TYPE_ATTRIBUTE = "type";
        public const string MIN_LENGTH_ATTRIBUTE = "minlength";
        /// <summary>
        /// A null default means no bound: the length getters return it when the attribute is
        /// missing or does not parse.
        /// </summary>
        public static readonly int? DEFAULT_MINIMUM_LENGTH = null;
        public const string MAX_LENGTH_ATTRIBUTE = "maxlength";
        public static readonly int? DEFAULT_MAXIMUM_LENGTH = null;
        public const string MIN_VALUE_ATTRIBUTE = "minvalue";
        public const string MAX_VALUE_ATTRIBUTE = "maxvalue";
        public const string UNIQUE_ATTRIBUTE = "unique";
        public const string MUTABILITY_ATTRIBUTE = "mutability";
        public const string STRING_CASE_ATTRIBUTE = "stringcase";
        public const string TRIM_WHITESPACE_ATTRIBUTE = "trim";

        public const string STRING = "string";
        public const string INTEGER = "integer";
        public const string FLOAT = "float";

        public const string NUMBER = "number";

        public const string ENUMERATION = "enumeration";
        public const string BOOLEAN = "boolean";

        /// <summary>
        /// Used when the type attribute is absent, so a constraint element without a type validates
        /// as a string.
        /// </summary>
        public const string DEFAULT_TYPE = STRING;

        public const string MUTABLE = "mutable";
        public const string IMMUTABLE = "immutable";
        public const string CONSTANT = "constant";
        public const string DEFAULT_MUTABILITY = MUTABLE;

        public const string UPPER_CASE = "upper";
        public const string LOWER_CASE = "lower";
        public const string MIXED_CASE = "mixed";
        public const string DEFAULT_STRING_CASE = MIXED_CASE;

        public const bool DEFAULT_UNIQUENESS = false;
        /// <summary>
        /// Matches TrimWhitespace, which returns true when the trim attribute is absent.
        /// </summary>
        public const bool DEFAULT_TRIM_WHITESPACE = true;

        /// <summary>
        /// Null defaults leave numeric bounds unset, so the integer and float checks skip them.
        /// </summary>
        public const ValueType DEFAULT_MINIMUM_VALUE = null;
        public const ValueType DEFAULT_MAXIMUM_VALUE = null;
        public const bool DEFAULT_WHOLE_NUMBER = false;

        public const Object[] DEFAULT_ENUMERATION_VALUES = null;

        //
        // Other Constants
        //
        public const string VALUE_TYPE_LITERAL = "literal";
        public const string VALUE_TYPE_BLOCK_OUTPUT = "block-output";
        public const string VALUE_TYPE_SCENARIO_VARIABLE = "variable";
    }

}
