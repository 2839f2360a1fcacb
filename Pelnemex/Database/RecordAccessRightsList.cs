namespace Pelnemex.Database
{
  using System.Collections.Generic;

  /// <summary>
  /// List of AccessRights for the record 
  /// </summary>
  public class RecordAccessRightsList : AccessRightsList
  {
    #region constructors

    public RecordAccessRightsList()
    {}

    #endregion constructors

    #region Public Operators

    /// <summary>
    /// Returns the subtraction of two RecordAccesRightsLists
    /// </summary>
    public static RecordAccessRightsList operator -(RecordAccessRightsList lista, RecordAccessRightsList listb)
    {
      RecordAccessRightsList ret = new RecordAccessRightsList();

      // The base result is copied into a new list, so the result is always a
      // RecordAccessRightsList, whatever type the base operator returns.
      ret.AddRange( ( (AccessRightsList)lista - (AccessRightsList)listb ).ToArray() );

      return ret;
    }

    #endregion
  }
}
