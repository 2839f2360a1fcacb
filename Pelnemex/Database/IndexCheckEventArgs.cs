namespace Pelnemex.Database
{
  using System;

  using Interfaces;

  /// <summary>
  /// The EventArgs when an index or indices have been checked.
  /// </summary>
  public class IndexCheckEventArgs : EventArgs
  {
    /// <summary>
    /// Only ElapsedTime is set. DatabaseInfo stays null, the counts stay 0 and Speed stays 0.0.
    /// </summary>
    public IndexCheckEventArgs( TimeSpan elapsedTime )
    {
      ElapsedTime = elapsedTime;
    }

    public IndexCheckEventArgs( IPelnemexDatabaseInfo databaseInfo, int records, int keysAdded, int keysDeleted, int errors, TimeSpan elapsedTime, double speed )
    {
      DatabaseInfo = databaseInfo;
      Records = records;
      KeysAdded = keysAdded;
      KeysDeleted = keysDeleted;
      Errors = errors;
      ElapsedTime = elapsedTime;
      Speed = speed;
    }

    /// <summary>
    /// The info of the checked database.
    /// </summary>
    public IPelnemexDatabaseInfo DatabaseInfo { get; private set; }

    /// <summary>
    /// Nr of records that were checked.
    /// </summary>
    public int Records { get; private set; }

    /// <summary>
    /// Nr of keys added.
    /// </summary>
    public int KeysAdded { get; private set; }

    /// <summary>
    /// Nr of keys deleted.
    /// </summary>
    public int KeysDeleted { get; private set; }

    /// <summary>
    /// Nr of errors occurred during the check.
    /// </summary>
    public int Errors { get; private set; }

    /// <summary>
    /// Total time of the check in minutes, seconds and milliseconds.
    /// </summary>
    public TimeSpan ElapsedTime { get; private set; }

    /// <summary>
    /// Average speed of the check expressed in keys per second.
    /// </summary>
    public double Speed { get; private set; }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents the current <see cref="Pelnemex.Database.IndexCheckEventArgs"/>.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents the current <see cref="Pelnemex.Database.IndexCheckEventArgs"/>.
    /// </returns>
    public override string ToString()
    {
      // DatabaseInfo must be set, which the time-only constructor does not do. Errors, elapsed
      // time and speed are not part of this text.
      return string.Format( "Database: {0}, Records processed: {1}, Keys added: {2}, Keys deleted {3}", DatabaseInfo.BaseName , Records, KeysAdded, KeysDeleted );
    }
  }
}
