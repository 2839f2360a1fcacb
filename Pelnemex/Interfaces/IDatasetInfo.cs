/*
 * Named dataset with an access list, field definitions and Int32 lower and upper limits, read from
 * and written to binary streams in a character set. WriteAccess returns a nullable bool, so null
 * is a third possible answer for a user and their groups.
 */
using System;
using Pelnemex.Constants;
using Pelnemex.Setup.Delegates;
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IDatasetInfo : IPelnemexObject
	{
		IAccessInfoList AccessList { get; set; }
		object Clone();
		IFieldInfoCollection FieldInfoCollection { get; }
		Int32 LowerLimit { get; set; }
		string Name { get; set; }
		ObjectChangedDelegate ObjectChanged { get; set; }
		void Reader(System.IO.BinaryReader binaryReader, CharacterSet characterSet);
		Int32 UpperLimit { get; set; }
		bool? WriteAccess(string user, IEnumerable<string> groups);
		void Writer(System.IO.BinaryWriter binaryWriter, CharacterSet characterSet);
	}
}
