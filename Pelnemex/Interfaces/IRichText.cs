/*
 * Mirrors members of the Windows Forms RichTextBox with the same signatures and RichTextBoxFinds
 * options, so a RichTextBox subclass satisfies it without extra code. Find returns an index that
 * can be passed to Select or GetLineFromCharIndex.
 */
using System.Windows.Forms;

namespace Pelnemex.Interfaces
{
	public interface IRichText
	{
		string[] Lines { get; set; }
		string Rtf { get; set; }
		string SelectedRtf { get; set; }
		string Text { get; set; }
		bool WordWrap { get; set; }
		int Find(string str, RichTextBoxFinds options);
		int Find(string str, int start, RichTextBoxFinds options);
		int GetLineFromCharIndex(int index);
		void LoadFile(string path);
		void SaveFile(string path);
		void Select(int start, int length);
	}
}
