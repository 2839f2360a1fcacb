namespace Pelnemex.Database
{
  using System;

  using Pelnemex.Interfaces;

  /// <summary>
  /// The EventArgs when an index error occurred.
  /// </summary>
  public class IndexErrorEventArgs : EventArgs, IIndexErrorEventArgs
  {
    /// <summary>
    /// Callers must fill Info separately, since the constructor never sets it.
    /// </summary>
    public IndexErrorEventArgs( Pelnemex.Constants.IndexErrorType indexErrorType, IIndexInfo indexInfo, KeyInfo keyInfo )
    {
      // The constructor takes the concrete KeyInfo, but the property exposes it only as IKeyInfo.
      // Info is the one member left settable after construction.
      IndexErrorType = indexErrorType;
      IndexInfo      = indexInfo;
      KeyInfo        = keyInfo;
    }

    /// <summary>
    /// Type of the index error
    /// </summary>
    public Pelnemex.Constants.IndexErrorType IndexErrorType { get; private set; }

    /// <summary>
    /// Info of the index in which the error occurred
    /// </summary>
    public IIndexInfo IndexInfo { get; private set; }

    /// <summary>
    /// The key that has the error
    /// </summary>
    public IKeyInfo KeyInfo { get; private set; }

    /// <summary>
    /// Additional information about the error
    /// </summary>
    public string Info { get; set; }
  }
}
