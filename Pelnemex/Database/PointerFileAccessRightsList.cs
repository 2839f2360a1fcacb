namespace Pelnemex.Database
{
  /// <summary>
  /// List of AccesRights for PointerFile records
  /// </summary>
  public class PointerFileAccessRightsList : AccessRightsList
  {
    #region constructors

    public PointerFileAccessRightsList()
    {}

    #endregion

    #region Public Operators

    /// <summary>
    /// Returns the subtraction of two PointerFileAccessRightsLists
    /// </summary>
    public static PointerFileAccessRightsList operator -(PointerFileAccessRightsList lista, PointerFileAccessRightsList listb)
    {
      // The as cast gives the result only when the base subtraction returns a
      // PointerFileAccessRightsList; for any other list type it gives null.
      return ((AccessRightsList)lista - (AccessRightsList)listb) as PointerFileAccessRightsList;
    }

    #endregion
  }
}
