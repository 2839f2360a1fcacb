/*
 * Event arguments type that carries no data of its own.
 */
namespace Pelnemex.Database
{
  using System;

  public class RecordNotFoundEventArgs : EventArgs
  {

  }
}
