namespace Pelnemex.Database
{
  using System;

  using Pelnemex.Interfaces;

  /// <summary>
  /// The EventArgs for a single key.
  /// </summary>
  public class KeyInfoEventArgs : EventArgs, IKeyInfoEventArgs
  {
    /// <summary>
    /// The key is only held here, never copied.
    /// </summary>
    public KeyInfoEventArgs( IKeyInfo keyInfo )
    {
      KeyInfo = keyInfo;
    }

    /// <summary>
    /// The key
    /// </summary>
    public IKeyInfo KeyInfo { get; private set; }
  }
}
