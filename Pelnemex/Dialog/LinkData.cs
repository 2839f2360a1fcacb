/*
 * Pairs a string with a record number that cannot change after construction, and with a Children
 * count that is -1 until it is set.
 */
namespace Pelnemex.Dialog
{
    public class LinkData
    {
        public LinkData(string data, int recordNumber)
        {
            this.Data = data;
            this.RecordNumber = recordNumber;
            this.Children = -1;
        }

        public string Data { get; set; }

        public int RecordNumber { get; private set; }

        public int Children { get; set; }
    }
}
