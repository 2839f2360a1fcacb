using Pelnemex.Setup.Database;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Pelnemex.Constants;

namespace Pelnemex.Setup.Cbf
{
    /// <summary>
    /// Represents a physical index in physical format (CBF)
    /// </summary>
    public class Index
    {
        /// <summary>
        /// Gets information about the index (from its definition in settings file)
        /// </summary>
        public IndexInfo IndexInformation { get; private set; }

        /// <summary>
        /// Gets the version number of the physicalc index
        /// </summary>
        public int Version { get; private set; }

        /// <summary>
        /// Gets negative version number
        /// </summary>
        public int NegativeVersion { get; private set; }

        /// <summary>
        /// Gets number of trees in the index
        /// </summary>
        public int NumberOfTrees { get; private set; }

        /// <summary>
        /// Gets block size of the physical index
        /// </summary>
        public int InfoBlockSize { get; private set; }

        /// <summary>
        /// Gets node size of the physical index
        /// </summary>
        public int IndexNodeSize { get; private set; }

        /// <summary>
        /// Gets boolean value to indicate if the index has a variable field length
        /// </summary>
        public bool VariableLength { get; private set; }

        /// <summary>
        /// Gets byte array containing filler of the index file
        /// </summary>
        public byte[] Filler { get; private set; }

        /// <summary>
        /// Holds reference binary reader to the physical file
        /// </summary>
        internal BinaryReader Reader;

        /// <summary>
        /// Holds reference to the binary writer to the physical file
        /// </summary>
        internal BinaryWriter Writer;

        /// <summary>
        /// Read from the first 8 bytes of the file: two Int32 values.
        /// </summary>
        private IndexHeader header;

        /// <summary>
        /// Gets the indexheader
        /// E.g. the freelist and end of the file information
        /// </summary>
        public IndexHeader Header
        {
            get { return header; }
        }

        /// <summary>
        /// List of trees contained in the index
        /// </summary>
        private readonly List<Tree> treeList = new List<Tree>();

        /// <summary>
        /// Opens an existing physical index and reads all its properties.
        /// Also analyzes the existing B+ Tree
        /// </summary>
        /// <param name="indexInfo">Information from the definition in the settings file</param>
        public Index(IndexInfo indexInfo)
        {
            // Store the index info
            IndexInformation = indexInfo;

            // Open the index file and create a binary reader instance for it
            FileStream fs = new FileStream(indexInfo.PhysicalPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            // The reader and the writer share one stream, so every read or write moves the
            // position for both.
            Reader = new BinaryReader(fs);
            Writer = new BinaryWriter(fs);

            // Read index information
            if (Reader.BaseStream.Length > 0)
            {
                // Read filesystem information
                header = new IndexHeader(this);
                // IndexHeader has just read offset 0 to 8, so these fields continue at offset 8.
                // Six 16-bit values plus 12 filler bytes end at offset 32.
                Version = Reader.ReadUInt16();
                NegativeVersion = Reader.ReadInt16();
                NumberOfTrees = Reader.ReadUInt16();
                InfoBlockSize = Reader.ReadUInt16();
                IndexNodeSize = Reader.ReadUInt16();
                VariableLength = Reader.ReadUInt16() != 0;
                Filler = Reader.ReadBytes(12);

                // Read the trees  
                for (int i = 0; i < NumberOfTrees; i++)
                {
                    // Trees are numbered from 1, while treeList is zero-based.
                    treeList.Add(new Tree(this, i + 1));
                }
            }
        }

        /// <summary>
        /// Reader and Writer stay null; IndexHeader, Leaf and Node then return early instead of
        /// touching a file.
        /// </summary>
        public Index()
        { }

        /// <summary>
        /// Creates a new index in physical format
        /// </summary>
        /// <param name="indexInfo">Definition from the settings file</param>
        /// <returns></returns>
        public static Index Create(IndexInfo indexInfo)
        {
            // Create index
            Index index = new Index(indexInfo);

            // Open the file for writing and create a binary writer instance
            FileStream fs = new FileStream(indexInfo.PhysicalPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            // The constructor has just created an empty file, so it read no header. This second
            // stream writes the initial block.
            BinaryWriter bw = new BinaryWriter(fs);
            index.Writer = bw;

            // Write initial header information
            index.header = new IndexHeader(index);
            index.header.FreeBlockList = 0;
            index.header.EndOfFileLocation = 0;
            // The header goes at offset 0 and leaves the writer at offset 8, where the fields
            // below belong, in the order the constructor reads them.
            index.header.Write();
            bw.Write((UInt16)cd.C_VERSION);     //  0. init. version
            bw.Write((Int16)cd.C_N_VER);        // -1. init. n_Version
            bw.Write((UInt16)cd.C_N_ROOTS);     //  1. init. n_Trees
            bw.Write((UInt16)cd.C_INFOSIZE);    //  2. init. infoSize
            // The node size is the same BlockSize that Node uses to find a node's offset.
            bw.Write((UInt16)indexInfo.BlockSize);//  3. init. nodeSize
            bw.Write((UInt16)cd.C_DYNA);        //  4. init. dynamic
            for (int i = 0; i < 12; i++) bw.Write((byte)0);


            int treeNumber = 1;
            Tree tree = Tree.Create(index);
            tree.TreeNumber = treeNumber;
            tree.Write();
            // EndOfFileLocation is the next node number to hand out, and node n starts at (n - 1)
            // * BlockSize. A value of 2 puts the next node right after the first block, e.g. at
            // offset 1024 for a 1024-byte block.
            index.header.EndOfFileLocation = 2;
            treeNumber++;

            // A tree named "END LIST" is written after the real tree, with the next tree number.
            Tree fin = new Tree();
            fin.TreeNumber = treeNumber;
            fin.Index = index;
            fin.Name = "END LIST";
            fin.Write();

            // Fill the rest of the first block with zeroes
            while (bw.BaseStream.Position < indexInfo.BlockSize)
            {
                bw.Write((byte)0);
            }

            // Rewritten because the header on disk still holds the zero written before
            // EndOfFileLocation was set to 2.
            index.header.Write();

            fs.Flush();
            fs.Close();
            // From here on, writes go through the reader's stream, so reads and writes share one
            // position again.
            index.Writer = new BinaryWriter(index.Reader.BaseStream);

            return index;
        }

        /// <summary>
        /// Gets the specified tree (from the list of trees within the index)
        /// </summary>
        /// <param name="treeNumber">Number of the tree to get</param>
        /// <returns>Tree that is at the specified position in the list of trees (if any)</returns>
        public Tree GetTree(int treeNumber)
        {
            // Zero-based, so GetTree(0) returns tree number 1.
            return treeList[treeNumber];
        }

        public bool HasPrirefs
        {
            get
            {
                // False for the primary index (first tag "%0") and for file number 999. First()
                // throws when IndexTags is empty.
                return !(this.IndexInformation.IndexTags.First().ToString() == "%0" || this.IndexInformation.FileNumber == 999);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the index is the primary one of the database
        /// </summary>
        public bool IsPrimary {
            get
            {
                return this.IndexInformation.IndexTags.First().ToString() == "%0";
            }
        }
    }

    /// <summary>
    /// Represents the headerblock of an physical Pelnemex index
    /// </summary>
    public class IndexHeader
    {
        /// <summary>
        /// Both values are stored as 32-bit integers, and Write truncates them to int.
        /// </summary>
        private long freeBlockList;
        private long endOfFileLocation;

        public long FreeBlockList
        {
            get { return freeBlockList; }
            set { freeBlockList = value; }
        }

        public long EndOfFileLocation
        {
            get { return endOfFileLocation; }
            set { endOfFileLocation = value; }
        }

        // Keep reference to the Index
        private readonly Index index;

        /// <summary>
        /// Creates a new instance of a physical index headerblock and pre-reads the information in it.
        /// Consumers can keep track of the file usage of the index file using this class.
        /// </summary>
        /// <param name="index">Index to read the headerblock from</param>
        public IndexHeader(Index index)
        {
            this.index = index;
            Read();
        }

        /// <summary>
        /// Reads the headerblock information from the referenced index
        /// </summary>
        public void Read()
        {
            BinaryReader br = index.Reader;
            // An empty file keeps the in-memory values instead of reading past the end.
            if (br == null || br.BaseStream.Length == 0) return;

            br.BaseStream.Seek(0, SeekOrigin.Begin);
            freeBlockList = br.ReadInt32();
            endOfFileLocation = br.ReadInt32();
        }

        /// <summary>
        /// Writes the header block information into the referenced index
        /// </summary>
        public void Write()
        {
            BinaryWriter bw = index.Writer;
            if (bw == null) return;

            // Moves the shared stream to offset 0, so any caller writing afterwards must seek
            // first.
            bw.Seek(0, SeekOrigin.Begin);
            bw.Write((int)freeBlockList);
            bw.Write((int)endOfFileLocation);
        }
    }

    /// <summary>
    /// Represents a physical leaf in the B+ tree
    /// </summary>
    public class Leaf
    {
        private int location;   // Location within a leaf node
        private string keyValue;
        private int longValue;
        private int priref;     // Holds the search priref to traverse the B+ tre
        private int node;       // Leaf in the intermediate node that points to the leaf level


        private Node parentNode;

        public int Location
        {
            get { return location; }
            set { location = value; }
        }

        public string KeyValue
        {
            get { return keyValue; }
            set { keyValue = value; }
        }

        public int LongValue
        {
            get { return longValue; }
            set { longValue = value; }
        }

        public int Priref
        {
            get { return priref; }
            set { priref = value; }
        }

        public int Node
        {
            get { return node; }
            set { node = value; }
        }

        public Node ParentNode
        {
            get { return parentNode; }
            set { parentNode = value; }
        }

        /// <summary>
        /// Creates a new instance of a physical B+ tree leaf
        /// </summary>
        /// <param name="parentNode">Parent node of this leaf</param>
        public Leaf(Node parentNode)
        {
            // Reads one cell at the reader's current position; Node positions the reader before
            // creating its leaves.
            this.parentNode = parentNode;

            BinaryReader br = parentNode.Tree.Index.Reader;
            if (br == null) return;

            // Intermediate cells start with the child node number, and leaf-level cells with the
            // record location.
            if (parentNode.NodeType == Setup.Constants.NodeType.Intermediate)
                node = br.ReadInt32();
            else
                location = br.ReadInt32();

            if (parentNode.Tree.Index.HasPrirefs)
            {
                // At leaf level no separate priref is stored, so the location doubles as the
                // priref.
                if (parentNode.NodeType == Setup.Constants.NodeType.Intermediate)
                    priref = br.ReadInt32();
                else
                    priref = location;
            }

            switch (parentNode.Tree.Index.IndexInformation.PhysicalKeyType)
            {
                case PhysicalIndexType.Text:
                case PhysicalIndexType.Date:
                case PhysicalIndexType.Instype:
                case PhysicalIndexType.Taxterm:
                    byte character;
                    int i = 0;
                    // A key of exactly LogicalKeySize bytes is followed by its terminator, which
                    // the last ReadByte consumes. A size of 4 with key "ABCD" takes five bytes.
                    while ((character = br.ReadByte()) != 0 && i < this.ParentNode.Tree.Index.IndexInformation.LogicalKeySize)
                    {
                        this.keyValue += Convert.ToChar(character);
                        i++;
                    }
                    // A trailing \0 is kept in memory. Write trims it, so a read-then-write does
                    // not add a second one.
                    this.keyValue += "\0";
                    break;
                default:
                    longValue = br.ReadInt32();
                    // In the primary index the numeric key is the priref itself. Write puts it
                    // back from priref.
                    if (parentNode.Tree.Index.IsPrimary)
                    {
                        priref = longValue;
                        longValue = 0;
                    }
                    break;
            }

        }

        public Leaf()
        {
            location = 0;
            priref = 0;
            keyValue = string.Empty;
        }


        public void Write()
        {
            BinaryWriter bw = parentNode.Tree.Index.Writer;
            if (bw == null) return;

            // Mirrors the reader: a leaf-level cell writes only the location, and an intermediate
            // cell adds the priref only when HasPrirefs.
            if (parentNode.NodeType == Setup.Constants.NodeType.Intermediate)
            {
                bw.Write(node);
                if (parentNode.Tree.Index.HasPrirefs)
                    bw.Write(priref);
            }
            else
            {
                bw.Write(location);
            }

            switch (parentNode.Tree.Index.IndexInformation.PhysicalKeyType)
            {
                case PhysicalIndexType.Text:
                case PhysicalIndexType.Date:
                case PhysicalIndexType.Instype:
                case PhysicalIndexType.Taxterm:
                    string key = (keyValue ?? string.Empty).TrimEnd('\0');
                    int keySize = parentNode.Tree.Index.IndexInformation.LogicalKeySize;
                    // The key is cut to LogicalKeySize so the reader's length limit and the
                    // terminator still line up.
                    if (key.Length > keySize) key = key.Substring(0, keySize);
                    foreach (char c in key) bw.Write((byte)c);
                    bw.Write((byte)0);
                    break;
                default:
                    bw.Write(parentNode.Tree.Index.IsPrimary ? priref : longValue);
                    break;
            }
        }

        /// <summary>
        /// Clones the leaf, to 'copy' it
        /// </summary>
        /// <returns>cloned leaf instance</returns>
        public object Clone()
        {
            // ParentNode is not copied; callers set it on the copy.
            Leaf clonedLeaf = new Leaf();
            clonedLeaf.Location = this.Location;
            clonedLeaf.Priref = this.priref;
            clonedLeaf.Node = this.node;
            clonedLeaf.KeyValue = this.keyValue;
            clonedLeaf.LongValue = this.longValue;
            return clonedLeaf;
        }

    } // Leaf

    /// <summary>
    /// Represents a physical node in the B+ tree
    /// </summary>
    public class Node
    {
        private Tree tree;
        private int numberOfLeafs;
        private int nextNode;
        private int previousNode;
        private int nodeNumber;

        public Tree Tree
        {
            get { return tree; }
            set { tree = value; }
        }

        private readonly List<Leaf> leafList;

        private Setup.Constants.NodeType nodeType = Setup.Constants.NodeType.End;

        /// <summary>
        /// Creates a new instance of a physical B+ tree leaf node.
        /// </summary>
        /// <param name="tree">Physical tree where this node is a part of</param>
        public Node(Tree tree)
        {
            this.tree = tree;
            // The list is filled with CellCount empty leaves, because Insert moves cells by index
            // assignment, which needs every slot to exist.
            leafList = new List<Leaf>(tree.CellCount);
            for (int i = 0; i < leafList.Capacity; i++)
            {
                Leaf leaf = new Leaf();
                leaf.ParentNode = this;
                leafList.Add(leaf);
            }
        }

        /// <summary>
        /// Creates a new instance of a physical B+ tree leaf node loaded from a physical index
        /// </summary>
        /// <param name="nodeNumber">Number of the node</param>
        /// <param name="tree">Physical tree where this node is a part of</param>
        public Node(int nodeNumber, Tree tree)
        {
            this.tree = tree;
            this.nodeNumber = nodeNumber;
            leafList = new List<Leaf>(tree.CellCount);
            for (int i = 0; i < leafList.Capacity; i++)
            {
                Leaf leaf = new Leaf();
                leaf.ParentNode = this;
                leafList.Add(leaf);
            }

            //  If the current node is not within boundaries then create a new one
            BinaryReader br = tree.Index.Reader;
            // Node n lives at (n - 1) * BlockSize, e.g. node 3 with 2048-byte blocks is at offset
            // 4096.
            br.BaseStream.Seek((nodeNumber - 1) * tree.Index.IndexInformation.BlockSize, System.IO.SeekOrigin.Begin);
            // A node past the end of the file keeps type End and zero leaves until it is written.
            if (br.BaseStream.Position < br.BaseStream.Length)
            {
                nodeType = (Setup.Constants.NodeType)br.ReadUInt16();
                // The node header is 12 bytes: type, cell count, next node and previous node.
                // Cells follow directly after it.
                numberOfLeafs = br.ReadUInt16();
                nextNode = br.ReadInt32();
                previousNode = br.ReadInt32();

                for (int i = 0; i < numberOfLeafs; i++)
                {
                    Leaf leaf = new Leaf(this);
                    leafList[i] = leaf;
                }
            }
        }

        public void Write()
        {
            BinaryWriter bw = tree.Index.Writer;
            if (bw == null) return;

            bw.BaseStream.Seek((nodeNumber - 1) * tree.Index.IndexInformation.BlockSize, System.IO.SeekOrigin.Begin);
            long position = bw.BaseStream.Position;
            bw.Write((UInt16)nodeType);
            bw.Write((UInt16)numberOfLeafs);
            bw.Write(nextNode);
            bw.Write(previousNode);

            for (int i = 0; i < numberOfLeafs; i++)
            {
                leafList[i].Write();
            }

            // Padding to BlockSize keeps every following node at its computed offset.
            while (bw.BaseStream.Position - position < (long)tree.Index.IndexInformation.BlockSize)
            {
                bw.Write((byte)0);
            }

            return;
        }

        /// <summary>
        /// Gets or sets the type of node
        /// </summary>
        public Setup.Constants.NodeType NodeType
        {
            get { return nodeType; }
            set { nodeType = value; }
        }

        /// <summary>
        /// Gets or sets the number of leafs (of type Leaf)
        /// </summary>
        public int NumberOfLeafs
        {
            get { return numberOfLeafs; }
            set { numberOfLeafs = value; }
        }

        /// <summary>
        /// Gets or sets the next node (sibling) of this node
        /// </summary>
        public int NextNode
        {
            get { return nextNode; }
            set { nextNode = value; }
        }

        /// <summary>
        /// Gets or sets the previous node (sibling) of this node
        /// </summary>
        public int PreviousNode
        {
            get { return previousNode; }
            set { previousNode = value; }
        }

        /// <summary>
        /// Gets or sets the node number of this node
        /// </summary>
        public int NodeNumber
        {
            get { return nodeNumber; }
            set { nodeNumber = value; }
        }

        /// <summary>
        /// Return a list of the leafs within this node
        /// </summary>
        public List<Leaf> LeafList
        {
            get { return leafList; }
        }

        /// <summary>
        /// Binary search for the child to descend into: an exact match, else the first cell with a
        /// larger key, clamped to the last cell. With keys 10, 20, 30, a search for 25 gives the
        /// cell of 30, and 35 also gives the cell of 30.
        /// </summary>
        public int FindNextNode(long priref)
        {
            int first = 0;
            int last = numberOfLeafs - 1;
            int middle = first;
            while (first <= last)
            {
                middle = (first + last) / 2;
                long searchPriref = tree.Index.IsPrimary ? leafList[middle].Priref : leafList[middle].LongValue;
                if (priref < searchPriref)
                {
                    last = middle - 1;
                }
                else if (priref > searchPriref)
                {
                    first = middle + 1;
                } else
                {
                    return leafList[middle].Node;
                }
            }
            return leafList[Math.Min(first, numberOfLeafs - 1)].Node;
        }

        /// <summary>
        /// Returns the index of the matching cell, or the position that keeps the cells sorted: 15
        /// among 10, 20, 30 gives 1. A duplicate is inserted in front of the existing cell.
        /// </summary>
        public int FindLocation(long searchValue)
        {
            int first = 0;
            int last = numberOfLeafs - 1;
            int middle = first;
            while (first <= last)
            {
                middle = (first + last) / 2;
                Leaf current = leafList[middle];
                if (searchValue < current.Priref) {
                    last = middle - 1;
                } else if (searchValue > current.Priref) {
                    first = middle + 1;
                } else {
                    return middle;
                }
            }
            return first;
        }


        /// <summary>
        /// Linear search for the cell that points to the given child; -1 when none does.
        /// </summary>
        public int FindNode(long searchValue)
        {
            for (int i = 0; i < numberOfLeafs; i++)
            {
                if (leafList[i].Node == searchValue) return i;
            }
            return -1;
        }


        /// <summary>
        /// Inserts recursively from this node down. It returns a node split off at this level that
        /// the caller has not linked yet, or null. Children are reloaded from disk on every
        /// descent.
        /// </summary>
        public Pelnemex.Setup.Cbf.Node Insert(int priref, int location, Node parentNode)
        {
            Node splitted = null;
            if (nodeType == Setup.Constants.NodeType.Intermediate)
            {
                int nextNode = FindNextNode(priref);
                Node child = new Node(nextNode, tree);
                splitted = child.Insert(priref, location, this);
            } else
            {
                if (numberOfLeafs >= tree.CellCount) // No space left to add node
                {
                    // The position is taken from the full node before the split. After the split
                    // it tells whether the new cell belongs in the kept half or the new one.
                    int insertAt = this.FindLocation(priref);
                    splitted = Split();
                        
                    //Insert into correct node
                    if (insertAt < this.NumberOfLeafs)
                    {
                        Leaf leafToInsert = new Leaf();
                        leafToInsert.ParentNode = this;
                        leafToInsert.Priref = priref;
                        leafToInsert.Location = location;
                        this.Insert(insertAt, leafToInsert);
                    }
                    else
                    {
                        insertAt = splitted.FindLocation(priref);
                        Leaf leafToInsert = new Leaf();
                        leafToInsert.ParentNode = splitted;
                        leafToInsert.Priref = priref;
                        leafToInsert.Location = location;
                        splitted.Insert(insertAt, leafToInsert);
                    }

                    this.Write();
                    splitted.Write();
                }
                else    // Insert in this node
                {
                    int insertAt = this.FindLocation(priref);
                    Leaf leafToInsert = new Leaf();
                    leafToInsert.ParentNode = this;
                    leafToInsert.Priref = priref;
                    leafToInsert.Location = location;
                    this.Insert(insertAt, leafToInsert);
                    this.Write();
                }
            }

            // If we are a root..
            if (parentNode == null)
            {
                if (splitted != null)
                {
                    // The root was split, so a new intermediate root takes the next node number.
                    // It gets two cells, each keyed by the last priref of one half.
                    Node newRoot = new Node(tree);
                    newRoot.NodeNumber = (int)tree.Index.Header.EndOfFileLocation;
                    newRoot.NodeType = Pelnemex.Setup.Constants.NodeType.Intermediate;
                    tree.Index.Header.EndOfFileLocation++;
                    tree.Index.Header.Write();

                    Leaf leaf = new Leaf();
                    leaf.ParentNode = newRoot;
                    leaf.Node = nodeNumber;
                    leaf.Priref = leafList[numberOfLeafs - 1].Priref;
                    newRoot.Insert(0, leaf);

                    leaf = new Leaf();
                    leaf.ParentNode = newRoot;
                    leaf.Node = splitted.NodeNumber;
                    leaf.Priref = splitted.leafList[splitted.NumberOfLeafs - 1].Priref;
                    newRoot.Insert(1, leaf);

                    newRoot.Write();
                    tree.NodeList.Insert(0, newRoot);
                    tree.RootNode = newRoot.NodeNumber;
                    tree.Write();
                }
                return null;
            }
            else
            {
                // Adjust references from parentnode to child
                Leaf firstLeaf = this.leafList[this.NumberOfLeafs - 1];
                // The parent's cell for this node must carry this node's last key. When it
                // changed, the cell is moved to keep the parent sorted.
                int parentLeafIndex = parentNode.FindNode(this.NodeNumber);
                Leaf currentLeaf = parentNode.leafList[parentLeafIndex];
                if (currentLeaf != null && currentLeaf.Priref != firstLeaf.Priref)
                {
                    Leaf newLeaf = (Leaf)currentLeaf.Clone();
                    newLeaf.ParentNode = parentNode;
                    newLeaf.Priref = firstLeaf.Priref;
                    parentNode.leafList.Remove(currentLeaf);
                    parentNode.NumberOfLeafs--;

                    parentLeafIndex = parentNode.FindLocation(newLeaf.Priref);
                    parentNode.leafList.Insert(parentLeafIndex, newLeaf);
                    parentNode.NumberOfLeafs++;

                    parentNode.Write();
                }
                
                // If there's a  new node in this node, insert it into the parent node, creating a new one if we have to
                if (splitted != null)
                {
                    firstLeaf = splitted.leafList[splitted.numberOfLeafs - 1];
                    parentLeafIndex = parentNode.FindLocation(firstLeaf.Priref);
                    Node newNodeForNewLeaf = null;

                    // A full parent is split first. The split half is returned so the level above
                    // can link it in turn.
                    if (parentNode.NumberOfLeafs >= parentNode.tree.CellCount)
                    {
                        newNodeForNewLeaf = parentNode.Split();
                    }
                    
                    if (parentLeafIndex <= parentNode.NumberOfLeafs)
                    {

                        Leaf newLeaf = new Leaf();
                        newLeaf.ParentNode = parentNode;
                        newLeaf.Node = splitted.NodeNumber;
                        newLeaf.Priref = firstLeaf.Priref;

                        parentNode.Insert(parentLeafIndex, newLeaf);
                        parentNode.Write();
                    }
                    else if (newNodeForNewLeaf != null)
                    {
                        parentLeafIndex = newNodeForNewLeaf.FindLocation(firstLeaf.Priref);

                        Leaf newLeaf = new Leaf();
                        newLeaf.ParentNode = parentNode;
                        newLeaf.Node = splitted.NodeNumber;
                        newLeaf.Priref = firstLeaf.Priref;

                        newNodeForNewLeaf.Insert(parentLeafIndex, newLeaf);
                        newNodeForNewLeaf.Write();
                    }

                    return newNodeForNewLeaf;
                }
            }
            return null;
        }

        /// <summary>
        /// Needs a free slot: numberOfLeafs must be below leafList.Count, or leafList[i + 1] throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int index, Leaf leaf)
        {
            for (int i = numberOfLeafs - 1; i >= index; i--)
            {
                leafList[i + 1] = leafList[i];
            }
            leafList[index] = leaf;
            numberOfLeafs++;
        }

        public Node Split()
        {
            Node newNode = new Node(tree);
            // The new node number is reserved and the header is saved before any node is written.
            newNode.NodeNumber = (int)tree.Index.Header.EndOfFileLocation;
            tree.Index.Header.EndOfFileLocation++;
            tree.Index.Header.Write();

            // With 10 cells, half is 5: cells 4 to 9 (six cells) move to the new node, and this
            // node keeps 4.
            int halfCapacity = numberOfLeafs / 2;
            int j = 0;
            for (int i = halfCapacity - 1; i < numberOfLeafs; i++)
            {
                Leaf currentLeaf = leafList[i];
                Leaf newLeaf = (Leaf)currentLeaf.Clone();
                if (newLeaf.Location == 0) {
                    newLeaf.Location = currentLeaf.Location;
                }
                newLeaf.ParentNode = newNode;
                newNode.Insert(j, newLeaf);
                j++;

                currentLeaf.Location = 0;
                currentLeaf.Priref = 0;
                currentLeaf.Node = 0;
                currentLeaf.KeyValue = string.Empty;
            }

            numberOfLeafs = halfCapacity - 1;

            // The new node goes between this node and its old next sibling. That sibling's
            // PreviousNode is updated on disk below.
            newNode.PreviousNode = this.nodeNumber;
            newNode.NextNode = this.nextNode;
            newNode.NodeType = this.NodeType;
            newNode.Write();
            nextNode = newNode.NodeNumber;
            Write();
            if (newNode.NextNode > 0)
            {
                Node nextNode = new Node(newNode.NextNode, newNode.Tree);
                nextNode.PreviousNode = newNode.NodeNumber;
                nextNode.Write();
            }

            return newNode;
        }
    }

    internal static class cd
    {
        // Fields used in setting and reading the PELNEMEX indices
        internal const int C_N_ROOTS = 1;
        /// <summary>
        /// The first 32 bytes that Create writes: the 8-byte header, six 16-bit values and 12
        /// filler bytes.
        /// </summary>
        internal const int C_INFOSIZE = 32;
        /// <summary>
        /// Written as the flag the constructor reads into VariableLength, where any nonzero value
        /// means true.
        /// </summary>
        internal const int C_DYNA = 1;
        /// <summary>
        /// The negation of C_VERSION, written right after it.
        /// </summary>
        internal const int C_N_VER = -768;
        internal const int C_VERSION = 768;
    }
} // Pelnemex.Setup.Cbf
