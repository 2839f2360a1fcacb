/*
 * A tab page that fills itself with a web browser and titles itself with the screen's description
 * in the current language.
 */
using System.Windows.Forms;
using Pelnemex.Constants;
using Pelnemex.Setup;
using Telerik.WinControls.UI;

namespace Pelnemex.Dialog
{
    public class ScreenPageViewPage : RadPageViewPage
    {
        private string currentLanguage;

        public ScreenPageViewPage(Pelnemex.Setup.Screen.ScreenInfo screenInfo, string language)
        {
            // ScreenInfo must be assigned before CurrentLanguage, because the language setter
            // reads it to set the tab text.
            ScreenInfo = screenInfo;
            CurrentLanguage = language;
            CreateWebBrowser();
        }

        public Pelnemex.Setup.Screen.ScreenInfo ScreenInfo { get; set; }

        public string CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                // Only a changed value updates the text. The field starts null, so a first
                // assignment of null leaves Text untouched.
                if(currentLanguage != value)
                {
                    currentLanguage = value;
                    var languageType = Pelnemex.Setup.PelnemexObject.LanguageNo(currentLanguage);
                    // When ScreenInfo is null, the tab text becomes null.
                    Text = ScreenInfo?.GetDescription((LanguageType)languageType);
                }
            }
        }

        public WebBrowser WebBrowser { get; private set; }

        private void CreateWebBrowser()
        {
            // Docked to fill the page, with the browser's own right-click menu turned off.
            WebBrowser = new WebBrowser
            {
                Dock = DockStyle.Fill,
                IsWebBrowserContextMenuEnabled = false
            };
            Controls.Add(WebBrowser);
        }
    }
}
