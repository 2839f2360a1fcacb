using System.Windows.Forms;

namespace TelleBex
{
    partial class DocumentationDialog
    {
        /// <summary>
        /// Web browser display of the document
        /// </summary>
        private WebBrowser documentView;

        /// <summary>
        /// Main menu
        /// </summary>
        private MenuStrip documentationDialogMenuStrip;

        /// <summary>
        /// File menu item of the main menu
        /// </summary>
        private ToolStripMenuItem documentationDialogfileMenuItem;

        /// <summary>
        /// Save file menu item
        /// </summary>
        private ToolStripMenuItem documentationDialogFileSaveMenuItem;

        /// <summary>
        /// Print file menu item
        /// </summary>
        private ToolStripMenuItem documentationDialogFilePrintMenuItem;

        /// <summary>
        /// Separator in the file menu item
        /// </summary>
        private ToolStripSeparator documentationDialogFileMenuSeparator1;

        /// <summary>
        /// Exit file menu item
        /// </summary>
        private ToolStripMenuItem documentationdialofFileExitMenuItem;

        /// <summary>
        /// View menu item of the main menu
        /// </summary>
        private ToolStripMenuItem documentationDialogViewMenuItem;

        /// <summary>
        /// List view menu item
        /// </summary>
        private ToolStripMenuItem documentationDialogViewListMenuItem;
        
        /// <summary>
        /// Xml view menu item
        /// </summary>
        private ToolStripMenuItem documentationDialogViewXmlMenuItem;

        /// <summary>
        /// Help menu item
        /// </summary>
        private ToolStripMenuItem documentationDialogHelpenuItem;

        /// <summary>
        /// Info help menu item
        /// </summary>
        private ToolStripMenuItem documentationDialogViewMenuInfoItem;

        /// <summary>
        /// Tool strip
        /// </summary>
        private ToolStrip documentationDialogToolStrip;

        /// <summary>
        /// Save tool button 
        /// </summary>
        private ToolStripButton documentationdialogSaveButton;

        /// <summary>
        /// Print tool button
        /// </summary>
        private ToolStripButton documentationDialogPrintButton;

        /// <summary>
        /// Separator in the tool strip
        /// </summary>
        private ToolStripSeparator documentationdialogtoolStripSeparator1;

        /// <summary>
        /// Help tool button
        /// </summary>
        private ToolStripButton documentationDialogHelpButton;

        /// <summary>
        /// Status strip
        /// </summary>
        private StatusStrip documentationDialogstatusStrip;

        /// <summary>
        /// Save file dialog
        /// </summary>
        private SaveFileDialog saveFileDialog;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentationDialog));
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.documentationDialogMenuStrip = new System.Windows.Forms.MenuStrip();
            this.documentationDialogfileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.documentationDialogFileSaveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.documentationDialogFilePrintMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.documentationDialogFileMenuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.documentationdialofFileExitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.documentationDialogViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.documentationDialogViewListMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.documentationDialogViewXmlMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.documentationDialogHelpenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.documentationDialogViewMenuInfoItem = new System.Windows.Forms.ToolStripMenuItem();
            this.documentationDialogToolStrip = new System.Windows.Forms.ToolStrip();
            this.documentationdialogSaveButton = new System.Windows.Forms.ToolStripButton();
            this.documentationDialogPrintButton = new System.Windows.Forms.ToolStripButton();
            this.documentationdialogtoolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.documentationDialogHelpButton = new System.Windows.Forms.ToolStripButton();
            this.documentationDialogstatusStrip = new System.Windows.Forms.StatusStrip();
            this.documentView = new System.Windows.Forms.WebBrowser();
            this.documentationDialogMenuStrip.SuspendLayout();
            this.documentationDialogToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // saveFileDialog
            // 
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            this.saveFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.SaveFileDialogFileOk);
            // 
            // documentationDialogMenuStrip
            // 
            this.documentationDialogMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.documentationDialogMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.documentationDialogfileMenuItem,
            this.documentationDialogViewMenuItem,
            this.documentationDialogHelpenuItem});
            resources.ApplyResources(this.documentationDialogMenuStrip, "documentationDialogMenuStrip");
            this.documentationDialogMenuStrip.Name = "documentationDialogMenuStrip";
            // 
            // documentationDialogfileMenuItem
            // 
            this.documentationDialogfileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.documentationDialogFileSaveMenuItem,
            this.documentationDialogFilePrintMenuItem,
            this.documentationDialogFileMenuSeparator1,
            this.documentationdialofFileExitMenuItem});
            this.documentationDialogfileMenuItem.Name = "documentationDialogfileMenuItem";
            resources.ApplyResources(this.documentationDialogfileMenuItem, "documentationDialogfileMenuItem");
            // 
            // documentationDialogFileSaveMenuItem
            // 
            this.documentationDialogFileSaveMenuItem.Image = global::TelleBex.Properties.Resources.disk_blue;
            this.documentationDialogFileSaveMenuItem.Name = "documentationDialogFileSaveMenuItem";
            resources.ApplyResources(this.documentationDialogFileSaveMenuItem, "documentationDialogFileSaveMenuItem");
            this.documentationDialogFileSaveMenuItem.Click += new System.EventHandler(this.FileMenuSaveClick);
            // 
            // documentationDialogFilePrintMenuItem
            // 
            this.documentationDialogFilePrintMenuItem.Image = global::TelleBex.Properties.Resources.printer;
            this.documentationDialogFilePrintMenuItem.Name = "documentationDialogFilePrintMenuItem";
            resources.ApplyResources(this.documentationDialogFilePrintMenuItem, "documentationDialogFilePrintMenuItem");
            this.documentationDialogFilePrintMenuItem.Click += new System.EventHandler(this.FileMenuPrintClick);
            // 
            // documentationDialogFileMenuSeparator1
            // 
            this.documentationDialogFileMenuSeparator1.Name = "documentationDialogFileMenuSeparator1";
            resources.ApplyResources(this.documentationDialogFileMenuSeparator1, "documentationDialogFileMenuSeparator1");
            // 
            // documentationdialofFileExitMenuItem
            // 
            this.documentationdialofFileExitMenuItem.Name = "documentationdialofFileExitMenuItem";
            resources.ApplyResources(this.documentationdialofFileExitMenuItem, "documentationdialofFileExitMenuItem");
            this.documentationdialofFileExitMenuItem.Click += new System.EventHandler(this.FileMenuExitClick);
            // 
            // documentationDialogViewMenuItem
            // 
            this.documentationDialogViewMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.documentationDialogViewListMenuItem,
            this.documentationDialogViewXmlMenuItem});
            this.documentationDialogViewMenuItem.Name = "documentationDialogViewMenuItem";
            resources.ApplyResources(this.documentationDialogViewMenuItem, "documentationDialogViewMenuItem");
            // 
            // documentationDialogViewListMenuItem
            // 
            this.documentationDialogViewListMenuItem.Checked = true;
            this.documentationDialogViewListMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.documentationDialogViewListMenuItem.Name = "documentationDialogViewListMenuItem";
            resources.ApplyResources(this.documentationDialogViewListMenuItem, "documentationDialogViewListMenuItem");
            this.documentationDialogViewListMenuItem.Click += new System.EventHandler(this.ViewMenuListClick);
            // 
            // documentationDialogViewXmlMenuItem
            // 
            this.documentationDialogViewXmlMenuItem.Name = "documentationDialogViewXmlMenuItem";
            resources.ApplyResources(this.documentationDialogViewXmlMenuItem, "documentationDialogViewXmlMenuItem");
            this.documentationDialogViewXmlMenuItem.Click += new System.EventHandler(this.ViewMenuXmlClick);
            // 
            // documentationDialogHelpenuItem
            // 
            this.documentationDialogHelpenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.documentationDialogViewMenuInfoItem});
            this.documentationDialogHelpenuItem.Name = "documentationDialogHelpenuItem";
            resources.ApplyResources(this.documentationDialogHelpenuItem, "documentationDialogHelpenuItem");
            // 
            // documentationDialogViewMenuInfoItem
            // 
            this.documentationDialogViewMenuInfoItem.Image = global::TelleBex.Properties.Resources.help2;
            this.documentationDialogViewMenuInfoItem.Name = "documentationDialogViewMenuInfoItem";
            resources.ApplyResources(this.documentationDialogViewMenuInfoItem, "documentationDialogViewMenuInfoItem");
            this.documentationDialogViewMenuInfoItem.Click += new System.EventHandler(this.HelpMenuInfoClick);
            // 
            // documentationDialogToolStrip
            // 
            this.documentationDialogToolStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.documentationDialogToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.documentationdialogSaveButton,
            this.documentationDialogPrintButton,
            this.documentationdialogtoolStripSeparator1,
            this.documentationDialogHelpButton});
            resources.ApplyResources(this.documentationDialogToolStrip, "documentationDialogToolStrip");
            this.documentationDialogToolStrip.Name = "documentationDialogToolStrip";
            // 
            // documentationdialogSaveButton
            // 
            this.documentationdialogSaveButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.documentationdialogSaveButton.Image = global::TelleBex.Properties.Resources.disk_blue;
            resources.ApplyResources(this.documentationdialogSaveButton, "documentationdialogSaveButton");
            this.documentationdialogSaveButton.Name = "documentationdialogSaveButton";
            this.documentationdialogSaveButton.Click += new System.EventHandler(this.SaveButtonClick);
            // 
            // documentationDialogPrintButton
            // 
            this.documentationDialogPrintButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.documentationDialogPrintButton.Image = global::TelleBex.Properties.Resources.printer;
            resources.ApplyResources(this.documentationDialogPrintButton, "documentationDialogPrintButton");
            this.documentationDialogPrintButton.Name = "documentationDialogPrintButton";
            this.documentationDialogPrintButton.Click += new System.EventHandler(this.PrintButtonClick);
            // 
            // documentationdialogtoolStripSeparator1
            // 
            this.documentationdialogtoolStripSeparator1.Name = "documentationdialogtoolStripSeparator1";
            resources.ApplyResources(this.documentationdialogtoolStripSeparator1, "documentationdialogtoolStripSeparator1");
            // 
            // documentationDialogHelpButton
            // 
            this.documentationDialogHelpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.documentationDialogHelpButton.Image = global::TelleBex.Properties.Resources.help2;
            resources.ApplyResources(this.documentationDialogHelpButton, "documentationDialogHelpButton");
            this.documentationDialogHelpButton.Name = "documentationDialogHelpButton";
            this.documentationDialogHelpButton.Click += new System.EventHandler(this.HelpButtonClick);
            // 
            // documentationDialogstatusStrip
            // 
            this.documentationDialogstatusStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            resources.ApplyResources(this.documentationDialogstatusStrip, "documentationDialogstatusStrip");
            this.documentationDialogstatusStrip.Name = "documentationDialogstatusStrip";
            // 
            // documentView
            // 
            this.documentView.AllowWebBrowserDrop = false;
            resources.ApplyResources(this.documentView, "documentView");
            this.documentView.IsWebBrowserContextMenuEnabled = false;
            this.documentView.Name = "documentView";
            // 
            // this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.documentView);
            this.Controls.Add(this.documentationDialogstatusStrip);
            this.Controls.Add(this.documentationDialogToolStrip);
            this.Controls.Add(this.documentationDialogMenuStrip);
            this.Name = "DocumentationDialog";
            this.ShowInTaskbar = false;
            this.documentationDialogMenuStrip.ResumeLayout(false);
            this.documentationDialogMenuStrip.PerformLayout();
            this.documentationDialogToolStrip.ResumeLayout(false);
            this.documentationDialogToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
