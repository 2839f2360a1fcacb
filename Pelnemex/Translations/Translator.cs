using System.Globalization;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Pelnemex.Translations
{
    /// <summary>
    /// Translates the texts of a program and of its forms from a translations XML file.
    /// </summary>
    public class Translator : TranslatorBase
    {
        #region Constants

        // Property name under which the text of a control or menu item is translated.
        private const string TextPropertyName = "Text";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the culture in which the translation files are made.
        /// </summary>
        public CultureInfo NeutralCultureInfo
        {
            // GetCultureInfo returns a cached read-only instance. It throws
            // CultureNotFoundException if NeutralLanguage is not a known culture name.
            get { return CultureInfo.GetCultureInfo(NeutralLanguage); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Translator"/> class loading a xml translation file,
        /// with the neutral language as the current language.
        /// </summary>
        /// <param name="xmlFileName">Name of the XML file.</param>
        public Translator(string xmlFileName)
            : this(XDocument.Load(xmlFileName))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Translator"/> class with the given xml document,
        /// with the neutral language as the current language.
        /// </summary>
        /// <param name="xmlDocument">The xml document.</param>
        public Translator(XDocument xmlDocument)
            : base(xmlDocument)
        {
            // Starts in the neutral language, so lookups hit the file's neutral entries until
            // CurrentLanguage is changed.
            CurrentLanguage = NeutralLanguage;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Translates the text of a control, of its child controls and of their menu items, each by its name.
        /// A control without a translation keeps its text.
        /// </summary>
        /// <param name="control">The control, usually a form.</param>
        public void Translate(Control control)
        {
            // A control without a translation keeps its text, and its Text setter is never called.
            string text = TranslateText(control.Name, control.Text);
            if (text != control.Text)
            {
                control.Text = text; // a WebBrowser's Text may not be set
            }

            // ToolStrip items are not child controls, so menus and toolbars need their own walk. A
            // MenuStrip is a ToolStrip and is covered here.
            ToolStrip toolStrip = control as ToolStrip;
            if (toolStrip != null)
            {
                Translate(toolStrip.Items);
            }

            foreach (Control child in control.Controls)
            {
                Translate(child);
            }
        }

        /// <summary>
        /// Unlike controls, each item's Text is always assigned, even when it is unchanged.
        /// Sub-menus are walked to any depth.
        /// </summary>
        private void Translate(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                item.Text = TranslateText(item.Name, item.Text);

                ToolStripDropDownItem dropDownItem = item as ToolStripDropDownItem;
                if (dropDownItem != null)
                {
                    Translate(dropDownItem.DropDownItems);
                }
            }
        }

        private string TranslateText(string name, string text)
        {
            string translation;
            // The key is name + "Text" + language, so "okButton" in "en" looks up
            // "okButtonTexten". A missing key returns the current text.
            return TranslationsDictionary.TryGetValue(name + TextPropertyName + CurrentLanguage, out translation) ? translation : text;
        }

        #endregion
    }
}
