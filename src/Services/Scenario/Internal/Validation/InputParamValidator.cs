/*
 * Checks caller-supplied scenario input values against per-parameter constraints parsed from the
 * scenario definition's constraint XML. The constructor parses every constraint string once into a
 * ValidationConfigModel, kept both in a list by position and in a map by parameter name.
 * ValidateParameters walks the supplied dictionary, rejects unknown names, and sends each known
 * value through validateSingleParameterValue. That method picks a type-specific checker from the
 * model's Type, and normalized values are written back into the caller's dictionary. Failures are
 * collected as localized messages on one InvalidInputParameterException, thrown at the first
 * failure or after all values are checked.
 */
using System.Collections.Generic;
using System.Xml;
using Almevex.Util;

namespace Almevex.Services.Scenario.Internal.Validation
{
    /// <summary>
    /// This class hold all the necessary classes and helper classes for client side validation of input parameter defined in scenario definition.
    /// </summary>
    
    class InputParamValidator
    {
        private static readonly Logger LOGGER = Logger.GetLogger(typeof(InputParamValidator));
        /// <summary>
        /// Definition whose InputParameterNames and InputParameterConstraints lists are read at
        /// construction; its names are read again on every validation call.
        /// </summary>
        private ScenarioDefinition _scenarioDefinition;


        /// <summary>
        /// One model per parameter in definition order; an entry is null when that parameter has no
        /// constraint string.
        /// </summary>
        private List<ValidationConfigModel> _validationConfigModels;
        /// <summary>
        /// Lookup by parameter name used during validation; it holds the same model instances as
        /// the list, nulls included, and for a repeated name keeps the last one.
        /// </summary>
        private Dictionary<string, ValidationConfigModel> _validationConfigModelsMap;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scenarioDefinition"></param>
        public InputParamValidator(ScenarioDefinition scenarioDefinition)
        {
            // The message is built only when debug logging is on, so no string concatenation
            // happens otherwise.
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("InputParamValidator.<init> - constructing new validator for scenarioId: " + scenarioDefinition.Id);
            }
          
            _scenarioDefinition = scenarioDefinition;
            // Models are built eagerly, so a malformed constraint string makes the constructor
            // throw from LoadXml instead of failing a later validation call.
            createValidationConfigModels();
        }


        private void createValidationConfigModels()
        {
            // Capacities come from the constraint list, but the loop below runs over the names
            // list and reads constraints at the same position, so the two lists must be parallel
            // with at least as many constraints as names.
            _validationConfigModels = new List<ValidationConfigModel>(_scenarioDefinition.InputParameterConstraints.Count);
            _validationConfigModelsMap = new Dictionary<string, ValidationConfigModel>(_scenarioDefinition.InputParameterConstraints.Count);
            for(int i = 0 ; i < _scenarioDefinition.InputParameterNames.Count; i++)
            {
                string constraintString = _scenarioDefinition.InputParameterConstraints[i];
                string paramName = _scenarioDefinition.InputParameterNames[i];
                XmlDocument newDocument = null;
                ValidationConfigModel model = null;
                // A null or empty constraint means no checks for this parameter: a null model is
                // stored, and validateSingleParameterValue then accepts any value for it.
                if (constraintString != null && constraintString.Length > 0)
                {
                    newDocument = new XmlDocument();
                    newDocument.LoadXml(constraintString);
                    // The model wraps the parsed document's first child node, and its constructor
                    // checks the type attribute at once.
                    model = new ValidationConfigModel(newDocument.FirstChild);
                }
                else
                {
                    LOGGER.Warn("InputParamValidator.createValidationConfigModels() - scenarioId=\"" + _scenarioDefinition.Id + "\", Missing validation constraints for paramName=\"" + paramName + "\"");
                }
                // The null model is stored as well, so the list keeps one entry per name and the
                // map still contains the name, which the lookup during validation relies on.
                _validationConfigModels.Add(model);
                _validationConfigModelsMap[paramName] = model;

                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("InputParamValidator.createValidationConfigModels() - scenarioId=\"" + _scenarioDefinition.Id + "\", paramName=\"" + paramName + "\" - " + model);
                }
            }
        }
        
        /// <summary>
        /// This method is used to determining the validity of input parameters.
        /// </summary>
        /// <param name="inputParamValues">NamedParameters with param names and values</param>
        /// <param name="stopAtFirstError">Set to false to keep validating until all messages have been determined</param>
        /// <param name="edit">Should mutability constraints be checked?</param>
        /// <exception cref="InvalidInputParameterException">Thrown to indicate an error with the supplied parameters</exception>
        public virtual void ValidateParameters(Dictionary<string, object> inputParamValues, bool stopAtFirstError, bool edit)
        {
            // A null or empty dictionary returns at once; nothing here checks that any particular
            // parameter is present.
            if (inputParamValues == null || 0 == inputParamValues.Count)
            {
                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("InputParamValidator.validateParameters() - scenarioId=\"" + _scenarioDefinition.Id + "\" - no values supplied - nothing to validate.");
                }
                return;
            }

            var validParamNames = _scenarioDefinition.InputParameterNames;

            // Name and message of the most recent failure; they are used below only when exactly
            // one failure was recorded, in which case they are that failure.
            string aParamName = null;
            string aParamFailureMessage = null;
            // Created up front as the collector for every failure; it is thrown only if at least
            // one message gets added.
            InvalidInputParameterException validationExceptionToThrow = new InvalidInputParameterException("Invalid input parameter(s). Exception contains ValidationFailureMessage(s).");

            // The keys are copied so the loop can write replacement values into inputParamValues
            // without enumerating the dictionary while it changes.
            List<string> paramNames = new List<string>(inputParamValues.Keys);
            foreach(var paramName in paramNames)
            {
                var aParamValue = inputParamValues[paramName];
                object aValidValue;
                string aFailureMessage;

                // This check comes first because the model map has no entry for names outside the
                // definition, and its indexer would throw on them.
                if (!validParamNames.Contains(paramName))
                {
                    // Non-existent parameter!
                    aParamName = paramName;
                    aParamFailureMessage = ScenarioValidationResources.nonexistent_parameter;
                    validationExceptionToThrow.AddValidationFailureMessage(paramName, aParamFailureMessage);
                    // With stopAtFirstError the collector is thrown at once with its generic group
                    // message, even though it holds only this one failure.
                    if (stopAtFirstError)
                        throw validationExceptionToThrow;
                }
                else if (null != (aFailureMessage = validateSingleParameterValue(paramName, aParamValue, edit, out aValidValue)))
                {
                    // A non-null return from validateSingleParameterValue is the localized failure
                    // message for this value.
                    aParamName = paramName;
                    aParamFailureMessage = aFailureMessage;
                    validationExceptionToThrow.AddValidationFailureMessage(paramName, aParamFailureMessage);
                    if (stopAtFirstError)
                        throw validationExceptionToThrow;
                }
                else if (aValidValue != null)
                {
                    // Replace value with validated and possibly modified version
                    if (aValidValue != aParamValue)
                        inputParamValues[paramName] = aValidValue;
                }
            }

            // Reached only when stopAtFirstError is false or nothing has failed yet.
            if (validationExceptionToThrow.ContainsValidationFailureMessages())
            {
                // A single failure is rethrown as a fresh exception whose message names it; for
                // example, a failure on param "size" gives a message ending in: for param "size":
                // followed by that failure text.
                if (validationExceptionToThrow.ValidationFailureMessages.Count == 1)
                {
                    // Even though a group was specified, produce the old previous error message and alter the exception to contain just the one message
                    InvalidInputParameterException simpleException = new InvalidInputParameterException("Invalid input parameter. Exception contains ValidationFailureMessage for param \"" + aParamName + "\": " + aParamFailureMessage);
                    simpleException.AddValidationFailureMessage(aParamName, aParamFailureMessage);
                    validationExceptionToThrow = simpleException;
                }

                // Two or more failures keep the generic message, and each per-parameter message
                // stays available through ValidationFailureMessages.
                throw validationExceptionToThrow;
            }
        }

        /// <summary>
        /// Returns null when the value is acceptable and the failure message otherwise. newValue is
        /// set only when a checker produced a replacement value; it stays null otherwise, so the
        /// caller keeps the original.
        /// </summary>
        private string validateSingleParameterValue(string paramName, object paramValue, bool edit, out object newValue)
        {
            // The indexer throws for an unknown name, but ValidateParameters calls this only for
            // names from the definition, all of which createValidationConfigModels put into the
            // map.
            var model = _validationConfigModelsMap[paramName];
            newValue = null;

            // No constraint XML was given for this parameter, so any value of any type is
            // accepted.
            if (null == model)
            {
                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("InputParamValidator.validateSingleParameterValue() - No validation config available for paramName: \"" + paramName + "\".");
                }
                return null;
            }

            // In edit mode, immutable and constant parameters are refused before the value or its
            // type is looked at.
            if (edit)
            {
                string aMutability = model.Mutability;
                if (ValidationConstants.IMMUTABLE.Equals(aMutability) || ValidationConstants.CONSTANT.Equals(aMutability))
                {
                    return string.Format(ScenarioValidationResources.fixed_or_immutable, paramName);
                }
            }

            string type = model.Type;

            string ret = null;

            // Dispatch on the type attribute, which reads as string when absent; only the string
            // and float branches can produce a replacement value.
            if (ValidationConstants.STRING.Equals(type))
            {
                string validString;
                ret = validateString(paramName, paramValue, model, out validString);
                // The trimmed, case-normalized string replaces the original only when it passed
                // every check.
                if (ret == null && validString != null)
                    newValue = validString;
            }
            else if (ValidationConstants.INTEGER.Equals(type))
            {
                ret = validateInteger(paramName, paramValue, model);
            }
            else if (ValidationConstants.FLOAT.Equals(type))
            {
                ret = validateFloat(paramName, paramValue, model);
                // Accepted ints, longs and decimals are converted to double, e.g. 5L becomes 5.0;
                // doubles and floats are left as they are.
                if (ret == null && !(paramValue is double || paramValue is float))
                    newValue = System.Convert.ToDouble(paramValue);
            }
            else if (ValidationConstants.ENUMERATION.Equals(type))
            {
                ret = validateEnumeration(paramName, paramValue, model);
            }
            else if (ValidationConstants.BOOLEAN.Equals(type))
            {
                ret = validateBoolean(paramName, paramValue, model);
            }
            else
            {
                // A type with no checker counts as a failure of this parameter and does not raise
                // an exception.
                ret = "Internal Error - unknown parameter type. Param name: \"" + paramName + "\", Type: \"" + type + "\"";
            }

            if (ret != null && LOGGER.DebugEnabled())
            {
                LOGGER.Debug("InputParamValidator.validateSingleParameterValue() - Returning failure message. paramName: \"" + paramName + "\", Message: \"" + ret + "\".");
            }

            return ret;
        }

        /// <summary>
        /// Returns the failure message or null; stringValue is the trimmed, case-normalized text,
        /// or null when the value is not a string.
        /// </summary>
        private string validateString(string paramName, object paramValue, ValidationConfigModel validationConfig, out string stringValue)
        {
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("InputParamValidator.validateString() - " + paramName);
            }

            if (!(paramValue is string))
            {
                stringValue = null;
                return ScenarioValidationResources.string_not_a_string;
            }
            stringValue = (string)paramValue;
            string ret = null;

            // Trimming is on unless a trim attribute is present and not true, and the length
            // checks below see the trimmed text, e.g. "  abc " with maxlength 3 passes.
            if (validationConfig.TrimWhitespace)
            {
                stringValue = stringValue.Trim();
            }

            // validate by max length
            if (validationConfig.MaximumLength != null)
            {
                int maxLength = validationConfig.MaximumLength.Value;

                // When both bounds exist the message states the full range; the min check below
                // may overwrite this message, but with both bounds set either check yields the
                // same range text.
                if (stringValue.Length > maxLength)
                {
                    if (validationConfig.MinimumLength != null)
                    {
                        ret = string.Format(ScenarioValidationResources.string_range_length,
                                                        validationConfig.MinimumLength.Value, validationConfig.MaximumLength.Value);
                    }
                    else
                    {
                        ret = string.Format(ScenarioValidationResources.string_max_length,
                                                        validationConfig.MaximumLength.Value);
                    }
                }
            }

            // validate by min length
            if (validationConfig.MinimumLength != null)
            {
                int minLength = validationConfig.MinimumLength.Value;

                if (stringValue.Length < minLength)
                {
                    if (validationConfig.MaximumLength != null)
                    {
                        ret = string.Format(ScenarioValidationResources.string_range_length,
                                                        validationConfig.MinimumLength.Value, validationConfig.MaximumLength.Value);
                    }
                    else
                    {
                        ret = string.Format(ScenarioValidationResources.string_min_length,
                                                        validationConfig.MinimumLength.Value);
                    }
                }
            }

            // Normalize case
            if (ValidationConstants.UPPER_CASE.Equals(validationConfig.StringCase))
            {
                // Case is normalized after the length checks and even when one failed; the caller
                // uses the result only when ret is null. ToUpper and ToLower here use the current
                // culture.
                stringValue = stringValue.ToUpper();
            }
            else if (ValidationConstants.LOWER_CASE.Equals(validationConfig.StringCase))
            {
                stringValue = stringValue.ToLower();
            }

            return ret;
        }

        /// <summary>
        /// Accepts only a boxed long, so an int or a numeric string fails with the not-a-long
        /// message.
        /// </summary>
        private string validateInteger(string paramName, object paramValue, ValidationConfigModel validationConfig)
        {
            string ret = null;

            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("InputParamValidator.validateInteger() - " + paramName);
            }

            if (!(paramValue is long))
            {
                ret = ScenarioValidationResources.long_not_a_long;
                return ret;
            }
            long number = (long)paramValue;

            // validate by max length
            if (null != validationConfig.MaximumValue)
            {
                // The bound comes back from the attribute as a long, or as a double when its text
                // has a fraction; Convert.ToInt64 rounds such a double to the nearest whole number
                // with ties to even, e.g. 2.5 becomes 2.
                long maxValue = System.Convert.ToInt64(validationConfig.MaximumValue);

                // Bounds are inclusive: with minvalue 1 and maxvalue 10, 10 passes and 11 fails
                // with the range message.
                if (number > maxValue)
                {
                    if (null != validationConfig.MinimumValue)
                    {
                        // specify range
                        ret = string.Format(
                            ScenarioValidationResources.number_range_value,
                            validationConfig.MinimumValue, validationConfig.MaximumValue);
                    }
                    else
                    {
                        // specify max value only
                        ret = string.Format(
                            ScenarioValidationResources.number_max_value,
                            validationConfig.MaximumValue);
                    }
                }
            }

            // validate by min length
            if (null != validationConfig.MinimumValue)
            {
                long minValue = System.Convert.ToInt64(validationConfig.MinimumValue);

                // The min check runs after the max check, so when both fail its message is the one
                // returned.
                if (number < minValue)
                {
                    if (null != validationConfig.MaximumValue)
                    {
                        // specify range
                        ret = string.Format(
                            ScenarioValidationResources.number_range_value,
                            validationConfig.MinimumValue, validationConfig.MaximumValue);
                    }
                    else
                    {
                        // specify min value only
                        ret = string.Format(ScenarioValidationResources.number_min_value,
                                                        validationConfig.MinimumValue);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Accepts a boxed int, long, double, float or decimal and compares it as a double against
        /// bounds that are also converted to double.
        /// </summary>
        private string validateFloat(string paramName, object paramValue, ValidationConfigModel validationConfig)
        {
            try
            {
                string ret = null;

                if (LOGGER.DebugEnabled())
                {
                    LOGGER.Debug("InputParamValidator.validateFloat() - " + paramName);
                }

                if (!(paramValue is int || paramValue is long || paramValue is double || paramValue is float || paramValue is decimal))
                {
                    ret = ScenarioValidationResources.double_not_a_double;
                    return ret;
                }
                double number = System.Convert.ToDouble(paramValue);

                // validate by max length
                if (null != validationConfig.MaximumValue)
                {
                    // Bounds written as whole numbers come back as longs and are widened here,
                    // e.g. maxvalue "5" gives 5.0, so 5.0 passes and 5.01 fails.
                    double maxValue = System.Convert.ToDouble(validationConfig.MaximumValue);

                    if (number > maxValue)
                    {
                        if (null != validationConfig.MinimumValue)
                        {
                            // specify range
                            ret = string.Format(
                                ScenarioValidationResources.number_range_value,
                                validationConfig.MinimumValue, validationConfig.MaximumValue);
                        }
                        else
                        {
                            // specify max value only
                            ret = string.Format(
                                ScenarioValidationResources.number_max_value,
                                validationConfig.MaximumValue);
                        }
                    }
                }

                // validate by min length
                if (null != validationConfig.MinimumValue)
                {
                    double minValue = System.Convert.ToDouble(validationConfig.MinimumValue);

                    // As with integers, a failed min check overwrites any max message.
                    if (number < minValue)
                    {
                        if (null != validationConfig.MaximumValue)
                        {
                            // specify range
                            ret = string.Format(
                                ScenarioValidationResources.number_range_value,
                                validationConfig.MinimumValue, validationConfig.MaximumValue);
                        }
                        else
                        {
                            // specify min value only
                            ret = string.Format(ScenarioValidationResources.number_min_value,
                                                            validationConfig.MinimumValue);
                        }
                    }
                }

                return ret;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Accepts only strings, and only when they match one of the enumvalue labels.
        /// </summary>
        private string validateEnumeration(string paramName, object paramValue, ValidationConfigModel validationConfig)
        {
            string ret = null;
            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("InputParamValidator.validateEnumeration() - " + paramName);
            }

            if (!(paramValue is string))
            {
                ret = ScenarioValidationResources.string_not_a_string;
                return ret;
            }
            string aValue = (string)paramValue;

            object[] choices = validationConfig.EnumerationValues;
            // An enumeration element with no enumvalue children, or no enumeration element at all,
            // rejects every value with the missing-constraints message.
            if (choices == null || 0 == choices.Length)
            {
                ret = ScenarioValidationResources.enumeration_missing_constraints;
                return ret;
            }

            // Find value
            int choiceIndex = -1;
            bool valueFound = false;
            // Linear scan over the labels in document order; null entries are skipped.
            while (null == ret && ++choiceIndex < choices.Length)
            {
                if (null == choices[choiceIndex])
                    continue;

                // Comparison is ordinal and case-sensitive, so "Red" does not match a label "red",
                // and the value is not trimmed first.
                if (choices[choiceIndex].Equals(aValue))
                {
                    valueFound = true;
                    break;
                }
            }
            if (!valueFound)
            {
                ret = string.Format(ScenarioValidationResources.enumeration_value, aValue);
            }

            return ret;

        }

        /// <summary>
        /// Only the runtime type is checked: any boxed bool passes, while a string such as "true"
        /// fails.
        /// </summary>
        private string validateBoolean(string paramName, object paramValue, ValidationConfigModel validationConfig)
        {
            string ret = null;

            if (LOGGER.DebugEnabled())
            {
                LOGGER.Debug("InputParamValidator.validateBoolean() - " + paramName);
            }

            if (!(paramValue is bool))
            {
                ret = ScenarioValidationResources.boolean_not_a_boolean;
                return ret;
            }

            return ret;
        }
    }
}
