namespace Pelnemex.Database
{
  /// <summary>
  /// AccessRights that are specific for a PointerFile records
  /// </summary>
  public class PointerFileAccessRight : AccessRight
  {
    #region Constructors

    /// <summary>
    /// Role and rights go to AccessRight. Only the pointer file number is added here.
    /// </summary>
    public PointerFileAccessRight( int number, string role, int rights ) : base( role, rights )
    {
      this.Number = number;
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// Gets the PointerFile number of the AccessRight
    /// </summary>
    /// <value>>PointerFile number</value>
    public int Number { get; private set; }

    #endregion

    #region Public Methods

    public override string ToString()
    {
      // For Number 3 the text starts with "Number: 3, " and then the base text follows.
      return "Number: " + this.Number + ", " + base.ToString();
    }

    #endregion Public Methods
  }
}
