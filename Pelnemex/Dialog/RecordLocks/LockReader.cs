/*
 * Collects record locks and hands each one to subscribers of LockRead, one event per lock. Set
 * DatabaseEngine or DatabaseInfo, and subscribe, before calling Read.
 */
using System;
using System.Collections.Generic;
using Pelnemex.AddOn;
using Pelnemex.Database.IO;
using Pelnemex.Interfaces;
using Pelnemex.Setup;
using Pelnemex.Setup.Database;

namespace Pelnemex.Dialog.RecordLocks
{
    class LockReader
    {
        internal LockReader()
        {
        }

        public void Read()
        {
            IList<IRecordLock> list;
            // A set engine takes precedence. Otherwise locks are listed from DatabaseInfo through
            // a new Storage.
            if(DatabaseEngine != null)
            {
                list = DatabaseEngine.ListRecordLocks(null);
            }
            else
            {
                list = RecordLock.ListLocks(DatabaseInfo, new Storage());
            }
            // The loop variable's type casts each IRecordLock to RecordLock. An entry of another
            // type throws InvalidCastException.
            foreach(RecordLock recordLock in list)
            {
                DoLockRead(recordLock);
            }
        }

        public DatabaseInfo DatabaseInfo { get; set; }

        public IDatabaseEngine DatabaseEngine { get; set; }

        public event EventHandler<GenericEventArgs<RecordLock>> LockRead;

        private void DoLockRead(RecordLock recordLock)
        {
            // The local copy keeps the handler from changing between the null check and the call.
            var handler = LockRead;
            handler?.Invoke(this, new GenericEventArgs<RecordLock>(recordLock));
        }
    }
}
