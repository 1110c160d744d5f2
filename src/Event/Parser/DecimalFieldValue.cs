using System;
using System.Globalization;
using Almevex.Util;

namespace Almevex.Event.Parser
{
	/// <summary>
	/// Represents the value of a field of type <see cref="DecimalFieldType"/>, which can be either an 
	/// unlimited precision decimal number, a double, or an exceptional double value such as NaN, infinity etc.
	/// </summary>
	public class DecimalFieldValue
	{
        /// <summary>
        /// Create a decimal instance with the given value.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="System.FormatException">If the value was not a valid decimal or special float value</exception>
        /// <exception cref="System.OverflowException">If the value was outside the range of double</exception>
		public DecimalFieldValue(String value)
		{
			String val = value;

			this.bIsNaN = false; 
			this.bIsInfinity = false;
			   
              
            val = val.Trim();

            // Kept before the suffix is dropped, so StringValue returns the trimmed input as
            // given, e.g. '1.5f'.
            stringRep = val;

            // Only one trailing type suffix is removed: '1.5f' parses as '1.5'.
            if (val.EndsWith("D") || val.EndsWith("F") || val.EndsWith("d") || val.EndsWith("f") 
               || val.EndsWith("L") || val.EndsWith("l") ) 
               val = val.Substring(0, val.Length-1);

			try
			{
				// Uses the invariant culture, so '.' is the decimal point. Signs, points and
				// exponents are allowed, but thousands separators are not. '1e3' gives 1000.
				decimal parsed = decimal.Parse(val, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent,  NumberFormatInfo.InvariantInfo);
				// a value too small for a decimal parses as zero: keep it as a double
				if (parsed == 0 && Double.Parse(val, NumberFormatInfo.InvariantInfo) != 0)
					throw new OverflowException();
				decimalRep = parsed;
				 // The double copy may round; Value keeps the exact decimal.
				 floatRep = decimal.ToDouble(parsed);
			}
			catch (FormatException ) 
			{
				decimalRep = null;
			}
			catch (OverflowException ) 
			{
				decimalRep = null;
			}
			// Reached for text a decimal cannot hold, such as a value beyond its range or 'NaN'.
			if (decimalRep == null) 
			{
				try
				{
					floatRep = Double.Parse(val,NumberFormatInfo.InvariantInfo);
				}
				catch (FormatException) 
				{
					// The special words match regardless of case; anything else rethrows the
					// FormatException.
					if (String.Compare(val, "nan", true) == 0) 
					{
						floatRep = Double.NaN;
					} 
					else if (String.Compare(val, "-infinity", true) == 0) 
					{
						floatRep = Double.NegativeInfinity;
					} 
					else if (String.Compare(val, "+infinity", true) == 0 ||
							String.Compare(val, "infinity", true) == 0) 
					{
						floatRep = Double.PositiveInfinity;
					} 
					else 
					{
					    throw;
					}   
				} 
				catch (OverflowException) 
				{
					// With a leading '-', the result is negative infinity, unless the text starts
					// with '-0.' or has another '-' as in a negative exponent, which gives 0.
					// Without a leading '-', '0.' or any '-' gives 0, and anything else gives
					// positive infinity.
					if (stringRep.StartsWith("-")) 
					{
						if (stringRep.StartsWith("-0.") || stringRep.LastIndexOf('-') != 0) 
						{
							floatRep = 0;
						} 
						else 
						{
							floatRep = Double.NegativeInfinity;
						}
					} 
					else 
					{
						if (stringRep.StartsWith("0.") || stringRep.Contains("-")) 
						{
							floatRep = 0;
						} 
						else 
						{
							floatRep = Double.PositiveInfinity;
						}
					}
				}
				
				// Set only on the double path; a value held as a decimal is never NaN or infinite.
				if (Double.IsInfinity(floatRep)) 
				{
					this.bIsInfinity = true;
				} 
				else if (Double.IsNaN(floatRep)) 
				{
					this.bIsNaN = true;
				} 
			}
		}
       

        public DecimalFieldValue(Double value) : this(value.ToString(NumberFormatInfo.InvariantInfo)) {}
        public DecimalFieldValue(float value) : this (value.ToString(NumberFormatInfo.InvariantInfo)) { }

        public DecimalFieldValue(int value) : this(value.ToString(NumberFormatInfo.InvariantInfo)) { }
        public DecimalFieldValue(long value) : this(value.ToString(NumberFormatInfo.InvariantInfo)) { }

        public DecimalFieldValue(decimal value) : this (value.ToString(NumberFormatInfo.InvariantInfo))
        {
            // The string constructor has already run; these lines replace its result with the
            // given decimal exactly.
            this.bIsNaN = false; 
			this.bIsInfinity = false;
            stringRep = value.ToString(NumberFormatInfo.InvariantInfo);
            decimalRep = value;
			floatRep = decimal.ToDouble(value);

        }
		#region getters
		/// <summary> 
		/// Returns the decimal value if this value is a decimal number, else return null 
		/// </summary>
		public Decimal? Value 
		{
			get { return decimalRep; }
		}

		/// <summary> 
		/// Returns the float value for this decimal or float value.
		/// </summary>
		public Double FloatValue
		{
			get { return floatRep; }
		}

		/// <summary> 
		/// Returns the string value the string that was passed at the time of creation.
		/// </summary>
		public String StringValue
		{
			get { return stringRep; }
		}

		/// <summary> 
		/// Returns the if the value of this float is not a number 
		/// </summary>
		public bool IsNaN
		{
			get { return bIsNaN; }
		}

		/// <summary> 
		/// Returns if the value of this float is infinity (signed) 
		/// </summary>
		public bool IsInfinity
		{
			get { return bIsInfinity; }
		}			

		#endregion

		#region implementing methods 
		

		public override string ToString() {
			if (decimalRep==null) return floatRep.ToString(NumberFormatInfo.InvariantInfo);
			else return decimalRep.Value.ToString(NumberFormatInfo.InvariantInfo);
		}

		#endregion
		
		#region Fields 
		private Decimal? decimalRep;
		private Double   floatRep;
		private String   stringRep;
		private bool      bIsNaN;
		private bool      bIsInfinity;
		 private static readonly Logger logger = Logger.GetLogger(typeof(DecimalFieldType));
		#endregion
	}
}
