/*
 * Describes one database index (name, block settings, logical and physical key type and size, tags
 * and flags) and stores it as a binary record whose length is set by elementCount. Each field has
 * a fixed position and is read or written only when elementCount is greater than that position.
 * Property setters fire ObjectChanged and raise elementCount to cover the field they change, so
 * Writer includes it. Reader restores the fields, splits the comma list of extra tags and removes
 * duplicate tags. CheckIndexType derives the physical key settings from the logical type, the
 * locale and whether the index is a system index. InternalLinkCollection looks up the linked tag
 * of the first matching link, or returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Constants=Pelnemex.Setup.Constants;

namespace Pelnemex.Setup.Database
{
	/// <summary>
	/// IndexInfo Properties
	/// </summary>
    [Serializable]
    [DataContract]
    public class IndexInfo : PelnemexObject, IIndexInfo
	{
		#region Declarations

		private Constants.PhoneticType phoneticType;
		/// <summary>
		/// The first tag is the primary tag, written at position 6; every later tag goes into one
		/// comma-joined string at position 11.
		/// </summary>
		private IList<IIndexTag> indexTags = new List<IIndexTag>();
		private string domainNameTag = String.Empty;
		private IPelnemexDatabaseInfo databaseInfo;
		private IndexType logicalKeyType = IndexType.Text;
		private string indexName;
		private short blockSize;
		private short nodesCached;
		private short blockRetrievalSize;
		/// <summary>
		/// Not serialized; Clone also clears it so a copy fires no events to the original's
		/// subscribers.
		/// </summary>
		[NonSerialized] private EventHandler logicalKeyTypeChanged;
		private short logicalKeySize;
		private PhysicalIndexType physicalKeyType;
		private short physicalKeySize;
		/// <summary>
		/// Kept out of the binary record; Delete combines it with fileNumber to find the file on
		/// disk.
		/// </summary>
		private string physicalPath = String.Empty;
		/// <summary>
		/// A value of 999 makes SystemIndex true, and in Reader it raises the physical key size to
		/// at least 64.
		/// </summary>
		private short fileNumber;
		private bool reIndexRequired;
		private bool indexFirstOccOnly;
		private bool uniqueKeys;
		/// <summary>
		/// Null until IsWordList is first read; after that the cached answer is used.
		/// </summary>
		private bool? isWordList;
		private IList<IFieldInfo> fieldList = new List<IFieldInfo>();
		private IsoDateCompletionMethod dateCompletionMethod;
		private MetaDataType metaDataType;
		private string treeSeparator;

	    #endregion

	    #region Constructors

        /// <summary>
        /// 
        /// </summary>
        public IndexInfo()
        {
            // A count of 19 covers every field up to the tree separator, although Writer may lower
            // it.
            EndObject = true;
            elementCount = 19;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="databaseInfo"></param>
        public IndexInfo(DatabaseInfo databaseInfo)
        {
            if (databaseInfo == null)
            {
                throw new ArgumentNullException("databaseInfo");
            }

            this.databaseInfo = databaseInfo;
            EndObject = true;
            // One less than the default, so the tree separator is left out until the TreeSeparator
            // setter raises the count to 19.
            elementCount = 18;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="databaseInfo"></param>
        /// <param name="tag"></param>
        /// <param name="indexName"></param>
        public IndexInfo(DatabaseInfo databaseInfo, string tag,string indexName)
        {
            this.databaseInfo = databaseInfo;
            EndObject = true;
            elementCount = 18;
	        // IndexTag trims the text; this tag becomes FirstIndexTag, so passing "%0" makes the
	        // index primary.
	        indexTags.Add(new IndexTag(tag));
            this.indexName = indexName;
        }

		/// <summary>
		/// 
		/// </summary>
		/// <value></value>
        [IgnoreDataMember]
        public IPelnemexDatabaseInfo DatabaseInfo 
		{
		    get
		    {
		        return databaseInfo;
		    }
		    set 
			{
				// Reference comparison only; no change event fires, and the database link is not
				// part of the binary record.
				if( databaseInfo != value )
				{
					databaseInfo = value;
				}
			}
		}

	    /// <summary>
        /// 
	    /// </summary>
	    /// <returns></returns>
	    public override string ToString()
	    {
		    // For example, tag "%0" and name "main" give "%0, main".
		    return FirstIndexTag + ", " + indexName;
	    }

	    /// <summary>
	    /// 
	    /// </summary>
	    [IgnoreDataMember]
	    public string TableName
	    {
		    get
		    {
			    // A primary index uses the trimmed base name; any other index appends "_" and the
			    // untrimmed index name, so base "books" with index "title" gives "books_title".
			    if (IsPrimaryIndex)
			    {
				    return DatabaseInfo.BaseName.Trim();
			    }
			    return DatabaseInfo.BaseName + "_" + indexName;
		    }
	    }

	    /// <summary>
	    /// 
	    /// </summary>
	    [IgnoreDataMember]
	    public string FirstIndexTag
	    {
		    get
		    {
			    // Empty when there are no tags, so IsPrimaryIndex is then false.
			    string tag = string.Empty;

			    if (indexTags.Count > 0)
			    {
				    tag = indexTags[0].Text;
			    }

			    return tag;
		    }
	    }
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="xmlData"></param>
		public IndexInfo(string xmlData)
		{
		    EndObject = true;

		    XDocument temp = XDocument.Parse(xmlData);
		    // Every setter used below raises the count only to 6 or less, so the count stays 15
		    // and Writer emits fields through the domain tag. The database link is not set here.
		    elementCount = 15;

		    // Only the direct children of a root <index> element are read; unknown element names
		    // are ignored, and a repeated element overwrites the earlier value.
		    foreach (XElement index in temp.Elements("index").Elements())
		    {
			    string reader = index.Name.ToString();

			    switch (reader)
			    {
				    case "name":
					    // The setter cuts the name to 8 characters and fires ObjectChanged.
					    IndexName = index.Value;
					    break;
				    case "blocksize":
					    // Convert.ToInt16 in base 10 throws on non-numeric text or on values
					    // outside the short range.
					    BlockSize = Convert.ToInt16(index.Value, 10);
					    break;
				    case "type":
					    // The number is cast to IndexType without a range check.
					    LogicalKeyType = (IndexType) Convert.ToInt16(index.Value, 10);
					    break;
				    case "length":
					    LogicalKeySize = Convert.ToInt16(index.Value, 10);
					    break;
				    case "index-tag-list":
					    // Starts a new list, dropping any earlier tags; each <tag> child is
					    // trimmed by IndexTag.
					    indexTags = new List<IIndexTag>();
					    foreach (XElement indexTag in index.Elements("tag"))
					    {
						    indexTags.Add(new IndexTag(indexTag.Value));
					    }
					    break;
			    }
		    }
	    }

        /// <summary>
        /// 
        /// </summary>
        [IgnoreDataMember]
        public bool IsPrimaryIndex
        {
            get
            {
                // The index is primary exactly when its first tag is "%0"; SystemIndex and
                // TableName depend on this.
                return FirstIndexTag == "%0";
            }
        }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="databaseInfo"></param>
		public void CheckIndexType(IPelnemexDatabaseInfo databaseInfo)
		{
			// For a non-system index, only Text and Date change the physical settings; Display and
			// all other types keep their current values.
			if(!SystemIndex)
			{
				switch(LogicalKeyType)
				{
					case IndexType.Display:
						break;
					case IndexType.Text:
						PhysicalKeySize = LogicalKeySize;
						// A locale ID above 1 selects UTF-8 keys and anything else selects ASCII;
						// the physical size for Text is copied from the logical size.
						PhysicalKeyType = databaseInfo.LocaleID > 1 ? PhysicalIndexType.Utf8Index : PhysicalIndexType.AsciiIndex;
						break;
					case IndexType.Date:
						// Date keys are fixed at 10 characters for both the logical and the
						// physical size.
						LogicalKeySize = 10;
						PhysicalKeySize = 10;
						PhysicalKeyType = databaseInfo.LocaleID > 1 ? PhysicalIndexType.Utf8Index : PhysicalIndexType.AsciiIndex;
						break;
				}
			}
			else
			{
				// A system word-list index gets 64-character keys in the locale's encoding; any
				// other system index stores long-integer keys, 10 logical and 4 physical.
				if(IsWordList)
				{
					PhysicalKeyType = databaseInfo.LocaleID > 1 ? PhysicalIndexType.Utf8Index : PhysicalIndexType.AsciiIndex;
					PhysicalKeySize = LogicalKeySize = 64;
				}
				else
				{
					PhysicalKeyType = PhysicalIndexType.LongIntegerIndex;
					LogicalKeySize = 10;
					PhysicalKeySize = 4;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="ioAdapter"></param>
		public void Delete(IIOAdapter ioAdapter)
		{
			// Uses the stored database link, not a parameter; only the file-share storage type
			// takes action here.
			DataSourceType sourceType = databaseInfo.DataSourceType;

			switch(sourceType)
			{
				case DataSourceType.PelnemexFileShareStorage:
					string filePath = ioAdapter.GetFileInfo(PhysicalPath).ChangeExtension(null);
					// The file number becomes a three-digit extension on the path from
					// ChangeExtension(null); for example, number 7 gives ".007".
					string tempPhysFilename = string.Format("{0}.{1:000}", filePath, fileNumber);

					// A missing file is skipped without error.
					if (ioAdapter.FileExists(tempPhysFilename))
					{
						ioAdapter.DeleteFile(tempPhysFilename);
					}
					break;
				case DataSourceType.OracleStorage:
				case DataSourceType.SqlServerStorage:
					if(IsPrimaryIndex)
					{
					}
					break;
			}
		}

		/// <summary>
		/// Reader
		/// </summary>
		/// <param name="binaryReader"></param>
		/// <param name="characterSet"></param>
        public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			// Cleared first because positions 6 and 11 both append to the list.
			indexTags.Clear();

			// Relies on elementCount already holding the count for the record being read; fields
			// past that count keep their current values, so shorter records still load.
			if ( elementCount>0 ) indexName = PelnemexFileIO.StringReader(binaryReader,characterSet);
			if ( elementCount>1 ) blockSize = binaryReader.ReadInt16();
			if ( elementCount>2 ) nodesCached = binaryReader.ReadInt16();
			if ( elementCount>3 ) blockRetrievalSize = binaryReader.ReadInt16();
			if ( elementCount>4 ) logicalKeyType = (IndexType)binaryReader.ReadInt16();
			if ( elementCount>5 ) logicalKeySize = binaryReader.ReadInt16();
			if ( elementCount>6 ) indexTags.Add(new IndexTag(PelnemexFileIO.StringReader(binaryReader,characterSet)));
			if ( elementCount>7 ) physicalKeyType = (PhysicalIndexType)binaryReader.ReadInt16();
			if ( elementCount>8 ) physicalKeySize = binaryReader.ReadInt16();
			if ( elementCount>9 ) fileNumber = binaryReader.ReadInt16();
			if ( elementCount>10 ) reIndexRequired = binaryReader.ReadInt16()!=0;
			if ( elementCount>11 )
			{
				// Spaces anywhere in the string are dropped and commas split tags. For example,
				// "a, b ,c" gives a, b and c, while "a,,b" also adds an empty tag between them.
				string tempString = PelnemexFileIO.StringReader(binaryReader,characterSet);
				string str = string.Empty;

				for ( int iCnt = 0; iCnt < tempString.Length; iCnt++ )
				{
					if ( tempString[iCnt]!=' ' )
					{
						if ( tempString[iCnt]!=',' )
						{
							str = str + tempString[iCnt].ToString();
						}
						else
						{
							indexTags.Add(new IndexTag(str));
							str = string.Empty;
						}
					}
				}

				// Text after the last comma is added only when it is not empty, so "a," yields
				// just "a".
				if ( str!=string.Empty ) indexTags.Add(new IndexTag(str));
			}
			if ( elementCount > 12 ) indexFirstOccOnly = binaryReader.ReadInt16() != 0;		
			if ( elementCount > 13 ) uniqueKeys = binaryReader.ReadInt16() != 0;
			if ( elementCount > 14 ) domainNameTag = PelnemexFileIO.StringReader(binaryReader,characterSet);
			if ( elementCount > 15 ) phoneticType = (Constants.PhoneticType)binaryReader.ReadInt16();
			if ( elementCount > 16 ) dateCompletionMethod = (IsoDateCompletionMethod)binaryReader.ReadInt16();
			if ( elementCount > 17 ) metaDataType = (MetaDataType) binaryReader.ReadInt16();
			if( elementCount > 18 ) treeSeparator = PelnemexFileIO.StringReader(binaryReader, characterSet);

			// The raise goes through the property, so it fires ObjectChanged and raises the count
			// to at least 9.
			if ( fileNumber==999 && physicalKeySize<64 ) PhysicalKeySize = 64;

            // Walks backward and removes a tag when any earlier tag has the same text
            // (case-sensitive), keeping the first occurrence and the order. For example,
            // [A,B,A,C,B] becomes [A,B,C].
            for ( int indexOuter = indexTags.Count - 1; indexOuter > 0; indexOuter-- )
            {
                for ( int indexNested = indexOuter - 1; indexNested >= 0; indexNested-- )
                {
                    if ( indexTags[indexNested].Text == indexTags[indexOuter].Text )
                    {
                        indexTags.RemoveAt(indexOuter);
                        break;
                    }
                }
            }
		}
 
		/// <summary>
		/// Writer
		/// </summary>
		/// <param name="binaryWriter"></param>
		/// <param name="characterSet"></param>
        public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			// Reader starts at the index name, so it reads neither this leading 11 nor the count
			// written next.
			binaryWriter.Write((short) 11);

			// These adjustments change elementCount permanently. With no tree separator the count
			// is capped at 18, with Label metadata at 17, and any tags then raise it back to at
			// least 16. For example, a count of 19 with no separator, Label metadata and two tags
			// is written as 17, ending with the date completion method.
			if ( String.IsNullOrEmpty(treeSeparator) )
			{
				elementCount = Math.Min(elementCount, 18);
			}

			if( metaDataType == MetaDataType.Label )
			{
				elementCount = Math.Min(elementCount, 17);
			}

			if ( indexTags.Count > 0 )
			{
				elementCount = Math.Max(elementCount, 16);
			}

			binaryWriter.Write((short) elementCount);
			if( elementCount > 0 ) PelnemexFileIO.StringWriter(binaryWriter,characterSet,indexName);
			if( elementCount > 1 ) binaryWriter.Write(blockSize);
			if( elementCount > 2 ) binaryWriter.Write(nodesCached);
			if( elementCount > 3 ) binaryWriter.Write(blockRetrievalSize);
			if( elementCount > 4 ) binaryWriter.Write((short) logicalKeyType);
			if( elementCount > 5 ) binaryWriter.Write(logicalKeySize);
			// Only the first tag goes here; the remaining tags follow at position 11.
			if( elementCount > 6 ) PelnemexFileIO.StringWriter(binaryWriter,characterSet,indexTags[0].Text);
			if( elementCount > 7 ) binaryWriter.Write((short) physicalKeyType);
			if( elementCount > 8 ) binaryWriter.Write(physicalKeySize);
			if( elementCount > 9 ) binaryWriter.Write(fileNumber);
			if( elementCount > 10 ) binaryWriter.Write((short) (reIndexRequired ? 1 : 0));
			if( elementCount > 11 )
			{
				// With fewer than two tags an empty string is written; otherwise tags from the
				// second onward are joined, so [A,B,C] writes "B,C", which Reader splits back
				// apart.
				if ( indexTags.Count < 2 )
				{
					PelnemexFileIO.StringWriter(binaryWriter, characterSet, string.Empty);
				}
				else
				{
					string temp = indexTags[1].ToString();

					for ( int iCnt = 2; iCnt < indexTags.Count; iCnt++ )
					{
						temp = temp + "," + indexTags[iCnt];
					}

					PelnemexFileIO.StringWriter(binaryWriter, characterSet, temp);
				}
			}

			if( elementCount > 12 ) binaryWriter.Write((short) (indexFirstOccOnly ? 1 : 0));			
			if( elementCount > 13 ) binaryWriter.Write((short) (uniqueKeys ? 1 : 0));
			if( elementCount > 14 ) PelnemexFileIO.StringWriter(binaryWriter,characterSet,domainNameTag);
			if( elementCount > 15 ) binaryWriter.Write((short) phoneticType);
			if( elementCount > 16 ) binaryWriter.Write((short) dateCompletionMethod);
			if( elementCount > 17 ) binaryWriter.Write((short) metaDataType);
			if( elementCount > 18 ) PelnemexFileIO.StringWriter(binaryWriter, characterSet, treeSeparator);

			binaryWriter.Flush();
		}

		#region Properties

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
		public string IndexName 
		{
		    get
		    {
		        // Returns the trimmed name, while the setter below compares against the raw stored
		        // value.
		        return indexName.Trim();
		    }
		    set 
			{
				if( value != indexName )
				{
					// Names longer than 8 characters are cut; for example, "subjectheading"
					// becomes "subjecth".
					indexName = value.Length > 8 ? value.Substring(0,8) : value;
					OnObjectChanged();
					// Each setter raises the count to one past its field's position so Writer
					// includes the field; Math.Max never lowers a count that is already larger.
					elementCount = Math.Max(elementCount,1);
				}
			}
		}

	    public void OnObjectChanged()
		{
			if (ObjectChanged != null)
			{
				ObjectChanged(this);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public short BlockSize
		{
		    get
		    {
		        return blockSize;
		    }
		    set
			{
				if( blockSize != value )
				{
					blockSize = value;
					OnObjectChanged();
					// The flag is set on the field directly, so no second change event fires and
					// the count is not raised to cover the flag.
					reIndexRequired = true;
					elementCount = Math.Max(elementCount,2);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public short NodesCached
		{
		    get
		    {
		        return nodesCached;
		    }
		    set 
			{
				if( value != nodesCached )
				{
					nodesCached = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount,3);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public short BlockRetrievalSize
		{
		    get
		    {
		        return blockRetrievalSize;
		    }
		    set 
			{
				if( blockRetrievalSize != value )
				{
					blockRetrievalSize = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount,4);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public event EventHandler LogicalKeyTypeChanged
		{
			add
			{
				logicalKeyTypeChanged += value;
			}
			remove
			{
				logicalKeyTypeChanged -= value;
			}
		}

	    private void OnLogicalKeyTypeChanged()
		{
			if (logicalKeyTypeChanged != null)
			{
				logicalKeyTypeChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public IndexType LogicalKeyType
		{
		    get
		    {
		        return logicalKeyType;
		    }
		    set 
			{
				if( logicalKeyType != value )
				{
					logicalKeyType = value;
					// The key-type event fires before the general ObjectChanged.
					OnLogicalKeyTypeChanged();
					OnObjectChanged();
					elementCount = Math.Max(elementCount,5);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public int LogicalKeySize
		{
		    get
		    {
		        return logicalKeySize;
		    }
		    set
			{
				if( logicalKeySize != value )
				{
					// Convert.ToInt16 throws for values outside the short range, and the field
					// then stays unchanged.
					logicalKeySize = Convert.ToInt16(value);
					OnObjectChanged();
					reIndexRequired = true;
					elementCount = Math.Max(elementCount,6);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public PhysicalIndexType PhysicalKeyType
		{
		    get
		    {
		        return physicalKeyType;
		    }
		    set
			{
				if( physicalKeyType != value )
				{
					physicalKeyType = value;
					OnObjectChanged();
					// The physical key type sits at position 7, so the count must be at least 8.
					elementCount = Math.Max(elementCount,8);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public int PhysicalKeySize
		{
		    get
		    {
		        return physicalKeySize;
		    }
		    set 
			{
				if( physicalKeySize != value )
				{
					physicalKeySize = Convert.ToInt16(value);
					OnObjectChanged();
					elementCount = Math.Max(elementCount,9);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
        public string PhysicalPath
		{
		    get
		    {
		        return physicalPath;
		    }
		    set
			{
				// Changing the path fires no event and does not touch the count, because the path
				// is not written to the record.
				if( physicalPath != value )
				{
					physicalPath = value;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public int FileNumber
		{
		    get
		    {
		        return fileNumber;
		    }
		    set 
			{
				if( fileNumber != value )
				{
					// ObjectChanged fires before the new number is stored, so handlers still see
					// the old value.
					OnObjectChanged();
					fileNumber = Convert.ToInt16(value);
					elementCount = Math.Max(elementCount,10);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public bool ReIndexRequired
		{
		    get
		    {
		        return reIndexRequired;
		    }
		    set
			{
				if( reIndexRequired != value )
				{
					reIndexRequired = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount,11);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public IList<IIndexTag> IndexTags
		{
		    get
		    {
		        return indexTags;
		    }
		    set
			{
				// Replaces the list without firing a change event or raising the count.
				indexTags = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="indexTag"></param>
		public void Add(IndexTag indexTag)
		{
			// Appends without checking for duplicates; Reader removes duplicate tags on the next
			// load.
			indexTags.Add(indexTag);
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public bool IndexFirstOccOnly
		{
		    get
		    {
		        return indexFirstOccOnly;
		    }
		    set 
			{
				if( indexFirstOccOnly != value )
				{
					indexFirstOccOnly = value;
					OnObjectChanged();
					reIndexRequired = true;
					elementCount = Math.Max(elementCount,13);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
        public bool UniqueKeys
		{
		    get
		    {
		        return uniqueKeys;
		    }
		    set
			{
				if( uniqueKeys != value )
				{
					uniqueKeys = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount,14);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
        public bool HasDomain
		{
			get
			{
				// Tests the raw field, so a whitespace-only tag counts as a domain even though
				// DomainNameTag returns "".
				return !String.IsNullOrEmpty(domainNameTag);
			}
		}

		/// <summary>
		/// 
		/// </summary>
        public bool HasDomainColumn
		{
			get
			{
			    // A domain column exists only for SQL Server storage.
			    return databaseInfo.DataSourceType == DataSourceType.SqlServerStorage && HasDomain;
			}
		}

		/// <summary>
		/// 
		/// </summary>
        public bool HasDisplayTermColumn
		{
			get
			{
                // Only SQL Server storage has a display term column, and only for the listed date,
                // number and text key types.
                return databaseInfo.DataSourceType == DataSourceType.SqlServerStorage && (logicalKeyType == IndexType.NationalDateTimeDisplay ||
                                                                           logicalKeyType == IndexType.CultureDateTimeDisplay ||
                                                                           logicalKeyType == IndexType.DoubleDisplay ||
																		   logicalKeyType == IndexType.Date ||
                                                                           logicalKeyType == IndexType.LiteralDateAsNumber ||
                                                                           logicalKeyType == IndexType.Text);
			}
		}

        /// <summary>
        /// 
        /// </summary>
        [DataMember]
        public bool IsWordList
        {
            get
            {
                if ( !isWordList.HasValue )
                {
                    // Computed once with a case-insensitive match on "wordlist"; renaming the
                    // index later does not change the cached answer.
                    isWordList = IndexName.ToLower() == "wordlist";
                }
                return isWordList.Value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        [DataMember]
        public string DomainNameTag
        {
            get
            {
                return domainNameTag.Trim();
            }
            set 
            {
                if ( domainNameTag != value )
                {
                    domainNameTag = value;
                    OnObjectChanged();
                    elementCount = Math.Max(elementCount, 15);
                }
            }
        }

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
		public Constants.PhoneticType PhoneticType
		{
			get
			{
				return phoneticType;
			}
			set
			{
				if( phoneticType != value )
				{
					phoneticType = value;
					// The phonetic type, date completion method, metadata type and tree separator
					// raise the count to 16, 17, 18 and 19, matching their positions in the
					// record.
					elementCount = Math.Max(elementCount,16);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
		public IsoDateCompletionMethod DateCompletionMethod 
		{
		    get
		    {
		        return dateCompletionMethod;
		    }
		    set
			{
				if( dateCompletionMethod != value )
				{
					dateCompletionMethod = value;
					elementCount = Math.Max(elementCount,17);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		[DataMember]
		public MetaDataType MetaDataType
		{
			get
			{
				return metaDataType;
			}
			set
			{
				if( value != metaDataType )
				{
					metaDataType = value;
					elementCount = Math.Max(elementCount, 18);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
        /// 
		/// </summary>
		[DataMember]
		public string TreeSeparator
		{
			get
			{
				return treeSeparator;
			}
			set
			{
				if ( value != treeSeparator )
				{
					treeSeparator = value;
					elementCount = Math.Max(elementCount, 19);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IList<IFieldInfo> FieldList
		{
			get
			{
				return fieldList;
			}
		}

		/// <summary>
		/// 
		/// </summary>
        public bool SystemIndex
		{
			get
			{
				// Primary indexes and file number 999 count as system indexes, which changes how
				// CheckIndexType sets key sizes.
				return IsPrimaryIndex || fileNumber == 999;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// MemberwiseClone is shallow, so the clone shares the tag list with the original.
			IndexInfo indexInfoClone = (IndexInfo)this.MemberwiseClone();
			DatabaseInfo temp = (DatabaseInfo)indexInfoClone.databaseInfo;
			// Assumes the link is a DatabaseInfo. It clears CreateIndex on the same database
			// object the original still references, and then detaches the clone from it.
			if (temp != null) temp.CreateIndex = null;
			indexInfoClone.databaseInfo = null; // Breaks recursion loop
			// The clone gets its own empty field list, and its event subscribers are removed so
			// changes to it do not notify the original's listeners.
			indexInfoClone.fieldList = new List<IFieldInfo>();
			indexInfoClone.logicalKeyTypeChanged = null;
		    indexInfoClone.ResetHandlers();
			return indexInfoClone;
		}

	    /// <summary>
	    /// Runtime counters kept out of the binary record; ClearIndexStatistics sets both to zero.
	    /// </summary>
	    public long KeysWritten { get; set; } 

		public long KeysDeleted { get; set; } 

		internal void ClearIndexStatistics()
		{
			KeysWritten = 0;
			KeysDeleted = 0;
		}

		#endregion

		public override void Validate()
		{

		}

		public string TruncateKey(string data)
		{
            // Keys longer than LogicalKeySize are cut to that size; a Display key passes through
            // Min, so a shorter key is returned whole. For example, size 5 turns "abcdefg" into
            // "abcde".
            return data.Length > LogicalKeySize || LogicalKeyType == IndexType.Display ? data.Substring(0, Math.Min(data.Length, LogicalKeySize)) : data;
		}
	}

	/// <summary>
	/// External index tag.
	/// </summary>
    [Serializable]
    [DataContract]
    public class IndexTag : IIndexTag
	{
	    /// <summary>
		/// Constructor
		/// </summary>
		public IndexTag()
		{
            Text = String.Empty;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="text"></param>
		public IndexTag(string text)
		{
            // Surrounding whitespace is removed, so Reader's duplicate check compares trimmed
            // text.
            Text = text.Trim();
		}

        /// <summary>
        /// 
        /// </summary>
        [DataMember]
        public string Text { get; set; }

		/// <summary>
		/// Return the tag as string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>
	/// Collection of internal link definitions.
	/// </summary>
    [Serializable]
    [CollectionDataContract]
    [KnownType(typeof(InternalLinkInfo))]
    public class InternalLinkCollection : List<IInternalLinkInfo>, IInternalLinkCollection
    {
	    /// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public string NarrowerTag(string termTag)
		{
			// Returns the first Narrower link for the term whose narrower tag is not empty; links
			// with an empty tag are skipped and the search goes on, and null means no match.
			foreach(IInternalLinkInfo internalInfoLink in this)
			{
				if(internalInfoLink.LinkType == InternalLinkType.Narrower && internalInfoLink.TermTag == termTag)
				{
					if(!String.IsNullOrEmpty(internalInfoLink.NarrowerTermTag))
					{
						return internalInfoLink.NarrowerTermTag;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public string BroaderTag(string termTag)
		{
			foreach(IInternalLinkInfo internalInfoLink in this)
			{
				// Matches Narrower links too, but returns their broader tag.
				if(internalInfoLink.LinkType == InternalLinkType.Narrower && internalInfoLink.TermTag == termTag)
				{
					if(!String.IsNullOrEmpty(internalInfoLink.BroaderTermTag))
					{
						return internalInfoLink.BroaderTermTag;
					}
				}
			}
			return null;
		}

		/// <summary>
		///
		/// </summary>
		/// <returns></returns>
		public string EquivalentTag(string termTag)
		{
			foreach(IInternalLinkInfo internalInfoLink in this)
			{
				if(internalInfoLink.LinkType == InternalLinkType.Equivalent && internalInfoLink.TermTag == termTag)
				{
					if(!String.IsNullOrEmpty(internalInfoLink.EquivalentTermTag))
					{
						return internalInfoLink.EquivalentTermTag;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public string RelatedTag(string termTag)
		{
			foreach(IInternalLinkInfo internalInfoLink in this)
			{
				if(internalInfoLink.LinkType == InternalLinkType.Related && internalInfoLink.TermTag == termTag)
				{
					if(!String.IsNullOrEmpty(internalInfoLink.RelatedTermTag))
					{
						return internalInfoLink.RelatedTermTag;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public string UseTag(string termTag)
		{
			foreach(IInternalLinkInfo internalInfoLink in this)
			{
				// UseTag and UsedForTag both match UsedFor links and differ only in the tag they
				// return.
				if(internalInfoLink.LinkType == InternalLinkType.UsedFor && internalInfoLink.TermTag == termTag)
				{
					if(!String.IsNullOrEmpty(internalInfoLink.UseTermTag))
					{
						return internalInfoLink.UseTermTag;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public string UsedForTag(string termTag)
		{
			foreach(IInternalLinkInfo internalInfoLink in this)
			{
				if(internalInfoLink.LinkType == InternalLinkType.UsedFor && internalInfoLink.TermTag == termTag)
				{
					if(!String.IsNullOrEmpty(internalInfoLink.UsedForTag))
					{
						return internalInfoLink.UsedForTag;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public string PseudonymTag(string termTag)
		{
			// Unlike the loops above, only the first Pseudonym link for the term is checked; if
			// its used-for tag is empty, null is returned even when a later link has one.
			IInternalLinkInfo pseudonymfield = this.FirstOrDefault(internalLinkInfo => internalLinkInfo.LinkType == InternalLinkType.Pseudonym && internalLinkInfo.TermTag == termTag);

			if(pseudonymfield == null || String.IsNullOrEmpty(pseudonymfield.UsedForTag))
			{
				return null;
			}

			return pseudonymfield.UsedForTag;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public string PseudonymForTag(string termTag)
		{
			// Same lookup as PseudonymTag, but returns the use term tag.
			IInternalLinkInfo pseudonymfield = this.FirstOrDefault(internalLinkInfo => internalLinkInfo.LinkType == InternalLinkType.Pseudonym && internalLinkInfo.TermTag == termTag);

			if(pseudonymfield == null || String.IsNullOrEmpty(pseudonymfield.UseTermTag))
			{
				return null;
			}

			return pseudonymfield.UseTermTag;
		}

		/// <summary>
        /// 
		/// </summary>
        /// <param name="field"></param>
		/// <returns></returns>
        public bool ContainsField(IFieldInfo field)
        {
            bool foundField = false;

            // Stops at the first link that reports the field; an empty collection gives false.
            foreach (IInternalLinkInfo internalLinkInfo in this)
            {
                if (internalLinkInfo.ContainsField(field))
                {
                    foundField = true;
                    break;
                }
            }

            return foundField;
        }
    }
}
