/*
 * Entry that exposes its database info, is clonable and writes itself to a binary stream.
 */
using Pelnemex.Constants;
using System.IO;

namespace Pelnemex.Interfaces
{
	public interface IFeedBackDatabaseInfo
	{
		object Clone();
		void Writer(BinaryWriter binaryWriter, CharacterSet characterSet);
		IPelnemexDatabaseInfo DatabaseInfo { get; }
	}
}
