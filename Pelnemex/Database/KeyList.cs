namespace Pelnemex.Database
{
  using System.Collections.Generic;

  /// <summary>
  /// List of full text keys
  /// </summary>
  public class KeyList : List<FullTextKeyInfo>
  {
    /// <summary>
    /// Returns the keys of the first list that are not (the same instance) in the second list
    /// </summary>
    public static KeyList operator -( KeyList lista, KeyList listb )
    {
      KeyList retVal = new KeyList();

      foreach ( FullTextKeyInfo keyA in lista )
      {
        bool found = false;

        foreach ( FullTextKeyInfo keyB in listb )
        {
          // The casts to object force a reference comparison. An equal key held by another
          // instance is still kept in the result.
          if ( ( object ) keyA == ( object ) keyB )
          {
            found = true;
          }
        }

        // Keys are kept in the order of the first list. Duplicates in the first list are all kept.
        if ( found == false )
        {
          retVal.Add( keyA );
        }
      }

      return retVal;
    }
  }
}
