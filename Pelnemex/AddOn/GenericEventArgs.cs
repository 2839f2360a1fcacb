namespace Pelnemex.AddOn
{
  using System;

  using Pelnemex.Interfaces;

  /// <summary>
  /// The EventArgs carrying a single value.
  /// </summary>
  /// <typeparam name="T">Type of the value.</typeparam>
  public class GenericEventArgs<T> : EventArgs, IGenericEventArgs<T>
  {
    /// <summary>
    /// Value is stored as given. For a reference type T, the handler sees the same instance.
    /// </summary>
    public GenericEventArgs( T value )
    {
      Value = value;
    }

    /// <summary>
    /// The value
    /// </summary>
    public T Value { get; private set; }
  }
}
