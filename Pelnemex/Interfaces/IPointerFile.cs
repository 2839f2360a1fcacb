/*
 * A saved set of hits with its number, owner, access list, creation date, language, selection and
 * sort statements and an email list. It can be exported as structured or unstructured XML.
 */
using Pelnemex.Constants;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Pelnemex.Interfaces
{
	public interface IPointerFile
	{
		int Number { get; set; }
		IAccessInfoList AccessList { get; set; }
		DateTime DateCreated { get; set; }
		/// <summary>
		/// EmailList has no setter, so callers change its contents in place.
		/// </summary>
		IList <string> EmailList { get; }
		int HitCount { get; set; }
		IList <IPointerFileHit> HitList { get; set; }
		LanguageType Language { get; set; }
		string Owner { get; set; }
		bool ProfilePossible { get; }
		string SelectionStatement { get; set; }
		string SortStatement { get; set; }
		XElement ToStructuredXml();
		XElement ToUnstructuredXml();
	}
}
