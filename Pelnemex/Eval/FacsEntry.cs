using System.Collections.Generic;
using Pelnemex.Eval.Interfaces;
using Pelnemex.Interfaces;

namespace Pelnemex.Eval
{
    /// <summary>
    /// A FACS entry of an ADAPL program: the record an fd name stands for, and the hit list a FACS read steps through.
    /// </summary>
    public class FacsEntry : IFacsEntry
    {
        /// <summary>
        /// The index in HitList of the priref last returned. GetFirst resets it to -1 so that the
        /// next GetNext reads index 0. Assigning a new HitList does not reset it.
        /// </summary>
        private int position;

        public FacsEntry(string fdName, IPelnemexRecord record)
        {
            FdName = fdName;
            Record = record;
        }

        /// <summary>
        /// Gets the fd name.
        /// </summary>
        public string FdName { get; private set; }

        /// <summary>
        /// Gets or sets the path the fd name was opened on.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the record.
        /// </summary>
        public IPelnemexRecord Record { get; set; }

        /// <summary>
        /// Gets the priref of the record (0 without a record).
        /// </summary>
        public int Priref { get { return Record != null ? Record.Priref : 0; } }

        /// <summary>
        /// Gets or sets the prirefs found by the last FACS read.
        /// </summary>
        public IList<int> HitList { get; set; }

        /// <summary>
        /// The first priref of the hit list (0 when it is empty).
        /// </summary>
        public int GetFirst()
        {
            // Restarts the walk over the hit list, for instance after a new FACS read.
            position = -1;
            return GetNext();
        }

        /// <summary>
        /// The next priref of the hit list (0 past its end).
        /// </summary>
        public int GetNext()
        {
            // The index keeps advancing past the end, so every later call returns 0 as well. A
            // null hit list gives 0 without moving the index.
            return HitList != null && ++position < HitList.Count ? HitList[position] : 0;
        }
    }
}
