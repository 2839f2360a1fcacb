/*
 * Holds an output job definition and saves it to, and loads it from, a binary record whose
 * optional trailing values are switched on by `elementCount`. The definition covers the ADAPL
 * name, template and template type, per-language comments, style sheets, XML type, print service
 * URL and requested fields. Setters raise the change event only when the value really changes.
 * `Writer` first adjusts `elementCount` to match which optional values are set, then writes the
 * type, the count and the gated values. After these it writes access entries, extra texts, extra
 * comments and requested fields as separate records. `Reader` reads the same gated values in the
 * same order, using `elementCount` as it stands before the call.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;

namespace Pelnemex.Setup.Application
{
	[Serializable]
	public abstract class PelnemexJobInfo : PelnemexObject
	{
		#region Fields

		/// <summary>
		/// Returned by `TypeOfObject` and written as the first short of the main record; no code in
		/// this class assigns it.
		/// </summary>
		protected ObjectType objectType;

		TemplateType templateType;
		PelnemexXmlType xmlType = PelnemexXmlType.Undefined;

		String adapl = String.Empty;
		String template = String.Empty;
		LanguageTextCollection comments = new LanguageTextCollection();

		StyleSheetCollection styleSheetList = new StyleSheetCollection();

		String printServiceUrl = null;

		/// <summary>
		/// Starts at 1 because slot 0 holds the main comment, which goes into the main record body.
		/// </summary>
		int commentIndex = 1;

		#endregion

		#region Constructor
		public PelnemexJobInfo()
		{
			// One empty entry per `LanguageType` value, so `comments[0]` exists for `Reader`,
			// `Writer` and `NeutralComment`, and `AddComment` has slots to fill.
			foreach (LanguageType language in Enum.GetValues(typeof(LanguageType)))
			{
				comments.Add(new LanguageText(language, String.Empty));
			}

			// Any change to the requested fields list is forwarded as a change of this object.
			this.RequestedFields = new TagInfoList();
			(RequestedFields as TagInfoList).CollectionChanged += (s, e) => this.OnObjectChanged(s);
		}

		#endregion

		#region Properties and methods
		public ObjectType TypeOfObject
		{
			get { return objectType; }
		}

		/// <summary>
		/// Adds text to Comments but in reverse order (ends with Neutral language i.e. Default language)
		/// </summary>
		/// <param name="text"></param>
		public void AddComment(string text)
		{
			// Calls past the last slot are ignored; with four entries, the first three calls fill
			// slots 1 to 3 and a fourth does nothing.
			if (commentIndex < Comments.Count)
			{
				Comments[commentIndex++].Text = text;
			}
		}


		/// <summary>
		/// To be used with DocumentSteam only
		/// </summary>
		[DataMember]
		public string Adapl
		{
			get { return adapl; }
			set
			{
				if (adapl != value)
				{
					adapl = value;
					OnObjectChanged();
				}
			}
		}

		void OnObjectChanged()
		{
			// `ObjectChanged` is null when nothing has subscribed, so it is raised only if a
			// handler exists.
			if (ObjectChanged != null)
				ObjectChanged(this);
		}
		[DataMember]
		public string Template
		{
			get { return template; }
			set
			{
				if (template != value)
				{
					template = value;
					OnObjectChanged();
				}
			}
		}

		[DataMember]
		public TemplateType TemplateType
		{
			get { return templateType; }
			set
			{
				if (templateType != value)
				{
					templateType = value;
					OnObjectChanged();
				}
			}
		}

		public LanguageTextCollection Comments
		{
			get { return comments; }
			set
			{
				// Replacing the collection raises no change event and leaves `commentIndex` as it
				// was.
				comments = value;
			}
		}

		[IgnoreDataMember]
		public string NeutralComment
		{
			// The null check covers a missing collection but not an empty one.
			get { return comments?[0].Text; }
		}

		[DataMember]
		public StyleSheetCollection StyleSheetList
		{
			get { return styleSheetList; }
			set { styleSheetList = value; }
		}

		[DataMember]
		public PelnemexXmlType XmlType
		{
			get { return xmlType; }
			set
			{
				if (value != xmlType)
				{
					xmlType = value;

					// Raising the count to at least 10 lets `Writer` keep the XML type in the
					// record.
					elementCount = Math.Max(elementCount, 10);
					OnObjectChanged();
				}
			}
		}

		public ITagInfoList RequestedFields { get; private set; }

		[DataMember]
		public string PrintServiceUrl
		{
			get
			{
				return printServiceUrl;
			}
			set
			{
				if (value != printServiceUrl)
				{
					printServiceUrl = value;
					// A count of at least 12 makes `Writer` emit the URL, and the clamping in
					// `Writer` is skipped while a URL is set.
					elementCount = Math.Max(elementCount, 12);
					OnObjectChanged();
				}
			}
		}

		#endregion

		#region IPelnemexObject members
		public override string GetDescription(LanguageType language)
		{
			// Falls back to the ADAPL name, then the template, when the base text is empty.
			string description = base.GetDescription(language);

			if (string.IsNullOrEmpty(description))
			{
				description = adapl;
				if (string.IsNullOrEmpty(description))
				{
					description = template;
				}
			}

			return description;
		}

		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			// adapl
			adapl = PelnemexFileIO.StringReader(binaryReader, characterSet);

			// A count of 2 or less means the record holds only the ADAPL name.
			if (elementCount > 2)
			{
				// template
				template = PelnemexFileIO.StringReader(binaryReader, characterSet);
				// Text
				pelnemexObjectTextList[0].Text = PelnemexFileIO.StringReader(binaryReader, characterSet);
				// Comment
				comments[0].Text = PelnemexFileIO.StringReader(binaryReader, characterSet);

				// Template type
				templateType = (TemplateType)binaryReader.ReadInt16();
			}

			// StyleSheet
			if (elementCount > 8)
			{
				styleSheetList.FromString(PelnemexFileIO.StringReader(binaryReader, characterSet));
			}

			// XML type
			if (elementCount > 9)
			{
				xmlType = (PelnemexXmlType)binaryReader.ReadInt16();
			}

			// Print Web Service
			if (elementCount > 11)
			{
				printServiceUrl = PelnemexFileIO.StringReader(binaryReader, characterSet);
			}
		}

		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			// Example: with no URL, a count of 12, no style sheets and an undefined XML type, the
			// count becomes min(12,10)=10 and then min(10,8)=8, so neither value is written. With
			// style sheets present, the count becomes max(10,9)=10 and is then cut to 9, so style
			// sheets are written but the XML type is not.
			if (string.IsNullOrWhiteSpace(printServiceUrl))
			{
				elementCount = Math.Min(elementCount, 10);
				elementCount = ((styleSheetList.Count == 0 && this.xmlType == PelnemexXmlType.Undefined) ? Math.Min(elementCount, 8) : Math.Max(elementCount, 9));
				if (elementCount > 9)
				{
					if (this.xmlType == PelnemexXmlType.Undefined)
						elementCount = Math.Min(elementCount, 9);
				}
			}

			// The count written here must match the gated writes below, because `Reader` uses it
			// to decide what follows.
			binaryWriter.Write((short)objectType);
			binaryWriter.Write((short)elementCount);

			// adapl
			PelnemexFileIO.StringWriter(binaryWriter, characterSet, adapl);

			if (elementCount > 2)
			{
				// template
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, template);
				// Text
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[0].Text);
				// Comment
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, comments[0].Text);

				//- TemplateType
				binaryWriter.Write((short)templateType);
			}

			// StyleSheet
			if (elementCount > 8)
			{
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, styleSheetList.ToString());
			}

			// XML type
			if (elementCount > 9)
			{
				binaryWriter.Write((short)xmlType);
			}

			// PrintWebService
			if (elementCount > 11)
			{
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, printServiceUrl);
			}

			//- access list
			foreach (AccessInfo access in AccessList)
			{
				// Each access entry is changed in place to carry the role type before it is
				// written.
				access.ObjectType = ObjectType.OutputJobRole;
				access.Writer(binaryWriter, characterSet);
			}

			//- Texts
			for (int index = 1; index < pelnemexObjectTextList.Count; index++)
			{
				// Texts from index 1 on each become a one-value title record, since index 0 is
				// already in the main body.
				binaryWriter.Write((short)ObjectType.OutputJobTitle);
				binaryWriter.Write((short)1);
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, pelnemexObjectTextList[index].Text);
			}

			//- Comments
			for (int index = 1; index < comments.Count; index++)
			{
				// Comments from index 1 on each become a one-value description record, for the
				// same reason.
				binaryWriter.Write((short)ObjectType.OutputJobDescription);
				binaryWriter.Write((short)1);
				PelnemexFileIO.StringWriter(binaryWriter, characterSet, comments[index].Text);
			}

			//- RequestedFields
			foreach (ITagInfo tagInfo in this.RequestedFields)
			{
				((TagInfo)tagInfo).Writer(binaryWriter, characterSet);
			}
		}

		#endregion

		#region IClonable Members

		public object Clone()
		{
			// `MemberwiseClone` shares every reference field, so each collection is replaced by
			// its own copy. The clone's requested fields list is also hooked up so that it
			// notifies the clone.
			var clone = (PelnemexJobInfo)MemberwiseClone();
			clone.AccessList = (AccessInfoList)((ICloneable)AccessList).Clone();
			clone.Comments = (LanguageTextCollection)comments.Clone();
			clone.StyleSheetList = (StyleSheetCollection)styleSheetList.Clone();
			clone.RequestedFields = (TagInfoList)((TagInfoList)RequestedFields).Clone();
			(clone.RequestedFields as TagInfoList).CollectionChanged += (s, e) => clone.OnObjectChanged(s);

			return clone;
		}

		#endregion
	}
}
