/*
 * Holds a named set of seven colors for the screen and for text, data and highlight foregrounds
 * and backgrounds, and can copy itself or report whether it uses only classic colors.
 */
namespace Pelnemex.Setup
{
    public class ColorScheme
    {
        private string name;
        private PelnemexColor screenBackground;
        private PelnemexColor textForeground;
        private PelnemexColor textBackground;
        private PelnemexColor dataForeground;
        private PelnemexColor dataBackground;
        private PelnemexColor highlightForeground;
        private PelnemexColor highlightBackground;
        /// <summary>
        /// All eight values are stored as given, with no checks, so a null name or any color is
        /// accepted.
        /// </summary>
        public ColorScheme(string name, PelnemexColor screenBackground, PelnemexColor textForeground, PelnemexColor textBackground, PelnemexColor dataForeground, PelnemexColor dataBackground, PelnemexColor highlightForeground, PelnemexColor highlightBackground)
        {
            this.name = name;
            this.screenBackground = screenBackground;
            this.textForeground = textForeground;
            this.textBackground = textBackground;
            this.dataForeground = dataForeground;
            this.dataBackground = dataBackground;
            this.highlightForeground = highlightForeground;
            this.highlightBackground = highlightBackground;
        }

        public string Name { get => name; set => name = value; }
        public PelnemexColor ScreenBackground { get => screenBackground; set => screenBackground = value; }
        public PelnemexColor TextForeground { get => textForeground; set => textForeground = value; }
        public PelnemexColor TextBackground { get => textBackground; set => textBackground = value; }
        public PelnemexColor DataForeground { get => dataForeground; set => dataForeground = value; }
        public PelnemexColor DataBackground { get => dataBackground; set => dataBackground = value; }
        public PelnemexColor HighlightForeground { get => highlightForeground; set => highlightForeground = value; }
        public PelnemexColor HighlightBackground { get => highlightBackground; set => highlightBackground = value; }

        /// <summary>
        /// Passes the current field values to the constructor, so the copy starts equal to this
        /// scheme, but later setter calls on one leave the other's fields unchanged.
        /// </summary>
        public object Clone()
        {
            return new ColorScheme(name, screenBackground, textForeground, textBackground, dataForeground, dataBackground, highlightForeground, highlightBackground);
        }

        /// <summary>
        /// True only when none of the seven colors counts as 32-bit under
        /// PelnemexColors.Is32BitColor. A single 32-bit color, say the highlight background, makes
        /// the whole scheme non-classic, and the name plays no part.
        /// </summary>
        public bool Classic { get => !PelnemexColors.Is32BitColor(screenBackground) && !PelnemexColors.Is32BitColor(textForeground) && !PelnemexColors.Is32BitColor(textBackground) && !PelnemexColors.Is32BitColor(dataForeground) && !PelnemexColors.Is32BitColor(dataBackground) && !PelnemexColors.Is32BitColor(highlightForeground) && !PelnemexColors.Is32BitColor(highlightBackground); }
    }
}
