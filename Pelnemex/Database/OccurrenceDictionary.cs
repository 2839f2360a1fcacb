/*
 * Stores an integer occurrence per field name and language in a two-level dictionary. A null
 * language is stored under the empty string, so the overloads without a language and an explicit
 * empty language share one slot. An unknown field or language reads as 0, and a null field name
 * makes the Dictionary throw.
 */
namespace Pelnemex.Database
{
  using System.Collections.Generic;

  internal class OccurrenceDictionary
  {
    #region Private fields

    private readonly Dictionary<string, Dictionary<string, int>> dictionary = new Dictionary<string, Dictionary<string, int>>();

    #endregion Private fields
    
    #region Internal Methods

    internal int Occurrence( string fieldName )
    {
      return Occurrence( fieldName, null );
    }

    /// <summary>
    /// Returns the stored occurrence of a given field (name) and language
    /// </summary>
    internal int Occurrence( string fieldName, string language )
    {
      int occ = 0;
      Dictionary<string, int> languageDictionary;

      if ( this.dictionary.TryGetValue( fieldName, out languageDictionary ) )
      {
        // If the language is missing, TryGetValue sets occ to the default 0.
        languageDictionary.TryGetValue( language == null ? string.Empty : language, out occ );
      }

      return occ;
    }

    internal void SetOccurrence( string fieldName, int occ )
    {
      SetOccurrence( fieldName, null, occ );
    }

    internal void SetOccurrence( string fieldName, string language, int occ )
    {
      Dictionary<string, int> languageDictionary;
      
      // An existing field keeps its inner dictionary, and only that language's slot is
      // overwritten.
      if ( this.dictionary.TryGetValue( fieldName, out languageDictionary ) )
      {
        languageDictionary[ language == null ? string.Empty : language ] = occ;
        return;
      }

      languageDictionary = new Dictionary<string, int>();
      languageDictionary[ language == null ? string.Empty : language ] = occ;

      this.dictionary[ fieldName ] = languageDictionary;
    }

    #endregion
  }
}
