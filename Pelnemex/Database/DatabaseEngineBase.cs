using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Xml;
using Pelnemex.AddOn;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Database;

namespace Pelnemex.Database
{
    /// <summary>
    /// Contains members and methods common for DatabaseEngine and DatasetEngine
    /// </summary>
    public class DatabaseEngineBase
    {
        /// <summary>
        /// Content storage
        /// </summary>
        public IIOAdapter Storage { get; set; }

        /// <summary>
        /// Contains basic information about the database
        /// </summary>
        public IPelnemexDatabaseInfo DatabaseInfo { get; set; }

        /// <summary>
        /// Indicates whether the user is an admin user
        /// </summary>
        public bool AdminUser { get; set; }

        /// <summary>
        /// Type of the data source
        /// </summary>
        public static DataSourceType DatabaseType { get; protected set; }

        /// <summary>
        /// BaseName
        /// </summary>
        public string Dataset { get; protected set; }

        /// <summary>
        /// The Sql select used by the engine
        /// </summary>
        public string SearchStatement { get; protected set; }

        /// <summary>
        /// Not used: Always use current
        /// </summary>
        public bool UseWordlistCache { get; set; }

        /// <summary>
        /// User
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// UseTransactions
        /// </summary>
        public bool UseTransactions { get; set; }

        /// <summary>
        /// SQL command time out in seconds
        /// </summary>
        protected int TimeOut { get; set; } = 600;

        /// <summary>
        /// Event that occurs when a warning is issued
        /// </summary>
        public event EventHandler WarningOccurred;

        /// <summary>
        /// XmlDocument with search result
        /// </summary>
        public XmlDocument ResultXmlDocument { get; protected set; }

        /// <summary>
        /// WarningMessage
        /// </summary>
        public string WarningMessage { get; protected set; }

        /// <summary>
        /// current connection
        /// </summary>
        public SqlConnection DbConnection { get; protected set; }

        /// <summary>
        /// external transaction
        /// </summary>
        protected IDbTransaction externalTransaction;

        /// <summary>
        /// transaction
        /// </summary>
        protected IDbTransaction transaction;

        /// <summary>
        /// List of groups
        /// </summary>
        public IEnumerable<string> Groups { get; set; } = new List<string>();

        /// <summary>
        /// Invoked when warning has occurred
        /// </summary>
        /// <param name="message"></param>
        protected void OnWarning(string message)
        {
            // The message is stored before the event is raised, because the event carries only
            // EventArgs.Empty and handlers read WarningMessage from the sender.
            WarningMessage = message;
            WarningOccurred?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event that occurs when a message is issued
        /// </summary>
        public event EventHandler<IGenericEventArgs<string>> MessageOccurred;

        /// <summary>
        /// Invoked when message has occurred
        /// </summary>
        /// <param name="message"></param>
        protected void OnMessage(string message)
        {
            // Unlike warnings, the message travels in the event arguments and is not stored on the
            // engine.
            MessageOccurred?.Invoke(this, new GenericEventArgs<string>(message));
        }

        /// <summary>
        /// Has database checked the sql structure
        /// </summary>
        protected static bool SqlStructureVersionChecked;

        /// <summary>
        /// This is static, so the value is shared by all engine instances in the process, as is
        /// SqlStructureVersionChecked.
        /// </summary>
        protected static SqlStructureVersionEnum SqlStructureVersion { get; set; }

        /// <summary>
        /// Language properties
        /// </summary>
        public LanguageInfo Language = new LanguageInfo("en-US");

        /// <summary>
        /// internal term parameter name
        /// </summary>
        protected internal const string TermParameter = "term";
        /// <summary>
        /// internal column name parameter name
        /// </summary>
        protected internal static string ColumnNameParameter = "columnName";
        /// <summary>
        /// internal priref name parameter name
        /// </summary>
        protected internal static string PrirefParameter = "priref";
        /// <summary>
        /// internal lower priref name parameter name
        /// </summary>
        protected internal static string LowerPrirefParameter = "lowerPriref";
        /// <summary>
        /// internal upper priref name parameter name
        /// </summary>
        protected internal static string UpperPrirefParameter = "upperPriref";
        /// <summary>
        /// internal tablename name parameter name
        /// </summary>
        protected internal static string TableNameParameter = "tableName";

        /// <summary>
        /// internal data name parameter name
        /// </summary>
        protected const string DataParameter = "data";
        /// <summary>
        /// internal databaseName parameter name
        /// </summary>
        protected const string DatabaseNameParameter = "databaseName";
        /// <summary>
        /// internal display term parameter name
        /// </summary>
        protected const string DisplayTermParameter = "displayterm";
        /// <summary>
        /// internal stripped term parameter name
        /// </summary>
        protected const string StrippedTermParameter = "strippedterm";
        /// <summary>
        /// internal domain parameter name
        /// </summary>
        protected const string DomainParameter = "domain";
        /// <summary>
        /// internal DumpPrimary parameter name
        /// </summary>
        protected const string DmpPrimaryParameter = "dmpPrimary";
        /// <summary>
        /// internal DumpSecondary parameter name
        /// </summary>
        protected const string DmpSecondaryParameter = "dmpSecondary";
        /// <summary>
        /// internal language parameter name
        /// </summary>
        protected const string LanguageParameter = "language";
        /// <summary>
        /// internal date parameter name
        /// </summary>
        protected const string DateParameter = "date";
        /// <summary>
        /// internal word parameter name
        /// </summary>
        protected const string WordParameter = "word";
        /// <summary>
        /// internal WordNo parameter name
        /// </summary>
        protected const string WordNoParameter = "wordNo";
        /// <summary>
        /// internal baseName parameter name
        /// </summary>
        protected const string BaseNameParameter = "baseName";
        /// <summary>
        /// internal tag parameter name
        /// </summary>
        protected const string TagParameter = "tag";
        /// <summary>
        /// internal occ parameter name
        /// </summary>
        protected const string OccParameter = "occ";
        /// <summary>
        /// internal lang parameter name
        /// </summary>
        protected const string LangParameter = "lang";
        /// <summary>
        /// internal search value parameter name
        /// </summary>
        protected const string SearchValueParameter = "searchValue";
        /// <summary>
        /// internal role parameter name
        /// </summary>
        protected const string RoleParameter = "role";
        /// <summary>
        /// internal rights parameter name
        /// </summary>
        protected const string RightsParameter = "rights";
        /// <summary>
        /// internal creation parameter name
        /// </summary>
        protected const string CreationParameter = "creation";
        /// <summary>
        /// internal modification parameter name
        /// </summary>
        protected const string ModificationParameter = "modification";
        /// <summary>
        /// internal pfnumber parameter name
        /// </summary>
        protected const string PfnumberParameter = "pfnumber";
        /// <summary>
        /// internal owner parameter name
        /// </summary>
        protected const string OwnerParameter = "owner";
        /// <summary>
        /// internal title parameter name
        /// </summary>
        protected const string TitleParameter = "title";
        /// <summary>
        /// internal select statement parameter name
        /// </summary>
        protected const string SelectionStatementParameter = "selectionstatement";
        /// <summary>
        /// internal sort statement parameter name
        /// </summary>
        protected const string SortStatementParameter = "sortstatement";
        /// <summary>
        /// internal print statement parameter name
        /// </summary>
        protected const string PrintStatementParameter = "printstatement";
        /// <summary>
        /// internal hit count parameter name
        /// </summary>
        protected const string HitCountParameter = "hitcount";
        /// <summary>
        /// internal lastrun parameter name
        /// </summary>
        protected const string LastRunParameter = "lastrun";
        /// <summary>
        /// internal expires parameter name
        /// </summary>
        protected const string ExpiresParameter = "expires";
        /// <summary>
        /// internal caption parameter name
        /// </summary>
        protected const string CaptionParameter = "caption";
        /// <summary>
        /// internal facsname parameter name
        /// </summary>
        protected const string FacsNameParameter = "facsname";
        /// <summary>
        /// internal prunemode parameter name
        /// </summary>
        protected const string PruneModeParameter = "prunemode";
        /// <summary>
        /// internal deliverymethod parameter name
        /// </summary>
        protected const string DeliveryMethodParameter = "deliverymethod";
        /// <summary>
        /// internal suspended parameter name
        /// </summary>
        protected const string SuspendedParameter = "suspended";
        /// <summary>
        /// internal limit parameter name
        /// </summary>
        protected const string LimitParameter = "limit";
        /// <summary>
        /// internal frequency parameter name
        /// </summary>
        protected const string FrequencyParameter = "frequency";
        /// <summary>
        /// internal printerdestination parameter name
        /// </summary>
        protected const string PrinterDestinationParameter = "printerdestination";
        /// <summary>
        /// internal subject parameter name
        /// </summary>
        protected const string SubjectParameter = "subject";
        /// <summary>
        /// internal pfcomment parameter name
        /// </summary>
        protected const string PfCommentParameter = "pfcomment";
        /// <summary>
        /// internal output format parameter name
        /// </summary>
        protected const string OutputFormatParameter = "outputformat";
        /// <summary>
        /// internal randomize statement parameter name
        /// </summary>
        protected const string RandomizeStatementParameter = "randomizestatement";
        /// <summary>
        /// internal mailformat parameter name
        /// </summary>
        protected const string MailFormatParameter = "mailformat";
        /// <summary>
        /// internal email parameter name
        /// </summary>
        protected const string EmailParameter = "email";
        /// <summary>
        /// internal metadata parameter name
        /// </summary>
        protected const string MetaDataParameter = "metadata";
        /// <summary>
        /// internal lower limit parameter name
        /// </summary>
        protected const string LowerLimitParameter = "lowerLimit";
        /// <summary>
        /// internal upper limit parameter name
        /// </summary>
        protected const string UpperLimitParameter = "upperLimit";
        /// <summary>
        /// internal id parameter name
        /// </summary>
        protected const string LockIdParameter = "id";
        /// <summary>
        /// internal locktime parameter name
        /// </summary>
        protected const string LockTimeParameter = "locktime";
        /// <summary>
        /// internal info parameter name
        /// </summary>
        protected const string LockInfoParameter = "info";

        /// <summary>
        /// Begin a new transaction
        /// </summary>
        public void BeginTransaction()
        {
            // No inner transaction is started while an external one is active, so work runs under
            // the external transaction. If UseTransactions is false, the field keeps whatever it
            // held before.
            if (UseTransactions && !ExistsExternalTransaction)
            {
                // DbConnection must be set and open. SqlConnection.BeginTransaction throws if
                // another transaction is already open on the connection.
                transaction = DbConnection.BeginTransaction();
            }
        }

        /// <summary>
        /// Begin an external transaction on the current connection
        /// </summary>
        public void BeginExternalTransaction()
        {
            // UseTransactions and any existing transaction are not checked here. The field is
            // overwritten, so a transaction still open on the connection makes SqlConnection
            // throw.
            externalTransaction = DbConnection.BeginTransaction();
        }

        /// <summary>
        /// Commit the current transaction
        /// </summary>
        public void Commit()
        {
            // After a commit or rollback, SqlTransaction.Connection is null, so a second Commit or
            // RollBack becomes a no-op instead of throwing.
            if (UseTransactions && transaction != null && transaction.Connection != null)
            {
                // The field is not cleared. A later BeginTransaction replaces it.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Commit the current external transaction
        /// </summary>
        public void CommitExternal()
        {
            // ExistsExternalTransaction also returns false once the transaction has completed and
            // its Connection is null.
            if (ExistsExternalTransaction)
            {
                externalTransaction.Commit();
                // Clearing the field lets BeginTransaction start inner transactions again.
                externalTransaction = null;
            }
        }

        /// <summary>
        /// RollBack the current transaction
        /// </summary>
        public void RollBack()
        {
            // Same guard as Commit, so this is a no-op without UseTransactions or after the
            // transaction has completed.
            if (UseTransactions && transaction != null && transaction.Connection != null)
            {
                transaction.Rollback();
            }
        }

        /// <summary>
        /// RollBack the current external transaction
        /// </summary>
        public void RollBackExternal()
        {
            if (ExistsExternalTransaction)
            {
                externalTransaction.Rollback();
                // Clearing the field makes ExistsExternalTransaction return false, so inner
                // transactions are possible again.
                externalTransaction = null;
            }
        }

        protected bool ExistsExternalTransaction
        {
            // This is true only while a begun external transaction is still open; a completed
            // SqlTransaction reports a null Connection.
            get { return externalTransaction != null && externalTransaction.Connection != null; }
        }

        /// <summary>
        /// Language independent formatting
        /// </summary>
        protected static readonly CultureInfo UsCultureInfo = new CultureInfo("en-US");
    }
}
