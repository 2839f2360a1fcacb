using System;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Record
{
  /// <summary>
  /// Decides whether an occurrence of a requested (sub)field is put out: it meets the conditions of the field's search tree.
  /// </summary>
  public static class IncludeField
  {
    /// <summary>
    /// Whether an occurrence of a requested field of a record meets the field's conditions.
    /// </summary>
    /// <param name="record">The record.</param>
    /// <param name="requestedField">The requested field, with its conditions (if any).</param>
    /// <param name="occ">The occurrence.</param>
    public static bool Include(IPelnemexRecord record, IRequestedField requestedField, int occ)
    {
      // No search tree means no conditions, so every occurrence is put out.
      return requestedField.SearchTree == null || Match(record, requestedField.SearchTree.Root, requestedField.FieldInformation, occ);
    }

    private static bool Match(IPelnemexRecord record, ISearchPage searchPage, IFieldInfo fieldInfo, int occ)
    {
      var searchNode = searchPage as ISearchNode;
      if (searchNode != null)
      {
        switch (searchNode.BooleanOperator)
        {
          case BooleanOperator.And:
            return Match(record, searchNode.Lhs, fieldInfo, occ) && Match(record, searchNode.Rhs, fieldInfo, occ);
          case BooleanOperator.Or:
            return Match(record, searchNode.Lhs, fieldInfo, occ) || Match(record, searchNode.Rhs, fieldInfo, occ);
          case BooleanOperator.Not:
            // Not means "left and not right": the occurrence must meet the left side and fail the
            // right side.
            return Match(record, searchNode.Lhs, fieldInfo, occ) && !Match(record, searchNode.Rhs, fieldInfo, occ);
          default:
            // An operator other than And, Or or Not leaves the occurrence out.
            return false;
        }
      }

      var searchLeaf = searchPage as ISearchOnFieldLeaf;
      if (searchLeaf == null)
      {
        // A leaf that is not a search on a field never matches.
        return false;
      }

      // A condition on a field of the same group applies to the same occurrence, else to any occurrence.
      var targetFieldInfo = searchLeaf.TargetField.FieldInfo;
      // The same occurrence is compared with plain string equality. Any occurrence is checked
      // through RepFind, which compares ordinally from occurrence 1.
      var found = !string.IsNullOrWhiteSpace(fieldInfo.GroupName) && fieldInfo.GroupName == targetFieldInfo.GroupName
        ? record.GetField(targetFieldInfo.Tag, occ) == searchLeaf.SearchValue
        : record.RepFind(targetFieldInfo.Tag, searchLeaf.SearchValue) > 0;
      switch (searchLeaf.Operator)
      {
        case SearchOperator.Equals:
          return found;
        case SearchOperator.NotEquals:
          return !found;
        default:
          // Only Equals and NotEquals are supported; any other operator throws.
          throw new NotImplementedException(string.Format("Operator '{0}' not implemented in conditional fields", searchLeaf.Operator));
      }
    }
  }
}
