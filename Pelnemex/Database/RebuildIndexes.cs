/*
 * Rebuilds the indexes of every *.inf file in the data folder through one database engine, which
 * is created from the first file's database info. Each database raises DatabaseStarted before its
 * rebuild and DatabaseCompleted after it. Engine messages, the total time and any exception all go
 * out through MessageOccurred. The `first` flag passed to the engine is true only for the first
 * database this instance handles.
 */
using System;
using System.IO;

using Pelnemex.AddOn;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
  /// <summary>
  /// Rebuilds all indexes and inverted files for the given data folder.
  /// </summary>
  public class RebuildIndexes
  {
   #region Private fields

  private readonly string           dataFolder;
  private          IDatabaseEngine databaseEngine;
    private          bool          first;

    #endregion Private fields

    #region constructors

  public RebuildIndexes()
    {
      this.databaseEngine = null;
      this.first          = true;
    }

  /// <summary>
  /// With the parameterless constructor dataFolder stays null, so DirectoryInfo throws in Run and
  /// the exception is reported as a message.
  /// </summary>
  public RebuildIndexes( string dataFolder ): this()
    {
      this.dataFolder = dataFolder;
    }

    #endregion constructors

    #region Event Handlers

    public event EventHandler<IGenericEventArgs<string>> DatabaseStarted;
    public event EventHandler<IGenericEventArgs<string>> DatabaseCompleted;
    public event EventHandler<IGenericEventArgs<string>> MessageOccurred;

    #endregion Event Handlers

    #region Public Methods
    /// <summary>
    /// Start the rebuilding and repairing of all indexes in the given datafolder
    /// </summary>
    public void Run( IIOAdapter ioAdapter,  string userName )
    {
      var           start     = DateTime.Now;

      try
      {
        DirectoryInfo dir = new DirectoryInfo( this.dataFolder );

        foreach ( var file in dir.GetFiles( "*.inf" ) )
        {
          this.Rebuild( file.FullName, ioAdapter, userName );
          // Cleared after the first file, so every later database, including those in later Run
          // calls on this instance, gets false.
          this.first = false;
        }

        var duration = DateTime.Now - start;
        // Only the Minutes and Seconds components are shown, so a run of 1:02:03 reads "2 min. 3
        // sec.".
        this.OnMessage( string.Format( "Process completed in {0} min. {1} sec.", duration.Minutes, duration.Seconds ) );
      }
      catch ( Exception ex )
      {
        // An exception from any database ends the loop, so the remaining files are skipped. The
        // exception is reported, not rethrown.
        this.OnMessage( string.Format( "Exception occurred: {0}", ex.Message ) );
      }
      finally
      {
        if ( this.databaseEngine != null )
        {
          this.databaseEngine.Close();
        }
      }
    }

    #endregion Public Methods

    #region Private Methods

    private void Rebuild( string filename, IIOAdapter ioAdapter, string userName )
    {
      var databaseInfo = Setup.Database.DatabaseInfo.CreateDatabaseInfo( filename, ioAdapter, true );

      // The engine is created only once and reused for every later file. Setting UseTransactions
      // and subscribing the message handler therefore also happen only once.
      if ( this.databaseEngine == null  )
      {
        this.databaseEngine = DatabaseEngine.CreateDatabaseEngine( databaseInfo, userName, ioAdapter );
        this.databaseEngine.UseTransactions = true;
        this.databaseEngine.MessageOccurred += this.DatabaseEngine_MessageOccurred;
      }

      try
      {
        if ( this.databaseEngine != null )
        {
          this.Started( databaseInfo.BaseName );
          this.databaseEngine.RebuildIndexes( databaseInfo, first );
          this.Completed( databaseInfo.BaseName );
        }
      }
      catch ( Exception )
      {
        // Rethrowing hands the exception to Run's catch, which reports it.
        throw;
      }
    }

    private void DatabaseEngine_MessageOccurred( object sender, IGenericEventArgs<string> e )
    {
      this.OnMessage( e.Value );
    }

    private void OnMessage( string message )
    {
      // Without subscribers the event is null, so raising it directly would throw.
      if ( this.MessageOccurred != null )
      {
        this.MessageOccurred( this, new GenericEventArgs<string>( message ) );
      }
    }

    private void Completed( string databaseName )
    {
      this.DatabaseCompleted?.Invoke( this, new GenericEventArgs<string>( databaseName ) );
    }

    private void Started( string databaseName )
    {
      this.DatabaseStarted?.Invoke( this, new GenericEventArgs<string>( databaseName ) );
    }
    #endregion Private Methods
  }
}
