using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TelleBex.Properties
{
    /// <summary>
    /// The program's files, beside the program, and its images, embedded in it.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The translations file of the texts.
        /// </summary>
        internal static string translationsFileName
        {
            // Beside the program rather than in the current directory, so the file is found from
            // any working folder.
            get { return Path.Combine(Application.StartupPath, "TelleBex.texts.xml"); }
        }

        /// <summary>
        /// The help file.
        /// </summary>
        internal static string helpFileName
        {
            get { return Path.Combine(Application.StartupPath, "TelleBex.help.txt"); }
        }

        /// <summary>
        /// The save image.
        /// </summary>
        internal static Bitmap disk_blue
        {
            get { return Image("disk_blue"); }
        }

        /// <summary>
        /// The print image.
        /// </summary>
        internal static Bitmap printer
        {
            get { return Image("printer"); }
        }

        /// <summary>
        /// The help image.
        /// </summary>
        internal static Bitmap help2
        {
            get { return Image("help2"); }
        }

        /// <summary>
        /// Every call returns a new bitmap that the caller owns. A bitmap read from a stream needs
        /// that stream open for its whole life, so the copy lets both the stream and the first
        /// bitmap be closed here.
        /// </summary>
        private static Bitmap Image(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("TelleBex." + name + ".png"))
            {
                using (Bitmap bitmap = new Bitmap(stream))
                {
                    return new Bitmap(bitmap);
                }
            }
        }
    }
}
