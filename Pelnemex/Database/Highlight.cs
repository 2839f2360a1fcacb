using Pelnemex.Xml;

namespace Pelnemex.Database
{
    /// <summary>
    /// For future use
    /// </summary>
	internal class Highlight
	{
		/// <summary>
		/// This class holds no state; the constructor does nothing.
		/// </summary>
		public Highlight()
		{
		}
	}
}
