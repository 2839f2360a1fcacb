namespace Pelnemex.Database
{
  using System;

  /// <summary>
  /// The EventArgs when a language has been removed from a field (for instance when a language-field changed).
  /// </summary>
  public class LanguageRemovedEventArgs : EventArgs
  {
    /// <summary>
    /// Every value is fixed at construction, because the properties have private setters.
    /// </summary>
    public LanguageRemovedEventArgs( int recordNumber, string tag, int occ, string data, string language )
    {
      RecordNumber = recordNumber;
      Tag          = tag;
      Occ          = occ;
      Data         = data;
      // The language that was removed from the field occurrence. It may differ from the field's
      // current language.
      Language     = language;
    }

    /// <summary>
    /// PRIREF of the record in which the index key is incorrect
    /// </summary>
    public int RecordNumber { get; private set; }
    
    /// <summary>
    /// FIELD-TAG of the incorrect index key 
    /// </summary>
    public string Tag { get; private set; }
    
    /// <summary>
    /// Occurrence of the incorrect index key 
    /// </summary>
    public int Occ { get; private set; }
    
    /// <summary>
    /// Data of the incorrect index key 
    /// </summary>
    public string Data { get; private set; }

    /// <summary>
    /// Language of the incorrect index key 
    /// </summary>
    public string Language { get; private set; }
  }
}
