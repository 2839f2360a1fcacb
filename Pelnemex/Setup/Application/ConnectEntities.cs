/*
 * Holds one connection record of four strings (id, data source id, source field, destination
 * field) and moves it to and from a binary stream. Each setter raises elementCount to that field's
 * position, and Writer lowers it again past trailing blank fields. The count in the record header
 * therefore says how many of the four strings follow. Reader reads back that many strings in the
 * same order, so elementCount must be set before it runs.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Application
{
	public class ConnectEntities : PelnemexObject, IConnectEntities
	{
		#region fields

		private string id;
		private string dataSourceId;
		private string sourceField;
		private string destinationField;

		#endregion fields

		#region constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public ConnectEntities()
		{
			TextIndex = 0;
			//Initialisation to ensure write for new objects
			Id = Guid.NewGuid().ToString();
		}

		#endregion constructors

		#region properties inherited from PelnemexObject
		[DataMember]
		public override string Id
		{
			get { return id; }
			set
			{
				if (id != value)
				{
					id = value;
					OnObjectChanged(this);
					// The id is position 1, so the new Guid set in the constructor gives a count
					// of at least 1, which makes Writer emit the header and the id.
					elementCount = Math.Max(elementCount, 1);
				}
			}
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the data source id.
		/// </summary>
		/// <value>The data source id.</value>
		[DataMember]
		public string DataSourceId
		{
			get { return dataSourceId; }
			set
			{
				if (dataSourceId != value)
				{
					dataSourceId = value;
					OnObjectChanged(this);
					elementCount = Math.Max(elementCount, 2);
				}
			}
		}

		/// <summary>
		/// Gets or sets the source field.
		/// </summary>
		/// <value>The source field.</value>
		[DataMember]
		public string SourceField
		{
			get { return sourceField; }
			set
			{
				if (sourceField != value)
				{
					sourceField = value;
					OnObjectChanged(this);
					elementCount = Math.Max(elementCount, 3);
				}
			}
		}

		/// <summary>
		/// Gets or sets the destination field.
		/// </summary>
		/// <value>The destination field.</value>
		[DataMember]
		public string DestinationField
		{
			get { return destinationField; }
			set
			{
				if (destinationField != value)
				{
					destinationField = value;
					OnObjectChanged(this);
					elementCount = Math.Max(elementCount, 4);
				}
			}
		}

		#endregion

		#region methods implementing IClonable

		public object Clone()
		{
			// MemberwiseClone copies field values, so any reference-type fields inherited from the
			// base point to the same objects as in the original.
			return MemberwiseClone();
		}
		#endregion

		#region methods inherited from PelnemexObject
		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			// elementCount counts the strings after the header. For example, a count of 2 reads
			// the id and data source id and leaves the source and destination fields as they were.
			if (elementCount > 0)
			{
				//- Id
				if (String.IsNullOrEmpty(id))
				{
					id = Guid.NewGuid().ToString();
				}
				id = PelnemexFileIO.StringReader(binaryReader, characterSet);
			}

			if (elementCount > 1)
			{
				//- dataSourceId
				dataSourceId = PelnemexFileIO.StringReader(binaryReader, characterSet);
			}

			if (elementCount > 2)
			{
				//- sourceField
				sourceField = PelnemexFileIO.StringReader(binaryReader, characterSet);
			}

			if (elementCount > 3)
			{
				//- destinationField
				destinationField = PelnemexFileIO.StringReader(binaryReader, characterSet);
			}
		}

		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			// Trims only from the end. A blank destination field caps the count at 3, then a blank
			// source field caps it at 2, then a blank data source id caps it at 1. Example: count
			// 4 with data source id "a" and the two fields blank gives 2, so only the id and data
			// source id are written.
			if (string.IsNullOrWhiteSpace(destinationField))
			{
				elementCount = Math.Min(elementCount, 3);

				if (string.IsNullOrWhiteSpace(sourceField))
				{
					elementCount = Math.Min(elementCount, 2);

					if (string.IsNullOrWhiteSpace(dataSourceId))
					{
						elementCount = Math.Min(elementCount, 1);
					}
				}
			}

			if (elementCount > 0)
			{
				//- ID 
				binaryWriter.Write((short)ObjectType.ConnectEntitiesObject);
				binaryWriter.Write((short)elementCount);
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, id);
			}

			if (elementCount > 1)
			{
				//- dataSourceId
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, dataSourceId);
			}

			if (elementCount > 2)
			{
				//- sourceField
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, sourceField);
			}

			if (elementCount > 3)
			{
				//- destinationField
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, destinationField);
			}

			// Each text is written as its own record: the text type, a count of 1, then the
			// string.
			for (int i = 0; i < pelnemexObjectTextList.Count; i++)
			{
				binaryWriter.Write((short)ObjectType.ConnectEntitiesText);
				binaryWriter.Write((short)1);
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[i].ToString());
			}

			//- access list
			foreach (AccessInfo access in AccessList)
			{
				// Each access entry's object type is overwritten before writing, so it is stored
				// as a connection role.
				access.ObjectType = ObjectType.ConnectEntitiesRole;
				access.Writer(binaryWriter, characterSet);
			}
		}

		/// <summary>
		/// A connection has nothing to validate.
		/// </summary>
		public override void Validate()
		{
		}

		#endregion //methods inherited from PelnemexObject
	}
}
