using System.Globalization;

namespace Pelnemex.Database
{
  /// <summary>
  /// Contains information about a language
  /// </summary>
  public class LanguageInfo
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="isoLanguage">ISO name of the language (for example "nl-NL"</param>
    public LanguageInfo( string isoLanguage )
    {
      IsoLanguage = isoLanguage;
      // The CultureInfo constructor throws for a name it does not recognise, so an invalid
      // isoLanguage fails here.
      Culture = new CultureInfo( isoLanguage );
    }

    /// <summary>
    /// Gets the ISO name of the language (for example "nl-NL"
    /// </summary>
    public string IsoLanguage { get; private set; }
    
    /// <summary>
    /// Gets the short name of the language (for example "nl-NL");
    /// </summary>
    public string ShortIsoLanguage
    {
      get
      {
        // Takes the first two characters, so "nl-NL" gives "nl". Throws when IsoLanguage is
        // shorter than two characters.
        return IsoLanguage.Substring( 0, 2 );
      }
    }

    /// <summary>
    /// Gets the internal number of the language
    /// </summary>
    /// <exception cref="System.NotImplementedException">Is thrown when the language is not implemented yet</exception>
    public int LanguageNumber
    {
      get
      {
        // The mapping from code to number is fixed. Changing a number changes LanguageNumber for
        // every existing language.
        switch ( ShortIsoLanguage )
        {
          case "en":
            return 0;
          case "nl":
            return 1;
          case "fr":
            return 2;
          case "de":
            return 3;
          case "ar":
            return 4;
          case "it":
            return 5;
          case "el":
            return 6;
          case "pt":
            return 7;
          case "ru":
            return 8;
          case "sv":
            return 9;
        }

        // Any two-letter code not listed above ends up here.
        throw new System.NotImplementedException( string.Format( "No LanguageNumber for language \"{0}\"", ShortIsoLanguage ) );
      }
    }

    /// <summary>
    /// Gets the culture describing the language.
    /// </summary>
    public CultureInfo Culture { get; private set; }
  }
}
