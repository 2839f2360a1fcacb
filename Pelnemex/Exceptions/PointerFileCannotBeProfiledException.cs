/*
 * Reports a pointer file that cannot be profiled, naming it by its Number; the pointer file
 * argument must be non-null.
 */
using System;
using Pelnemex.Interfaces;

namespace Pelnemex.Exceptions
{
	public class PointerFileCannotBeProfiledException : Exception
	{
		public PointerFileCannotBeProfiledException(IPointerFile pointerfile) : base(string.Format("pointer file '{0}' cannot be profiled", pointerfile.Number)) { }
	}
}
