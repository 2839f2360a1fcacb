/*
 * Describes one B-tree of an index file and walks it. Each tree has a 32-byte descriptor (root
 * node offset, 8-byte name, block size, key length, cell count, variable-length flag and 12 filler
 * bytes) kept at TreeNumber times 32 in the index's stream. Find and FindNode descend from the
 * root through intermediate Node objects, by priref or by key text; Insert creates the root on
 * first use and otherwise hands the pair to the root node.
 */
namespace Pelnemex.Setup.Cbf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Pelnemex.Constants;

    /// <summary>
    /// Representation of an index tree
    /// </summary>
    public class Tree
    {
        private Index index;
        private readonly List<Node> nodeList = new List<Node>();
        /// <summary>
        /// Offset of the root node; 0 means the tree is still empty, which Find and Insert test
        /// for.
        /// </summary>
        private int rootNode;

        /// <summary>
        /// Gets or sets the Index
        /// </summary>
        public Index Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        /// <summary>
        /// Gets the NodeList
        /// </summary>
        public List<Node> NodeList
        {
            get { return this.nodeList; }
        }

        /// <summary>
        /// Gets or sets the RootNode
        /// </summary>
        public int RootNode
        {
            get { return this.rootNode; }
            set { this.rootNode = value; }
        }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the BlockSize
        /// </summary>
        public int BlockSize { get; set; }

        /// <summary>
        /// Gets the KeyLength
        /// </summary>
        public int KeyLength { get; private set; }

        /// <summary>
        /// Gets the CellCount
        /// </summary>
        public int CellCount { get; private set; }

        /// <summary>
        /// Gets the VariableLength
        /// </summary>
        public bool VariableLength { get; private set; }

        /// <summary>
        /// Gets the Filler
        /// </summary>
        public byte[] Filler { get; private set; }

        /// <summary>
        /// Gets or sets the TreeNumber
        /// </summary>
        public int TreeNumber { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Tree"/> class
        /// </summary>
        public Tree(Index index, int treeNumber)
        {
            this.index = index;
            this.TreeNumber = treeNumber;
            // Reads the descriptor at once, from wherever the index reader is currently
            // positioned.
            this.Read();
        }

        public Tree()
        {
            this.BlockSize = 0;
            this.CellCount = 0;
            this.KeyLength = 0;
            this.VariableLength = false;
            this.Name = string.Empty;
        }

        /// <summary>
        /// Read the tree information
        /// </summary>
        public void Read()
        {
            // Reads from the current position, so the caller must seek to the descriptor first;
            // the 4+8+8+12 bytes fill the 32-byte slot that Write seeks to.
            BinaryReader reader = this.index.Reader;

            this.rootNode = reader.ReadInt32();
            for (int i = 0; i < 8; i++)
            {
                byte c = reader.ReadByte();
                // Each of the 8 name bytes becomes one character, zero bytes included, so a short
                // name keeps trailing NUL characters.
                this.Name = this.Name + ((char)c).ToString();
            }

            this.BlockSize = reader.ReadUInt16();
            this.KeyLength = reader.ReadUInt16();
            this.CellCount = reader.ReadUInt16();
            this.VariableLength = reader.ReadUInt16() != 0;

            this.Filler = reader.ReadBytes(12);
        }

        public void Write()
        {
            // Does nothing without a writer. Names longer than 8 characters are cut and shorter
            // ones padded with zero bytes, each character stored as its low byte.
            var writer = this.index.Writer;
            if (writer != null)
            {
                writer.BaseStream.Seek(this.TreeNumber * 32, SeekOrigin.Begin);

                writer.Write(this.rootNode);
                for (int i = 0; i < 8; i++)
                {
                    writer.Write((i < this.Name.Length) ? (byte)this.Name[i] : (byte)0);
                }

                writer.Write((ushort)this.BlockSize);
                writer.Write((ushort)this.KeyLength);
                writer.Write((ushort)this.CellCount);
                writer.Write((ushort)(this.VariableLength ? 1 : 0));

                for (int i = 0; i < 12; ++i)
                {
                    writer.Write((byte)0);
                }
            }
        }

        /// <summary>
        /// Builds a descriptor in memory from the index settings without writing it. Cells per
        /// block are what fits after 16 bytes: text keys take 4 + key length + 1 bytes each and
        /// long-integer keys 8, so a 1024-byte block with 35-byte keys holds 1008/40 = 25 cells, or
        /// 126 for integers.
        /// </summary>
        public static Tree Create(Index index)
        {
            var tree = new Tree();
            tree.index = index;
            tree.rootNode = 0;
            tree.Name = index.IndexInformation.IndexName;
            tree.BlockSize = index.IndexInformation.BlockSize;
            tree.KeyLength = index.IndexInformation.PhysicalKeySize;
            if (index.IndexInformation.PhysicalKeyType != PhysicalIndexType.LongIntegerIndex)
            {
                tree.CellCount = (tree.BlockSize - 8 - 8) / (4 + tree.KeyLength + 1);
            }
            else
            {
                tree.CellCount = (tree.BlockSize - 8 - 8) / 8;
            }

            tree.VariableLength = true;

            return tree;
        }

        /// <summary>
        /// Follows FindNextNode through intermediate nodes down to a leaf node and returns the leaf
        /// at FindLocation; an empty tree gives null.
        /// </summary>
        public Leaf Find(long priref)
        {
            if (this.rootNode > 0)
            {
                // Go down the tree from the root until we find a leaf.
                var node = new Node(this.rootNode, this);
                while (node.NodeType == Setup.Constants.NodeType.Intermediate)
                {
                    node = new Node(node.FindNextNode(priref), this);
                }

                var location = node.FindLocation(priref);
                return node.LeafList[location];
            }

            return null;
        }

        public void Insert(long priref, long location)
        {
            Node node = null;
            // If there is no root node, create one.
            if (this.rootNode > 0)
            {
                // Go down the tree from the root until we find a node.
                node = new Node(this.rootNode, this);
                // Priref and location are cast to int, so values beyond 32 bits wrap.
                node.Insert((int)priref, (int)location, null);
            }
            else
            {
                // Create the root entry.
                node = new Node((int)this.index.Header.EndOfFileLocation, this);
                // First insert: a root node goes at the index's end-of-file location, seeded with
                // a leaf whose priref is int.MaxValue, not below any int priref. The node is
                // written before the descriptor that points at it, and the end-of-file location is
                // advanced by one and saved before the real pair goes in.
                var leaf = new Leaf();
                leaf.ParentNode = node;
                leaf.Location = 0;
                leaf.Priref = int.MaxValue;
                node.Insert(0, leaf);
                node.Write();
                this.rootNode = (int)this.index.Header.EndOfFileLocation;
                this.nodeList.Add(node);
                this.Write();
                ++this.index.Header.EndOfFileLocation;
                this.index.Header.Write();
                node.Insert((int)priref, (int)location, null);
            }
        }

        /// <summary>
        /// Descends from the node at offset by key text. In each intermediate node a
        /// case-insensitive invariant binary search picks the first leaf whose key is not less than
        /// the search value, or the last leaf when the value is beyond every key, and follows that
        /// leaf's child. With keys b, d, f, "c" ends with low 1 (leaf d) and "z" ends at 3, clamped
        /// to 2 (leaf f).
        /// </summary>
        public Node FindNode(int offset, object searchValue)
        {
            var node = new Node(offset, this);
            if (node != null)
            {
                // Loop until we find node that contains the number pair.
                var s = searchValue.ToString().ToLower();
                while (node.NodeType == Setup.Constants.NodeType.Intermediate)
                {
                    int low = 0;
                    int high = node.NumberOfLeafs - 1;
                    int mid = 0;
                    int comparison;
                    Leaf leaf;
                    while (low <= high)
                    {
                        mid = (low + high) / 2;
                        leaf = node.LeafList[mid];

                        comparison = string.Compare(s, leaf.KeyValue, true, System.Globalization.CultureInfo.InvariantCulture);
                        if (comparison < 0)
                        {
                            high = mid - 1;
                        }
                        else if (comparison > 0)
                        {
                            low = mid + 1;
                        }
                        else
                        {
                            low = mid;
                            break;
                        }
                    }

                    leaf = node.LeafList[Math.Min(low, node.NumberOfLeafs - 1)];
                    node = new Node(leaf.Node, node.Tree);
                }
            }

            return node;
        }
    }
}
