namespace Pelnemex.Database
{
  using System;

  /// <summary>
  /// Event arguments for when multiple(!) preffered terms were found when indexing preffered terms.
  /// </summary>
  public class MultiplePreferredTermsEventArgs : EventArgs
  {
    /// <summary>
    /// Unlike the other event args, these properties have public setters, so a handler can change
    /// them.
    /// </summary>
    public MultiplePreferredTermsEventArgs( int priref, string tag, int occ, string term )
    {
      Priref = priref;
      Tag    = tag;
      Occ    = occ;
      Term   = term;
    }

    /// <summary>
    /// Priferred term for which multiple candidates have been found.
    /// </summary>
    public string Term { get; set; }

    /// <summary>
    /// Priref of the record where candidates have been found.
    /// </summary>
    public int Priref { get; set; }

    /// <summary>
    /// Tag of the field where candidates have been found.
    /// </summary>
    public string Tag { get; set; }

    /// <summary>
    /// Occurrence of the field where candidates have been found.
    /// </summary>
    public int Occ { get; set; }

    /// <summary>
    /// Print the values.
    /// </summary>
    public override string ToString()
    {
      // Term, Tag, Priref and Occ all go into the message, so a single line is enough to find the
      // occurrence.
      return "Multiple preferred terms found in record " + Priref + ", tag '" + Tag + "', occurrence " + Occ + " for term '" + Term + "'";
    }
  }
}
