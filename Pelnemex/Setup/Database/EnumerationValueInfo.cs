/*
 * Models one enumeration value: a neutral string, per-language texts, role access entries and
 * record-type access entries. Each is serialized through the PelnemexObject Reader/Writer pattern.
 * The elementCount inherited from the base class gates which parts are written. Setters raise it
 * and fire ObjectChanged, so changes reach both the binary output and any listeners. Writer emits
 * a header record for the neutral value, then separate records for each language text, each role
 * entry and each record-type entry. EnumerationValueCollection.Clone relies on
 * EnumerationValueInfo.Clone to copy every item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database
{
	/// <summary>
	/// Clone casts each item to EnumerationValueInfo, so a list holding any other
	/// IEnumerationValueInfo implementation throws InvalidCastException.
	/// </summary>
	[Serializable]
	[CollectionDataContract]
	[KnownType(typeof(EnumerationValueInfo))]
	public class EnumerationValueCollection : List<IEnumerationValueInfo>,
		IEnumerationValueCollection
	{
		public object Clone()
		{
			var newColl = new EnumerationValueCollection();

			foreach (IEnumerationValueInfo prevVal in this)
			{
				var newValue = (EnumerationValueInfo)((EnumerationValueInfo)prevVal).Clone();
				newColl.Add(newValue);
			}

			return newColl;
		}
	}

	[Serializable]
	[DataContract]
	public class EnumerationValueInfo : PelnemexObject, IEnumerationValueInfo
	{
		/// <summary>
		/// Record-type access entries are kept apart from the base AccessList, are written after
		/// the role entries, and are copied item by item in Clone.
		/// </summary>
		private IAccessInfoList _recordTypeRoles = new AccessInfoList();
		private string _neutralValue = string.Empty;

		public EnumerationValueInfo()
		{
			TextIndex = 0;
			ElementCount = 2;
		}

		[DataMember] public string NeutralValue
		{
			get { return _neutralValue; }
			set
			{
				// Listeners are notified before elementCount is raised to at least 1, so a handler
				// still sees the old count; an unchanged value fires nothing.
				if (_neutralValue != value)
				{
					_neutralValue = value;
					OnObjectChanged();
					elementCount = Math.Max(elementCount, 1);
				}
			}
		}

		public IAccessInfoList RecordTypeRoles => _recordTypeRoles;
		
		public void OnObjectChanged()
		{
			ObjectChanged?.Invoke(this);
		}

		//=======================================================
		//!! IPelnemexBaseObject interface implementation region   !!
		//=======================================================
		#region IPelnemexBaseObject Members

		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			// Reads only the neutral string and never reads a count, so elementCount must already
			// hold the record's count; the language and role records that Writer emits follow as
			// their own records.
			if (elementCount > 0)
			{
				_neutralValue = StringReader(binaryReader, characterSet);
			}
		}

		//----------------------------------
		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			if (elementCount > 0)
			{
				// Header is the object type plus the count as two shorts; with elementCount 0 no
				// header or neutral value is written at all.
				binaryWriter.Write((short) ObjectType.EnumerationValue);
				binaryWriter.Write((short) elementCount);
				StringWriter(binaryWriter, characterSet, _neutralValue);
			}

			if (elementCount > 1)
			{
				foreach (LanguageText languageText in pelnemexObjectTextList)
				{
					binaryWriter.Write((short) ObjectType.EnumerationLanguageValue);
					binaryWriter.Write((short) 1);
					StringWriter(binaryWriter, characterSet, languageText.Text);
				}
			}

			if (AccessList.Count > 0)
			{
				foreach (IAccessInfo access in AccessList)
				{
					// Overwrites each shared entry's ObjectType in place so it is written under
					// the enumeration-role tag; the change persists on the entry after writing.
					access.ObjectType = ObjectType.EnumerationValueRoleInfo;
					access.Writer(binaryWriter, characterSet);
				}
			}
			
			// Record types
			foreach (IAccessInfo access in _recordTypeRoles)
			{
				access.ObjectType = ObjectType.EnumerationValueRecordTypeRole;
				access.Writer(binaryWriter, characterSet);
			}
		}

		public override void Validate()
		{
		}

		#endregion

		#region Language

		public string GetLanguageValue(int language)
		{
			// Index -1 selects the neutral value; any other number indexes the text list directly,
			// so an out-of-range value throws.
			return language == -1 ? NeutralValue : pelnemexObjectTextList[language].Text;
		}

		public string GetLanguageValue(LanguageType language)
		{
			return pelnemexObjectTextList[(int) language].Text;
		}

		/// <summary>
		/// Maps the culture to a LanguageType through PelnemexLanguage, then reads that slot of the
		/// text list.
		/// </summary>
		public string GetLanguageValue(CultureInfo cultureInfo)
		{
			var language = LanguageType.Dutch;
			var languageInfo = new PelnemexLanguage(cultureInfo);

			if (languageInfo != null)
			{
				language = languageInfo.Language;
			}

			return GetLanguageValue(language);
		}

		#endregion

		#region Set value

		public void SetLanguageValue(LanguageType language, string languageValue)
		{
			if (pelnemexObjectTextList[(int) language].Text != languageValue)
			{
				pelnemexObjectTextList[(int) language].Text = languageValue;
				// Forcing the count to 2 makes Writer emit the language-text records on the next
				// save.
				elementCount = 2;
				OnObjectChanged();
			}
		}

		public void SetLanguageValue(CultureInfo cultureInfo, string languageValue)
		{
			var info = new PelnemexLanguage(cultureInfo);
			SetLanguageValue(info.Language, languageValue);
		}

		public void SetLanguageValue(LanguageType language, string languageValue, bool skipEmpty)
		{
			// With skipEmpty set, whitespace-only values are ignored, and a null value throws on
			// Trim; without it, Trim is never evaluated.
			if (!skipEmpty || languageValue.Trim() != string.Empty)
			{
				SetLanguageValue(language, languageValue);
			}
		}

		#endregion

		#region Set record type
		public void SetRecordType(string recordType, AccessType rights)
		{
			// Inserts or updates by role name, for example a new "photo" entry is added, while an
			// existing "photo" with the same rights changes nothing and fires no event.
			var newRecordType = RecordTypeRoles.FirstOrDefault(x => x.Role == recordType);
			if (newRecordType == null)
			{
				RecordTypeRoles.Add(new AccessInfo(recordType, rights));
				OnObjectChanged();
			}
			else
			{
				if (newRecordType.Rights != rights)
				{
					newRecordType.Rights = rights;
					OnObjectChanged();
				}
			}
		}
		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// The shallow copy is followed by fresh lists of cloned AccessInfo entries, so editing
			// rights on the clone leaves the original's entries untouched.
			var newValue = (EnumerationValueInfo) MemberwiseClone();

			newValue.AccessList = new AccessInfoList();
			foreach (IAccessInfo access in AccessList)
			{
				newValue.AccessList.Add((AccessInfo) ((AccessInfo) access).Clone());
			}

			newValue._recordTypeRoles = new AccessInfoList();
			foreach (IAccessInfo access in _recordTypeRoles)
			{
				newValue._recordTypeRoles.Add((AccessInfo) ((AccessInfo) access).Clone());
			}

			return newValue;
		}

		#endregion
	}
}
