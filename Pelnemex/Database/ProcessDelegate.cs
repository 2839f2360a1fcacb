namespace Pelnemex.Database
{
  using Pelnemex.Interfaces;

  /// <summary>
  /// Processes a copy of a record; returns true when the copy must be written.
  /// </summary>
  public delegate bool ProcessDelegate( IPelnemexRecord record );
}
