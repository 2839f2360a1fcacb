namespace Pelnemex.Database
{
  /// <summary>
  /// Location of a full text key: field tag, occurrence, language, position and word number.
  /// </summary>
  public class FullTextKeyInfo
  {
    #region Private fields

    /// <summary>
    /// All fields are readonly, so a key never changes after construction and is safe to use as a
    /// dictionary key.
    /// </summary>
    private readonly string tag;
    private readonly int    occ;
    private readonly string language;
    private readonly int    pos;
    private readonly int    wordNo;

    #endregion Private fields

    #region Constructors

    public FullTextKeyInfo( string tag, int occ, string language, int pos, int wordNo )
    {
      this.tag      = tag;
      this.occ      = occ;
      this.language = language;
      this.pos      = pos;
      this.wordNo   = wordNo;
    }

    #endregion Constructors

    #region Public Properties

    public string Tag
    {
      get { return this.tag; }
    }

    public int Occ
    {
      get { return this.occ; }
    }

    public string Language
    {
      get { return this.language; }
    }

    public int Pos
    {
      get { return this.pos; }
    }

    public int WordNo
    {
      get { return this.wordNo; }
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Two keys are equal when tag, occurrence, language and position are equal; the word number is not compared.
    /// </summary>
    public override bool Equals( object obj )
    {
      FullTextKeyInfo other = obj as FullTextKeyInfo;

      if ( other == null )
      {
        return false;
      }

      // Strings are compared with ==, which is ordinal and case-sensitive. WordNo is left out on
      // purpose, so two words at the same position count as one key.
      return this.tag == other.Tag && this.occ == other.Occ && this.language == other.Language && this.pos == other.pos;
    }

    public override int GetHashCode()
    {
      // Must hash exactly the fields Equals compares, WordNo excluded. Tag and language must not
      // be null here.
      return this.tag.GetHashCode() ^ this.occ.GetHashCode() ^ this.language.GetHashCode() ^ this.pos.GetHashCode();
    }

    #endregion Public Methods
  }
}
