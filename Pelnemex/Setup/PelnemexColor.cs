using System;

namespace Pelnemex.Setup
{
    /// <summary>
    /// A colour of a screen or application, stored in the setup files as a 32-bit ARGB value.
    /// </summary>
    [Serializable]
    public struct PelnemexColor
    {
        /// <summary>
        /// Gets the alpha component.
        /// </summary>
        public byte A { get; private set; }

        /// <summary>
        /// Gets the red component.
        /// </summary>
        public byte R { get; private set; }

        /// <summary>
        /// Gets the green component.
        /// </summary>
        public byte G { get; private set; }

        /// <summary>
        /// Gets the blue component.
        /// </summary>
        public byte B { get; private set; }

        public static PelnemexColor Black { get { return FromArgb(0, 0, 0); } }
        public static PelnemexColor Blue { get { return FromArgb(0, 0, 255); } }
        public static PelnemexColor Cyan { get { return FromArgb(0, 255, 255); } }
        public static PelnemexColor DarkBlue { get { return FromArgb(0, 0, 139); } }
        public static PelnemexColor DarkCyan { get { return FromArgb(0, 139, 139); } }
        public static PelnemexColor DarkGreen { get { return FromArgb(0, 100, 0); } }
        public static PelnemexColor DarkMagenta { get { return FromArgb(139, 0, 139); } }
        public static PelnemexColor DarkOrange { get { return FromArgb(255, 140, 0); } }
        public static PelnemexColor DarkRed { get { return FromArgb(139, 0, 0); } }
        public static PelnemexColor Gray { get { return FromArgb(128, 128, 128); } }
        public static PelnemexColor LightGray { get { return FromArgb(211, 211, 211); } }
        public static PelnemexColor LightGreen { get { return FromArgb(144, 238, 144); } }
        public static PelnemexColor Magenta { get { return FromArgb(255, 0, 255); } }
        public static PelnemexColor Red { get { return FromArgb(255, 0, 0); } }
        public static PelnemexColor White { get { return FromArgb(255, 255, 255); } }
        public static PelnemexColor Yellow { get { return FromArgb(255, 255, 0); } }

        /// <summary>
        /// Creates a colour from a 32-bit ARGB value.
        /// </summary>
        /// <param name="argb">The ARGB value.</param>
        /// <returns>The colour.</returns>
        public static PelnemexColor FromArgb(int argb)
        {
            // Each cast keeps only the low 8 bits, so the value 0x80FF0000 gives A 128, R 255, G
            // 0, B 0.
            return new PelnemexColor { A = (byte)(argb >> 24), R = (byte)(argb >> 16), G = (byte)(argb >> 8), B = (byte)argb };
        }

        /// <summary>
        /// Creates an opaque colour from its red, green and blue components.
        /// </summary>
        public static PelnemexColor FromArgb(int red, int green, int blue)
        {
            // Always opaque; a component outside 0 to 255 keeps only its low 8 bits, so 256
            // becomes 0.
            return new PelnemexColor { A = 255, R = (byte)red, G = (byte)green, B = (byte)blue };
        }

        /// <summary>
        /// Gets the 32-bit ARGB value of the colour.
        /// </summary>
        /// <returns>The ARGB value.</returns>
        public int ToArgb()
        {
            // An alpha of 128 or more makes the result negative, which FromArgb(int) unpacks back
            // to the same components.
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        /// <summary>
        /// Equality covers all four components, so colours differing only in alpha are unequal;
        /// GetHashCode uses the same value.
        /// </summary>
        public static bool operator ==(PelnemexColor left, PelnemexColor right)
        {
            return left.ToArgb() == right.ToArgb();
        }

        public static bool operator !=(PelnemexColor left, PelnemexColor right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is PelnemexColor && this == (PelnemexColor)obj;
        }

        public override int GetHashCode()
        {
            return ToArgb();
        }
    }
}
