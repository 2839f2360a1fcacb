using System.Globalization;

namespace Pelnemex.Record
{
  /// <summary>
  /// The cultures in which record data is read and written.
  /// </summary>
  public static class Cultures
  {
    /// <summary>
    /// Numbers in records are stored culture invariant (a '.' as decimal separator).
    /// </summary>
    public static readonly CultureInfo Numbers = CultureInfo.InvariantCulture;
  }
}
