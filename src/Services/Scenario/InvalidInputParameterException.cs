using System.Collections.Generic;

namespace Almevex.Services.Scenario {
	/// <summary>
	/// Exception thrown when using a Definition to notify that some input parameters supplied as part
	/// of an operation are not valid.  Often they may be missing or have invalid values.
	/// 
	/// <p>To see the validation failures, so you can tell the user what parameters they need to
	/// change, call <seealso cref="ValidationFailureMessages"/>.</p>
	/// </summary>
	[System.Serializable]
	public class InvalidInputParameterException : ScenarioServiceException
	{

		
		/// <summary>
		/// Stays null until a message is added or the property is read.
		/// </summary>
		private Dictionary<string, string> _validationFailures = null;

		public InvalidInputParameterException()
		{
		}

		public InvalidInputParameterException(string message) : base(message)
		{
		}

		public InvalidInputParameterException(string message, System.Exception cause) : base(message, cause)
		{
		}

		public InvalidInputParameterException(System.Exception cause) : base(cause)
		{
		}

		/// <summary>
		/// The localized error messages detected by validation (e.g. for GUI). </summary>
		/// <seealso cref="AddValidationFailureMessage(string, string)"/>
		/// <returns> a copy of the validation failure messages. </returns>
		public virtual Dictionary<string, string> ValidationFailureMessages
		{
			get
			{
				// Created on first read, so callers get an empty dictionary rather than null when
				// nothing was added.
				if (_validationFailures == null)
					_validationFailures = new Dictionary<string, string>();
				// Callers get a copy, so changing the returned dictionary never alters the
				// failures held here.
				return new Dictionary<string, string>(_validationFailures);
			}
		}

		
		/// <summary>
		/// Register a localized diagnostic for one parameter.
		/// </summary>
		/// <param name="parameterName"> parameter name </param>
		/// <param name="localizedError"> a localized error message </param>
		public virtual void AddValidationFailureMessage(string parameterName, string localizedError)
		{
			if (null == _validationFailures)
			{
				_validationFailures = new Dictionary<string, string>();
			}
			// Indexer assignment, so a second message for the same parameter replaces the first. A
			// null parameterName makes Dictionary throw ArgumentNullException.
			_validationFailures[parameterName] = localizedError;
		}

		/// <summary>
		/// Determines whether or not this exception was thrown in response to a validation parameter
		/// error.  If so, <seealso cref="ValidationFailureMessages"/> should be used to extract the detailed
		/// error messages pertaining to this particular exception. </summary>
		/// <returns> true if there is at least one validation parameter failure message attached, false if not </returns>
		public virtual bool ContainsValidationFailureMessages()
		{
			// A null map and an empty one both count as no failures.
			return _validationFailures != null && !(0 == _validationFailures.Count);
		}
	}
}
