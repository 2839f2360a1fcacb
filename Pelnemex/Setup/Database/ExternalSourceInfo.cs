/*
 * Describes an external data source and its sort and field-mapping settings, each stored in a
 * versioned binary layout. In every class, elementCount says how many leading fields the record
 * carries. Each setter raises it to the position of the field it touches. Writer first lowers it
 * past trailing fields still at their defaults, then writes the type, the count and that many
 * fields. Reader expects elementCount to be set already and reads fields up to it.
 * ExternalSourceInfo.Writer follows its own record with one record per extra name, then the sort
 * and mapping records of its child collections. Clone copies those collections so a clone can be
 * edited on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database
{
	[Serializable]
	[CollectionDataContract]
	[KnownType(typeof (ExternalSourceInfo))]
	public class ExternalSourceCollection : List<IExternalSourceInfo>,
		IExternalSourceCollection
	{
	}

	[Serializable]
	[DataContract]
	public class ExternalSourceInfo : PelnemexObject,
		IExternalSourceInfo
	{
		private string linkScreenName;
		private string adapl;
		private string groupByField;
		/// <summary>
		/// Field position 7: written as a raw Int32, while every other field before it is a string.
		/// </summary>
		private int groupSize;
		private IExternalSourceSortInfoCollection sortCollection;
		private IExternalSourceMappingCollection mappingCollection;
		private string pathOrUrl = string.Empty;

		public ExternalSourceInfo()
		{
			elementCount = 2;
		}

		[DataMember]
		public string PathOrUrl
		{
			get { return pathOrUrl; }
			set
			{
				if (pathOrUrl != value)
				{
					// The count is raised before the value changes, so a later Reader call on the
					// same count picks up the path as field 1.
					elementCount = Math.Max(elementCount, 1);
					pathOrUrl = value;
					OnObjectChanged();
				}
			}
		}

		private void OnObjectChanged()
		{
			ObjectChanged?.Invoke(this);
		}

		[DataMember]
		public string Name
		{
			get
			{
				// An empty text list reads as an empty name, but the setter indexes slot 0
				// directly and throws ArgumentOutOfRangeException on an empty list.
				if (pelnemexObjectTextList.Count <= 0)
				{
					return string.Empty;
				}

				return pelnemexObjectTextList[0].Text;
			}
			set
			{
				if (value != pelnemexObjectTextList[0].Text)
				{
					pelnemexObjectTextList[0].Text = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 2);
				}
			}
		}

		[DataMember]
		public string LinkScreenName
		{
			get { return linkScreenName; }
			set
			{
				if (linkScreenName != value)
				{
					linkScreenName = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 4);
				}
			}
		}

		[DataMember]
		public string Adapl
		{
			get { return adapl; }
			set
			{
				if (value != adapl)
				{
					adapl = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 5);
				}
			}
		}

		[DataMember]
		public string GroupByField
		{
			get { return groupByField; }
			set
			{
				if (value != groupByField)
				{
					groupByField = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 6);
				}
			}
		}

		[DataMember]
		public int GroupSize
		{
			get { return groupSize; }
			set
			{
				if (value != groupSize)
				{
					groupSize = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 7);
				}
			}
		}

		[DataMember]
		public IExternalSourceSortInfoCollection SortCollection
		{
			get { return sortCollection; }
			set
			{
				// Reference comparison only: assigning a different collection with equal contents
				// still fires ObjectChanged.
				if (value == sortCollection)
				{
					return;
				}
				sortCollection = value;
				OnObjectChanged();
			}
		}

		[DataMember]
		public IExternalSourceMappingCollection MappingCollection
		{
			get { return mappingCollection; }
			set
			{
				if (value == mappingCollection)
				{
					return;
				}
				mappingCollection = value;
				OnObjectChanged();
			}
		}

		/// <summary>
		/// Unlike the Name setter, this leaves elementCount alone; names in slots after 0 go out as
		/// separate records no matter what the count is.
		/// </summary>
		public void SetLanguageValue(LanguageType language, string languageValue)
		{
			if (pelnemexObjectTextList[(int) language].Text != languageValue)
			{
				pelnemexObjectTextList[(int) language].Text = languageValue;
				OnObjectChanged();
			}
		}

		//=======================================================
		//!! IPelnemexBaseObject interface implementation region   !!
		//=======================================================
		#region IPelnemexBaseObject Members

		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			// Field positions are path (>0), name (>1), then link screen (>3): position 3 carries
			// no data, so a count of 3 still yields only path and name.
			if (elementCount > 0)
			{
				pathOrUrl = StringReader(binaryReader, characterSet);
			}

			if (elementCount > 1)
			{
				pelnemexObjectTextList[0].Text = StringReader(binaryReader, characterSet);
			}

			// Counts 4 through 7 each add one trailing field in order: link screen, adapl,
			// group-by field, group size.
			if (elementCount > 3)
			{
				linkScreenName = StringReader(binaryReader, characterSet);
			}

			if (elementCount > 4)
			{
				adapl = StringReader(binaryReader, characterSet);
			}

			if (elementCount > 5)
			{
				groupByField = StringReader(binaryReader, characterSet);
			}

			if (elementCount > 6)
			{
				groupSize = binaryReader.ReadInt32();
			}
		}

		//----------------------------------
		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			// Trims trailing defaults from the highest field down and stops at the first field
			// with data. Example: count 7, groupSize 0 and groupByField empty give 6 and then 5;
			// adapl "x" is non-empty, so the record ends after adapl. Trimming never drops below
			// 3, and the lowered count stays on the object.
			if (groupSize == 0)
			{
				elementCount = Math.Min(elementCount, 6);
				if (string.IsNullOrEmpty(groupByField))
				{
					elementCount = Math.Min(elementCount, 5);
					if (string.IsNullOrEmpty(adapl))
					{
						elementCount = Math.Min(elementCount, 4);
						if (string.IsNullOrEmpty(linkScreenName))
						{
							elementCount = Math.Min(elementCount, 3);
						}
					}
				}
			}

			// Header is written after trimming so the stored count matches the fields that follow.
			binaryWriter.Write((short) ObjectType.ExternalSourceInfo);
			binaryWriter.Write((short) elementCount);

			if (elementCount > 0)
			{
				StringWriter(binaryWriter, characterSet, pathOrUrl);
			}

			if (elementCount > 1)
			{
				// Slot 0 of the text list is the primary name; an empty list writes an empty
				// string so the field layout stays intact.
				StringWriter(binaryWriter, characterSet, (pelnemexObjectTextList.Count > 0) 
					? pelnemexObjectTextList[0].Text : string.Empty);
			}

			if (elementCount > 3)
			{
				StringWriter(binaryWriter, characterSet, linkScreenName);
			}

			if (elementCount > 4)
			{
				StringWriter(binaryWriter, characterSet, adapl);
			}

			if (elementCount > 5)
			{
				StringWriter(binaryWriter, characterSet, groupByField);
			}

			if (elementCount > 6)
			{
				binaryWriter.Write(groupSize);
			}

			// Starts at 1 because slot 0 already went into the main record; each extra name is its
			// own one-field record.
			for (var i = 1; i < pelnemexObjectTextList.Count; i++)
			{
				binaryWriter.Write((short) ObjectType.ExternalSourceNames);
				binaryWriter.Write((short) 1);
				StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[i].Text);
			}

			// Child records follow the parent's records; a null collection writes nothing. Items
			// are cast to the concrete classes, so other implementations throw.
			if (sortCollection != null)
			{
				foreach (ExternalSourceSortInfo sortInfo in sortCollection)
				{
					sortInfo.Writer(binaryWriter, characterSet);
				}
			}

			if (mappingCollection == null)
			{
				return;
			}

			foreach (ExternalSourceMapping mappingInfo in mappingCollection)
			{
				mappingInfo.Writer(binaryWriter, characterSet);
			}
		}

		//----------------------------------
		public object Clone()
		{
			// Each collection is deep-cloned when it is the concrete type; any other
			// implementation is shared through the ?? fallback, and a null collection stays null.
			var newValue = (ExternalSourceInfo) MemberwiseClone();
			newValue.sortCollection = (IExternalSourceSortInfoCollection)
				(sortCollection as ExternalSourceSortInfoCollection)?.Clone() ?? sortCollection;
			newValue.mappingCollection = (IExternalSourceMappingCollection)
				(mappingCollection as ExternalSourceMappingCollection)?.Clone() ?? mappingCollection;

			return newValue;
		}

		//----------------------------------
		public override void Validate()
		{
		}

		#endregion
	}

	[Serializable]
	[CollectionDataContract]
	[KnownType(typeof (ExternalSourceSortInfo))]
	public class ExternalSourceSortInfoCollection : List<IExternalSourceSortInfo>,
		IExternalSourceSortInfoCollection
	{
		/// <summary>
		/// Field-wise clones are enough per item because sort entries hold only strings and an
		/// enum.
		/// </summary>
		public object Clone()
		{
			var newColl = new ExternalSourceSortInfoCollection();

			foreach (ExternalSourceSortInfo prevVal in this)
			{
				newColl.Add((ExternalSourceSortInfo) prevVal.Clone());
			}

			return newColl;
		}
	}

	[Serializable]
	[DataContract]
	public class ExternalSourceSortInfo : PelnemexObject,
		IExternalSourceSortInfo
	{
		private string sortTag;
		private string sortPriority;
		private Setup.Constants.PelnemexSortOrder sortOrder;

		public ExternalSourceSortInfo()
		{
			// All three fields count as present until Writer trims them.
			elementCount = 3;
		}

		[DataMember]
		public string SortTag
		{
			get { return sortTag; }
			set
			{
				if (value != sortTag)
				{
					sortTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 1);
				}
			}
		}

		[DataMember]
		public string SortPriority
		{
			get { return sortPriority; }
			set
			{
				if (value != sortPriority)
				{
					sortPriority = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 2);
				}
			}
		}

		private void OnObjectChanged()
		{
			ObjectChanged?.Invoke(this);
		}

		[DataMember]
		public Setup.Constants.PelnemexSortOrder SortOrder
		{
			get { return sortOrder; }
			set
			{
				if (value != sortOrder)
				{
					sortOrder = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 3);
				}
			}
		}

		//----------------------------------
		#region IPelnemexBaseObject Members
		public object Clone()
		{
			var newValue = (ExternalSourceSortInfo) MemberwiseClone();

			return newValue;
		}

		public override void Validate()
		{
		}

		//=======================================================
		//!! IPelnemexBaseObject interface implementation region   !!
		//=======================================================
		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			if (elementCount > 0)
			{
				sortTag = StringReader(binaryReader, characterSet);
			}

			if (elementCount > 1)
			{
				sortPriority = StringReader(binaryReader, characterSet);
			}

			if (elementCount > 2)
			{
				// Sort order is stored as a 16-bit value and must be written back the same way by
				// Writer.
				sortOrder = (Setup.Constants.PelnemexSortOrder) binaryReader.ReadInt16();
			}
		}

		//----------------------------------
		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			binaryWriter.Write((short)ObjectType.ExternalSourceSortInfo);

			// Ascending counts as the default, so it is dropped first. Example: Ascending with an
			// empty priority and an empty tag goes 3, 2, 1, 0, and a header with count 0 and no
			// fields is written.
			if (sortOrder == Setup.Constants.PelnemexSortOrder.Ascending)
			{
				elementCount = Math.Min(elementCount, 2);
				if (string.IsNullOrEmpty(sortPriority))
				{
					elementCount = Math.Min(elementCount, 1);
					if (string.IsNullOrEmpty(sortTag))
					{
						elementCount = Math.Min(elementCount, 0);
					}
				}
			}

			binaryWriter.Write((short) elementCount);
			if (elementCount > 0)
			{
				StringWriter(binaryWriter, characterSet, sortTag);
			}

			if (elementCount > 1)
			{
				StringWriter(binaryWriter, characterSet, sortPriority);
			}

			if (elementCount > 2)
			{
				binaryWriter.Write((short) sortOrder);
			}
		}

		#endregion
	}

	[Serializable]
	[CollectionDataContract]
	[KnownType(typeof (ExternalSourceMapping))]
	public class ExternalSourceMappingCollection : List<IExternalSourceMapping>,
		IExternalSourceMappingCollection
	{
		/// <summary>
		/// Items must be ExternalSourceMapping; other IExternalSourceMapping types in the list
		/// throw InvalidCastException.
		/// </summary>
		public object Clone()
		{
			var newColl = new ExternalSourceMappingCollection();

			foreach (ExternalSourceMapping prevVal in this)
			{
				newColl.Add((IExternalSourceMapping) prevVal.Clone());
			}

			return newColl;
		}
	}

	[Serializable]
	[DataContract]
	public class ExternalSourceMapping : PelnemexObject,
		IExternalSourceMapping
	{
		private string sourceTag;
		private string destinationTag;
		private bool flags;

		public ExternalSourceMapping()
		{
			// All three fields count as present until Writer trims them.
			elementCount = 3;
		}

		[DataMember]
		public string SourceTag
		{
			get { return sourceTag; }
			set
			{
				if (value != sourceTag)
				{
					sourceTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 1);
				}
			}
		}

		[DataMember]
		public string DestinationTag
		{
			get { return destinationTag; }
			set
			{
				if (value != destinationTag)
				{
					destinationTag = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 2);
				}
			}
		}

		[DataMember]
		public bool Flags
		{
			get { return flags; }
			set
			{
				if (value != flags)
				{
					flags = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 3);
				}
			}
		}

		private void OnObjectChanged()
		{
			ObjectChanged?.Invoke(this);
		}

		//----------------------------------
		#region IPelnemexBaseObject Members
		public object Clone()
		{
			var newValue = (ExternalSourceMapping) MemberwiseClone();

			return newValue;
		}

		public override void Validate()
		{
		}

		//=======================================================
		//!! IPelnemexBaseObject interface implementation region   !!
		//=======================================================
		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			if (elementCount > 0)
			{
				sourceTag = StringReader(binaryReader, characterSet);
			}

			if (elementCount > 1)
			{
				destinationTag = StringReader(binaryReader, characterSet);
			}

			if (elementCount > 2)
			{
				// The flag is stored as a 32-bit int; any nonzero value reads as true.
				flags = Convert.ToBoolean(binaryReader.ReadInt32());
			}
		}

		//----------------------------------
		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			binaryWriter.Write((short)ObjectType.ExternalSourceMapping);

			// A false flag is treated as the default and dropped first; empty tags then drop the
			// count further, down to 0 when both are empty.
			if (!flags)
			{
				elementCount = Math.Min(elementCount, 2);
				if (string.IsNullOrEmpty(destinationTag))
				{
					elementCount = Math.Min(elementCount, 1);
					if (string.IsNullOrEmpty(sourceTag))
					{
						elementCount = Math.Min(elementCount, 0);
					}
				}
			}

			binaryWriter.Write((short) elementCount);
			if (elementCount > 0)
			{
				StringWriter(binaryWriter, characterSet, sourceTag);
			}

			if (elementCount > 1)
			{
				StringWriter(binaryWriter, characterSet, destinationTag);
			}

			if (elementCount > 2)
			{
				// Writes exactly 1 or 0 so the value round-trips through Convert.ToBoolean in
				// Reader.
				binaryWriter.Write(flags ? 1 : 0);
			}
		}

		#endregion
	}
}
