namespace Pelnemex.Database
{
  /// <summary>
  /// Accessright for a record
  /// </summary>
  public class RecordAccessRight : AccessRight
  {
    #region Constructors

    /// <summary>
    /// Role and rights go to AccessRight. Only the record PRIREF is added here.
    /// </summary>
    public RecordAccessRight( int priref, string role, int rights ) : base( role, rights )
    {
      this.Priref = priref;
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// PRIREF of the record to which the AccessRight applies
    /// </summary>
    public int Priref { get; private set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents the current <see cref="Pelnemex.Database.RecordAccessRight"/>.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents the current <see cref="Pelnemex.Database.RecordAccessRight"/>.
    /// </returns>
    public override string ToString()
    {
      // For Priref 12 the text starts with "Priref: 12, " and then the base text follows.
      return "Priref: " + this.Priref + ", " + base.ToString();
    }
    #endregion // Public methods
  }
}
