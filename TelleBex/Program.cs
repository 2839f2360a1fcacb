/*
 * Runs a RecordLockManager form as the main window and, each time it raises DoList, shows the
 * supplied XDocument in a modal DocumentationDialog styled by recordlocklist.xsl. Exceptions that
 * reach Main are shown with their stack trace.
 */
using System;
using System.Windows.Forms;
using Pelnemex.AddOn;
using Pelnemex.Dialog.RecordLocks;
using Pelnemex.Translations;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TelleBex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                RecordLockManager manager = new RecordLockManager(Properties.Resources.translationsFileName, Properties.Resources.helpFileName);            
                // Each DoList event opens its own dialog, and the code raising the event waits
                // until that dialog is closed.
                manager.DoList += (s, e) => { DoList(e.Value); };
                Application.Run(manager);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + ": " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Review methods for the selected database
        /// </summary>
        public static void DoList(XDocument document)
        {
            // The stylesheet name is looked up in the xsl folder under the application's startup
            // path.
            using (DocumentationDialog dialog = new DocumentationDialog(document.CreateNavigator(), "recordlocklist.xsl"))
            {
                dialog.ShowDialog();
            }
        }
    }
}
