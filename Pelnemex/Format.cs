using System;
using System.Text.RegularExpressions;
using Pelnemex.Interfaces;

namespace Pelnemex
{
  /// <summary>
  /// Fills in the field references of a format string (such as a link domain name): each %tag% is
  /// replaced by the data of that field, or by a fixed text when there is no record.
  /// </summary>
  public static class Format
  {
    /// <summary>
    /// A tag is one or more characters other than % and whitespace. So "50% of 20%" holds no
    /// reference and "%%" is left as it is.
    /// </summary>
    private static readonly Regex FieldReference = new Regex(@"%([^%\s]+)%");

    /// <summary>
    /// Replaces each %tag% reference by a fixed text (e.g. "%", the SQL wildcard).
    /// </summary>
    /// <param name="text">The format string.</param>
    /// <param name="replacement">The text put in place of each reference.</param>
    /// <returns>The text; an empty string for null.</returns>
    public static string Parse(string text, string replacement)
    {
      return Replace(text, tag => replacement);
    }

    /// <summary>
    /// Replaces each %tag% reference by the data of the field in the record: the given occurrence
    /// for a field of the given group, else the first occurrence.
    /// </summary>
    /// <param name="text">The format string.</param>
    /// <param name="record">The record holding the data.</param>
    /// <param name="groupName">The group of the field the text belongs to.</param>
    /// <param name="occ">The occurrence of that field.</param>
    /// <returns>The text; an empty string for null.</returns>
    public static string Parse(string text, IPelnemexRecord record, string groupName, int occ)
    {
      // record is dereferenced only when a match is found, so text without references never
      // touches it.
      return Replace(text, tag =>
      {
        // With no DatabaseInfo, or with a tag it does not know, the field counts as outside the
        // group and reads occurrence 1.
        var fieldInfo = record.DatabaseInfo == null ? null : record.DatabaseInfo.FindFieldByTagOrName(tag);
        // occ applies only to fields of groupName, and a blank groupName always reads occurrence
        // 1.
        var inGroup = fieldInfo != null && !string.IsNullOrWhiteSpace(groupName) && fieldInfo.GroupName == groupName;
        return record.GetField(tag, inGroup ? occ : 1);
      });
    }

    private static string Replace(string text, Func<string, string> fieldData)
    {
      // Null field data becomes empty: "%ab%-%cd%" with "X" for ab and nothing for cd gives "X-".
      // Inserted data is not scanned again for references.
      return string.IsNullOrEmpty(text) ? string.Empty : FieldReference.Replace(text, match => fieldData(match.Groups[1].Value) ?? string.Empty);
    }
  }
}
