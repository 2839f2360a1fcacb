/*
 * Formats a color as lowercase hex with two digits per channel, so 255, 128, 0 gives #ff8000.
 */
namespace Pelnemex.Setup.Helper.Extensions
{
    public static class PelnemexColorExtensions
    {
        public static string RgbString(this PelnemexColor pelnemexColor)
        {
            return string.Format("#{0:x2}{1:x2}{2:x2}", pelnemexColor.R, pelnemexColor.G, pelnemexColor.B);
        }
    }
}
