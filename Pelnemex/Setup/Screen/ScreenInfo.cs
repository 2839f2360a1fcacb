/*
 * Loads, edits and saves a screen definition stored as a binary .fmt file. Reader opens the file
 * and checks the leading magic to pick the character set. ScreenReader then walks a stream of
 * typed records: a header record fills the screen's own fields, field records become
 * ScreenFieldInfo or Parameter entries, and text, role and condition records attach to the screen
 * or to the field read just before them. Property setters raise elementCount to cover the element
 * they touch and call OnObjectChanged. Writer rebuilds the record stream in the same order,
 * recomputing elementCount so that only the optional elements actually needed are stored.
 */
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;

namespace Pelnemex.Setup.Screen
{
    /// <summary>
    /// This class implements access to the screen info objects (.fmt) in a procedure file
    /// </summary>
    [Serializable]
    [DataContract]
    public class ScreenInfo : TopPelnemexObject
    {
        /// <summary>
        /// Static cache keyed by the path string given to CreateScreenInfo, shared by all callers
        /// of that method.
        /// </summary>
        private static readonly Dictionary<string, ScreenInfo> cache = new Dictionary<string, ScreenInfo>();
        /// <summary>
        /// prevents a default instance of the <see cref="ScreenInfo" /> class from being created.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811", Justification = "Serializable classes must have private constructors")]
        private ScreenInfo()
            : this(null)
        {
        }

        /// <summary>
        /// The screen behaviour for the screen, for instance: Display as window or as popop, etc.
        /// </summary>
        private ScreenBehaviour screenBehaviour = ScreenBehaviour.Normal;

        /// <summary>
        /// Height of the form screen in pixels
        /// </summary>
        private int height = 625;

        /// <summary>
        /// Width of the form screen in pixels
        /// </summary>
        private int width = 800;

        /// <summary>
        /// Stores the foreground colour of fields that are output using the PRINT command
        /// </summary>
        private PelnemexColor textForeground = PelnemexColors.ColorTable[1];

        /// <summary>
        /// Stores the background colour of fields that are output using the PRINT command
        /// </summary>
        private PelnemexColor textBackground = PelnemexColors.ColorTable[7];

        /// <summary>
        /// Stores the foreground colour of data fields
        /// </summary>
        private PelnemexColor dataForeground = PelnemexColors.ColorTable[9];

        /// <summary>
        /// Stores the background colour of data fields
        /// </summary>
        private PelnemexColor dataBackground = PelnemexColors.ColorTable[7];

        /// <summary>
        /// Stores the foreground colour of highlighted fields
        /// </summary>
        private PelnemexColor highlightForeground = PelnemexColors.ColorTable[1];

        /// <summary>
        /// Stores the background colour of highlighted fields
        /// </summary>
        private PelnemexColor highlightBackground = PelnemexColors.ColorTable[3];

        /// <summary>
        /// The help key for the screen, this is linked to the first location on a help screen and can be referred to by the HELPKEY string -
        /// This string is automatically added to the language table if a new language is added through the Language menu
        /// </summary>
        private string helpKey = string.Empty;

        /// <summary>
        /// ADAPL program to execeute before screen is displayed
        /// </summary>
        private string beforeScreenAdapl = string.Empty;

        /// <summary>
        /// ADAPL program to execeute after screen is displayed
        /// </summary>
        private string afterScreenAdapl = string.Empty;

        /// <summary>
        /// The collection of fields on the screen
        /// </summary>
        private ScreenFieldList fieldList = new ScreenFieldList();
        /// <summary>
        /// Colour behind the whole screen; it has no packed form and is saved only as a full ARGB
        /// value, which Writer emits when elementCount exceeds 19.
        /// </summary>
        private PelnemexColor screenBackground = PelnemexColors.ColorTable[7];
        /// <summary>
        /// Display condition; any non-empty value makes Writer use elementCount 27, so it is stored
        /// as the last header element.
        /// </summary>
        private string screenConditionString = string.Empty;
        /// <summary>
        /// Bottom edge of the clear area, in rows and columns. It is read from the ClearArea record
        /// and, if not positive on save, replaced by height / 25 and width / 10 (625 and 800 give
        /// 25 and 80).
        /// </summary>
        private int clearBottomRow = 25;
        private int clearBottomColumn = 80;
        /// <summary>
        /// Defaults to true for screens read from a file, so only an EDIT parameter record makes a
        /// loaded screen editable; the new-screen constructor sets it to false.
        /// </summary>
        private bool readOnly = true;
        /// <summary>
        /// Set only by a DISPALL parameter record when loading, and saved back as that record when
        /// true.
        /// </summary>
        private bool displayAll;
        /// <summary>
        /// Set by a SCROLL parameter record and written back as one; no property here exposes it,
        /// so it only round-trips.
        /// </summary>
        private bool scroll;
        /// <summary>
        /// Parameter records whose tag is not EDIT, DISPALL or SCROLL; Writer saves them after
        /// those three.
        /// </summary>
        private ParameterList parameterList = new ParameterList();
        /// <summary>
        /// Start row and start column, read and written as 16-bit header values.
        /// </summary>
        private int startRow;
        private int startColumn;
        public AdaplInfo BeforeScreenAdaplInfo;
        public AdaplInfo AfterScreenAdaplInfo;
        /// <summary>
        /// Stored as a 16-bit element only when elementCount exceeds 16; any non-zero value forces
        /// Writer to use a count of at least 17.
        /// </summary>
        private int convertToOem;
        /// <summary>
        /// Top-left corner of the clear area, taken from the TextRow and TextColumn of a ClearArea
        /// record.
        /// </summary>
        private int clearTopRow;
        private int clearTopColumn;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenInfo" /> class.
        /// </summary>
        /// <param name="ioAdapter"></param>
        public ScreenInfo(IIOAdapter ioAdapter)
            : base(ioAdapter)
        {
            // Writer recomputes elementCount from the content on every save, so this initial value
            // only matters until the first save.
            this.elementCount = 18;
            // New screens start editable and with DISPALL on. The field defaults describe the
            // opposite case: a screen loaded from a file that lacks those parameter records.
            this.readOnly = false;
            this.displayAll = true;
            // Seeds the first four entries of pelnemexObjectTextList with a default caption, so
            // that list must already hold at least four entries; Writer puts entry 0 in the header
            // and the others in ScreenText records.
            this.pelnemexObjectTextList[0].Text = "New screen";
            this.pelnemexObjectTextList[1].Text = "Nieuw scherm";
            this.pelnemexObjectTextList[2].Text = "Ecran nouveau";
            this.pelnemexObjectTextList[3].Text = "Neues Schirm";
            this.OnObjectChanged(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenInfo" /> class.
        /// </summary>
        /// <param name="screenName">Name of the screen.</param>
        /// <param name="ioAdapter"></param>
        public ScreenInfo(string screenName, IIOAdapter ioAdapter)
            : base(ioAdapter)
        {
            // The screen is read from disk at once. A bad magic or an unknown record type throws
            // from this constructor, so the caller never receives a half-built object.
            this.PhysicalPath = AddExtension(screenName, ".fmt");
            this.Reader();
        }

        /// <summary>
        /// Gets the extension for a ScreenInfo object.
        /// </summary>
        /// <value>The extension.</value>
        public override string Extension
        {
            // Same extension that the reading constructor passes to AddExtension.
            get { return ".fmt"; }
        }

        /// <summary>
        /// Deletes the specified file unless it is a builtin
        /// </summary>
        public override void Delete()
        {
            // A missing file is not an error; nothing is deleted in that case.
            if (this.ioAdapter.FileExists(this.PhysicalPath))
            {
                ioAdapter.DeleteFile(this.PhysicalPath);
            }
        }

        public DateTime DateTimeWrite { get; set; }

        /// <summary>
        /// Create a Screen Info field object that has no location
        /// </summary>
        /// <returns></returns>
        public ScreenFieldInfo CreateField()
        {
            // The new field starts with the screen's current text and data colours; its highlight
            // colours and position are left to ScreenFieldInfo.
            ScreenFieldInfo screenFieldInfo = new ScreenFieldInfo()
            {
                TextForeground = this.TextForeground,
                TextBackground = this.TextBackground,
                DataForeground = this.DataForeground,
                DataBackground = this.DataBackground
            };
            // Appended at the end of FieldList. Writer sorts a copy on save, so insertion order
            // does not decide the order in the file.
            this.FieldList.Add(screenFieldInfo);
            this.OnObjectChanged(this);
            return screenFieldInfo;
        }

        /// <summary>
        /// Create a field from an existing field
        /// </summary>
        /// <param name="fieldInfo"></param>
        /// <returns></returns>
        public ScreenFieldInfo CreateField(ScreenFieldInfo fieldInfo)
        {
            // What is added is the copy returned by CopyField on the source field, not the source
            // itself.
            ScreenFieldInfo screenFieldInfo = fieldInfo.CopyField(fieldInfo);
            this.FieldList.Add(screenFieldInfo);
            this.OnObjectChanged(this);
            return screenFieldInfo;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the screen behaviour.
        /// </summary>
        /// <value>The screen behaviour.</value>
        [DataMember]
        public ScreenBehaviour ScreenBehaviour
        {
            get { return this.screenBehaviour; }
            set
            {
                if (this.screenBehaviour != value)
                {
                    this.screenBehaviour = value;
                    // Raising elementCount to at least this element's index keeps the in-memory
                    // count covering the changed value; Writer recomputes the count on save
                    // anyway.
                    this.elementCount = Math.Max(this.elementCount, 1);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        [DataMember]
        public int Height
        {
            get
            {
                return this.height;
            }

            set
            {
                if (value != this.height)
                {
                    // Rounds down to a multiple of 25 by integer division, because the file stores
                    // height as a count of 25-pixel units: 637 becomes 625 and is written as 25.
                    // The comparison uses the unrounded value, so setting 637 again after that
                    // still raises ObjectChanged.
                    this.height = (value / 25) * 25;
                    this.elementCount = Math.Max(this.elementCount, 4);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        [DataMember]
        public int Width
        {
            get { return this.width; }
            set
            {
                if (value != this.width)
                {
                    // Rounds down to a multiple of 10 for the same reason: 805 becomes 800 and is
                    // saved as 80.
                    this.width = (value / 10) * 10;
                    this.elementCount = Math.Max(this.elementCount, 5);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the text foreground.
        /// </summary>
        /// <value>The text foreground.</value>
        [DataMember]
        public PelnemexColor TextForeground
        {
            get { return this.textForeground; }
            set
            {
                if (this.textForeground != value)
                {
                    this.textForeground = value;
                    // Text foreground and background share element 8, where both are packed into
                    // one short.
                    this.elementCount = Math.Max(this.elementCount, 8);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the text background.
        /// </summary>
        /// <value>The text background.</value>
        [DataMember]
        public PelnemexColor TextBackground
        {
            get
            {
                return this.textBackground;
            }

            set
            {
                if (value != this.textBackground)
                {
                    this.textBackground = value;
                    this.elementCount = Math.Max(this.elementCount, 8);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the data foreground.
        /// </summary>
        /// <value>The data foreground.</value>
        [DataMember]
        public PelnemexColor DataForeground
        {
            get
            {
                return this.dataForeground;
            }

            set
            {
                if (this.dataForeground != value)
                {
                    this.dataForeground = value;
                    // Data colours share element 9.
                    this.elementCount = Math.Max(this.elementCount, 9);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the data background.
        /// </summary>
        /// <value>The data background.</value>
        [DataMember]
        public PelnemexColor DataBackground
        {
            get
            {
                return this.dataBackground;
            }

            set
            {
                if (value != this.dataBackground)
                {
                    this.dataBackground = value;
                    this.elementCount = Math.Max(this.elementCount, 9);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the highlight foreground.
        /// </summary>
        /// <value>The highlight foreground.</value>
        [DataMember]
        public PelnemexColor HighlightForeground
        {
            get
            {
                return this.highlightForeground;
            }

            set
            {
                if (value != this.highlightForeground)
                {
                    this.highlightForeground = value;
                    // Highlight colours share element 10.
                    this.elementCount = Math.Max(this.elementCount, 10);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the highlight background.
        /// </summary>
        /// <value>The highlight background.</value>
        [DataMember]
        public PelnemexColor HighlightBackground
        {
            get
            {
                return this.highlightBackground;
            }

            set
            {
                if (this.highlightBackground != value)
                {
                    this.highlightBackground = value;
                    this.elementCount = Math.Max(this.elementCount, 10);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the help key.
        /// </summary>
        /// <value>The help key.</value>
        [DataMember]
        public string HelpKey
        {
            get
            {
                return this.helpKey;
            }

            set
            {
                if (value != this.helpKey)
                {
                    this.helpKey = value;
                    // The help key is header element 11; a non-empty value makes Writer use a
                    // count of at least 11.
                    this.elementCount = Math.Max(this.elementCount, 11);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the before screen adapl.
        /// </summary>
        /// <value>The before screen adapl.</value>
        [DataMember]
        public string BeforeScreenAdapl
        {
            get
            {
                // Returned trimmed, but the setter compares and stores the raw value, and Writer
                // saves it untrimmed.
                return this.beforeScreenAdapl.Trim();
            }

            set
            {
                if (value != this.beforeScreenAdapl)
                {
                    this.beforeScreenAdapl = value;
                    this.elementCount = Math.Max(this.elementCount, 12);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the after screen adapl.
        /// </summary>
        /// <value>The after screen adapl.</value>
        [DataMember]
        public string AfterScreenAdapl
        {
            get
            {
                // Trimmed on read only, like BeforeScreenAdapl; the stored value keeps any spaces.
                return this.afterScreenAdapl.Trim();
            }

            set
            {
                if (value != this.afterScreenAdapl)
                {
                    this.afterScreenAdapl = value;
                    this.elementCount = Math.Max(this.elementCount, 13);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// gets or sets an ordered list of ScreenFieldInfo objects.
        /// </summary>
        /// <value>The ordered list of fields.</value>
        [DataMember]
        public ScreenFieldList FieldList
        {
            get
            {
                return this.fieldList;
            }

            set
            {
                // Replaces the list without raising ObjectChanged or touching elementCount; Writer
                // and GetMandatoryFields use whatever list is set here.
                this.fieldList = value;
            }
        }

        [DataMember]
        public PelnemexColor ScreenBackground
        {
            get { return this.screenBackground; }
            set
            {
                if (this.screenBackground != value)
                {
                    this.screenBackground = value;
                    // The screen background exists only in the ARGB block, so the count jumps to
                    // 26, where the seven full colours are stored.
                    this.elementCount = Math.Max(this.elementCount, 26);
                    // ScreenBackgroundChanged fires before the general change notification, and
                    // only when the value actually changes.
                    if (this.ScreenBackgroundChanged != null)
                    {
                        this.ScreenBackgroundChanged(this, new EventArgs());
                    }

                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets a condition on the display of the screen.  Any condition that can be made with scrstrx strings can be entered.
        /// </summary>
        /// <value>The Screen condition.</value>
        [DataMember]
        public string ScreenConditionString
        {
            get
            {
                return this.screenConditionString;
            }
            set
            {
                if (value != this.screenConditionString)
                {
                    this.screenConditionString = value;
                    this.elementCount = Math.Max(this.elementCount, 27);
                    this.OnObjectChanged(this);
                }
            }
        }

        /// <summary>
        /// Is true if the ScreenConditionString field contains a value
        /// </summary>
        /// <value><c>true</c> if [is conditional screen]; otherwise, <c>false</c>.</value>
        [IgnoreDataMember]
        public bool IsConditionalScreen
        {
            get
            {
                // Whitespace-only text counts as no condition here, while Writer still saves such
                // text because it tests only for null or empty.
                return !string.IsNullOrWhiteSpace(this.screenConditionString);
            }
        }

        /// <summary>
        /// Occurs when [screen background changed].
        /// </summary>
        [field: NonSerialized]
        public event EventHandler ScreenBackgroundChanged;

        [DataMember]
        public bool ReadOnly
        {
            get { return this.readOnly; }
            set
            {
                if (value != this.readOnly)
                {
                    // ReadOnly and DisplayAll leave elementCount alone because they are saved as
                    // EDIT and DISPALL parameter records, not as header elements.
                    this.readOnly = value;
                    this.OnObjectChanged(this);
                }
            }
        }

        [DataMember]
        public bool DisplayAll
        {
            get { return this.displayAll; }
            set
            {
                if (value != this.displayAll)
                {
                    this.displayAll = value;
                    this.OnObjectChanged(this);
                }
            }
        }
        [DataMember]
        public ParameterList ParameterList
        {
            get { return this.parameterList; }
            // Replaced without a change notification; Writer saves these parameters after the
            // built-in keyword parameters.
            set { this.parameterList = value; }
        }

        #endregion Properties

        /// <summary>
        /// Deletes the specified screen field info.
        /// </summary>
        /// <param name="screenFieldInfo">The screen field info.</param>
        public void Delete(ScreenFieldInfo screenFieldInfo)
        {
            this.fieldList.Remove(screenFieldInfo);
            // The change is reported even when the field was not in the list.
            this.OnObjectChanged(this);
        }

        /// <summary>
        /// Reads this instance.
        /// </summary>
        public override void Reader()
        {
            // The reader is also stored in the binaryReader field, which ScreenReader reads
            // through. It is disposed when this block ends, so that reading only works inside this
            // block.
            using (Stream stream = this.OpenObject())
            using (BinaryReader binaryReader = this.binaryReader = new BinaryReader(stream))
            {
                this.ReadMagic();
                // The magic decides how every string in the file is decoded; any other value
                // aborts the load with InvalidMagicException.
                switch (this.magic)
                {
                    case MagicNumber.ScreenInfoAnsi:
                        this.pelnemexFileIoCharacterSet = CharacterSet.Ansi;
                        break;

                    case MagicNumber.ScreenInfoDos:
                        this.pelnemexFileIoCharacterSet = CharacterSet.Oem;
                        break;

                    case MagicNumber.ScreenInfoUtf8:
                        this.pelnemexFileIoCharacterSet = CharacterSet.Utf8;
                        break;

                    default:
                        throw new InvalidMagicException(this.magic, this.PhysicalPath);
                }

                // Fields are filled directly, not through the setters, so loading raises no change
                // notifications and elementCount ends up as the header record states.
                this.ScreenReader();

                // The change handler is hooked up only after the whole file has been read.
                this.ObjectChanged = this.ScreenInfo_ObjectChanged;
            }
        }

        /// <summary>
        /// Screens the reader.
        /// </summary>
        private void ScreenReader()
        {
            // The -1 casts mean that no record has been read yet; they are used only in the error
            // report of the default case.
            ObjectType objectType = (ObjectType)(-1);
            ObjectType previousType = (ObjectType)(-1);
            int previousCount = 0;
            int localelementCount = 0;
            long filePosition = 0;
            // parameter and fieldInfo hold the most recent field record, and later FieldText and
            // condition records attach to it. Such records must therefore come after a field
            // record, because before one these references are null.
            Parameter parameter = null;
            ScreenFieldInfo fieldInfo = null;

            while (this.binaryReader.BaseStream.Position < this.binaryReader.BaseStream.Length)
            {
                // For URL sources the position is not tracked and stays 0 in error reports.
                if (!this.IsUrl)
                {
                    filePosition = this.binaryReader.BaseStream.Position;
                }

                previousType = objectType;
                objectType = this.ReadObjectType();
                previousCount = localelementCount;
                // Each record begins with its object type and element count, matching the two
                // shorts Writer emits for each record.
                localelementCount = this.ReadElementCount();

                switch (objectType)
                {
                    case ObjectType.ScreenInfo:
                        // Header elements are optional and come in a fixed order; each one is
                        // present only when the count exceeds the one before it. A count of 10,
                        // for example, stops after the highlight colours.
                        this.elementCount = localelementCount;

                        if (localelementCount > 0)
                        {
                            // Behaviour is element 1, the first value after the record's type and
                            // count.
                            this.screenBehaviour = this.ReadScreenBehaviour();
                        }

                        if (localelementCount > 1)
                        {
                            // Elements 2 and 3 are the object name and the first caption.
                            this.pelnemexObjectName = this.ReadString();
                        }

                        if (localelementCount > 2)
                        {
                            this.pelnemexObjectTextList[0].Text = this.ReadString();
                        }

                        if (localelementCount > 3)
                        {
                            // Height and width are stored in 25-pixel and 10-pixel units, so
                            // stored values of 25 and 80 give 625 by 800.
                            this.height = this.ReadInt16() * 25;
                        }

                        if (localelementCount > 4)
                        {
                            this.width = this.ReadInt16() * 10;
                        }

                        if (localelementCount > 5)
                        {
                            this.startRow = this.ReadInt16();
                        }

                        if (localelementCount > 6)
                        {
                            this.startColumn = this.ReadInt16();
                        }

                        if (localelementCount > 7)
                        {
                            // One short packs a foreground and a background colour; PelnemexColors
                            // splits it into the two.
                            short screenColour = this.ReadInt16();
                            this.textForeground = PelnemexColors.ForegroundColor(screenColour);
                            this.textBackground = PelnemexColors.BackgroundColor(screenColour);
                        }

                        if (localelementCount > 8)
                        {
                            short screenColour = this.ReadInt16();
                            this.dataForeground = PelnemexColors.ForegroundColor(screenColour);
                            this.dataBackground = PelnemexColors.BackgroundColor(screenColour);
                        }

                        if (localelementCount > 9)
                        {
                            short screenColour = this.ReadInt16();
                            this.highlightForeground = PelnemexColors.ForegroundColor(screenColour);
                            this.highlightBackground = PelnemexColors.BackgroundColor(screenColour);
                        }

                        if (localelementCount > 10)
                        {
                            // Elements 11 to 13 are the help key and the two ADAPL program names,
                            // decoded with the file's character set.
                            this.helpKey = this.ReadString();
                        }

                        if (localelementCount > 11)
                        {
                            this.beforeScreenAdapl = this.ReadString();
                        }

                        if (localelementCount > 12)
                        {
                            this.afterScreenAdapl = this.ReadString();
                        }

                        // Elements 14 to 16 are never read; only counts above 16 and above 19 add
                        // further data, and Writer matches this.
                        if (localelementCount > 16)
                        {
                            this.convertToOem = this.ReadInt16();
                        }

                        // Above 19, seven full ARGB colours follow. They replace the packed
                        // colours read earlier and add the screen background.
                        if (localelementCount > 19)
                        {
                            this.textForeground = this.ReadColor();
                            this.textBackground = this.ReadColor();
                            this.dataForeground = this.ReadColor();
                            this.dataBackground = this.ReadColor();
                            this.highlightForeground = this.ReadColor();
                            this.highlightBackground = this.ReadColor();
                            this.screenBackground = this.ReadColor();
                        }

                        if (localelementCount > 26)
                        {
                            // The condition string is element 27, the last header element.
                            this.screenConditionString = this.ReadString();
                        }
                        break;

                    case ObjectType.ScreenFieldInfo:
                        // Every field record is read as a Parameter so that its Tag can be checked
                        // for keywords; ordinary fields keep that Parameter instance in FieldList.
                        parameter = new Parameter()
                        {
                            ElementCount = localelementCount,
                            ObjectChanged = this.ScreenInfo_ObjectChanged
                        };
                        fieldInfo = parameter;
                        // The field reads the rest of its own record, using the character set
                        // chosen from the magic.
                        fieldInfo.Reader(this.binaryReader, this.pelnemexFileIoCharacterSet);
                        switch (fieldInfo.Type)
                        {
                            // The ClearArea record only sets the clear rectangle and is not kept
                            // as a field, because Writer always regenerates it.
                            case ScreenObjectType.ClearArea:
                                this.clearTopRow = fieldInfo.TextRow;
                                this.clearTopColumn = fieldInfo.TextColumn;
                                this.clearBottomRow = fieldInfo.DataRow;
                                this.clearBottomColumn = fieldInfo.DataColumn;
                                break;

                            case ScreenObjectType.Parameter:
                                // Tags are upper-cased before matching, so 'edit' also makes the
                                // screen editable. Keywords only switch flags and are not stored,
                                // since Writer emits them again from those flags.
                                switch (parameter.Tag.ToUpper())
                                {
                                    case "EDIT":
                                        this.readOnly = false;
                                        break;
                                    case "DISPALL":
                                        this.displayAll = true;
                                        break;

                                    case "SCROLL":
                                        this.scroll = true;
                                        break;

                                    default:
                                        this.parameterList.Add(parameter);
                                        break;
                                }
                                break;

                            default:
                                this.FieldList.Add(fieldInfo);
                                break;
                        }
                        break;

                    case ObjectType.FieldText:
                        // Extra text lines belong to the field record read last.
                        parameter.AddText(PelnemexFileIO.StringReader(this.binaryReader, this.pelnemexFileIoCharacterSet));
                        break;

                    case ObjectType.ScreenText:
                        // ScreenText records add captions after the first one, matching the extra
                        // entries that Writer emits.
                        this.AddText(PelnemexFileIO.StringReader(this.binaryReader, this.pelnemexFileIoCharacterSet));
                        break;

                    case ObjectType.ScreenRole:
                        AccessInfo accessInfo = new AccessInfo()
                        {
                            ElementCount = localelementCount,
                            ObjectChanged = this.ScreenInfo_ObjectChanged
                        };
                        accessInfo.Reader(this.binaryReader, this.pelnemexFileIoCharacterSet);
                        // Role records make up the screen's access list.
                        this.AccessList.Add(accessInfo);
                        break;

                    case ObjectType.SuppressConditionInfo:
                        FieldConditionInfo conditionInfo = new FieldConditionInfo()
                        {
                            ElementCount = localelementCount
                        };
                        conditionInfo.Reader(this.binaryReader, this.pelnemexFileIoCharacterSet);
                        // Condition records attach to the field read last, whatever its type, even
                        // a ClearArea or keyword record that is not kept in FieldList.
                        fieldInfo.SuppressConditionsList.Add(conditionInfo);
                        break;

                    case ObjectType.ReadOnlyConditionInfo:
                        FieldConditionInfo conditionInfo2 = new FieldConditionInfo()
                        {
                            ElementCount = localelementCount
                        };
                        conditionInfo2.Reader(this.binaryReader, this.pelnemexFileIoCharacterSet);
                        fieldInfo.ReadOnlyConditionsList.Add(conditionInfo2);
                        break;

                    case ObjectType.SuppressScreenConditionInfo:
                        ScreenConditionInfo conditionInfo3 = new ScreenConditionInfo()
                        {
                            ElementCount = localelementCount
                        };
                        conditionInfo3.Reader(this.binaryReader, this.pelnemexFileIoCharacterSet);
                        fieldInfo.SuppressScreenConditionsList.Add(conditionInfo3);
                        break;

                    default:
                        // An unknown record type stops the load; the exception carries the
                        // record's position and the previous record's type and count, to help
                        // locate the damaged spot.
                        throw new IllegalObjectException(objectType, filePosition, this.PhysicalPath, previousType, previousCount);
                }
            }
        }

        /// <summary>
        /// Handles the ObjectChanged event of the ScreenInfo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        private void ScreenInfo_ObjectChanged(object sender)
        {
            // Given to child objects read from the file and to the screen itself, so that their
            // change reports become a change of the screen.
            OnObjectChanged(this);
        }

        /// <summary>
        /// Writers this instance.
        /// </summary>
        public override void Writer()
        {
            // IOFileMode.Create replaces any existing file, so the whole screen is rewritten on
            // each save.
            using (Stream stream = ioAdapter.OpenFile(this.PhysicalPath, IOFileMode.Create, IOFileAccess.ReadWrite))
            using (BinaryWriter binaryWriter = new BinaryWriter(stream))
            {
                // The leading short marks the character set, which Reader maps back through
                // MagicNumber; for any other character set no marker is written.
                switch (this.pelnemexFileIoCharacterSet)
                {
                    case CharacterSet.Oem:
                        binaryWriter.Write((short)32766);
                        break;

                    case CharacterSet.Ansi:
                        binaryWriter.Write((short)32756);
                        break;

                    case CharacterSet.Utf8:
                        binaryWriter.Write((short)32746);
                        break;
                }

                this.Writer(binaryWriter, this.pelnemexFileIoCharacterSet);
                // Cleared only after the whole record stream has been written; if writing throws,
                // Modified is left unchanged.
                this.Modified = false;
            }
        }

        /// <summary>
        /// Writers the specified binary writer.
        /// </summary>
        /// <param name="binaryWriter">The binary writer.</param>
        /// <param name="characterSet">The character set.</param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
        {
            // Chooses the smallest element count that still holds every non-default optional
            // value, checking from the highest element down. For example, help key 'H1', no ADAPL
            // programs, palette colours, convertToOem 0 and no condition give 11, so the header
            // ends after the help key.
            if (!string.IsNullOrEmpty(this.screenConditionString))
            {
                // A condition needs 27, which also writes every earlier optional element,
                // including the ARGB colours.
                this.elementCount = 27;
            }
            else if (PelnemexColors.Is32BitColor(this.textForeground)
                || PelnemexColors.Is32BitColor(this.textBackground)
                || PelnemexColors.Is32BitColor(this.dataForeground)
                || PelnemexColors.Is32BitColor(this.dataBackground)
                || PelnemexColors.Is32BitColor(this.highlightForeground)
                || PelnemexColors.Is32BitColor(this.highlightBackground)
                || PelnemexColors.Is32BitColor(this.screenBackground))
            {
                // Any colour PelnemexColors reports as 32-bit needs the ARGB block, which is
                // written only for counts above 19.
                this.elementCount = 26;
            }
            else if (this.convertToOem != 0)
            {
                // 17 is the lowest count that includes convertToOem.
                this.elementCount = 17;
            }
            else if (this.afterScreenAdapl.Length != 0)
            {
                this.elementCount = 13;
            }
            else if (this.beforeScreenAdapl.Length != 0)
            {
                this.elementCount = 12;
            }
            else if (this.helpKey.Length != 0)
            {
                this.elementCount = 11;
            }
            else
            {
                this.elementCount = 10;
            }

            // The header order must match ScreenReader exactly: type, count, behaviour, name,
            // caption, height, width, start row and column, then the three packed colour pairs.
            binaryWriter.Write((short)ObjectType.ScreenInfo);
            binaryWriter.Write((short)this.elementCount);
            binaryWriter.Write((short)this.screenBehaviour);
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.pelnemexObjectName);
            // Only the first caption goes in the header; the rest follow as ScreenText records.
            PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.pelnemexObjectTextList.Count > 0 ? this.pelnemexObjectTextList[0].Text : string.Empty);
            binaryWriter.Write((short)(this.height / 25));
            binaryWriter.Write((short)(this.width / 10));
            binaryWriter.Write((short)this.startRow);
            binaryWriter.Write((short)this.startColumn);
            // Each pair is packed into one short starting from 0, the reverse of the
            // ForegroundColor and BackgroundColor split done on reading.
            short sColour = PelnemexColors.SetForegroundColor(0, this.textForeground);
            sColour = PelnemexColors.SetBackgroundColor(sColour, this.textBackground);
            binaryWriter.Write(sColour);
            sColour = PelnemexColors.SetForegroundColor(0, this.dataForeground);
            sColour = PelnemexColors.SetBackgroundColor(sColour, this.dataBackground);
            binaryWriter.Write(sColour);
            sColour = PelnemexColors.SetForegroundColor(0, this.highlightForeground);
            sColour = PelnemexColors.SetBackgroundColor(sColour, this.highlightBackground);
            binaryWriter.Write(sColour);

            if (this.elementCount > 10)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.helpKey);
            }

            if (this.elementCount > 11)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.beforeScreenAdapl);
            }

            if (this.elementCount > 12)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.afterScreenAdapl);
            }

            if (this.elementCount > 16)
            {
                binaryWriter.Write((short)this.convertToOem);
            }

            // The ARGB values go out as 32-bit ints after the packed shorts, which are written at
            // every count.
            if (this.elementCount > 19)
            {
                binaryWriter.Write(this.textForeground.ToArgb());
                binaryWriter.Write(this.textBackground.ToArgb());
                binaryWriter.Write(this.dataForeground.ToArgb());
                binaryWriter.Write(this.dataBackground.ToArgb());
                binaryWriter.Write(this.highlightForeground.ToArgb());
                binaryWriter.Write(this.highlightBackground.ToArgb());
                binaryWriter.Write(this.screenBackground.ToArgb());
            }

            if (this.elementCount > 26)
            {
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.screenConditionString);
            }

            // The clear area is always written as a ClearArea record tagged '**'. A bottom edge of
            // zero or less falls back to the screen size in rows and columns; for example, 625 by
            // 800 gives row 25, column 80.
            ScreenFieldInfo clearField = new ScreenFieldInfo()
            {
                ElementCount = 7,
                Type = ScreenObjectType.ClearArea,
                Tag = "**",
                TextRow = this.clearTopRow,
                TextColumn = this.clearTopColumn,
                DataRow = (this.clearBottomRow > 0) ? this.clearBottomRow : (this.height / 25),
                DataColumn = (this.clearBottomColumn > 0) ? this.clearBottomColumn : (this.width / 10)
            };
            clearField.Writer(binaryWriter, characterSet);

            // Flags are saved as keyword parameters that ScreenReader turns back into flags; a
            // read-only screen simply leaves out EDIT.
            if (this.displayAll)
            {
                new Parameter("DISPALL").Writer(binaryWriter, characterSet);
            }

            if (!this.readOnly)
            {
                new Parameter("EDIT").Writer(binaryWriter, characterSet);
            }

            if (this.scroll)
            {
                new Parameter("SCROLL").Writer(binaryWriter, characterSet);
            }

            // The remaining parameters follow the keywords, in list order.
            foreach (Parameter parameter in this.parameterList)
            {
                parameter.Writer(binaryWriter, characterSet);
            }

            // Sorting a copy leaves FieldList in its in-memory order while the fields are written
            // in the list's sort order.
            ScreenFieldList orderedFields = new ScreenFieldList();
            foreach (ScreenFieldInfo fieldInfo in this.FieldList)
            {
                orderedFields.Add(fieldInfo);
            }

            orderedFields.Sort();

            foreach (ScreenFieldInfo fieldInfo in orderedFields)
            {
                fieldInfo.Writer(binaryWriter, characterSet);
            }

            // Starts at 1 because entry 0 is already in the header; each extra caption becomes its
            // own ScreenText record with count 1.
            for (int ii = 1; ii < this.pelnemexObjectTextList.Count; ii++)
            {
                binaryWriter.Write((short)ObjectType.ScreenText);
                binaryWriter.Write((short)1);
                PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.pelnemexObjectTextList[ii].Text);
            }

            // Access levels
            foreach (AccessInfo accessInfo in this.AccessList)
            {
                // Forces the role record type so that ScreenReader routes the record back to the
                // access list.
                accessInfo.ObjectType = ObjectType.ScreenRole;
                accessInfo.Writer(binaryWriter, characterSet);
            }
        }

        /// <summary>
        /// Screens the name of the info_ text_ changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        public void ScreenFieldInfoObjectChanged(object sender, EventArgs e)
        {
            // An EventHandler-shaped hook for field changes, with the same effect as
            // ScreenInfo_ObjectChanged.
            this.OnObjectChanged(this);
        }

        /// <summary>
        /// Subs the object changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        public void SubObjectChanged(object sender, EventArgs e)
        {
            // The same forwarding, for other sub-objects that raise EventHandler events.
            this.OnObjectChanged(this);
        }

        /// <summary>
        /// Reloads this instance.
        /// </summary>
        public override void Reload()
        {
            // Will not reload as this information is not required
        }

        /// <summary>
        /// Reading a screen from an external binary reader is not supported.
        /// </summary>
        /// <param name="binaryReader">The binary reader.</param>
        /// <param name="characterSet">The character set.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            throw new NotSupportedException();
        }

        public override void Validate()
        {
        }

        public static ScreenInfo CreateScreenInfo(string path, IIOAdapter ioAdapter)
        {
            ScreenInfo screen;
            // The lookup uses the path exactly as passed, before .fmt is added; on a miss, a new
            // ScreenInfo is read from the file, which throws if the file is invalid.
            if (!cache.TryGetValue(path, out screen))
            {
                screen = new ScreenInfo(path, ioAdapter);
            }
            return screen;
        }

        public List<string> GetMandatoryFields()
        {
            List<string> result = new List<string>();

            foreach (ScreenFieldInfo screenFieldInfo in this.fieldList)
            {
                // Only Data fields with NotEmpty validation count. Tags are returned in FieldList
                // order, and the list is empty when no field matches.
                if (screenFieldInfo.Type == ScreenObjectType.Data &&
                    screenFieldInfo.Validation == ScreenValidationType.NotEmpty)
                {
                    result.Add(screenFieldInfo.Tag);
                }
            }
            return result;
        }

        #region ICloneable Members

        public object Clone()
        {
            // MemberwiseClone is shallow: the clone shares the field list, the parameter list and
            // the event subscribers with the original, so edits to those lists show up in both.
            return this.MemberwiseClone();
        }

        #endregion ICloneable Members
    }
}
