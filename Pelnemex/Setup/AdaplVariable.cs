using System.IO;

namespace Pelnemex.Setup
{
    /// <summary>
    /// ADAPL form variable
    /// </summary>
    public class AdaplVariable
    {
        /// <summary>
        /// Distance to the data
        /// </summary>
        public int Offset;
        /// <summary>
        /// Number of dimensions in the array
        /// </summary>
        public int Dims;
        /// <summary>
        /// Index + 1 (0 based)
        /// </summary>
        public int[] DimList;
        /// <summary>
        /// Actual number of elements
        /// </summary>
        public int Elements;

        public Pelnemex.Constants.AdaplSymbolType Type;

        /// <summary>
        /// Name of element
        /// </summary>
        public string Name;
        
        /// <summary>
        /// The actual value(s)
        /// </summary>
        public object[] Data;
        /// <summary>
        /// For resetting the value to initial
        /// </summary>
        public object[] InitialData;


        /// <summary>
        /// Constructor, we read the dim array.
        /// Subsequent readers must read enough data to cover Elements.
        /// </summary>
        /// <param name="reader">BinaryReader</param>
        public AdaplVariable(BinaryReader reader)
        {
            // DimList always has four slots, so at most four dimensions. Data stays null until
            // assigned, and GetValue and SetValue need it set.
            DimList = new int[4];
        }

        /// <summary>
        /// Get the value of this element.
        /// </summary>
        /// <param name="dims">Total number of dimensions</param>
        /// <param name="dimlist">List containing indices.</param>
        /// <param name="lastDim"></param>
        /// <returns></returns>
        public object GetValue(int dims, int[] dimlist, ref int lastDim)
        {
            // Calculate which element this refers to
            var element = 0;
            // Indices are 1-based and the first one varies fastest. With DimList[0] = 5, indices
            // (3, 2) give (2-1)*5 + (3-1) = 7. No bounds check is made.
            for (int i = dims - 1; i >= 0; i--)
            {
                element += dimlist[i] - 1;
                if (i > 0)
                    element *= DimList[i - 1];
            }

            // Size of the last declared dimension, taken from Dims rather than the dims argument.
            if (Dims > 0)
                lastDim = DimList[Dims - 1];

            var value = Data[element];
            // A null or empty byte array is replaced by a zeroed buffer of DimList[0] + 1 bytes
            // and stored back, so later calls return that same buffer.
            if (value == null)
                value = Data[element] = new byte[DimList[0] + 1];
            else if (value is byte[] && (value as byte[]).Length == 0)
                value = Data[element] = new byte[DimList[0] + 1];

            return value;
         }

        /// <summary>
        /// Set the value of this element.
        /// </summary>
        /// <param name="dims">Total number of dimensions</param>
        /// <param name="dimlist">List containing indices.</param>
        /// <param name="value">Value to set</param>
        public void SetValue(int dims, int[] dimlist, object value)
        {
            // Calculate which element this refers to
            var element = 0;
            for (int i = dims - 1; i >= 0; i--)
            {
                element += dimlist[i] - 1;
                if (i > 0)
                    element *= DimList[i - 1];
            }

            Data[element] = value;
        }
    }
}
