/*
 * Exposes a settable ObjectChanged callback of type ObjectChangedDelegate.
 */
using Pelnemex.Setup.Delegates;

namespace Pelnemex.Interfaces
{
	public interface IPelnemexFileIO
	{
		ObjectChangedDelegate ObjectChanged { get; set; }
	}
}
