/*
 * Builds the pieces of an element's style attribute, each a "property: value; " declaration whose
 * trailing space lets callers join pieces by plain concatenation, e.g. Left(14) + Top(40) gives
 * "left: 14px; top: 40px; ". Numbers go through the invariant culture, so the output does not
 * depend on the user's number format.
 */
using System.Globalization;
using Pelnemex.Setup;

namespace Pelnemex.Dialog.RecordEditor.Controls
{
    /// <summary>
    /// CSS declarations of the style attributes the editor's HTML elements get.
    /// </summary>
    internal static class Css
    {
        internal const string PositionAbsolute = "position: absolute; ";

        internal static string Left(int pixels)
        {
            return Pixels("left", pixels);
        }

        internal static string Top(int pixels)
        {
            return Pixels("top", pixels);
        }

        internal static string Width(int pixels)
        {
            return Pixels("width", pixels);
        }

        internal static string Height(int pixels)
        {
            return Pixels("height", pixels);
        }

        /// <summary>
        /// The enum member's name, lowercased, becomes the CSS value, so the enum's names must
        /// spell the CSS keywords; the same holds for BorderWidth and TextAlign.
        /// </summary>
        internal static string BorderStyle(Constants.BorderStyle style)
        {
            return Declaration("border-style", style.ToString().ToLowerInvariant());
        }

        internal static string BorderWidth(Constants.BorderWidth width)
        {
            return Declaration("border-width", width.ToString().ToLowerInvariant());
        }

        internal static string TextAlign(Constants.TextAlign alignment)
        {
            return Declaration("text-align", alignment.ToString().ToLowerInvariant());
        }

        internal static string Color(PelnemexColor color)
        {
            return Declaration("color", Hex(color));
        }

        internal static string Background(PelnemexColor color)
        {
            return Declaration("background-color", Hex(color));
        }

        /// <summary>
        /// Family, size, weight, style and decoration of a font.
        /// </summary>
        internal static string FontStyle(PelnemexFont font)
        {
            // A null font adds no font declarations at all.
            if (font == null)
            {
                return string.Empty;
            }
            // Each style flag is tested on its own, so a font that is bold and underlined gets
            // font-weight and text-decoration but no font-style, and a plain font gets only family
            // and size.
            return Declaration("font-family", font.Name) +
                   Declaration("font-size", font.Size.ToString(CultureInfo.InvariantCulture) + "pt") +
                   ((font.Style & Setup.FontStyle.Bold) != 0 ? Declaration("font-weight", Constants.FontWeight.Bold.ToString().ToLowerInvariant()) : string.Empty) +
                   ((font.Style & Setup.FontStyle.Italic) != 0 ? Declaration("font-style", Constants.FontStyle.Italic.ToString().ToLowerInvariant()) : string.Empty) +
                   ((font.Style & Setup.FontStyle.Underline) != 0 ? Declaration("text-decoration", Constants.TextDecoration.Underline.ToString().ToLowerInvariant()) : string.Empty);
        }

        static string Hex(PelnemexColor color)
        {
            // Two uppercase hex digits per channel, e.g. R 255, G 128, B 0 gives "#FF8000".
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        static string Pixels(string property, int pixels)
        {
            return Declaration(property, pixels.ToString(CultureInfo.InvariantCulture) + "px");
        }

        static string Declaration(string property, string value)
        {
            return property + ": " + value + "; ";
        }
    }
}
