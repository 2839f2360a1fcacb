using System;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
namespace Pelnemex.Setup.Application
{
	/// <summary>
	/// A FACS entry of an application: a named file access, i.e. a database (and dataset)
	/// that the ADAPL programs of the application open under that name.
	/// </summary>
	/// <remarks>
	/// Binary layout (after the type code <see cref="ObjectType.FacsName"/> and the element count, both Int16):
	/// Name, Directory, DataSet (strings); element i is present when the element count is greater than i.
	/// </remarks>
	//============================
	#region FacsInfo class
	//============================
	[Serializable]
	[DataContract]
	public class FacsInfo : PelnemexObject
	{
		private string name = String.Empty;
		private string directory = String.Empty;
		private string dataSet = String.Empty;

		//=======================
		#region FacsInfo
		//=======================
		/// <summary>
		/// Initializes a new, empty FACS entry.
		/// </summary>
		public FacsInfo()
		{
			// A new entry writes all three elements. Reader relies on elementCount already holding
			// the count stored in the stream, so it may be lower for entries that were read.
			elementCount = 3;
		}
		//=======================
		#endregion  FacsInfo
		//=======================

		//=======================
		#region Properties
		//=======================
		/// <summary>
		/// Gets or sets the name the ADAPL programs open the database under.
		/// </summary>
		[DataMember]
		public string Name
		{
			get { return name; }
			set
			{
				// An equal value leaves both the count and the change event untouched.
				if (name != value)
				{
					name = value;
					// This raises the count but never lowers it, so a value set on an entry read
					// with fewer elements still gets written. For example, an entry read with
					// count 1 whose DataSet is then set gets count 3, and its empty Directory is
					// written as well.
					elementCount = Math.Max(elementCount, 1);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the folder of the database.
		/// </summary>
		[DataMember]
		public string Directory
		{
			get { return directory; }
			set
			{
				if (directory != value)
				{
					directory = value;
					elementCount = Math.Max(elementCount, 2);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the database (and dataset) that is opened.
		/// </summary>
		[DataMember]
		public string DataSet
		{
			get { return dataSet; }
			set
			{
				if (dataSet != value)
				{
					dataSet = value;
					elementCount = Math.Max(elementCount, 3);
					OnObjectChanged();
				}
			}
		}

		private void OnObjectChanged()
		{
			if (ObjectChanged != null)
				ObjectChanged(this);
		}
		//=======================
		#endregion  Properties
		//=======================

		//=============================
		#region Reader
		//=============================
		/// <summary>
		/// Reads the elements of the entry (as many as the element count says).
		/// </summary>
		/// <param name="binaryReader">The stream to read.</param>
		/// <param name="characterSet">The character set to read.</param>
		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			// Elements are read in a fixed order. Elements past the stored count keep their
			// current values, which are empty for a new entry.
			if (elementCount > 0)
				name = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 1)
				directory = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 2)
				dataSet = PelnemexFileIO.StringReader(binaryReader, characterSet);
		}
		//=========================
		#endregion  Reader
		//=========================

		//=============================
		#region Writer
		//=============================
		/// <summary>
		/// Writes the entry: its type code, element count and elements.
		/// </summary>
		/// <param name="binaryWriter">The stream to write.</param>
		/// <param name="characterSet">The character set to write.</param>
		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			// The type code and count come before the elements, in the order Reader expects them
			// after the type code has been consumed.
			binaryWriter.Write((Int16) ObjectType.FacsName);
			binaryWriter.Write((Int16) elementCount);

			if (elementCount > 0)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, name);
			if (elementCount > 1)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, directory);
			if (elementCount > 2)
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, dataSet);
		}
		//=========================
		#endregion  Writer
		//=========================

		/// <summary>
		/// Nothing to validate.
		/// </summary>
		public override void Validate()
		{
		}

		/// <summary>
		/// Returns a copy of the entry without event handlers.
		/// </summary>
		/// <returns>The copy.</returns>
		public Object Clone()
		{
			// This copies the strings and elementCount. The handlers are reset so that edits to
			// the copy do not notify the original's subscribers.
			FacsInfo facsInfo = (FacsInfo) MemberwiseClone();
			facsInfo.ResetHandlers();
			return facsInfo;
		}
	} // FacsInfo
	//==================================
	#endregion  FacsInfo class
	//==================================
} // Pelnemex.Setup.Application
