using System.Windows.Forms;

namespace Pelnemex.Database
{
    public static class Extensions
    {
        public static string NormaliseRtf(this string data)
        {
            if (data.StartsWith(@"{\rtf"))
            {
                using (var rtf = new RichTextBox{Rtf = data})
                    return rtf.Text;
            }
            return data;
        }
    }
}
