/*
 * Reads the 20-byte header (a dimension count plus four dimension sizes) before each form variable
 * record.
 */
using System.IO;

namespace Pelnemex.Setup
{
    public class AdaplVariableHeader
    {
        public int Dims;
        public int[] DimList;

        public const int Size = 20;

        public AdaplVariableHeader(BinaryReader reader)
        {
            Dims = reader.ReadInt32();
            DimList = AdaplData.ReadIntArray(reader, 4, false);
        }
    }
}
