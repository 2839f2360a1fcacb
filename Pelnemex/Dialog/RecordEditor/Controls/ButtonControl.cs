/*
 * Draws a screen field as an HTML button at the field's text position and passes its clicks on to
 * the handler given at construction. RenderHtml builds the element through the base CreateElement,
 * which styles it with Style and appends it to the document body. Exceptions from the handler go
 * to OnError, which raises Error or, when nobody listens, rethrows them.
 */
using System;
using System.Windows.Forms;
using Pelnemex.Constants;
using Pelnemex.Setup.Screen;

namespace Pelnemex.Dialog.RecordEditor.Controls
{
    /// <summary>
    /// A screen button; its id is the screen field's tag.
    /// </summary>
    internal class ButtonControl : EditorObject
    {
        private readonly EventHandler click;

        internal ButtonControl(ScreenInfo screenInfo, ScreenFieldInfo screenFieldInfo, EventHandler click)
            : base(screenInfo, screenFieldInfo, screenFieldInfo.TextRow, screenFieldInfo.TextColumn)
        {
            this.click = click;
        }

        internal string Id
        {
            get { return ScreenFieldInfo.Tag; }
        }

        internal override void RenderHtml(HtmlDocument document, int language, string role, EditorMode mode)
        {
            if (document == null)
            {
                return;
            }
            // A role with no rights to the field leaves the button out; an empty or null role
            // skips the check, so the button is always drawn.
            if (!string.IsNullOrEmpty(role) && ScreenFieldInfo.GetAccessRights(role) == AccessType.None)
            {
                return;
            }
            HtmlElement element = CreateElement(document, "button");
            element.InnerText = ScreenFieldInfo.GetDescription((LanguageType)language);
            element.Click += Element_Click;
        }

        protected override string Style()
        {
            return new ButtonStyle(Top, ScreenFieldInfo.Columns, ScreenFieldInfo.Font,
                ScreenFieldInfo.TextForeground, ScreenFieldInfo.TextBackground).ToString();
        }

        void Element_Click(object sender, HtmlElementEventArgs e)
        {
            try
            {
                // The handler may be null, in which case a click does nothing.
                if (click != null)
                {
                    click(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }
    }
}
