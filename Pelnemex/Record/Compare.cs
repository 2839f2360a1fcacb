using System.Globalization;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Record
{
  /// <summary>
  /// Compares the data of a field occurrence with the search value of a search leaf:
  /// as numbers for integer and numeric fields, else as text ignoring case and diacritics.
  /// </summary>
  public static class Compare
  {
    /// <summary>Whether the data equals the search value.</summary>
    public static bool Equals(ISearchOnFieldLeaf searchLeaf, string data)
    {
      return CompareTo(searchLeaf, data) == 0;
    }

    /// <summary>Whether the data is greater than the search value.</summary>
    public static bool Greater(ISearchOnFieldLeaf searchLeaf, string data)
    {
      return CompareTo(searchLeaf, data) > 0;
    }

    /// <summary>Whether the data is greater than or equals the search value.</summary>
    public static bool GreaterEquals(ISearchOnFieldLeaf searchLeaf, string data)
    {
      return CompareTo(searchLeaf, data) >= 0;
    }

    /// <summary>Whether the data is smaller than the search value.</summary>
    public static bool Smaller(ISearchOnFieldLeaf searchLeaf, string data)
    {
      return CompareTo(searchLeaf, data) < 0;
    }

    /// <summary>Whether the data is smaller than or equals the search value.</summary>
    public static bool SmallerEquals(ISearchOnFieldLeaf searchLeaf, string data)
    {
      return CompareTo(searchLeaf, data) <= 0;
    }

    /// <summary>
    /// The sign follows data minus search value: negative when the data is smaller.
    /// </summary>
    private static int CompareTo(ISearchOnFieldLeaf searchLeaf, string data)
    {
      // A leaf without a target field or field info always compares as text.
      var fieldInfo = searchLeaf.TargetField == null ? null : searchLeaf.TargetField.FieldInfo;
      double number, searchNumber;
      // Numbers are compared only when both strings parse. If either fails, the text comparison
      // below applies, where "10" sorts before "9". NumberStyles.Any also accepts exponents, so
      // "1e3" equals "1000".
      if (fieldInfo != null && (fieldInfo.Type == FieldTypeEnum.Integer || fieldInfo.Type == FieldTypeEnum.Numeric) &&
          double.TryParse(data, NumberStyles.Any, Cultures.Numbers, out number) &&
          double.TryParse(searchLeaf.SearchValue, NumberStyles.Any, Cultures.Numbers, out searchNumber))
      {
        return number.CompareTo(searchNumber);
      }

      // IgnoreNonSpace drops diacritics, so "é" equals "e" here.
      return string.Compare(data, searchLeaf.SearchValue, PelnemexRecord.TextCultureInfo, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace);
    }
  }
}
