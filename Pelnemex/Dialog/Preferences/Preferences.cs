/*
 * Defines user preference classes that XmlSerializer writes to and reads from XML, each with its
 * own defaults set in the constructor. RecordLockManagerPreferences.Load works out a file path
 * from the per-user application data folder and reads the file, or builds defaults when reading
 * fails. It stores that path in a static field, and Save reuses it, so Load must run before Save.
 * DataGridViewPreferences merges grid column state into its list by column name, and
 * LoginPreferences builds a display name from the user's name parts.
 */
using Pelnemex.Interfaces;
using Pelnemex.Setup;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Pelnemex.Dialog.Preferences
{
    [Serializable]
    public class RecordLockManagerPreferences : PelnemexFormPreferences
    {
        private const string FileName = "recordlockpreferences.xml";

        public RecordLockManagerPreferences()
        {
            // XmlSerializer runs this constructor before it applies the file's values, so
            // RecordLocks is never null, even when the file has no element for it.
            this.RecordLocks = new ListViewPreference();
        }

        public String WorkingFolder { get; set; }

        public ListViewPreference RecordLocks { get; set; }

        /// <summary>
        /// Only Load sets this path, so any call to Save depends on an earlier Load in the same
        /// process.
        /// </summary>
        private static string filePath;

        private static string folder;

        private static readonly XmlSerializer xmlSerializer = new XmlSerializer(typeof(RecordLockManagerPreferences));

        internal static RecordLockManagerPreferences Load()
        {
            RecordLockManagerPreferences preferences = null;
            folder = Application.UserAppDataPath;
            // The file goes one folder above UserAppDataPath. For example, "X\Y\Z" gives pos 3,
            // and Substring(0, 4) is "X\Y\". If the path had no separator, pos would be -1 and
            // only the bare file name would remain.
            int pos = folder.LastIndexOf(Path.DirectorySeparatorChar);
            filePath = folder.Substring(0, pos + 1) + FileName;
            try
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    preferences = (RecordLockManagerPreferences)xmlSerializer.Deserialize(reader);
                }
            }
            catch
            {
                preferences = new RecordLockManagerPreferences();
            }
            return preferences;
        }

        internal void Save()
        {
            // StreamWriter replaces the whole file, so each save writes every preference again.
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                xmlSerializer.Serialize(writer, this);
            }
        }
    }

    [Serializable]
    public class DataGridViewPreferences
    {
        #region 1. Constructors

        public DataGridViewPreferences()
        {
            this.Columns = new List<ColumnSetting>();
        }

        #endregion

        #region 2. Properties
        public List<ColumnSetting> Columns { get; set; }

        #endregion

        #region 3. Methods

        /// <summary>
        /// Records a grid column's current Visible and Width values. It updates the first setting
        /// whose Field matches the column's Name, or appends a new setting when none matches, so
        /// each column name keeps one entry.
        /// </summary>
        public void SetColumnPreferences(DataGridViewColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("DataGridViewColumn");
            }

            foreach (ColumnSetting colSetting in this.Columns)
            {
                if (colSetting.Field == column.Name)
                {
                    colSetting.Visible = column.Visible;
                    colSetting.Width = column.Width;
                    return;
                }
            }

            this.Columns.Add(new ColumnSetting(column));
        }

        #endregion
    }

    [Serializable]
    public class FindObjectDialogPreferences
    {
        #region 1. Constructors

        public FindObjectDialogPreferences()
        {
            this.FindText = String.Empty;
            this.X = -1;
            this.Y = -1;
        }

        #endregion

        #region 2. Properties

        // Preferences
        public string FindText { get; set; }
        
        // Form position
        public int X { get; set; }
        public int Y { get; set; }

        #endregion
    }

    [Serializable]
    public class LoginPreferences
    {
        /// <summary>
        /// This field is exposed only through a get-only property and set through SetPassword.
        /// XmlSerializer skips get-only properties, so this value is not written to the XML.
        /// </summary>
        private string password;
        #region 1. Constructors
        public LoginPreferences()
        {
            this.LoginRequired = true;
            this.SelectDepartmentAllowed = true;
            this.X = -1;
            this.Y = -1;
        }
        #endregion

        #region 2. Properties

        /// <summary>
        /// This property is computed and has no setter, so it is excluded from the XML.
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            // Last name "L" with first name "F" gives "L, F". With last name "L" and no first
            // name, it gives "L". With no last name, it gives the first name. When both are empty,
            // it falls back to CurrentUserName, which may itself be null.
            get
            {
                String result = LastName;

                if (String.IsNullOrEmpty(result))
                {
                    result = FirstName;
                }
                else
                {
                    result = LastName + (String.IsNullOrEmpty(FirstName) ? String.Empty : ", " + FirstName);
                }

                if (!String.IsNullOrEmpty(result))
                {
                    return result;
                }
                return CurrentUserName;
            }
        }

        public Boolean LoginRequired { get; set; }

        /// <summary>
        /// Gets or sets the SelectDepartmentAllowed. When true a department list will be available at login.
        /// </summary>
        /// <value>
        /// Is the list of departments available at login.
        /// </value>
        public Boolean SelectDepartmentAllowed { get; set; }

        /// <summary>
        /// Gets or sets the CurrentUserName.
        /// </summary>
        /// <value>
        /// This is the name of the user, selected by the login dialog.
        /// </value>
        public String CurrentUserName { get; set; }

        /// <summary>
        /// Gets or sets the CurrentMuseumName.
        /// </summary>
        /// <value>
        /// This is the name of the selected Administration.
        /// </value>
        public String CurrentMuseumName { get; set; }

        /// <summary>
        /// Gets or sets the CurrentPassword.
        /// </summary>
        public String CurrentPassword { get; set; }

        /// <summary>
        /// Gets or sets the Role.
        /// </summary>
        /// <value>
        /// Is the user role
        /// </value>
        public String CurrentRole { get; set; }

        public String FirstName { get; set; }

        public String LastName { get; set; }

        public String Password
        {
            get
            {
                return password;
            }
        }

        // Form position
        public int X { get; set; }
        public int Y { get; set; }

        #endregion

        #region 3. Methods
        public void SetPassword(string newPassword)
        {
            this.password = newPassword;
        }
        #endregion
    }

    [Serializable]
    public class ObjectSearchFormPreferences
    {
        #region 1. Constructors
        /// <summary>
        /// Fills in every list and nested settings object, so code that reads these public fields
        /// after construction never finds them null.
        /// </summary>
        public ObjectSearchFormPreferences()
        {
            this.LastSearch = String.Empty;
            this.SearchSingleField = true;
            this.IdField = "object_number";
            this.SearchFieldList = new List<string>();
            this.FieldList = new List<ColumnSetting>();
            this.PointerFileColumnList = new List<ColumnSetting>();
            this.FieldListSettings = new FieldListDialogPreferences();
            this.ShowDetailSettings = new ShowDetailPreferences();
        }
        #endregion

        #region 2. Properties

        // Preferences
        public string LastSearch;
        public bool SearchSingleField;
        public string IdField;
        public List<string> SearchFieldList;
        public List<ColumnSetting> FieldList;
        public List<ColumnSetting> PointerFileColumnList;
        public FieldListDialogPreferences FieldListSettings;
        public ShowDetailPreferences ShowDetailSettings;

        // Form position
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public string ActiveTabPage;
        #endregion

        #region 3. Methods
        /// <summary>
        /// Passes the call to ShowDetailSettings, which needs to be non-null here. The constructor
        /// sets it, but the public field can be replaced.
        /// </summary>
        public void CreateDefaults()
        {
            this.ShowDetailSettings.CreateDefaults();
        }
        #endregion
    }

    [Serializable]
    public class SaveTemplateDialogPreferences
    {
        public SaveTemplateDialogPreferences()
        {
                
        }

        public Int32 X;
        public Int32 Y;
    }

    [Serializable]
    public class ShowDetailPreferences
    {
        #region 1. Constructors
        public ShowDetailPreferences()
        {
            // These are the default form size until saved values replace it.
            this.Width = 693;
            this.Height = 432;
            this.Screens = new StringList();
        }
        #endregion

        #region 2. Properties
        // Form position
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public StringList Screens;
        #endregion

        #region 3. Methods
        public void CreateDefaults()
        {
            // The default screen is added only when the list is empty. Calling this again does not
            // add a duplicate, and a non-empty list the user saved is left as it is.
            if (this.Screens.Count == 0)
                this.Screens.Add("object_workflow.fmt");
        }
        #endregion
    }
}
