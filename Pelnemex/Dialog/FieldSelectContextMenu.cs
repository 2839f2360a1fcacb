/*
 * Builds a context menu whose first entry raises FieldsMenuItemClicked and whose entries below a
 * separator list recently used fields, numbered and each shown as checked or unchecked. Fields
 * reach the menu through AddField or FieldsSelected, which both feed a MostRecentlyUsed list, and
 * that list's ItemAdded event makes Fields_ItemAdded rewrite the field entries in list order.
 * Clicking a field entry flips its mark and raises FieldSelected with the new state. The check
 * state lives only in each item's ImageKey, and Language picks which text of each field is shown
 * the next time the entries are rewritten.
 */
namespace Pelnemex.Dialog
{
    using Pelnemex.Dialog.Events;
    using Pelnemex.Setup;
    using Pelnemex.Setup.Database;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows.Forms;

    public class FieldSelectContextMenu : ContextMenuStrip, IDisposable
    {
        private ToolStripItem fieldSelectMenuItem;
        private ToolStripSeparator bar;
        private string language;
        private int languageNo;
        /// <summary>
        /// Holds at most ten fields, the list's default cap, with the newest first; its order sets
        /// the order of the field entries.
        /// </summary>
        private MostRecentlyUsed<FieldInfo> fields;
        private IContainer components;

        public FieldSelectContextMenu()
            : base()
        {
            this.InitializeComponent();

            // Each entry's check state is kept as its ImageKey, so these two image keys are also
            // the checked and unchecked markers that Fields_ItemAdded and MenuItem_Click compare
            // against.
            this.ImageList = new ImageList();
            this.ImageList.Images.Add(Properties.Resources.CheckItem, Properties.Resources.check2);
            this.ImageList.Images.Add(Properties.Resources.UncheckedItem, Properties.Resources.empty);

            this.fieldSelectMenuItem = new ToolStripMenuItem(Properties.Resources.FieldsString) { Name = "fieldSelectFieldsMenuItem" };
            this.Items.Add(fieldSelectMenuItem);

            this.Width = 400;

            this.fieldSelectMenuItem.Click += new EventHandler(this.FieldMenuItem_Click);
            this.fields = new MostRecentlyUsed<FieldInfo>();
            this.fields.ItemAdded += new EventHandler<ItemEventArgs<FieldInfo>>(this.Fields_ItemAdded);

            this.bar = new ToolStripSeparator();
            // Index 0 is the Fields entry and index 1 this separator, so field entries start at
            // index 2, which Fields_ItemAdded relies on.
            this.Items.Add(bar);
        }

        public string Language
        {
            get
            {
                return language;
            }

            set
            {
                language = value;
                // Caches the number used to index each field's TextList when entry text is built.
                this.languageNo = PelnemexObject.LanguageNo(language);
            }
        }

        private void Fields_ItemAdded(object sender, ItemEventArgs<FieldInfo> e)
        {
            // Unchecked fields are collected before the entries are rewritten, because the rewrite
            // gives each item a new Tag based on its new list position.
            List<FieldInfo> uncheckedFields = new List<FieldInfo>();
            for (int i = 2; i < this.Items.Count; i++)
            {
                if (this.Items[i].ImageKey == Properties.Resources.UncheckedItem)
                {
                    uncheckedFields.Add(this.Items[i].Tag as FieldInfo);
                }
            }

            for (int ndx = 0; ndx < fields.Count; ndx++)
            {
                FieldInfo fi = this.fields[ndx];
                ToolStripItem item;

                // Existing items are reused by position and a new one is created only when the
                // list has grown; AddItem never makes the list shorter, so no items need removing.
                if (2 + ndx < this.Items.Count)
                {
                    item = this.Items[2 + ndx];
                }
                else
                {
                    item = new ToolStripMenuItem();
                    this.Items.Add(item);
                    item.ImageKey = Properties.Resources.CheckItem;
                    item.Click += new EventHandler(this.MenuItem_Click);
                }

                // Example: the third field in the list is shown with the number 3 and its text in
                // the current language.
                item.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.FieldListFormatString, ndx + 1, fi.TextList[languageNo].Text);
                item.Tag = fi;
                // The newest entry at index 0 is always checked; the others keep an unchecked mark
                // if that field was unchecked before, so unchecking field B and then adding a new
                // field A moves B down one place and leaves it unchecked.
                item.ImageKey = (ndx > 0 && uncheckedFields.Contains(fi)) ? Properties.Resources.UncheckedItem : Properties.Resources.CheckItem;
            }
        }

        private void MenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;

            // The event carries the state after the toggle: an entry that was checked becomes
            // unchecked and reports false.
            bool check = item.ImageKey == Properties.Resources.CheckItem;
            item.ImageKey = check ? Properties.Resources.UncheckedItem : Properties.Resources.CheckItem;

            FieldInfo fieldInfo = item.Tag as FieldInfo;

            if (this.FieldSelected != null)
            {
                this.FieldSelected(this, new FieldSelectEventArgs(fieldInfo, !check));
            }
        }

        public event EventHandler FieldsMenuItemClicked;

        public event EventHandler<FieldSelectEventArgs> FieldSelected;

        private void FieldMenuItem_Click(object sender, EventArgs e)
        {
            if (this.FieldsMenuItemClicked != null)
            {
                this.FieldsMenuItemClicked(this, EventArgs.Empty);
            }
        }

        public void FieldsSelected(MultipleFieldsSelectedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("MultipleFieldsSelectedEventArgs");
            }

            foreach (FieldInfo fi in e.FieldInfoList)
            {
                // Each AddItem fires ItemAdded, so the entries are rewritten once per field before
                // FieldSelected reports that field as selected.
                this.fields.AddItem(fi);

                if (this.FieldSelected != null)
                {
                    this.FieldSelected(this, new FieldSelectEventArgs(fi, true));
                }
            }
        }

        public void AddField(FieldInfo fieldInfo)
        {
            // Unlike FieldsSelected, this updates the menu without raising FieldSelected.
            this.fields.AddItem(fieldInfo);
        }

        public new void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (fieldSelectMenuItem != null)
                {
                    this.fieldSelectMenuItem.Click -= new EventHandler(this.FieldMenuItem_Click);
                    this.fieldSelectMenuItem.Dispose();
                }

                if (bar != null)
                {
                    this.bar.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
        }
    }
}
