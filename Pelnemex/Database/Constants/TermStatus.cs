#region Using directives


#endregion

namespace Pelnemex.Database.Constants
{
    /// <summary>
    /// The status of a given term in an index
    /// </summary>
    public enum TermStatus
    {
        /// <summary>
        /// Candidate index term
        /// </summary>
        CandidateTerm = 3
    }
}
