/*
 * Produces the index element used in documentation output, and derives an index's physical key
 * size and type from its logical key type. ToXml writes the name, block size, logical type as a
 * number plus name attribute, logical length, file name and the list of index tags.
 * SetPhysicalKeyProperties writes PhysicalKeySize and PhysicalKeyType back onto the IndexInfo. It
 * chooses UTF-8 or ASCII keys by the owning database's LocaleID.
 */
using System;
using System.Xml.Linq;

using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Database;

namespace Pelnemex.Setup.Helper.Extensions
{
    public static class IndexInfoExtensions
    {
        public static XElement ToXml(this IndexInfo indexInfo)
        {
            XElement rootNode = PelnemexDocumentationXml.CreateElement("index", string.Empty);

            PelnemexDocumentationXml.CreateSubNode(rootNode, "name", indexInfo.IndexName, addEmpty: false);
            PelnemexDocumentationXml.CreateSubNode(rootNode, "blocksize", indexInfo.BlockSize.ToString());

            XElement nodeType = PelnemexDocumentationXml.CreateSubNode(rootNode, "type", ((int)indexInfo.LogicalKeyType).ToString());
            PelnemexDocumentationXml.SetAttribute(nodeType, "name", indexInfo.LogicalKeyType.ToString());

            PelnemexDocumentationXml.CreateSubNode(rootNode, "length", indexInfo.LogicalKeySize.ToString());
            // The file name is the database base name plus the file number padded to at least
            // three digits: base name books with FileNumber 7 gives books.007, while 1234 stays
            // books.1234.
            PelnemexDocumentationXml.CreateSubNode(rootNode, "filename", indexInfo.DatabaseInfo.BaseName + "." + string.Format("{0:D3}", indexInfo.FileNumber));

            XElement indexTagListNode = PelnemexDocumentationXml.CreateSubNode(rootNode, "index-tag-list", string.Empty);

            foreach (Interfaces.IIndexTag baseIndexTag in indexInfo.IndexTags)
            {
                    // Every tag must be an IndexTag; any other IIndexTag implementation makes this
                    // cast throw InvalidCastException.
                    IndexTag currentInfo = (IndexTag)baseIndexTag;
                    PelnemexDocumentationXml.CreateSubNode(indexTagListNode, "tag", currentInfo.Text, addEmpty: false);
            }

            return rootNode;
        }

        public static void SetPhysicalKeyProperties(this IndexInfo indexInfo)
        {
            // System indexes keep whatever physical properties they already have, and so do
            // logical types not listed in the switch.
            if (!indexInfo.SystemIndex)
            {
                switch (indexInfo.LogicalKeyType)
                {
                    case IndexType.Text:
                        indexInfo.PhysicalKeySize = (int)indexInfo.LogicalKeySize;
                        // A LocaleID above 1 selects UTF-8 keys, any lower value ASCII keys; the
                        // same rule is applied for streamed list and free-text indexes.
                        indexInfo.PhysicalKeyType = indexInfo.DatabaseInfo.LocaleID > 1 ? PhysicalIndexType.Utf8Index : PhysicalIndexType.AsciiIndex;
                        break;
                    case IndexType.MultilineListIndex:
                        indexInfo.PhysicalKeySize = (int)4;
                        indexInfo.PhysicalKeyType = PhysicalIndexType.SpecialOne;
                        break;
                    case IndexType.OffsetListIndex:
                        indexInfo.PhysicalKeySize = (int)4;
                        indexInfo.PhysicalKeyType = PhysicalIndexType.SpecialOne;
                        break;
                    case IndexType.StreamedListIndex:
                        indexInfo.PhysicalKeySize = (int)10;
                        indexInfo.PhysicalKeyType = indexInfo.DatabaseInfo.LocaleID > 1 ? PhysicalIndexType.Utf8Index : PhysicalIndexType.AsciiIndex;
                        break;
                    case IndexType.TreeText:
                        indexInfo.PhysicalKeySize = (int)4;
                        indexInfo.PhysicalKeyType = PhysicalIndexType.SpecialOne;
                        break;
                    case IndexType.FreeText:
                        indexInfo.PhysicalKeyType = indexInfo.DatabaseInfo.LocaleID > 1 ? PhysicalIndexType.Utf8Index : PhysicalIndexType.AsciiIndex;
                        // The size follows the type chosen just above, 1 for ASCII and 3 for
                        // UTF-8, so the two assignments must stay in this order.
                        indexInfo.PhysicalKeySize = (short)(indexInfo.PhysicalKeyType == PhysicalIndexType.AsciiIndex ? 1 : 3);
                        break;
                    case IndexType.PicturePointer:
                        indexInfo.PhysicalKeySize = (int)8;
                        indexInfo.PhysicalKeyType = PhysicalIndexType.SpecialTwo;
                        break;
                    case IndexType.PredictionDictionary:
                        // These last three types set only the key type; PhysicalKeySize keeps
                        // whatever value it had before.
                        indexInfo.PhysicalKeyType = PhysicalIndexType.SpecialFour;
                        break;
                    case IndexType.CalculatedKey:
                        indexInfo.PhysicalKeyType = PhysicalIndexType.SpecialFive;
                        break;
                    case IndexType.ComtradeKey:
                        indexInfo.PhysicalKeyType = PhysicalIndexType.Comtrade;
                        break;
                }
            }
        }
    }
}
