/*
 * Holder pairing a WebRequest with a response stream; it has no behaviour.
 */
using System.IO;
using System.Net;

namespace Pelnemex.Setup
{
	public class RequestState
	{
		#region Properties

		public Stream ResponseStream { get; set; }
		public WebRequest Request { get; set; }

		#endregion
	}
}
