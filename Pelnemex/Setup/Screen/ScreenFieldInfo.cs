/*
 * Describes one field placed on a setup screen: its label and data positions, colors, edit rules,
 * font and display conditions. It is saved as a binary record whose element count decides how many
 * slots are present. Each setter that raises elementCount does so on a real change, so Writer will
 * emit the slots up to that property. Reader reads only as many slots as elementCount already says
 * exist, so that count must be set before Reader runs. Setters raise ObjectChanged on real
 * changes. CompareTo sorts fields by screen position, and CopyField and Clone build copies of
 * differing depth.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Exceptions;
using Pelnemex.Setup.Constants;

namespace Pelnemex.Setup.Screen
{
	/// <summary>
	/// Field state lives in private fields. The [DataMember] properties expose it to data contract
	/// serialization, and Reader and Writer handle the binary form. ValidationOptions,
	/// OnDemandLinkEdit and LegacyOnly carry no [DataMember], so only the binary record stores
	/// them.
	/// </summary>
	[Serializable]
	[DataContract]
	public class ScreenFieldInfo : PelnemexObject, IComparable<ScreenFieldInfo>
	{
		
		public ScreenFieldInfo()
		{
		}

		/// <summary>
		/// Starts from the label (text) position. When type is Data and either label coordinate is
		/// zero or negative, the data position is returned instead, so a data field without a label
		/// still gets a usable sort position.
		/// </summary>
		private void GetRowAndColumn(ScreenFieldInfo screenFieldInfo, out int row, out int column)
		{
			row = screenFieldInfo.textRow;
			column = screenFieldInfo.textColumn;
			if(type == ScreenObjectType.Data)
			 {
				if (row <= 0  || column <= 0)
				{
					row = screenFieldInfo.dataRow;
					column = screenFieldInfo.dataColumn;
				}				
			 }
		}

		/// <summary>
		/// Orders by row, then column, then tag. Example: field A, type Data, has label (0,0) and
		/// data (3,10), so it sorts at (3,10). Field B has label (3,5). Rows tie at 3 and 5 &lt;
		/// 10, so B sorts first. other must not be null, because its fields are read directly.
		/// </summary>
		public int CompareTo(ScreenFieldInfo other)
		{
			int iRow;
			int iColumn;
			int iOtherRow;
			int iOtherColumn;

			GetRowAndColumn(this, out iRow, out iColumn);
			GetRowAndColumn(other, out iOtherRow, out iOtherColumn);

			if(iRow == iOtherRow && iColumn == iOtherColumn)
				return 0;

			if (iRow < iOtherRow)
				return -1;
			if (iRow > iOtherRow)
				return 1;

			if (iColumn < iOtherColumn)
				return -1;
			if (iColumn > iOtherColumn)
				return 1;

			// Reached only when positions tie. String.Compare is culture-sensitive and treats a
			// null tag as less than any string.
			return String.Compare(tag, other.Tag);
		}

		#region Properties

		/// <summary>
		/// The backing delegate is excluded from binary serialization, so subscribers are not saved
		/// along with the field.
		/// </summary>
		[field: NonSerialized]
		public event EventHandler TagChanged;
		protected virtual void OnTagChanged(EventArgs e)
		{
			if (TagChanged != null)
				TagChanged(this, e);
		}

		/// <summary>
		/// Like the setters below, a real change raises elementCount to at least this slot's
		/// number, here 1. Writer writes type when elementCount &gt; 0, so the new value is
		/// included. Setters never lower the count; only Writer trims it.
		/// </summary>
		[DataMember]
		public ScreenObjectType Type
		{
			get { return type; }
			set
			{
				if (type != value)
				{
					type = value;
					elementCount = Math.Max(elementCount, 1);
					OnObjectChanged();
				}
			}
		}

		private void OnObjectChanged()
		{
			if (ObjectChanged != null)
				ObjectChanged(this);
		}

		[DataMember]
		public string Tag
		{
			get { return tag; }
			set
			{
				// ObjectChanged fires before TagChanged. A TagChanged handler therefore runs after
				// general change listeners have already seen the new tag.
				if(value != tag)
				{
					tag = value;
					elementCount = Math.Max(elementCount, 2);
					OnObjectChanged();
					OnTagChanged(new EventArgs());
				}
			}
		}

		[DataMember]
		public int TextRow
		{
			get	{ return textRow; }
			set
			{
				if (value != textRow)
				{
					textRow = value;
					elementCount = Math.Max(elementCount, 4);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public int TextColumn
		{
			get { return textColumn; }
			set
			{
				if (value != textColumn)
				{
					textColumn = value;
					elementCount = Math.Max(elementCount, 5);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public int DataRow
		{
			get { return dataRow; }
			set
			{
				if (value != dataRow)
				{
					dataRow = value;
					elementCount = Math.Max(elementCount, 6);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public int DataColumn
		{
			get { return dataColumn; }
			set
			{
				if (value != dataColumn)
				{
					dataColumn = value;
					elementCount = Math.Max(elementCount, 7);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public int Columns
		{
			get { return columns; }
			set
			{
				if (value != columns)
				{
					columns = value;
					elementCount = Math.Max(elementCount, 8);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public int Occurrence
		{
			get { return occurrence; }
			set
			{
				if (value != occurrence)
				{
					occurrence = value;
					elementCount = Math.Max(elementCount, 9);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public int FieldGroup
		{
			get	{ return fieldGroup; }
			set
			{
				if (value != fieldGroup)
				{
					fieldGroup = value;
					elementCount = Math.Max(elementCount, 10);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public PelnemexColor TextForeground
		{
			get { return textForeground; }
			set
			{
				if (value != textForeground)
				{
					textForeground = value;
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public PelnemexColor TextBackground
		{
			get { return textBackground; }
			set
			{
				if (value != textBackground)
				{
					textBackground = value;
					elementCount = Math.Max(elementCount, 11);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public PelnemexColor DataForeground
		{
			get { return dataForeground; }
			set
			{
				if (dataForeground != value)
				{
					dataForeground = value;
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public PelnemexColor DataBackground
		{
			get { return dataBackground; }
			set
			{
				if (dataBackground != value)
				{
					dataBackground = value;
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public EditAccessType EditAccess
		{
			get { return editAccess; }
			set
			{
				if (value != editAccess)
				{
					editAccess = value;
					elementCount = Math.Max(elementCount, 13);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public RepeatabilityType Repeatability
		{
			get { return repeatability; }
			set
			{
				if (value != repeatability)
				{
					repeatability = value;
					elementCount = Math.Max(elementCount, 14);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public JustificationType Justification
		{
			get { return justification; }
			set
			{
				if (value != justification)
				{
					justification = value;
					elementCount = Math.Max(elementCount, 15);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public ScreenDataType DataType
		{
			get { return dataType; }
			set
			{
				if (value != dataType)
				{
					dataType = value;
					elementCount = Math.Max(elementCount, 16);
					OnObjectChanged();
				}
			}
		}
		
		[DataMember]
		public ScreenValidationType Validation
		{
			get	{ return validation; }
			set
			{
				if (value != validation)
				{
					validation = value;
					elementCount = Math.Max(elementCount, 17);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public string RegularExpression
		{
			get { return regularExpression; }
			set
			{
				if (value != regularExpression)
				{
					regularExpression = value;
					elementCount = Math.Max(elementCount, 18);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public string ZoomScreen
		{
			get { return zoomScreen; }
			set
			{
				if (value != zoomScreen)
				{
					zoomScreen = value;
					elementCount = Math.Max(elementCount, 19);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public string ZoomEditScreen
		{
			get { return zoomEditScreen; }
			set
			{
				if (value != ZoomEditScreen)
				{
					zoomEditScreen = value;
					elementCount = Math.Max(elementCount, 21);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Stored as Int32 flags in slot 27. Reader may also OR flags into this value while
		/// decoding the older validation slot.
		/// </summary>
		public ScreenFieldValidationOptions ValidationOptions
		{
			get { return validationOptions; }
			set
			{
				if (value != validationOptions)
				{
					validationOptions = value;
					elementCount = Math.Max(elementCount, 27);
					OnObjectChanged();
				}
			}
		}

		public bool OnDemandLinkEdit
		{
			get { return onDemandLinkEdit; }
			set
			{
				if (value != onDemandLinkEdit)
				{
					onDemandLinkEdit = value;
					elementCount = Math.Max(elementCount, 28);
					OnObjectChanged();
				}
			}
		}

		public bool LegacyOnly
		{
			get { return legacyOnly; }
			set
			{
				if (value != legacyOnly)
				{
					legacyOnly = value;
					elementCount = Math.Max(elementCount, 29);
					OnObjectChanged();
				}
			}
		}		

		[DataMember]
		public FieldConditionList SuppressConditionsList
		{
			get { return suppressConditionsList; }
		}

		[DataMember]
		public FieldConditionList ReadOnlyConditionsList
		{
			get { return readOnlyConditionsList; }
		}

		[DataMember]
		public SuppressScreenConditionInfoList SuppressScreenConditionsList
		{
			get { return suppressScreenConditionsList; }
		}

		/// <summary>
		/// Compares name, size and style rather than the reference, so assigning an equal font
		/// raises no change. Both the new value and the current font must be non-null, or the
		/// comparison throws.
		/// </summary>
		[DataMember]
		public PelnemexFont Font
		{
			get { return font; }
			set
			{
				if ((value.Name != font.Name) || (value.Size != font.Size) || (value.Style != font.Style))
				{
					font = value;
					elementCount = Math.Max(elementCount, 36);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public JustificationType LabelTextAlign
		{
			get { return labelTextAlign; }
			set
			{
				if (value != labelTextAlign)
				{
					labelTextAlign = value;
					elementCount = Math.Max(elementCount, 37);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public string SuppressCondition
		{
			get { return suppressCondition; }
			set
			{
				if (value != suppressCondition)
				{
					suppressCondition = value;
					elementCount = Math.Max(elementCount, 38);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public string ReadOnlyCondition
		{
			get { return readOnlyCondition; }
			set
			{
				if (value != readOnlyCondition)
				{
					readOnlyCondition = value;
					elementCount = Math.Max(elementCount, 39);
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public WrapMode WrapMode
		{
			get { return wrapMode; }
			set
			{
				if (value != wrapMode)
				{
					wrapMode = value;
					elementCount = Math.Max(elementCount, 40);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Read-only and created with the default font. It has no slot in the binary record, so
		/// Reader and Writer never touch it.
		/// </summary>
		[DataMember]
		public PelnemexFont DataFont
		{
			get { return dataFont; }
		}

		/// <summary>
		/// Empties every label text and sets the label position to (0,0) but leaves elementCount
		/// alone. For a Data field, CompareTo then falls back to the data position.
		/// </summary>
		public void ClearLabel()
		{
			for (int i = 0; i < pelnemexObjectTextList.Count;i++)
				pelnemexObjectTextList[i].Text = String.Empty;
			textRow = textColumn = 0;
			OnObjectChanged();
		}
		#endregion Properties

		#region Private vars
		/// <summary>
		/// New fields and the read-only DataFont start with this 8-point font.
		/// </summary>
		private const string DefaultFont = "Tahoma";
		private const float DefaultFontSize = 8f;

		/// <summary>
		/// New fields default to Data, which makes CompareTo's fallback to the data position apply
		/// unless the type is changed.
		/// </summary>
		private ScreenObjectType type = ScreenObjectType.Data;
		private string tag = String.Empty;
		private int textRow;
		private int textColumn;
		private int dataRow;
		private int dataColumn;
		private int columns;
		/// <summary>
		/// Starts at 1, not 0. A record too short to reach slot 9 keeps this value after Reader.
		/// </summary>
		private int occurrence = 1;
		private int fieldGroup;
		private PelnemexColor textForeground;
		private PelnemexColor textBackground;
		private PelnemexColor dataForeground;
		private PelnemexColor dataBackground;
		private EditAccessType editAccess;
		private RepeatabilityType repeatability;
		private JustificationType justification;
		private ScreenDataType dataType;
		private ScreenValidationType validation;
		private string regularExpression = String.Empty;
		private string zoomScreen = String.Empty;
		private string zoomEditScreen = String.Empty;
		/// <summary>
		/// Has no property. Reader and Writer only carry it through slot 26 as a raw Int32.
		/// </summary>
		private Int32 spare1;
		private ScreenFieldValidationOptions validationOptions;
		private bool onDemandLinkEdit;
		private bool legacyOnly;

		/// <summary>
		/// Exposed through getter-only properties, so callers edit the lists in place. Clone
		/// replaces them with fresh lists in the copy.
		/// </summary>
		private FieldConditionList suppressConditionsList = new FieldConditionList();
		private FieldConditionList readOnlyConditionsList = new FieldConditionList();
		private SuppressScreenConditionInfoList suppressScreenConditionsList = new SuppressScreenConditionInfoList();

		private PelnemexFont font = new PelnemexFont(DefaultFont, DefaultFontSize);
		private JustificationType labelTextAlign;
		private string suppressCondition;
		private string readOnlyCondition;
		private WrapMode wrapMode;
		private readonly PelnemexFont dataFont = new PelnemexFont(DefaultFont, DefaultFontSize);
		#endregion Private Vars

		#region Copy Field

		/// <summary>
		/// Ignores the instance it is called on and builds a new field from fieldInfo. Copying
		/// elementCount makes the copy write the same set of slots. The three condition lists are
		/// not copied, so the result starts with empty lists.
		/// </summary>
		public ScreenFieldInfo CopyField(ScreenFieldInfo fieldInfo)
		{
			var item = new ScreenFieldInfo
				{
					elementCount = fieldInfo.elementCount,
					type = fieldInfo.type,
					dataForeground = fieldInfo.dataForeground,
					dataBackground = fieldInfo.dataBackground,
					dataColumn = fieldInfo.dataColumn,
					dataRow = fieldInfo.dataRow,
					dataType = fieldInfo.dataType,
					editAccess = fieldInfo.editAccess,
					fieldGroup = fieldInfo.fieldGroup,
					justification = fieldInfo.justification,
					occurrence = fieldInfo.occurrence,
					regularExpression = fieldInfo.regularExpression,
					repeatability = fieldInfo.repeatability,
					tag = fieldInfo.tag,
					textForeground = fieldInfo.textForeground,
					textBackground = fieldInfo.textBackground,
					textColumn = fieldInfo.textColumn,
					textRow = fieldInfo.textRow,
					validation = fieldInfo.validation,
					columns = fieldInfo.columns,
					zoomEditScreen = fieldInfo.zoomEditScreen,
					zoomScreen = fieldInfo.zoomScreen,
					font = fieldInfo.font,
					labelTextAlign = fieldInfo.labelTextAlign,
					validationOptions = fieldInfo.validationOptions,
					onDemandLinkEdit = fieldInfo.onDemandLinkEdit,
					legacyOnly = fieldInfo.legacyOnly,
					suppressCondition = fieldInfo.suppressCondition,
					readOnlyCondition = fieldInfo.readOnlyCondition,
					wrapMode = fieldInfo.wrapMode
				};
			// Writes by index into the new object's own text list. That list must already hold at
			// least as many entries as the source, or indexing fails.
			for (int i = 0; i < fieldInfo.pelnemexObjectTextList.Count;i++)
				item.pelnemexObjectTextList[i].Text = fieldInfo.pelnemexObjectTextList[i].Text;
			return item;
		}
		#endregion

		#region Reader
		/// <summary>
		/// Decodes slots in a fixed order, each gated by elementCount, so the stream must be
		/// positioned at the first slot. The two-short header that Writer emits is not read here.
		/// Slot 3 writes into the first text entry, so that entry must exist. Slot 20 and slots 30
		/// to 33 and 35 to 36 are never read.
		/// </summary>
		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			if (elementCount > 0)
				type = (ScreenObjectType)binaryReader.ReadInt16();
	
			if (elementCount > 1)
				tag = PelnemexFileIO.StringReader(binaryReader, characterSet);

			//Read first description in the collection
			if (elementCount > 2)
				pelnemexObjectTextList[0].Text = PelnemexFileIO.StringReader(binaryReader, characterSet);

			if (elementCount > 3)
				textRow = binaryReader.ReadInt16();

			if (elementCount > 4)
				textColumn = binaryReader.ReadInt16();

			if (elementCount > 5)
				dataRow = binaryReader.ReadInt16();

			if (elementCount > 6)
				dataColumn = binaryReader.ReadInt16();

			if (elementCount > 7)
				columns = binaryReader.ReadInt16();

			if (elementCount > 8)
				occurrence = binaryReader.ReadInt16();

			if (elementCount > 9)
				fieldGroup = binaryReader.ReadInt16();

			// One Int16 packs both foreground and background. PelnemexColors splits it into the
			// two colors.
			if (elementCount > 10)
			{
				short colors = binaryReader.ReadInt16();
				textForeground = PelnemexColors.ForegroundColor(colors);
				textBackground = PelnemexColors.BackgroundColor(colors);
			}

			if (elementCount > 11)
			{
				short colors = binaryReader.ReadInt16();
				dataForeground = PelnemexColors.ForegroundColor(colors);
				dataBackground = PelnemexColors.BackgroundColor(colors);
			}

			if (elementCount > 12)
				editAccess = (EditAccessType)binaryReader.ReadInt16();

			if (elementCount > 13)
				repeatability = (RepeatabilityType)binaryReader.ReadInt16();

			if (elementCount > 14)
				justification =  (JustificationType)binaryReader.ReadInt16();

			if (elementCount > 15)
				dataType =  (ScreenDataType)binaryReader.ReadInt16();

			// The older single validation value is decoded and also mapped onto the matching
			// option flag. This way, records that stop before slot 27 still set validationOptions.
			if (elementCount > 16)
			{
				validation = (ScreenValidationType)binaryReader.ReadInt16();
				switch (validation)
				{
					case (ScreenValidationType.BeforeEditAdapl):  //Before
						validationOptions |= ScreenFieldValidationOptions.BeforeEditAdapl;
						break;
					case (ScreenValidationType.AfterEditAdapl):  //After
						validationOptions |= ScreenFieldValidationOptions.AfterEditAdapl;
						break;
					default:
						break;
				}
			}

			// Trimmed on read, so surrounding whitespace in the stored pattern is dropped.
			if (elementCount > 17)
				regularExpression = PelnemexFileIO.StringReader(binaryReader, characterSet).Trim();

			if (elementCount > 18)
				zoomScreen = PelnemexFileIO.StringReader(binaryReader, characterSet);

			if (elementCount > 20)
				zoomEditScreen = PelnemexFileIO.StringReader(binaryReader, characterSet);

			// These stay 0 when the record ends before slots 22 to 25. A 0 here means "not
			// stored".
			var argbTextForeground = 0;
			var argbTextBackground = 0;
			var argbDataForeground = 0;
			var argbDataBackground = 0;

			if (elementCount > 21)
				argbTextForeground = binaryReader.ReadInt32();

			if (elementCount > 22)
				argbTextBackground = binaryReader.ReadInt32();

			if (elementCount > 23)
				argbDataForeground = binaryReader.ReadInt32();

			if (elementCount > 24)
				argbDataBackground = binaryReader.ReadInt32();

			//Only use long colors if all 4 are set.
			if ((argbTextForeground != 0) && (argbTextBackground != 0) && (argbDataForeground != 0) && (argbDataBackground != 0))
			{
				// Full ARGB colors replace the packed colors read at slots 11 and 12 only when all
				// four are nonzero. Example: with elementCount 23, only two ARGB values are read,
				// the other two stay 0, and the packed colors remain.
				textForeground = PelnemexColor.FromArgb(argbTextForeground);
				textBackground = PelnemexColor.FromArgb(argbTextBackground);
				dataForeground = PelnemexColor.FromArgb(argbDataForeground);
				dataBackground = PelnemexColor.FromArgb(argbDataBackground);
			}
			
			if (elementCount > 25)
				spare1 = binaryReader.ReadInt32();

			// Replaces, rather than ORs, any flags set from the validation slot above. A record
			// with this slot therefore ends up with exactly the stored flags.
			if (elementCount > 26)
				validationOptions = (ScreenFieldValidationOptions)binaryReader.ReadInt32();

			// Goes through the property, unlike the neighbouring slots. A differing value raises
			// ObjectChanged; elementCount is already above 27 here, so it does not change.
			if (elementCount > 27)
				OnDemandLinkEdit = binaryReader.ReadInt32() != 0;

			if (elementCount > 28)
				legacyOnly = binaryReader.ReadInt32() != 0;

			// Font is read as name, size and style, in the same order Writer uses.
			if (elementCount > 33)
			{
				string name = PelnemexFileIO.StringReader(binaryReader, characterSet);
				float size = binaryReader.ReadSingle();
				FontStyle style = (FontStyle) binaryReader.ReadInt32();
				font = new PelnemexFont(name, size, style);
			}

			if (elementCount > 36)
				labelTextAlign = (JustificationType)binaryReader.ReadInt16();

			if (elementCount > 37)
				suppressCondition = PelnemexFileIO.StringReader(binaryReader, characterSet);

			if (elementCount > 38)
				readOnlyCondition = PelnemexFileIO.StringReader(binaryReader, characterSet);

			if(elementCount > 39)
				this.wrapMode = (WrapMode) binaryReader.ReadInt16();
		}
		#endregion Reader

		#region Writer
		/// <summary>
		/// First shrinks elementCount past trailing slots that hold defaults, then grows it if
		/// 32-bit colors need the ARGB slots. Next it writes the header and slots, then trailing
		/// tagged sub-records. The adjusted count stays in the object after the call.
		/// </summary>
		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			// Trims from the end and stops at the first slot holding data. Example: elementCount
			// 40, wrapMode None, readOnlyCondition "x" gives 39. The inner checks are then
			// skipped, so slots through readOnlyCondition are written. If every check passes and
			// font is null, the count is capped at 33.
			if (wrapMode == WrapMode.None)
			{
				elementCount = Math.Min(elementCount, 39);

				if (string.IsNullOrEmpty(readOnlyCondition))
				{
					elementCount = Math.Min(elementCount, 38);

					if (string.IsNullOrEmpty(suppressCondition))
					{
						elementCount = Math.Min(elementCount, 37);

						if (labelTextAlign <= JustificationType.None)
						{
							elementCount = Math.Min(elementCount, 36);

							if (font == null)
							{
								elementCount = Math.Min(elementCount, 33);
							}
						}
					}
				}
			}

			// Packed Int16 colors cannot hold a 32-bit color. Raising the count to 30 makes slots
			// 22 to 25 write full ARGB values. Reader will use them only if all four are nonzero.
			if (elementCount < 30)
			{
				if (PelnemexColors.Is32BitColor(textForeground) || PelnemexColors.Is32BitColor(textBackground) || PelnemexColors.Is32BitColor(dataForeground) || PelnemexColors.Is32BitColor(dataBackground))
				{
					// If we have any 32-bit colors, we can't properly write it in the older format
					elementCount = Math.Max(elementCount, 30);
				}
			}

			// An Int16 value 5 and the element count precede the first slot. Neither is written
			// when elementCount is 0, and the method then writes only the sub-records below.
			if (elementCount > 0)
			{
				binaryWriter.Write((Int16)5);
				binaryWriter.Write((Int16)elementCount);
				binaryWriter.Write((short)type);
			}

			if (elementCount > 1)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, tag);

			//Write Description 1 only
			if (elementCount > 2)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList.Count > 0 ? pelnemexObjectTextList[0].Text : string.Empty);

			if (elementCount > 3)
				binaryWriter.Write((short)textRow);

			if (elementCount > 4)
				binaryWriter.Write((short)textColumn );

			if (elementCount > 5)
				binaryWriter.Write((short)dataRow);

			if (elementCount > 6)
				binaryWriter.Write((short)dataColumn);

			if (elementCount > 7)
				binaryWriter.Write((short)columns);

			if (elementCount > 8)
				binaryWriter.Write((short)occurrence);

			if (elementCount > 9)
				binaryWriter.Write((short)fieldGroup);

			if (elementCount > 10)
			{
				// Packs both colors into one Int16 starting from 0. This mirrors the split done in
				// Reader.
				short colors = PelnemexColors.SetForegroundColor(0, textForeground);
				colors = PelnemexColors.SetBackgroundColor(colors, textBackground);
				binaryWriter.Write(colors);
			}

			if (elementCount > 11)
			{
				short colors = PelnemexColors.SetForegroundColor(0, dataForeground);
				colors = PelnemexColors.SetBackgroundColor(colors, dataBackground);
				binaryWriter.Write(colors);
			}

			if (elementCount > 12)
				binaryWriter.Write((Int16)editAccess);

			if (elementCount > 13)
				binaryWriter.Write((Int16)repeatability);

			if (elementCount > 14)
				binaryWriter.Write((Int16)justification);

			if (elementCount > 15)
				binaryWriter.Write((Int16)dataType);

			if (elementCount > 16)
				binaryWriter.Write((Int16)validation);

			if (elementCount > 17)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, regularExpression);

			if (elementCount > 18)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, zoomScreen);

			if (elementCount > 20)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, zoomEditScreen);

			// Writes the ARGB form of the same colors that slots 11 and 12 hold in packed form.
			if (elementCount > 21)
				binaryWriter.Write(TextForeground.ToArgb());

			if (elementCount > 22)
				binaryWriter.Write(TextBackground.ToArgb());

			if (elementCount > 23)
				binaryWriter.Write(DataForeground.ToArgb());

			if (elementCount > 24)
				binaryWriter.Write(DataBackground.ToArgb());

			if (elementCount > 25)
				binaryWriter.Write(spare1);

			if (elementCount > 26)
				binaryWriter.Write((Int32)validationOptions);

			if (elementCount > 27)
				binaryWriter.Write((Int32)(OnDemandLinkEdit ? 1 : 0));

			if (elementCount > 28)
				binaryWriter.Write((Int32)(legacyOnly ? 1 : 0));

			if (elementCount > 33)
			{
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, font.Name);
				binaryWriter.Write(font.Size);
				binaryWriter.Write((Int32)font.Style);
			}

			if (elementCount > 36)
				binaryWriter.Write((Int16)labelTextAlign);

			if (elementCount > 37)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.suppressCondition);

			if (elementCount > 38)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, this.readOnlyCondition);

			if (elementCount > 39)
				binaryWriter.Write((Int16)wrapMode);

			// Text entries after the first are written as separate records: Int16 8, Int16 1, then
			// the string. Entry 0 already went into slot 3.
			for (int i = 1; i < pelnemexObjectTextList.Count; i++)
			{
				binaryWriter.Write((Int16)8);
				binaryWriter.Write((Int16)1);
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[i].Text);
			}

			// Each condition follows its own Int16 marker (49, 50 or 52) and is written by the
			// condition itself. Reader handles none of these records.
			foreach (FieldConditionInfo fieldCondition in suppressConditionsList)
			{
				binaryWriter.Write((Int16)49);
				fieldCondition.Writer(binaryWriter, characterSet);
			}

			foreach (FieldConditionInfo fieldCondition in readOnlyConditionsList)
			{
				binaryWriter.Write((Int16)50);
				fieldCondition.Writer(binaryWriter, characterSet);
			}

			foreach (ScreenConditionInfo screenCondition in suppressScreenConditionsList)
			{
				binaryWriter.Write((Int16)52);
				screenCondition.Writer(binaryWriter, characterSet);
			}
		}
		#endregion Writer

		#region Validate
		/// <summary>
		/// Makes no checks, so every field passes.
		/// </summary>
		public override void Validate()
		{
		}
		#endregion Validate

		#region Coordinates
		/// <summary>
		/// Formats the label position, for example "(3,5)".
		/// </summary>
		public string TextCoordinates
		{
			get { return ("(" + textRow + "," + textColumn + ")"); }
		}

		/// <summary>
		/// Adds the column count in brackets, for example "(3,10) [20]".
		/// </summary>
		public string DataCoordinates
		{
			get { return ("(" + dataRow + "," + dataColumn + ")" + " [" + columns + "]"); }
		}

		/// <summary>
		/// Joins the label and data positions, for example "(3,5)-(3,10)".
		/// </summary>
		public string BoxCoordinates
		{
			get { return ("(" + textRow + "," + textColumn + ")" + "-" + "(" + dataRow + "," + dataColumn + ")"); }
		}
		#endregion Coordinates

		#region Clone

		/// <summary>
		/// Starts from a shallow copy, then gives the clone its own text and access lists. It also
		/// builds new field condition lists holding cloned conditions. Other reference fields, such
		/// as font, are shared with the original.
		/// </summary>
		public object Clone()
		{
			var cloneResult = (ScreenFieldInfo)this.MemberwiseClone();
			cloneResult.TextList = (LanguageTextCollection)((ICloneable)this.TextList).Clone();
			cloneResult.AccessList = (AccessInfoList)((ICloneable)this.AccessList).Clone();
			cloneResult.suppressConditionsList = new FieldConditionList();
			cloneResult.suppressConditionsList.AddRange(this.suppressConditionsList.Select(condition => (FieldConditionInfo)condition.Clone()));
			cloneResult.readOnlyConditionsList = new FieldConditionList();
			cloneResult.readOnlyConditionsList.AddRange(this.readOnlyConditionsList.Select(condition => (FieldConditionInfo)condition.Clone()));
			cloneResult.suppressScreenConditionsList = new SuppressScreenConditionInfoList();
			// Only the list is new; its items are the same objects as the original's.
			cloneResult.suppressScreenConditionsList.AddRange(this.suppressScreenConditionsList);
			// Handlers copied by MemberwiseClone would otherwise keep the clone tied to the
			// original's subscribers.
			cloneResult.ResetHandlers();//Remove subscriptions to old controls
			return cloneResult;
		}
		#endregion Clone
	}

	/// <summary>
	/// Both list types are plain serializable lists of fields with no added behavior. Sorting
	/// either with List.Sort uses CompareTo.
	/// </summary>
	[Serializable]
	public class ScreenFieldInfoList : System.Collections.Generic.List<ScreenFieldInfo>
	{
	}

	[Serializable]
	public class ScreenFieldList : System.Collections.Generic.List<ScreenFieldInfo>
	{
	}
}
