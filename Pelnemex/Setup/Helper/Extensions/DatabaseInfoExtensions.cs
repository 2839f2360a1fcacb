/*
 * Serialises a database definition into a database-info XML element: name attribute, path and file
 * times, the named procedures, optional authorization, encryption and logging settings, minimum
 * record size, locale and left-truncation flag, then lists of indexes, fields, datasets, internal
 * links, feedback databases and access entries. Enum settings are written as their integer value
 * with the member name in a name attribute. Each list item is cast to its concrete type and
 * serialised by that type's ToXml; items returning null are dropped, and most lists are created
 * only when their source collection is non-empty.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Constants;
using Pelnemex.Setup.Database;

namespace Pelnemex.Setup.Helper.Extensions
{
    public static class DatabaseInfoExtensions
    {
        public static XElement ToXml(this DatabaseInfo databaseInfo)
        {
            XElement databaseInfoNode = PelnemexDocumentationXml.CreateElement("database-info", string.Empty);
            PelnemexDocumentationXml.SetAttribute(databaseInfoNode, "name", databaseInfo.BaseName);
            PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "path", databaseInfo.PhysicalPath);
            PelnemexDocumentationXml.AddFileMetadataNodes(databaseInfoNode, databaseInfo.PhysicalPath);

            // Procedure names are written with addEmpty false, so blank ones produce no child; the
            // list is built detached and attached only after the count check below.
            XElement rightNode = PelnemexDocumentationXml.CreateElement("procedure-list", string.Empty);
            PelnemexDocumentationXml.CreateSubNode(rightNode, "before-storage", databaseInfo.BeforeStorageAdapl, false);
            PelnemexDocumentationXml.CreateSubNode(rightNode, "before-input", databaseInfo.BeforeInputAdapl, false);
            PelnemexDocumentationXml.CreateSubNode(rightNode, "before-edit", databaseInfo.BeforeEditAdapl, false);
            PelnemexDocumentationXml.CreateSubNode(rightNode, "after-retrieval", databaseInfo.AfterRetrievalAdapl, false);
            PelnemexDocumentationXml.CreateSubNode(rightNode, "copy-adapl", databaseInfo.CopyRecordAdapl, false);
            PelnemexDocumentationXml.CreateSubNode(rightNode, "field-adapl", databaseInfo.FieldAdapl, false);
            if (rightNode.Elements().Count() > 1)
                databaseInfoNode.Add(rightNode);

            // The whole authorization block depends on the user tag alone; rightsTag is written
            // even when blank because the three-argument CreateSubNode always appends.
            if (!string.IsNullOrEmpty(databaseInfo.AuthorizationUserTag))
            {
                rightNode = PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "authorization", string.Empty);
                // A member whose underlying value is 2 produces the text 2 with its member name in
                // the name attribute; defaultRights below follows the same pattern.
                XElement authorizationTypeNode = PelnemexDocumentationXml.CreateSubNode(rightNode, "type", ((int)databaseInfo.AuthorizationType).ToString());
                PelnemexDocumentationXml.SetAttribute(authorizationTypeNode, "name", databaseInfo.AuthorizationType.ToString());
                PelnemexDocumentationXml.CreateSubNode(rightNode, "tag", databaseInfo.AuthorizationUserTag);
                PelnemexDocumentationXml.CreateSubNode(rightNode, "rightsTag", databaseInfo.AuthorizationRightsTag);
                authorizationTypeNode = PelnemexDocumentationXml.CreateSubNode(rightNode, "defaultRights", ((int)databaseInfo.AuthorizationDefaultAccess).ToString());
                PelnemexDocumentationXml.SetAttribute(authorizationTypeNode, "name", databaseInfo.AuthorizationDefaultAccess.ToString());
            }

            // Nothing is written for EncryptionType.None.
            if (databaseInfo.Encryption != EncryptionType.None)
            {
                rightNode = PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "encryption", ((int)databaseInfo.Encryption).ToString());
                PelnemexDocumentationXml.SetAttribute(rightNode, "name", databaseInfo.Encryption.ToString());
            }

            // Minimum record size is always written; the logging file only when its name is
            // non-empty.
            rightNode = PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "minimum-record-size", databaseInfo.MinimumRecordSize.ToString());

            if (!string.IsNullOrEmpty(databaseInfo.LoggingFileName))
                rightNode = PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "logging-file", databaseInfo.LoggingFileName);

            string localeName;
            // Ids 0 and 1 get fixed labels; any other id is resolved through CultureInfo, whose
            // constructor throws for an id .NET does not know, and nothing here catches that.
            switch (databaseInfo.LocaleID)
            {
                case 0:
                    localeName = "DOS (Western Europe)";
                    break;
                case 1:
                    localeName = "ANSI (Isolatin)";
                    break;
                default:
                    localeName = new CultureInfo(databaseInfo.LocaleID).EnglishName;
                    break;
            }
            rightNode = PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "locale", string.Empty);
            // The id is written as 0x and at least four lowercase hex digits, so 1033 becomes
            // 0x0409.
            PelnemexDocumentationXml.CreateSubNode(rightNode, "id", string.Format("0x{0:x4}", databaseInfo.LocaleID));
            PelnemexDocumentationXml.CreateSubNode(rightNode, "name", localeName);

            rightNode = PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "left-truncation", string.Empty);
            PelnemexDocumentationXml.CreateSubNode(rightNode, "enabled", databaseInfo.EnableLeftTruncation.ToString());

            // Unlike the lists below, index-list is built detached and only attached after a count
            // check.
            rightNode = PelnemexDocumentationXml.CreateElement("index-list", string.Empty);
            foreach (var indexInfo in databaseInfo.IndexList)
            {
                // The cast picks the ToXml defined for the concrete type; an item of any other
                // type throws InvalidCastException.
                var node = ((IndexInfo)indexInfo).ToXml();
                if (node != null)
                    rightNode.Add(node);
            }
            if (rightNode.Elements().Count() > 1)
                databaseInfoNode.Add(rightNode);


            if (databaseInfo.FieldInfoCollection.Count > 0)
            {
                // CreateSubNode attaches the list at once, so it stays even if every item's ToXml
                // returns null.
                rightNode = PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "field-list", string.Empty);
                // Fields are taken from the collection's Values, in the collection's enumeration
                // order.
                foreach (var fieldInfo in databaseInfo.FieldInfoCollection.Values)
                {
                    var node = ((FieldInfo)fieldInfo).ToXml();
                    if (node != null)
                        rightNode.Add(node);
                }
            }

            if (databaseInfo.DatasetList.Count > 0)
            {
                rightNode = PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "dataset-list", string.Empty);
                foreach (var datasetInfo in databaseInfo.DatasetList)
                {
                    var node = ((DatasetInfo)datasetInfo).ToXml();
                    if (node != null)
                        rightNode.Add(node);
                }
            }

            if (databaseInfo.InternalLinkList.Count > 0)
            {
                rightNode = PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "internal-link-list", string.Empty);
                foreach (var internalLinkInfo in databaseInfo.InternalLinkList)
                {
                    var node = ((InternalLinkInfo)internalLinkInfo).ToXml();
                    if (node != null)
                        rightNode.Add(node);
                }
            }

            if (databaseInfo.FeedBackLinkList.Count > 0)
            {
                rightNode = PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "feedback-database-list", string.Empty);
                foreach (var feedbackDatabaseInfo in databaseInfo.FeedBackLinkList)
                {
                    var node = ((FeedbackDatabaseInfo)feedbackDatabaseInfo).ToXml();
                    if (node != null)
                        rightNode.Add(node);
                }
            }

            if (databaseInfo.AccessList.Count > 0)
            {
                rightNode = PelnemexDocumentationXml.CreateSubNode(databaseInfoNode, "accesslist", string.Empty);
                foreach (var accessInfo in databaseInfo.AccessList)
                {
                    // AccessInfo.ToXml returns null unless both role and rights are present, so
                    // entries lacking either are silently skipped.
                    var node = ((AccessInfo)accessInfo).ToXml();
                    if (node != null)
                        rightNode.Add(node);
                }
            }

            return databaseInfoNode;
        }
    }
}
