/*
 * Reports a search value rejected for a field; the field is formatted through its own ToString,
 * and SearchValue is typed object although it is set from a string.
 */
using System;
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
	public class InvalidSearchValueException : Exception
	{
		public InvalidSearchValueException(IFieldInfo fieldInfo, string searchValue)
			: base(string.Format("Invalid search value '{0}' for field '{1}'", searchValue, fieldInfo))            
        {
			FieldInfo   = fieldInfo;
			SearchValue = searchValue;
        }

		public IFieldInfo FieldInfo { get; private set; }
		public object SearchValue { get; private set; }
	}
}
