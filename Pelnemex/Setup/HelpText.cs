/*
 * Loads a help file into a rich-text control and extracts the section that belongs to a help key.
 * It tries RTF first and falls back to raw bytes when that fails. Loading happens in the
 * constructor, so FindHelpText searches the text read at construction, and Writer saves the
 * control's contents back to the same path.
 */
using System.IO;
using System.Windows.Forms;
using Pelnemex.Constants;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
    public class HelpText : TopPelnemexObject
    {
        private readonly IRichText text;
        private bool isRtf;

        public HelpText(string pathName, IRichText richtText, IIOAdapter ioAdapter) : base(ioAdapter) 
		{
            text = richtText;
			PhysicalPath = pathName;
			text.WordWrap = false;
			Reader();
		}

		public override void Delete()
		{
		}

		public override string Extension
		{
			get { return ".hlp"; }
		}

        /// <summary>
        /// Any exception from LoadFile switches to the byte reader and leaves isRtf false, so IsRtf
        /// reports which route succeeded.
        /// </summary>
        public override void Reader()
		{
			pelnemexFileIoCharacterSet = CharacterSet.Ansi;

			//  Load using RTF load
			isRtf = true;
			try
			{
				text.LoadFile(PhysicalPath);
			}
			catch
			{
				isRtf = false;

			    using(Stream stream = ioAdapter.OpenFile(PhysicalPath, IOFileMode.Open, IOFileAccess.Read))
                using (binaryReader = new BinaryReader(stream))
			        Reader(binaryReader,pelnemexFileIoCharacterSet);
				
			}
		}

        /// <summary>
        /// Each byte becomes one char with the same numeric value, so a byte of 233 yields the char
        /// with code 233. The characterSet argument plays no part in this loop.
        /// </summary>
        public override void Reader(BinaryReader binaryReader,CharacterSet characterSet)
        {
            long length = binaryReader.BaseStream.Length;
            char[] buffer = new char[length];
            for (int i = 0; i < length; i++)
                buffer[i] = (char)binaryReader.ReadByte();

            text.Text = new string(buffer);
        }

		public override void Writer()
		{
			text.SaveFile(PhysicalPath);
		}

		public override void Writer(BinaryWriter binaryWriter, CharacterSet characterSet)
		{
		}

		/// <summary>
		/// A section starts at a line "!!key", matched case-sensitively, followed by any header
		/// lines that begin with "!!" or "*". Its body runs from the first other line up to the
		/// next "!!" line, or to the end. For the lines "!!OPEN", "*x", "Opens a file.", "!!CLOSE",
		/// the result is the RTF for "Opens a file." and its line break. When the key or a body is
		/// missing, an empty string is returned.
		/// </summary>
		public string FindHelpText(string helpKey)
		{
			int start = text.Find("!!" + helpKey, RichTextBoxFinds.MatchCase);
			int end = 0;
			if (start >= 0)
			{
				int lineStart = text.GetLineFromCharIndex(start);
				while (lineStart < text.Lines.Length && (text.Lines[lineStart].StartsWith("!!") || text.Lines[lineStart].StartsWith("*")))
					lineStart++;

				if (lineStart < text.Lines.Length)
				{
					start = text.Find(text.Lines[lineStart], start, RichTextBoxFinds.MatchCase);
					if (start > 0)
					{
						lineStart++;

						while (lineStart < text.Lines.Length && ! text.Lines[lineStart].StartsWith("!!"))
							lineStart++;

						if (lineStart < text.Lines.Length)
							end = text.Find(text.Lines[lineStart], start, RichTextBoxFinds.MatchCase);
						else
							end = text.Rtf.Length;

						if (start >= 0 && end > 0)
						{
							text.Select(start, end - start);
							return text.SelectedRtf;
						}
					}
				}
			}
			return string.Empty;
		}

		public bool IsRtf
		{
			get { return isRtf; }
			set { isRtf = value; }
		}

		public override void Reload()
		{
		}

		public override void Validate()
		{
		}
	}
}
