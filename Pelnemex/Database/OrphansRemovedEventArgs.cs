namespace Pelnemex.Database
{
  using System;

  using Pelnemex.Interfaces;

  /// <summary>
  /// The EventArgs when orphans (= unused keys) have been removed from an index.
  /// </summary>
  public class OrphansRemovedEventArgs : EventArgs, IOrphansRemovedEventArgs
  {
    /// <summary>
    /// The count and the index info are fixed at construction.
    /// </summary>
    public OrphansRemovedEventArgs( int keyCount, IIndexInfo indexInfo )
    {
      KeyCount  = keyCount;
      IndexInfo = indexInfo;
    }

    /// <summary>
    /// Number of removed keys
    /// </summary>
    public int KeyCount { get; private set; }

    /// <summary>
    /// Info of the index from which the keys were removed
    /// </summary>
    public IIndexInfo IndexInfo { get; private set; }
  }
}
