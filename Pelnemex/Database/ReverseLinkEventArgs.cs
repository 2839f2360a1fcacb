using System;
using Pelnemex.Interfaces;

namespace Pelnemex.Database
{
    /// <summary>
    /// Event arguments describing a reverse link created.
    /// </summary>
    public class ReverseLinkEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor for link-resolved event arguments.
        /// </summary>
        /// <param name="fieldInfo">The field info object.</param>
        /// <param name="linkref">The linkref value.</param>
        /// <param name="priref">The priref value describing the relation.</param>
        public ReverseLinkEventArgs(IFieldInfo fieldInfo, int linkref, int priref)
        {
            // fieldInfo is stored without a null check.
            FieldInfo = fieldInfo;
            Linkref = linkref;
            Priref = priref;
        }

        /// <summary>
        /// Get the information about the field which has been used for collecting information.
        /// </summary>
        public IFieldInfo FieldInfo { get; private set; }

        /// <summary>
        /// Get the linkref on the record identified by priref.
        /// </summary>
        public int Linkref { get; private set; }

        /// <summary>
        /// Get the priref on the relation to object with linkref specified.
        /// </summary>
        public int Priref { get; private set; }

        /// <summary>
        /// Human readable format.
        /// </summary>
        /// <returns>The identification.</returns>
        public override string ToString()
        {
            // Printing reads FieldInfo and its LinkedDatabaseInfo, so ToString needs both to be
            // non-null.
            return $"Added missing reverse linkref {Linkref}, link ref tag = {FieldInfo.LinkReverseTag} in database {FieldInfo.LinkedDatabaseInfo.BaseName}, record {Priref}";
        }
    }
}
