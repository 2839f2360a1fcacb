/*
 * A dictionary of LockReader instances keyed by string.
 */
using System.Collections.Generic;

namespace Pelnemex.Dialog.RecordLocks
{
    class LockReaderList : Dictionary<string, LockReader>
    {
        internal LockReaderList()
        {
        }
    }
}
