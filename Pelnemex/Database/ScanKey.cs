using System.Collections.Generic;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    /// <summary>
    /// The scan key represents a scan key with
    /// additional information.
    /// </summary>
    public class ScanKey : IScanKey
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="priref">A database priref.</param>
        /// <param name="key">A database key in the given database.</param>
        public ScanKey(int priref, string key)
        {
            Priref = priref;
            Key = key;
        }

        /// <summary>
        /// Priref of this key.
        /// </summary>
        public int Priref { get; private set; }

        /// <summary>
        /// The index key element.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// A list of "children".
        /// </summary>
        public IList<IScanKey> Narrowers { get; set; }

        /// <summary>
        /// Additional information.
        /// </summary>
        public IDictionary<string, string[]> AdditionalData { get; set; }

        /// <summary>
        /// Add narrower.
        /// </summary>
        /// <param name="priref">The priref of the add element.</param>
        /// <param name="key">The key of the element.</param>
        public void AddNarrower(int priref, string key)
        {
            // Narrowers stays null until the first AddNarrower call, so readers must allow for
            // null.
            if (Narrowers == null) Narrowers = new List<IScanKey>();
            // Each narrower is a new ScanKey with no narrowers or data of its own.
            Narrowers.Add(new ScanKey(priref, key));
        }

        /// <summary>
        /// Human readable format.
        /// </summary>
        /// <returns>The identification.</returns>
        public override string ToString()
        {
            return Key;
        }

        /// <summary>
        /// Add additional data.
        /// </summary>
        /// <param name="tag">The tag of the data.</param>
        /// <param name="datas">The data.</param>
        public void AddData(string tag, string[] datas)
        {
            // AdditionalData is likewise null until the first AddData call.
            if (AdditionalData == null) AdditionalData = new Dictionary<string, string[]>();
            // Adding data under an existing tag replaces the earlier array instead of appending to
            // it.
            AdditionalData[tag] = datas;
        }
    }
}
