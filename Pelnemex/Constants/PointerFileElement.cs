namespace Pelnemex.Constants
{
    /// <summary>
    /// Values are const, so they are compiled into every calling assembly, and changing one means
    /// rebuilding those callers too. Several names differ only by a suffix or a plural, so use the
    /// exact constant rather than a lookalike.
    /// </summary>
    public static class PointerFileElement
    {
        public const string Number = "number";
        public const string Title = "title";
        public const string Comment = "comment";
        public const string Subject = "subject";
        public const string Selection = "selection";
        public const string Owner = "owner";
        public const string Frequency = "frequency";
        public const string Expires = "expires";
        public const string LastRun = "lastrun";
        public const string PruneMode = "prunemode";
        public const string DeliveryMethod = "deliverymethod";
        public const string MailFormat = "mailformat";
        public const string Suspended = "suspended";
        public const string OutputFormat = "outputformat";
        public const string Caption = "caption";
        /// <summary>
        /// Language of the profile.
        /// </summary>
        public const string Language = "language";
        /// <summary>
        /// A hit (record) that applies to the profile.
        /// </summary>
        public const string Hit = "hit";
        /// <summary>
        /// Distinct from both Hit and Hits; the three strings are not interchangeable.
        /// </summary>
        public const string HitList = "hitlist";
        /// <summary>
        /// A collection of hits (records) that apply to the profile.
        /// </summary>
        public const string Hits = "hits";
        /// <summary>
        /// Accesslist for the profile
        /// </summary>
        public const string AccessList = "accesslist";
        public const string Access = "access";
        public const string Name = "name";
        public const string Rights = "rights";
        public const string Email = "email";
        public const string Address = "address";
        public const string HitCount = "hitcount";
        /// <summary>
        /// Created and Modified are separate names from DateCreated and DateModified below.
        /// </summary>
        public const string Created = "created";
        public const string Modified = "modified";

        public const string Limit = "limit";
        /// <summary>
        /// Printer selected for the profile
        /// </summary>
        public const string PrinterDestination = "printerdestination";
        public const string DatabasePath = "databasepath";
        public const string PrintStatement = "printstatement";
        public const string SortStatement = "sortstatement";
        public const string SelectionStatement = "selectionstatement";
        /// <summary>
        /// FACS to which the Profile applies
        /// </summary>
        public const string FacsName = "facsname";
        public const string PointerFile = "pointerfile";
        public const string DateCreated = "datecreated";
        public const string DateModified = "datemodified";
    }
}
