using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
  using System.Collections.Generic;

  /// <summary>
  /// A list of PRIREF
  /// </summary>
  public class PrirefList : List<int>, IPrirefList
  {
    #region Constructors

    public PrirefList( int capacity ) : base( capacity ) {}

    public PrirefList() {}

    #endregion Constructors

    /// <summary>
    /// Returns a (new) limited PrirefList
    /// </summary>
    /// <param name="startFrom">Position to start the new list from</param>
    /// <param name="limit">Number of PRIREFs in the new (limited) list</param>
    public IPrirefList Limit( int startFrom, int limit )
    {
      // startFrom is 1-based, and values below 1 start from the first PRIREF.
      if ( startFrom < 1 ) { startFrom                                                = 1;}

      // A limit below 1 means no limit.
      if ( limit < 1 ) { limit                                                        = this.Count; }

      PrirefList prirefList = new PrirefList( limit );

      // For {10,20,30,40}, Limit(2,2) returns {20,30}.
      int count = 1;
      foreach ( int priref in this )
      {
        if ( prirefList.Count == limit ) { break; }
        
        if ( count >= startFrom ) { prirefList.Add(priref); }

        count++;
      }

      return prirefList;
    }
  }
}
