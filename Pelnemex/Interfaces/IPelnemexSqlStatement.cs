/*
 * Holds SQL statement text with its named search parameters, common table expressions and a Depth
 * value; owners should dispose it.
 */
using System;

using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexSqlStatement : IDisposable
	{
		ICommonTableExpressionCollection CommonTableExpressions { get; }
		int Depth { get; set; }
		Dictionary<string, ISearchParameter> ParameterList { get; }
		string Statement { get; set; }
	}
}
