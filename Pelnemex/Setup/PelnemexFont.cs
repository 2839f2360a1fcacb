using System;

namespace Pelnemex.Setup
{
    /// <summary>
    /// The font of a screen field: name, size in points and style.
    /// </summary>
    [Serializable]
    public class PelnemexFont
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PelnemexFont"/> class with the regular style.
        /// </summary>
        public PelnemexFont(string name, float size)
            : this(name, size, FontStyle.Regular)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PelnemexFont"/> class.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public PelnemexFont(string name, float size, FontStyle style)
        {
            // Values are stored unchecked, so a null name or a zero size is kept as given. The
            // setters are private, so Json.NET uses this constructor when reading and matches its
            // parameters to JSON properties by name.
            Name = name;
            Size = size;
            Style = style;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PelnemexFont"/> class from another font with another style.
        /// </summary>
        public PelnemexFont(PelnemexFont font, FontStyle style)
            : this(font.Name, font.Size, style)
        {
        }

        /// <summary>
        /// Gets the name of the font.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the size of the font in points.
        /// </summary>
        public float Size { get; private set; }

        /// <summary>
        /// Gets the style of the font.
        /// </summary>
        public FontStyle Style { get; private set; }
    }
}
