using System;

namespace Pelnemex.Setup
{
    /// <summary>
    /// ADAPL symbol
    /// </summary>
    public class AdaplSymbol
    {
        public int Version;
        /// <summary>
        /// Name of symbol
        /// </summary>
        public string Name;
        /// <summary>
        /// Type of symbol
        /// </summary>
        public Pelnemex.Constants.AdaplSymbolType Type;
        /// <summary>
        /// Nothing here ties Dim to the length of DimList; whoever fills this keeps them
        /// consistent.
        /// </summary>
        public int Dim;
        public int[] DimList;
        /// <summary>
        /// Offset of variable in data
        /// </summary>
        public int Offset;
        /// <summary>
        /// Help tag
        /// </summary>
        public string Tag;
        public string FdName;
        public int Referenced;
    }
}
