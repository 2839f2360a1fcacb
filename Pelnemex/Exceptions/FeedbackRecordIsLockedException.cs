/*
 * Lock error whose user argument is taken from Environment.UserName, the account running the
 * current process.
 */
using System;

namespace Pelnemex.Exceptions
{
    public class FeedbackRecordIsLockedException : RecordLockedException
    {
        public FeedbackRecordIsLockedException(string database, int priref, string lockOwner)
            : base(database, Environment.UserName, priref, lockOwner)
        {}
    }
}
