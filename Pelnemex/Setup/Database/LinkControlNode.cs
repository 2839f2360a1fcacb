using System;
using System.Runtime.Serialization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup.Database {

    /// <summary>
    /// This is information about a search tree.
    /// It is designed to link to other database using indirect relationships.
    /// </summary>
    [Serializable]
    [DataContract]
    public class LinkControlNode : PelnemexObject, ILinkControlNode, ICloneable {
        #region Constructors

        /// <summary>
        /// Initializes a new node with a new ID and an empty collection of child nodes.
        /// </summary>
        public LinkControlNode() {
            // A new node starts with a count of 2, so it writes its name and ID. The parent ID is
            // written only after ParentId is set, which raises the count to 3.
            elementCount = 2;
            id = Guid.NewGuid();
            Nodes = new LinkControlNodeCollection();
            ((LinkControlNodeCollection)Nodes).CollectionChanged += (s, e) =>
                OnObjectChanged();
        }
        #endregion Constructors

        #region Properties

        #region ILinkControlNode Members

        /// <summary>
        /// Get and Set the Node Name
        /// </summary>
        [DataMember]
        public string Name {
            get {
                return name;
            }
            set {
                if (name != value) {
                    name = value;
                    // The count is raised and never lowered here, so naming a node keeps any ID or
                    // parent ID already counted for writing.
                    elementCount = Math.Max(ElementCount, 1);
                    OnObjectChanged();
                }
            }
        }
        string name;

        /// <summary>
        /// Get and Set the Node ID
        /// </summary>
        [DataMember]
        public Guid ID {
            get {
                return id;
            }
            set {
                if (value != id) {
                    id = value;
                    // Setting the ID means at least the name and the ID are serialized. Only
                    // Writer lowers the count again.
                    elementCount = Math.Max(elementCount, 2);
                    OnObjectChanged();
                }
            }
        }

        Guid id;
        /// <summary>
        /// Get and Set the Parent Node ID
        /// </summary>
        [DataMember]
        public Guid ParentId {
            get {
                return parentId;
            }
            set {
                if (parentId != value) {
                    parentId = value;
                    // A set parent ID makes all three fields count. Writer still drops it again if
                    // the value is Guid.Empty.
                    elementCount = Math.Max(elementCount, 3);
                    OnObjectChanged();
                }
            }
        }
        Guid parentId;


        /// <summary>
        /// A collection of ids for related nodes
        /// </summary>
        [DataMember]
        public ILinkControlNodeCollection Nodes {
            get {
                return nodes;
            }
            set {
                if (nodes != value) {
                    nodes = value;
                }
            }
        }
        ILinkControlNodeCollection nodes;
        #endregion ILinkControlNode Members 

        /// <summary>
        /// This does nothing when no handler is attached, so changes made before anyone subscribes
        /// go unreported.
        /// </summary>
        void OnObjectChanged() {
            if (ObjectChanged != null) {
                ObjectChanged(this);
            }
        }
        #endregion Properties 

        #region Methods
        /// <summary>
        /// See the overridden method within the abstract class
        /// </summary>
        /// <param name="binaryReader">System.IO.BinaryReader instance</param>
        /// <param name="characterSet">The character set used</param>
        public override void Reader(System.IO.BinaryReader binaryReader, CharacterSet characterSet) {
            // This must read the fields in the order Writer writes them: name, ID, parent ID. It
            // uses the instance's current count. It reads neither the type/count header nor the
            // child nodes that Writer emits.
            if (elementCount > 0) {
                name = StringReader(binaryReader, characterSet);
            }
            if (elementCount > 1) {
                id = GuidReader(binaryReader, characterSet);
            }
            if (elementCount > 2) {
                parentId = GuidReader(binaryReader, characterSet);
            }
        }

        /// <summary>
        /// See the overridden method within the abstract class
        /// </summary>
        public override void Validate() {
        }

        /// <summary>
        /// Checks whether the guid given is null or empty.
        /// </summary>
        /// <param name="guid">The Guid to check.</param>
        /// <returns>True if the Guid is null or empty, false otherwise.</returns>
        public static bool GuidNullOrEmpty(Guid guid) {
            // Guid is a value type and can never be null, so the only value counted as missing is
            // Guid.Empty.
            return guid == Guid.Empty;
        }

        /// <summary>
        /// See the overridden method within the abstract class
        /// </summary>
        /// <param name="binaryWriter">System.IO.BinaryWriter instance</param>
        /// <param name="characterSet">The character set used</param>
        public override void Writer(System.IO.BinaryWriter binaryWriter, CharacterSet characterSet) {
            // Setup this node to not write unnecessary blanks.
            if (GuidNullOrEmpty(parentId)) {
                // Trailing empty GUIDs are trimmed so they are not written. For example, a count
                // of 3 with an empty parent ID becomes 2, and becomes 1 if the ID is also empty.
                // An empty ID before a set parent ID is still written. The stored count stays
                // lowered after the write.
                elementCount = Math.Min(elementCount, 2);
                if (GuidNullOrEmpty(id)) {
                    elementCount = Math.Min(elementCount, 1);
                }
            }

            // The header is written before the fields: the object type, then the count, each as a
            // 16-bit value.
            binaryWriter.Write((short)ObjectType.LinkControl);
            binaryWriter.Write((short)elementCount);

            // Write values based on calculated elementCount
            if (elementCount > 0) {
                StringWriter(binaryWriter, characterSet, name);
            }
            if (elementCount > 1) {
                GuidWriter(binaryWriter, characterSet, id);
            }
            if (elementCount > 2) {
                GuidWriter(binaryWriter, characterSet, parentId);
            }

            // Write all nodes
            foreach (LinkControlNode linkControlNode in Nodes) {
                // Children are written after this node's own fields, each with its own header,
                // recursing depth-first. Every entry must be a LinkControlNode, because the
                // foreach cast throws InvalidCastException otherwise.
                linkControlNode.Writer(binaryWriter, characterSet);
            }
        }

        /// <summary>
        /// Do a deep copy of the object
        /// </summary>
        /// <returns>System.Object</returns>
        public object Clone() {
            // The shallow copy keeps the same ID, name, parent ID and count. Only the child
            // collection is replaced below, so the two nodes never share children.
            var linkControlNode = MemberwiseClone() as LinkControlNode;
            // Make new collection, and copy all nodes if any, 
            linkControlNode.Nodes = new LinkControlNodeCollection();
            if (Nodes.Count > 0) {
                foreach (LinkControlNode controlNode in Nodes) {
                    // Each child is cloned recursively, so the whole subtree is copied and every
                    // copy keeps its original ID.
                    linkControlNode.Nodes.Add((LinkControlNode)controlNode.Clone());
                }
            }

            return linkControlNode;
        }
        #endregion Methods
    }
}
