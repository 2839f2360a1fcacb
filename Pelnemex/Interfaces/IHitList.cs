/*
 * Hit count and table name, disposable so a using block can release it.
 */
using System;

namespace Pelnemex.Interfaces
{
	public interface IHitList : IDisposable
	{
		int Hits { get; set; }
		string TableName { get; set; }
	}
}
