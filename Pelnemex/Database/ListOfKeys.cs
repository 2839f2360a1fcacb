/*
 * Holds KeyInfo entries and adds set difference, removal by word number and duplicate finding.
 * Every key comparison uses KeyInfo's == operator; the word-number helpers compare only
 * WordNumber.
 */
using System.Text;

namespace Pelnemex.Database
{
  using System.Collections.Generic;

  public class ListOfKeys : List<KeyInfo>
  {
    public override string ToString()
    {
      var ret = new StringBuilder();
      var c = 0;

      foreach ( var v in this )
      {
        ret.AppendLine( c + " " + v.ToString() );
        c++;
      }

      return ret.ToString();
    }

    /// <summary>
    /// Keeps each key of aList, in aList's order, for which no key in bList compares equal. Repeats
    /// in aList are all kept: [a, b, a] - [b] gives [a, a].
    /// </summary>
    public static ListOfKeys operator -( ListOfKeys aList, ListOfKeys bList )
    {
      ListOfKeys retVal = new ListOfKeys();

      foreach ( KeyInfo keyA in aList )
      {
        bool found = false;

        foreach ( KeyInfo keyB in bList )
        {
          if ( keyA == keyB )
          {
            found = true;
            break;
          }
        }

        if ( found == false )
        {
          retVal.Add( keyA );
        }
      }

      return retVal;
    }

    /// <summary>
    /// Only the first entry with this word number is removed; later entries with the same number
    /// stay.
    /// </summary>
    public void RemoveWord( int wordNumber )
    {
      for ( int i = 0; i < Count; i++ )
      {
        if ( this[ i ].WordNumber == wordNumber )
        {
          RemoveAt( i );
          return;
        }
      }
    }

    /// <summary>
    /// For each position, adds the first later entry that shares its word number. Word numbers [1,
    /// 1, 1] give two entries (positions 1 and 2). A list of zero or one entries gives an empty
    /// result.
    /// </summary>
    public ListOfKeys DuplicateWords()
    {
      ListOfKeys retVal = new ListOfKeys();

      for ( int index1 = 0; index1 < Count - 1; index1++ )
      {
        for ( int index2 = index1 + 1; index2 < Count; index2++ )
        {
          if ( this[ index1 ].WordNumber == this[ index2 ].WordNumber )
          {
            retVal.Add( this[ index2 ] );
            break;
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Scans backwards and adds each entry that equals some earlier entry, once per entry, so [a,
    /// a, a] yields two entries.
    /// </summary>
    public ListOfKeys Duplicates()
    {
      ListOfKeys retVal = new ListOfKeys();

      for ( int index1 = Count - 1; index1 >= 0; index1-- )
      {
        for ( int index2 = index1 - 1; index2 >= 0; index2-- )
        {
          if ( this[ index1 ] == this[ index2 ] )
          {
            retVal.Add( this[ index1 ] );
            break;
          }
        }
      }

      return retVal;
    }
  }
}
