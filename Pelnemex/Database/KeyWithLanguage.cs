namespace Pelnemex.Database
{
  /// <summary>
  /// Struct that contains a key / language pari
  /// </summary>
  /// <remarks>A language of string.Empty means no language (in the IndexKeys this is also true)</remarks>
  internal struct KeyWithLanguage
  {
    public string Key;
    public string Language;

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents the current <see cref="Pelnemex.Database.KeyWithLanguage"/>.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents the current <see cref="Pelnemex.Database.KeyWithLanguage"/>.
    /// </returns>
    public override string ToString()
    {
      // For Key "house" and Language "en" this gives "house [en]". With no language (string.Empty)
      // it gives "house []".
      return string.Format( "{0} [{1}]", Key, Language );
    }
  }
}
