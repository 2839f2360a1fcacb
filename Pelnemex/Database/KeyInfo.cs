namespace Pelnemex.Database
{
  using System.Globalization;

  using Pelnemex.Constants;
  using Pelnemex.Interfaces;

  using Telrarex.Normalization;

  /// <summary>
  /// One index key of a record: the data of a field occurrence as the index stores it.
  /// Setting <see cref="Data"/> gives the normalized term, the stripped term and the display term.
  /// </summary>
  public class KeyInfo : IKeyInfo
  {
    private readonly IPelnemexDatabaseInfo databaseInfo;
    private string data;
    private string displayTerm;

    public KeyInfo( IPelnemexDatabaseInfo databaseInfo )
      : this( databaseInfo, string.Empty )
    {
    }

    public KeyInfo( IPelnemexDatabaseInfo databaseInfo, string language )
    {
      this.databaseInfo = databaseInfo;
      Language = language;
    }

    /// <summary>
    /// The index the key belongs to.
    /// </summary>
    public IIndexInfo IndexInfo { get; set; }

    /// <summary>
    /// The tag and occurrence of the field the key comes from.
    /// </summary>
    public string Tag { get; set; }

    public int Occ { get; set; }

    /// <summary>
    /// The priref of the record the key belongs to.
    /// </summary>
    public int Priref { get; set; }

    /// <summary>
    /// The language of the data; empty for data in no language.
    /// </summary>
    public string Language { get; set; }

    /// <summary>
    /// The domain of the key (the data of the index's domain tag).
    /// </summary>
    public string Domain { get; set; }

    /// <summary>
    /// The number of the word in the word list, for a free text key.
    /// </summary>
    public int WordNumber { get; set; }

    /// <summary>
    /// The data of the field; setting it gives the terms.
    /// </summary>
    public string Data
    {
      // Term, StrippedTerm and InvariantTerm are computed only when Data is set. Set Language (and
      // have the database info ready) first, because changing Language afterwards does not
      // recompute the terms.
      get { return data; }
      set
      {
        // Null is stored as empty, so the getter never returns null after a set and the terms are
        // normalized from an empty string.
        data = value ?? string.Empty;
        // Culture builds a new CultureInfo on each read, so it is read once and used for both
        // language-dependent terms.
        CultureInfo culture = Culture;
        Term = Normalize.Term( culture, data, Method.Term );
        StrippedTerm = Normalize.Term( culture, data, Method.Stripped );
        // InvariantTerm always ignores Language and the database locale.
        InvariantTerm = Normalize.Term( CultureInfo.InvariantCulture, data, Method.Term );
      }
    }

    /// <summary>
    /// The normalized data, as the index is searched.
    /// </summary>
    public string Term { get; set; }

    /// <summary>
    /// The normalized data without separators and concatenators.
    /// </summary>
    public string StrippedTerm { get; set; }

    /// <summary>
    /// The data normalized without regard to the language.
    /// </summary>
    public string InvariantTerm { get; set; }

    /// <summary>
    /// The data as it is shown; the data itself unless it was set otherwise.
    /// </summary>
    public string DisplayTerm
    {
      // Setting DisplayTerm to null restores the fallback to the data.
      get { return displayTerm ?? data; }
      set { displayTerm = value; }
    }

    /// <summary>
    /// The double metaphone keys of the term.
    /// </summary>
    public string DmpPrimary { get; set; }

    public string DmpSecondary { get; set; }

    private CultureInfo Culture
    {
      get
      {
        try
        {
          // An explicit language wins over the database locale.
          if ( !string.IsNullOrEmpty( Language ) )
          {
            return new CultureInfo( Language );
          }
          // Only locale IDs above 1 are used. Any other value, and a missing database info, falls
          // back to the invariant culture.
          if ( databaseInfo != null && databaseInfo.LocaleID > 1 )
          {
            return new CultureInfo( databaseInfo.LocaleID );
          }
        }
        catch ( CultureNotFoundException )
        {
        }
        // An unknown language name or locale ID throws CultureNotFoundException above. It is
        // swallowed so that normalization still runs, using the invariant culture.
        return CultureInfo.InvariantCulture;
      }
    }

    public override string ToString()
    {
      // Example: tag "T1", occurrence 2, term "rose" and priref 17 give "T1[2] rose (17)".
      return string.Format( "{0}[{1}] {2} ({3})", Tag, Occ, Term, Priref );
    }

    /// <summary>
    /// Two keys are equal when the index stores them as one key: the same index, term, priref, domain and word number.
    /// </summary>
    public override bool Equals( object obj )
    {
      var other = obj as KeyInfo;
      // IndexInfo is compared by reference. Tag, Occ, Language and the other terms are not
      // compared, so occurrences with the same term, priref, domain and word number count as one
      // key. A null domain equals an empty one.
      return !ReferenceEquals( other, null ) && IndexInfo == other.IndexInfo && Term == other.Term && Priref == other.Priref
        && ( Domain ?? string.Empty ) == ( other.Domain ?? string.Empty ) && WordNumber == other.WordNumber;
    }

    public override int GetHashCode()
    {
      // Term and Priref are a subset of the fields Equals compares, so equal keys always hash
      // alike. A null Term hashes like an empty one.
      return ( Term ?? string.Empty ).GetHashCode() ^ Priref;
    }

    public static bool operator ==( KeyInfo a, KeyInfo b )
    {
      // The static object.Equals treats two nulls as equal and one null as unequal, so neither
      // operator throws on null operands.
      return Equals( a, b );
    }

    public static bool operator !=( KeyInfo a, KeyInfo b )
    {
      return !Equals( a, b );
    }
  }
}
