using System;
using System.IO;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Constants=Pelnemex.Setup.Constants;

namespace Pelnemex.Setup.Database
{
	/// <summary>
	/// Definition of an internal link of a database: a relation between the records of the same database
	/// (broader/narrower, related, equivalent, use/used for, semantic factor), held in the tags named here.
	/// </summary>
	/// <remarks>
	/// Binary layout (after the type code <see cref="ObjectType.InternalLink"/> and the element count, both Int16):
	/// LinkType (Int16), TermTag, BroaderTermTag, NarrowerTermTag, RelatedTermTag, EquivalentTermTag, UseTermTag,
	/// UsedForTag, SemanticFactorTag, SemanticFactorForTag (strings), SortOrder (Int16), Scope (Int16), FormatString (string);
	/// element i is present when the element count is greater than i. The link control nodes of the link follow as
	/// objects of their own (each node writes its type code, element count and children).
	/// </remarks>
	[Serializable]
	[DataContract]
	[KnownType(typeof(LinkControlNodeCollection))]
	public class InternalLinkInfo : PelnemexObject, IInternalLinkInfo, ICloneable
	{
		#region Declarations

		private InternalLinkType linkType = InternalLinkType.Undefined;
		private string termTag = string.Empty;
		private string broaderTermTag = string.Empty;
		private string narrowerTermTag = string.Empty;
		private string relatedTermTag = string.Empty;
		private string equivalentTermTag = string.Empty;
		private string useTermTag = string.Empty;
		private string usedForTag = string.Empty;
		private string semanticFactorTag = string.Empty;
		private string semanticFactorForTag = string.Empty;
		private SortOrderType sortOrder = SortOrderType.Undefined;
		private Constants.LinkScopeType scope = Constants.LinkScopeType.Undefined;
		private string formatString = string.Empty;
		private ILinkControlNodeCollection nodes;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new internal link with all its elements and no link control nodes.
		/// </summary>
		public InternalLinkInfo()
		{
			// A new link counts all 13 elements, so the Writer writes every one of them even if
			// none is set.
			elementCount = 13;
			SetNodes(new LinkControlNodeCollection());
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the kind of relation of the link.
		/// </summary>
		[DataMember]
		public InternalLinkType LinkType
		{
			get { return linkType; }
			set
			{
				// Assigning the value the property already has changes neither the count nor
				// raises ObjectChanged.
				if (linkType != value)
				{
					linkType = value;
					// The count only ever grows. Setting an element raises it to that element's
					// position, so the element and everything before it are written. For example,
					// a link read with count 2 that then gets Scope set moves to count 12, and
					// elements 2 to 11 are written with their current values (empty strings or
					// Undefined).
					elementCount = Math.Max(elementCount, 1);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the tag of the term the link is made on.
		/// </summary>
		[DataMember]
		public string TermTag
		{
			get { return termTag; }
			set
			{
				if (termTag != value)
				{
					termTag = value;
					// Position 2: TermTag is the second element, so the count must be at least 2
					// for it to be written.
					elementCount = Math.Max(elementCount, 2);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the tag of the broader term.
		/// </summary>
		[DataMember]
		public string BroaderTermTag
		{
			get { return broaderTermTag; }
			set
			{
				if (broaderTermTag != value)
				{
					broaderTermTag = value;
					elementCount = Math.Max(elementCount, 3);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the tag of the narrower term.
		/// </summary>
		[DataMember]
		public string NarrowerTermTag
		{
			get { return narrowerTermTag; }
			set
			{
				if (narrowerTermTag != value)
				{
					narrowerTermTag = value;
					elementCount = Math.Max(elementCount, 4);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the tag of the related term.
		/// </summary>
		[DataMember]
		public string RelatedTermTag
		{
			get { return relatedTermTag; }
			set
			{
				if (relatedTermTag != value)
				{
					relatedTermTag = value;
					elementCount = Math.Max(elementCount, 5);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the tag of the equivalent term.
		/// </summary>
		[DataMember]
		public string EquivalentTermTag
		{
			get { return equivalentTermTag; }
			set
			{
				if (equivalentTermTag != value)
				{
					equivalentTermTag = value;
					elementCount = Math.Max(elementCount, 6);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the tag of the preferred term (use).
		/// </summary>
		[DataMember]
		public string UseTermTag
		{
			get { return useTermTag; }
			set
			{
				if (useTermTag != value)
				{
					useTermTag = value;
					elementCount = Math.Max(elementCount, 7);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the tag of the non-preferred terms (used for).
		/// </summary>
		[DataMember]
		public string UsedForTag
		{
			get { return usedForTag; }
			set
			{
				if (usedForTag != value)
				{
					usedForTag = value;
					elementCount = Math.Max(elementCount, 8);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the tag of the semantic factor.
		/// </summary>
		[DataMember]
		public string SemanticFactorTag
		{
			get { return semanticFactorTag; }
			set
			{
				if (semanticFactorTag != value)
				{
					semanticFactorTag = value;
					elementCount = Math.Max(elementCount, 9);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the tag of the terms the term is a semantic factor for.
		/// </summary>
		[DataMember]
		public string SemanticFactorForTag
		{
			get { return semanticFactorForTag; }
			set
			{
				if (semanticFactorForTag != value)
				{
					semanticFactorForTag = value;
					elementCount = Math.Max(elementCount, 10);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the order in which the linked terms are sorted.
		/// </summary>
		[DataMember]
		public SortOrderType SortOrder
		{
			get { return sortOrder; }
			set
			{
				if (sortOrder != value)
				{
					sortOrder = value;
					elementCount = Math.Max(elementCount, 11);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the scope of the link: the whole database or one dataset.
		/// </summary>
		[DataMember]
		public Constants.LinkScopeType Scope
		{
			get { return scope; }
			set
			{
				if (scope != value)
				{
					scope = value;
					elementCount = Math.Max(elementCount, 12);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the format string the linked terms are shown with.
		/// </summary>
		[DataMember]
		public string FormatString
		{
			get { return formatString; }
			set
			{
				if (formatString != value)
				{
					formatString = value;
					// FormatString is the last element, so setting it makes the count 13 and every
					// element is written.
					elementCount = Math.Max(elementCount, 13);
					OnObjectChanged();
				}
			}
		}

		/// <summary>
		/// Gets the root link control nodes of the link (each node holds its child nodes).
		/// </summary>
		[DataMember]
		public ILinkControlNodeCollection Nodes
		{
			get { return nodes; }
			private set { SetNodes(value); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Adds a link control node read after this link: a node without parent becomes a root node,
		/// otherwise it goes under the node with its parent ID.
		/// </summary>
		/// <param name="linkControlNode">The node to add.</param>
		public void Add(LinkControlNode linkControlNode)
		{
			if (linkControlNode == null)
			{
				return;
			}

			// Fields can be null here when the object was built without its constructor, as the
			// data contract serializer does.
			if (nodes == null)
			{
				SetNodes(new LinkControlNodeCollection());
			}

			var collection = nodes as LinkControlNodeCollection;
			if (collection != null)
			{
				// AddNode puts a node that has a parent under the node with that parent ID; plain
				// Add is used only for other collection types.
				collection.AddNode(linkControlNode);
			}
			else
			{
				nodes.Add(linkControlNode);
			}
		}

		/// <summary>
		/// Tells whether the field is one of the relation fields of this link.
		/// </summary>
		/// <param name="field">The field to look for.</param>
		/// <returns>True if the tag (or link reference tag) of the field is one of the relation tags of the link.</returns>
		public bool ContainsField(IFieldInfo field)
		{
			if (field == null)
			{
				return false;
			}

			// TermTag is deliberately left out; only the relation tags count.
			string[] tags =
			{
				broaderTermTag, narrowerTermTag, relatedTermTag, equivalentTermTag,
				useTermTag, usedForTag, semanticFactorTag, semanticFactorForTag
			};

			foreach (string tag in tags)
			{
				// Unset relation tags are skipped, so a field with an empty tag never matches
				// them.
				if (String.IsNullOrEmpty(tag))
				{
					continue;
				}

				// LinkRefTag is compared only when it is set, so a field without one matches on
				// its Tag alone.
				if (tag == field.Tag || (!String.IsNullOrEmpty(field.LinkRefTag) && tag == field.LinkRefTag))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the kind of link and its term tag.
		/// </summary>
		public override string ToString()
		{
			return linkType + ", " + termTag;
		}

		/// <summary>
		/// Reads the elements of the link (as many as the element count says).
		/// </summary>
		/// <param name="binaryReader">Input stream</param>
		/// <param name="characterSet">Character set specification</param>
		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
		{
			// elementCount must already hold the count read from the stream; this method does not
			// read the type code or the count. Element i is read only when the count is greater
			// than i, so a record with count 2 sets only LinkType and TermTag and leaves the rest
			// at their defaults. The order must match the Writer exactly, and any new element must
			// go after FormatString.
			if (elementCount > 0) linkType = (InternalLinkType)binaryReader.ReadInt16();
			if (elementCount > 1) termTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 2) broaderTermTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 3) narrowerTermTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 4) relatedTermTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 5) equivalentTermTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 6) useTermTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 7) usedForTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 8) semanticFactorTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 9) semanticFactorForTag = PelnemexFileIO.StringReader(binaryReader, characterSet);
			if (elementCount > 10) sortOrder = (SortOrderType)binaryReader.ReadInt16();
			if (elementCount > 11) scope = (Constants.LinkScopeType)binaryReader.ReadInt16();
			if (elementCount > 12) formatString = PelnemexFileIO.StringReader(binaryReader, characterSet);
		}

		/// <summary>
		/// Writes the link: its type code, element count and elements, then its link control nodes.
		/// </summary>
		/// <param name="binaryWriter">Output stream</param>
		/// <param name="characterSet">Character set specification</param>
		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
			binaryWriter.Write((short)ObjectType.InternalLink);
			binaryWriter.Write((short)elementCount);

			// Each element is written only when the count is greater than its index, in the same
			// order the Reader expects. The enums are written as Int16, so their values must fit
			// in a short.
			if (elementCount > 0) binaryWriter.Write((short)linkType);
			if (elementCount > 1) PelnemexFileIO.StringWriter(binaryWriter, characterSet, termTag);
			if (elementCount > 2) PelnemexFileIO.StringWriter(binaryWriter, characterSet, broaderTermTag);
			if (elementCount > 3) PelnemexFileIO.StringWriter(binaryWriter, characterSet, narrowerTermTag);
			if (elementCount > 4) PelnemexFileIO.StringWriter(binaryWriter, characterSet, relatedTermTag);
			if (elementCount > 5) PelnemexFileIO.StringWriter(binaryWriter, characterSet, equivalentTermTag);
			if (elementCount > 6) PelnemexFileIO.StringWriter(binaryWriter, characterSet, useTermTag);
			if (elementCount > 7) PelnemexFileIO.StringWriter(binaryWriter, characterSet, usedForTag);
			if (elementCount > 8) PelnemexFileIO.StringWriter(binaryWriter, characterSet, semanticFactorTag);
			if (elementCount > 9) PelnemexFileIO.StringWriter(binaryWriter, characterSet, semanticFactorForTag);
			if (elementCount > 10) binaryWriter.Write((short)sortOrder);
			if (elementCount > 11) binaryWriter.Write((short)scope);
			if (elementCount > 12) PelnemexFileIO.StringWriter(binaryWriter, characterSet, formatString);

			// The root nodes; each node writes its own children.
			if (nodes != null)
			{
				foreach (ILinkControlNode node in nodes)
				{
					var linkControlNode = node as LinkControlNode;
					if (linkControlNode != null)
					{
						linkControlNode.Writer(binaryWriter, characterSet);
					}
				}
			}
		}

		/// <summary>
		/// Returns a copy of the link with copies of its link control nodes and without event handlers.
		/// </summary>
		/// <returns>The copy.</returns>
		public object Clone()
		{
			// MemberwiseClone shares the nodes collection and the event handlers with the
			// original. The handlers are cleared, and the clone gets a collection of its own so
			// that node changes are reported by the clone.
			var internalLinkInfo = (InternalLinkInfo)MemberwiseClone();
			internalLinkInfo.ResetHandlers();

			var nodesCopy = new LinkControlNodeCollection();
			if (nodes != null)
			{
				foreach (ILinkControlNode node in nodes)
				{
					var linkControlNode = node as LinkControlNode;
					// A node that is not a LinkControlNode cannot be cloned here, so the copy
					// holds that same instance.
					nodesCopy.Add(linkControlNode != null ? (ILinkControlNode)linkControlNode.Clone() : node);
				}
			}
			internalLinkInfo.SetNodes(nodesCopy);

			return internalLinkInfo;
		}

		/// <summary>
		/// Nothing to validate.
		/// </summary>
		public override void Validate()
		{
		}

		private void SetNodes(ILinkControlNodeCollection value)
		{
			// A null value is replaced by an empty collection. The handler captures this instance,
			// so changes to the nodes raise ObjectChanged on the owning link.
			nodes = value ?? new LinkControlNodeCollection();
			var notifying = nodes as LinkControlNodeCollection;
			if (notifying != null)
			{
				notifying.CollectionChanged += (s, e) => OnObjectChanged();
			}
		}

		private void OnObjectChanged()
		{
			if (ObjectChanged != null)
			{
				ObjectChanged(this);
			}
		}

		#endregion
	}
}
