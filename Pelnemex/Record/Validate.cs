using System.Globalization;
using System.Linq;
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;

namespace Pelnemex.Record
{
  /// <summary>
  /// Checks on the tags, occurrences, languages, access and data set in a record.
  /// </summary>
  public static class Validate
  {
    /// <summary>
    /// Gets the field information of a tag.
    /// </summary>
    /// <param name="tag">The tag.</param>
    /// <param name="databaseInfo">The database of the record (null: no checks).</param>
    /// <param name="priref">The record number.</param>
    /// <param name="options">With <see cref="RecordProcessingOptions.IgnoreTagNotFoundErrors"/> an unknown tag gives null.</param>
    /// <returns>The field information, or null.</returns>
    /// <exception cref="TagNotFoundException">The database has no such tag.</exception>
    public static IFieldInfo Tag(string tag, IPelnemexDatabaseInfo databaseInfo, int priref, RecordProcessingOptions options)
    {
      // With no database, null is returned, and the other checks here skip a null field.
      if (databaseInfo == null)
      {
        return null;
      }

      var fieldInfo = databaseInfo.FindFieldFromDictionary(tag);
      if (fieldInfo == null && !options.HasFlag(RecordProcessingOptions.IgnoreTagNotFoundErrors))
      {
        throw new TagNotFoundException(tag, databaseInfo, priref);
      }

      return fieldInfo;
    }

    /// <summary>
    /// Checks an occurrence of a field: it is 1 or more, and 1 for a field that is not repeated.
    /// </summary>
    /// <param name="tag">The tag.</param>
    /// <param name="occ">The 1-based occurrence.</param>
    /// <param name="databaseInfo">The database of the record.</param>
    /// <param name="priref">The record number.</param>
    /// <param name="fieldInfo">The field information of the tag (null: looked up in the database).</param>
    /// <exception cref="InvalidOccurrenceException">The occurrence is below 1.</exception>
    /// <exception cref="FieldNotRepeatedException">An occurrence above 1 of a field that is not repeated.</exception>
    public static void Occurrence(string tag, int occ, IPelnemexDatabaseInfo databaseInfo, int priref, IFieldInfo fieldInfo)
    {
      // Checked before the tag is looked up, so an occurrence below 1 throws even for an unknown
      // tag.
      if (occ < 1)
      {
        throw new InvalidOccurrenceException(priref, tag, occ, databaseInfo);
      }

      if (fieldInfo == null && databaseInfo != null)
      {
        fieldInfo = databaseInfo.FindFieldFromDictionary(tag);
      }

      // An unknown tag passes this check.
      if (fieldInfo != null && occ > 1 && !fieldInfo.Repeated)
      {
        throw new FieldNotRepeatedException(null, fieldInfo.Name, databaseInfo == null ? null : databaseInfo.BaseName);
      }
    }

    /// <summary>
    /// Checks that a language is only given for a multilingual field.
    /// </summary>
    /// <param name="language">The language code.</param>
    /// <param name="fieldInfo">The field information (null: no check).</param>
    /// <param name="options">With <see cref="RecordProcessingOptions.PromoteMultiLingualFields"/> any field takes languages.</param>
    /// <exception cref="FieldIsNotMultiLingualException">A language for a field that is not multilingual.</exception>
    public static void Language(string language, IFieldInfo fieldInfo, RecordProcessingOptions options)
    {
      // A null or empty language always passes.
      if (fieldInfo != null && !fieldInfo.IsMultiLingual && !string.IsNullOrEmpty(language) &&
          !options.HasFlag(RecordProcessingOptions.PromoteMultiLingualFields))
      {
        throw new FieldIsNotMultiLingualException(null, fieldInfo.Name, fieldInfo.DatabaseInfo == null ? null : fieldInfo.DatabaseInfo.BaseName);
      }
    }

    /// <summary>
    /// Checks that a field with access rights gives at least one role the access asked.
    /// </summary>
    /// <param name="fieldInfo">The field information (null: no check).</param>
    /// <param name="accessType">The access asked.</param>
    /// <exception cref="NoWriteAccessException">No role has the access.</exception>
    public static void Access(IFieldInfo fieldInfo, AccessType accessType = AccessType.Write)
    {
      // No access list, or an empty one, means no restriction. Otherwise one entry with rights at
      // or above the asked level is enough; levels are compared by the underlying AccessType
      // value, so the order of its members matters.
      if (fieldInfo == null || fieldInfo.AccessList == null || fieldInfo.AccessList.Count == 0 ||
          fieldInfo.AccessList.Any(access => access.Rights >= accessType))
      {
        return;
      }

      // The exception names the first entry's role, whichever role that is.
      throw new NoWriteAccessException(null, fieldInfo.AccessList[0].Role,
        fieldInfo.DatabaseInfo == null ? null : fieldInfo.DatabaseInfo.BaseName, fieldInfo.Name);
    }

    /// <summary>
    /// Checks that data set in an integer field is an integer.
    /// </summary>
    /// <param name="value">The data.</param>
    /// <param name="fieldInfo">The field information (null: no check).</param>
    /// <param name="priref">The record number.</param>
    /// <exception cref="IntegerValidationException">The data is not an integer.</exception>
    public static void DataType(object value, IFieldInfo fieldInfo, int priref)
    {
      // Only integer fields are checked, and a null value passes.
      if (fieldInfo == null || value == null || fieldInfo.Type != FieldTypeEnum.Integer)
      {
        return;
      }

      long number;
      var text = value.ToString();
      // Blank text passes. Parsing as long means numbers outside the int range also pass.
      // NumberStyles.Integer allows only surrounding white space and a leading sign: "-42" passes,
      // while "4.2" and "1,000" throw.
      if (!string.IsNullOrWhiteSpace(text) && !long.TryParse(text, NumberStyles.Integer, Cultures.Numbers, out number))
      {
        throw new IntegerValidationException(fieldInfo, text, priref);
      }
    }
  }
}
