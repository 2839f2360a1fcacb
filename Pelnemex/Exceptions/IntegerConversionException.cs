/*
 * Reports a string that could not be converted to an integer, keeping the raw text.
 */
using System;

namespace Pelnemex.Exceptions
{
	public class IntegerConversionException : Exception
	{
		public IntegerConversionException(string stringValue) : base(string.Format("Error converting integer:{0}", stringValue)) {
			StringValue = stringValue;
		}

		public string StringValue { get; private set; }
	}
}
