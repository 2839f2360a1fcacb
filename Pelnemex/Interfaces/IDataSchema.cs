/*
 * Schema that exposes its field definitions and a binary Writer taking a character set.
 */
using Pelnemex.Constants;
using System.IO;

namespace Pelnemex.Interfaces
{
	public interface IDataSchema
	{
		IFieldInfoCollection FieldInfoCollection { get; }
		void Writer(BinaryWriter binaryWriter, CharacterSet characterSet);
	}
}
