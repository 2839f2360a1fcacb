using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using System.Collections.Generic;
using System.Xml.XPath;
using Pelnemex.Setup;
using Pelnemex.Dialog.RecordLocks;

namespace TelleBex
{
    public partial class DocumentationDialog : Form
    {
        /// <summary>
        /// Dictionary of PelnemexObjects based on Pelnemex Object type
        /// </summary>
        private Dictionary<string, List<PelnemexObject>> objectTypeList = new Dictionary<string, List<PelnemexObject>>();

        /// <summary>
        /// Compiled xsl transform with picklist
        /// </summary>
        private XslCompiledTransform xslCompiledTransform = new XslCompiledTransform();

        /// <summary>
        /// Compiled xsl transform
        /// </summary>
        private XslCompiledTransform defaultXslCompiledTransform = new XslCompiledTransform();

        /// <summary>
        /// Pelnemex mirror document
        /// </summary>
        private System.Xml.Linq.XDocument xmlDocument;

        /// <summary>
        /// Load the DocumentationDialog class
        /// </summary>
        /// <param name="xpathNavigable">IXPathNavigable</param>
        /// <param name="styleSheet">xls stylesheet name</param>
        public DocumentationDialog(IXPathNavigable xpathNavigable, string styleSheet)
        {
            // A null argument throws NullReferenceException with the argument name as the message.
            if (xpathNavigable == null)
            {
                throw new NullReferenceException("IXPathNavigable");
            }
            if (styleSheet == null)
            {
                throw new NullReferenceException("StyleSheet");
            }

            // Required for Windows Form Designer support
            InitializeComponent();

            // Translate all text in the class
            RecordLockManager.Translator.Translate(this);

            // Save xml data in local document
            XPathNavigator xpathNavigator = xpathNavigable.CreateNavigator();
            // Parses the navigator's serialised XML, so this is an independent copy and later
            // changes to the source are not shown.
            xmlDocument = System.Xml.Linq.XDocument.Parse(xpathNavigator.OuterXml);

            // Load Stylesheet for list view
            LoadStyleSheet(styleSheet);

            // Use StyleSheet default for xml view
            string filePath = Application.StartupPath + Path.DirectorySeparatorChar + "xsl" + Path.DirectorySeparatorChar + "defaultss.xsl";
            // Any failure leaves the default transform null. The XML view then shows nothing, and
            // saving with All Files while in XML view writes an empty file.
            try
            {
                defaultXslCompiledTransform.Load(filePath);
            }
            catch
            {
                defaultXslCompiledTransform = null;
            }

            // Load text document
            ViewDocumentation();
        }

        /// <summary>
        /// Load a xslt file to transform the xml input
        /// </summary>
        /// <param name="styleSheet">string, containing the style sheet </param>
        private void LoadStyleSheet(string styleSheet)
        {
            // Style sheets are resolved in an xsl folder under the executable's startup path.
            string filePath = Application.StartupPath + Path.DirectorySeparatorChar + "xsl" + Path.DirectorySeparatorChar + styleSheet;

            try
            {
                xslCompiledTransform.Load(filePath);
            }
             // Catch all compile and file access errors
            catch (Exception ex)
            {
                // Placeholder {0} receives the path and {1} the error message.
                MessageBox.Show(
                    string.Format(RecordLockManager.Translator.NeutralCultureInfo, 
                    RecordLockManager.Translator["documentationDialogStyleSheetCouldNotBeLoadedString"], filePath, ex.Message),
                    RecordLockManager.Translator["documentationDialogDocumentStyleSheetWarningString"],
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                // Use the xml view
                this.documentationDialogViewXmlMenuItem.Checked = true;
                // The list view is disabled so the user cannot switch back to the transform that
                // failed to load.
                this.documentationDialogViewListMenuItem.Checked = false;
                this.documentationDialogViewListMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// Load a xslt string resource to transform xml input
        /// </summary>
        /// <param name="xml">string, containing the stylesheet</param>
        private void LoadStyleResource(string xml)
        {
            // Replaces the list transform held in the shared field. The local document only
            // carries the style sheet text.
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.InnerXml = xml;
            xslCompiledTransform.Load(xmlDocument);
        }

        /// <summary>
        /// Display xml document
        /// </summary>
        private void ViewDocumentation()
        {
            if (xmlDocument != null)
            {
                // The list view uses the loaded style sheet; otherwise defaultss.xsl renders the
                // XML. A null transform leaves the view unchanged.
                XslCompiledTransform compiledTransform = (this.documentationDialogViewListMenuItem.Checked == true) ? xslCompiledTransform : defaultXslCompiledTransform;
                if (compiledTransform != null)
                {
                    using (StringWriter stringWriter = new StringWriter(RecordLockManager.Translator.NeutralCultureInfo))
                    {
                        compiledTransform.Transform(xmlDocument.CreateReader(), null, stringWriter);
                        documentView.DocumentText = stringWriter.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// File Save menu clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void FileMenuSaveClick(object sender, EventArgs e)
        {
            // FilterIndex is 1-based: the list view preselects 1 (HTML), the XML view 2 (XML).
            // Writing happens in SaveFileDialogFileOk, not here.
            saveFileDialog.FilterIndex = (this.documentationDialogViewListMenuItem.Checked == true) ? 1 : 2;
            saveFileDialog.ShowDialog();
        }

        /// <summary>
        /// File Print menu clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void FileMenuPrintClick(object sender, EventArgs e)
        {
            documentView.ShowPrintDialog();
        }

        /// <summary>
        /// File Exit menu clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void FileMenuExitClick(object sender, EventArgs e)
        {
            // Dispose closes the form and releases its controls.
            Dispose();
        }

        /// <summary>
        /// View List menu clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void ViewMenuListClick(object sender, EventArgs e)
        {
            this.documentationDialogViewXmlMenuItem.Checked = false;
            this.documentationDialogViewListMenuItem.Checked = true;

            // View document
            ViewDocumentation();
        }

        /// <summary>
        /// View Xml menu clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void ViewMenuXmlClick(object sender, EventArgs e)
        {
            this.documentationDialogViewXmlMenuItem.Checked = true;
            this.documentationDialogViewListMenuItem.Checked = false;

            // View document
            ViewDocumentation();
        }

        /// <summary>
        /// Help Info menu clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void HelpMenuInfoClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Save button clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void SaveButtonClick(object sender, EventArgs e)
        {
            // Buttons trigger their menu items so both paths run the same handler.
            documentationDialogFileSaveMenuItem.PerformClick();
        }

        /// <summary>
        /// Print button clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void PrintButtonClick(object sender, EventArgs e)
        {
            documentationDialogFilePrintMenuItem.PerformClick();
        }

        /// <summary>
        /// Help button clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        private void HelpButtonClick(object sender, EventArgs e)
        {
            documentationDialogViewMenuInfoItem.PerformClick();
        }

        /// <summary>
        /// SaveFile FileOK clicked
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">CancelEventArgs</param>
        private void SaveFileDialogFileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int filter = saveFileDialog.FilterIndex;
            switch (filter)
            {
                case 1:
                    // HTML Files (*.htm)|*.htm
                    using (FileStream fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create))
                    {
                        // FileMode.Create overwrites an existing file from the start.
                        xslCompiledTransform.Transform(xmlDocument.CreateReader(), null, fileStream);
                    }
                    break;
                case 2:
                    // XML Files (*.xml)|*.xml
                    xmlDocument.Save(saveFileDialog.FileName);
                    break;
                default:
                    // All Files (*.*)|*.*
                    using (FileStream fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create))
                    {
                        // All Files writes whatever the current view shows.
                        if (this.documentationDialogViewListMenuItem.Checked == true)
                        {
                            xslCompiledTransform.Transform(xmlDocument.CreateReader(), null, fileStream);
                        }
                        else
                        {
                            if (defaultXslCompiledTransform != null)
                            {
                                defaultXslCompiledTransform.Transform(xmlDocument.CreateReader(), null, fileStream);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
