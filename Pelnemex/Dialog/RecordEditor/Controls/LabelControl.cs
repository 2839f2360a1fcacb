/*
 * Shows a screen field's description as an HTML span placed at the field's text row and column.
 * RenderHtml stores the text it writes, and Style reads that text to size the label, so Style's
 * width follows the last render.
 */
using System.Windows.Forms;
using Pelnemex.Constants;
using Pelnemex.Setup.Screen;

namespace Pelnemex.Dialog.RecordEditor.Controls
{
    /// <summary>
    /// A screen text, in the screen's language.
    /// </summary>
    internal class LabelControl : EditorObject
    {
        /// <summary>
        /// Empty until RenderHtml runs, so Style gives a width of 0 before any render.
        /// </summary>
        private string text = string.Empty;

        internal LabelControl(ScreenInfo screenInfo, ScreenFieldInfo screenFieldInfo)
            : base(screenInfo, screenFieldInfo, screenFieldInfo.TextRow, screenFieldInfo.TextColumn)
        {
        }

        internal override void RenderHtml(HtmlDocument document, int language, string role, EditorMode mode)
        {
            if (document == null)
            {
                return;
            }
            // An empty role skips the access check; a role without access renders nothing.
            if (!string.IsNullOrEmpty(role) && ScreenFieldInfo.GetAccessRights(role) == AccessType.None)
            {
                return;
            }
            // Kept so that Style's width matches the rendered description.
            text = ScreenFieldInfo.GetDescription((LanguageType)language);
            CreateElement(document, "span").InnerText = text;
        }

        protected override string Style()
        {
            return new LabelStyle(Top.Row, Top.Col, text.Length, ScreenFieldInfo.Font,
                ScreenFieldInfo.TextForeground, ScreenFieldInfo.TextBackground, ScreenFieldInfo.LabelTextAlign).ToString();
        }
    }
}
