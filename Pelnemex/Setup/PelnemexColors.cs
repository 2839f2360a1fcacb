using System;

namespace Pelnemex.Setup
{
    /// <summary>
    /// An object used to iterate the color scheme list.
    /// </summary>
    [Serializable]
    public class PelnemexColors
    {
        /// <summary>
        /// Check if this is one of 16 standard colors.
        /// </summary>
        /// <param name="testColor">Color to test.</param>
        /// <returns>False if sixteen color set, true if 32 bit</returns>
        static public bool Is32BitColor(PelnemexColor testColor)
        {
            // Only the first 16 entries are checked, and only R, G and B are compared, so any
            // color with matching RGB counts as standard.
            for (int colorIndex = 0; colorIndex < 16; colorIndex++)
            {
                PelnemexColor pelnemexColor = ColorTable[colorIndex];
                if (pelnemexColor.R == testColor.R && pelnemexColor.G == testColor.G && pelnemexColor.B == testColor.B)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Get color from pelnemex color scheme by number
        /// </summary>
        /// <param name="pelnemexColor">Short color number</param>
        /// <returns>PelnemexColor object for pelnemex</returns>
        static public PelnemexColor BackgroundColor(short pelnemexColor)
        {
            int colorIndex;
            // Packed layout: bits 0-2 hold the background index, bits 4-6 the foreground index,
            // 0x200 marks high intensity and 0x800 swaps the two fields. For example 0x0017 gives
            // background 7 (LightGray), while 0x0817 gives 1 (DarkBlue). Background never uses the
            // intensity bit, so it stays within indices 0-7.
            if ((pelnemexColor & 0x800) != 0)
            {
                // Reverse set transpose background and foreground colors
                colorIndex = (pelnemexColor >> 4) & 7;
            }
            else
            {
                colorIndex = pelnemexColor & 7;
            }
            return ColorTable[colorIndex];
        }

        /// <summary>
        /// Get color from pelnemex color scheme by number
        /// </summary>
        /// <param name="pelnemexColor">Short color number</param>
        /// <returns>PelnemexColor object for pelnemex</returns>
        static public PelnemexColor ForegroundColor(short pelnemexColor)
        {
            int colorIndex;
            if ((pelnemexColor & 0x800) != 0)
            {
                // Reverse set transpose background and foreground colors
                colorIndex = pelnemexColor & 7;
            }
            else
            {
                colorIndex = (pelnemexColor >> 4) & 7;
            }
            // Intensity is added after the swap, so it applies to whichever field ends up as
            // foreground: 0x0217 gives 1 + 8 = 9 (Blue).
            if ((pelnemexColor & 0x200) != 0)
            {
                // High intensity
                colorIndex += 8;
            }
            // Packed numbers index ColorTable directly, so reordering the table changes how stored
            // values decode.
            return ColorTable[colorIndex];
        }

        /// <summary>
        /// Find color index by comparing RGB color.
        /// </summary>
        /// <param name="searchColor">Color to search for.</param>
        /// <returns>Color table index.</returns>
        static private int FindColor(PelnemexColor searchColor)
        {
            // Returns the index of the first RGB match, or ColorTable.Length (16) when nothing
            // matches.
            int colorIndex = 0;
            foreach (PelnemexColor color in ColorTable)
            {
                if (color.R == searchColor.R && color.G == searchColor.G && color.B == searchColor.B)
                    break;
                colorIndex++;
            }
            return colorIndex;
        }

        /// <summary>
        /// Set foreground color in packed format
        /// </summary>
        /// <param name="pelnemexColor">Packed color read from file</param>
        /// <param name="windowsColor">Forecolor</param>
        /// <returns>New packed format color value</returns>
        static public Int16 SetForegroundColor(Int16 pelnemexColor, PelnemexColor windowsColor)
        {
            // Find the color index
            int colorIndex = FindColor(windowsColor);

            // Set foreground color
            if (colorIndex > 7)
                pelnemexColor |= 512;
            else
                pelnemexColor &= ~512;
            // Index 14 (Yellow) sets 0x200 and stores 14 & 7 = 6 in bits 4-6. An unmatched color
            // (16) sets 0x200 with 0, which reads back as 8 (Gray).
            colorIndex &= 7;
            // 112 is 0x70, clearing bits 4-6 before the new index goes in. These bits are written
            // whatever the reverse bit is; with 0x800 set, ForegroundColor reads bits 0-2 instead.
            pelnemexColor &= ~112;
            pelnemexColor |= (Int16)(colorIndex << 4);

            return pelnemexColor;
        }

        /// <summary>
        /// Set background color in packed format
        /// </summary>
        /// <param name="pelnemexColor">Packed color read from file</param>
        /// <param name="windowsColor">Color to set</param>
        /// <returns>New packed format color value</returns>
        static public Int16 SetBackgroundColor(Int16 pelnemexColor, PelnemexColor windowsColor)
        {
            // Find the color index
            int colorIndex = FindColor(windowsColor) & 7;

            // Turn off background color lower three bits
            pelnemexColor &= ~7;

            // Substitute read_sendcolors background color
            pelnemexColor |= (Int16)colorIndex;

            // Return full packed value
            return pelnemexColor;
        }

        /// <summary>
        /// Set the reverse (background/forground) mode.
        /// </summary>
        /// <param name="pelnemexColor">Packed color read from file</param>
        /// <param name="reverse">Set/reset reverse colors</param>
        /// <returns>New packed format color value</returns>
        static public Int16 SetReverse(Int16 pelnemexColor, bool reverse)
        {
            // 2048 is the 0x800 bit that BackgroundColor and ForegroundColor test to swap the
            // fields.
            if (reverse)
                pelnemexColor |= 2048;
            else
                pelnemexColor &= ~2048;
            return pelnemexColor;
        }

        /// <summary>
        /// Determine if two colors are the same - colors can have different name.
        /// </summary>
        /// <param name="color1">Firstcolor</param>
        /// <param name="color2">Second color</param>
        /// <returns>True is same else false</returns>
        static public bool SameColor(PelnemexColor color1, PelnemexColor color2)
        {
            // Alpha and color names are ignored; only R, G and B count.
            return color1.R == color2.R && color1.G == color2.G && color1.B == color2.B;
        }

        /// <summary>
        /// The standard 16 bit color scheme list.
        /// ADAPL colors are numbers.
        /// </summary>
        public static PelnemexColor[] ColorTable =
        {
            PelnemexColor.Black,    // 0
            PelnemexColor.DarkBlue,    // 1
            PelnemexColor.DarkGreen,    // 2
            PelnemexColor.DarkCyan,    // 3
            PelnemexColor.DarkRed,    // 4
            PelnemexColor.DarkMagenta,    // 5
            PelnemexColor.DarkOrange,    // 6
            PelnemexColor.LightGray,    // 7
            PelnemexColor.Gray,    // 8
            PelnemexColor.Blue,    // 9
            PelnemexColor.LightGreen,    // 10
            PelnemexColor.Cyan,    // 11
            PelnemexColor.Red,    // 12
            PelnemexColor.Magenta,    // 13
            PelnemexColor.Yellow,    // 14
            PelnemexColor.White    // 15
        };

        /// <summary>
        /// Static fields initialize in textual order, so ColorTable must stay declared above this
        /// array, since the first three schemes read it.
        /// </summary>
        private static readonly ColorScheme[] colorSchemes = {
            // Standard Pelnemex
            new ColorScheme(
                "Standard Pelnemex",
                ColorTable[7],
                ColorTable[1],
                ColorTable[7],
                ColorTable[9],
                ColorTable[7],
                ColorTable[1],
                ColorTable[3]
            ),

            // Red text
            new ColorScheme(
                "Red text",
                ColorTable[7],
                ColorTable[5],
                ColorTable[7],
                ColorTable[4],
                ColorTable[7],
                ColorTable[12],
                ColorTable[7]
            ),

            // Sea green
            new ColorScheme(
                "Sea green",
                ColorTable[7],
                ColorTable[3],
                ColorTable[7],
                ColorTable[2],
                ColorTable[7],
                ColorTable[10],
                ColorTable[2]
            ),
            // Light summer
            new ColorScheme(
                "Light summer",
                PelnemexColor.FromArgb(255, 255, 223),
                PelnemexColor.Black,
                PelnemexColor.FromArgb(255, 255, 223),
                PelnemexColor.FromArgb(0, 0, 139),
                PelnemexColor.FromArgb(255, 255, 223),
                PelnemexColor.White,
                PelnemexColor.FromArgb(139, 0, 0)
            ),

            // Lemon
            new ColorScheme(
                "Lemon",
                PelnemexColor.FromArgb(215, 255, 215),
                PelnemexColor.FromArgb(0, 100, 0),
                PelnemexColor.FromArgb(215, 255, 215),
                PelnemexColor.FromArgb(0, 128, 64),
                PelnemexColor.FromArgb(255, 255, 255),
                PelnemexColor.FromArgb(255, 216, 176),
                PelnemexColor.FromArgb(128, 64, 0)
            ),

            // Lavender
            new ColorScheme(
                "Lavender",
                PelnemexColor.FromArgb(209, 209, 252),
                PelnemexColor.FromArgb(0, 0, 81),
                PelnemexColor.FromArgb(209, 209, 252),
                PelnemexColor.FromArgb(0, 0, 187),
                PelnemexColor.FromArgb(255, 255, 255),
                PelnemexColor.FromArgb(255, 255, 255),
                PelnemexColor.FromArgb(140, 103, 152)
            ),

            // Havana
            new ColorScheme(
                "Havana",
                PelnemexColor.FromArgb(255, 255, 185),
                PelnemexColor.FromArgb(160, 0, 0),
                PelnemexColor.FromArgb(255, 255, 185),
                PelnemexColor.FromArgb(145, 80, 0),
                PelnemexColor.FromArgb(255, 255, 185),
                PelnemexColor.FromArgb(255, 255, 255),
                PelnemexColor.FromArgb(128, 64, 64)
            )
        };

        /// <summary>
        /// Provide access to wrappered private colorScheme members.
        /// </summary>
        static public ColorScheme[] ColorSchemes
        {
            // Returns the shared array itself, so changing an element changes it for every caller.
            get { return colorSchemes; }
        }
    }
}
