/*
 * Access entry pairing a Role with AccessType Rights for an ObjectType, clonable and writable in a
 * character set.
 */
using Pelnemex.Constants;
using System.IO;

namespace Pelnemex.Interfaces
{
	public interface IAccessInfo
	{
		object Clone();
		ObjectType ObjectType { get; set; }
		AccessType Rights { get; set; }
		string Role { get; set; }
		void Writer(BinaryWriter binaryWriter, CharacterSet characterSet);
	}
}
