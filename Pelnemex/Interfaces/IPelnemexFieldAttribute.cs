/*
 * A flat view of one stored value, with its tag, occurrence, language and stamps. PelnemexField
 * sets Invariant and MultiLingual only when a language is present.
 */
using System;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexFieldAttribute
	{
		string Data { get; set; }
		string CreatedIsoDate { get; }
		DateTime Creation { get; set; }
		string CreationUser { get; set; }
		bool Inherited { get; set; }
		bool Invariant { get; set; }
		string Language { get; set; }
		DateTime Modification { get; set; }
		string ModificationUser { get; set; }
		string ModifiedIsoDate { get; }
		bool MultiLingual { get; set; }
		int Occ { get; set; }
		string Tag { get; set; }
	}
}
