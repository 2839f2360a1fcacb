using System.Windows.Forms;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
    /// <summary>
    /// The rich text box that holds a help text (.hlp) for <see cref="HelpText"/>.
    /// </summary>
    public class RichText : RichTextBox, IRichText
    {
    }
}
