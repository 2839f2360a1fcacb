using System;

namespace Pelnemex.Setup.Helper
{
    /// <summary>
    /// The flags RunableImportJob passes to pelnemexU.dll's Import.
    /// The engine's own values can't be had; these are one bit each.
    /// </summary>
    [Flags]
    public enum FlagsValues
    {
        /// <summary>
        /// Import with exclusive access to the database.
        /// </summary>
        IMP_EXCLUSIVE = 0x1,

        /// <summary>
        /// Import as administrator.
        /// </summary>
        IMP_ADMIN = 0x2
    }
}
