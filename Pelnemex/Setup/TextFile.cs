/*
 * Loads and saves a numbered list of texts kept as one plain-text file per language, named from a
 * shared prefix plus the language number and .txt. Reader() probes each language's file, detects a
 * UTF-8 byte-order mark and parses lines into Texts through AddText, recording the path and
 * encoding found for each language. Writer() later rewrites only files whose paths were recorded,
 * each in the encoding it was read with.
 */
using Pelnemex.Constants;
using Pelnemex.Exceptions;
using Pelnemex.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Pelnemex.Setup
{
	[Serializable]
	public class TextFile : TopPelnemexObject
	{
		/// <summary>
		/// Set by Reader() per language before parsing; the line parser takes language and culture
		/// from here.
		/// </summary>
		private string fileName;
		private int language;
		private CultureInfo culture;
		/// <summary>
		/// One slot per language, indexed by its number: the file path found, empty when none, and
		/// its encoding.
		/// </summary>
		private readonly List<string> languagePaths = new List<string>();
		private readonly List<CharacterSet> encodings = new List<CharacterSet>();

		public TextFile() : this(null) { }
		public TextFile(IIOAdapter ioAdapter) 
			: base(ioAdapter)
		{
			Texts = new List<PelnemexText>();
		}

		public override string Extension => ".txt";
		public List<PelnemexText> Texts { get; private set; }

		public TextFile(string pathName, IIOAdapter ioAdapter)
            : this (ioAdapter)
		{
			PhysicalPath = pathName;
			CharacterSet = CharacterSet.Ansi;

            Reader();
        }

        /// <summary>
        /// Grows Texts so the 1-based textNo exists: with 2 texts and textNo 5 it creates texts 3
        /// to 5, each setting Modified when its text changes. The comments list is kept by
        /// reference.
        /// </summary>
        public void AddText(int language, int textNo, string text, List<string> comments)
        {
            while (Texts.Count < textNo)
			{
				var newText = new PelnemexText(Texts.Count + 1);
				newText.TextChanged += (s, e) => Modified = true;
                Texts.Add(newText);
			}
			var pelnemexText = Texts[textNo - 1];
            pelnemexText.Texts[language].Text = text;
            pelnemexText.Comments[language] = comments;
        }
		
        /// <summary>
        /// A leading EF BB BF means UTF-8 and stays consumed; otherwise, short files included, the
        /// stream is rewound and ANSI assumed.
        /// </summary>
        private CharacterSet DetermineEncoding(BinaryReader binaryReader)
        {
            var preamble = binaryReader.ReadBytes(3);
            if (preamble.Length == 3 && preamble[0] == 0xef && preamble[1] == 0xbb && preamble[2] == 0xbf)
            {
                return CharacterSet.Utf8;
            }
            binaryReader.BaseStream.Seek(0, SeekOrigin.Begin);
            return CharacterSet.Ansi;
		}

		/// <summary>
		/// Drops the last five characters, a digit plus .txt, so texts0.txt gives texts, then
		/// deletes each existing numbered file.
		/// </summary>
		public override void Delete()
		{
			var basePath = PhysicalPath.Substring(0, PhysicalPath.Length - 5);
			string path;
			foreach (LanguageType languageType in Enum.GetValues(typeof(LanguageType)))
			{
				path = $"{basePath}{(int)languageType}.txt";
				if (ioAdapter.FileExists(path))
					ioAdapter.DeleteFile(path);
			}
		}

		/// <summary>
		/// The prefix drops .txt and one digit before it, if any: texts3.txt and texts.txt both
		/// give texts.
		/// </summary>
		public override void Reader()
		{
			if (!PhysicalPath.EndsWith(Extension, StringComparison.InvariantCultureIgnoreCase))
				throw new InvalidTextFileExtensionException();
			var i = PhysicalPath[PhysicalPath.Length - Extension.Length - 1];
			var length = i >= '0' && i <= '9' 
				? Extension.Length + 1 
				: Extension.Length;
			var prefix = PhysicalPath.Substring(0, PhysicalPath.Length - length);
	        foreach (LanguageType item in Enum.GetValues(typeof(LanguageType)))
	        {
				language = (int) item;
				languagePaths.Add(string.Empty);
		        encodings.Add(CharacterSet.Ansi);
				var pelnemexLanguage = new PelnemexLanguage(item);
				culture = pelnemexLanguage.Culture;
                fileName = prefix + language + Extension;
                // Get text for other language types if available
				// If text for language default is not available check if non-language default is available and use it
		        var fileExists = ioAdapter.FileExists(fileName);
				// Only English falls back to the unnumbered file, such as texts.txt.
				if (!fileExists && item == LanguageType.English)
				{
					fileName = prefix + Extension;
					fileExists = ioAdapter.FileExists(fileName);
				}
				if (fileExists)
				{
					languagePaths[language] = fileName;
                    using (var stream = ioAdapter.OpenFile(fileName, IOFileMode.Open, IOFileAccess.Read, IOFileShare.Read))
                    using (var binaryReader = new BinaryReader(stream))
                    {
                        CharacterSet = encodings[(int)item] = DetermineEncoding(binaryReader);
						Reader(binaryReader, encodings[language]);
					}
				}
			}
			// A freshly loaded file starts unmodified, whatever the handlers attached in AddText
			// did while filling Texts.
			Modified = false;
		}

        /// <summary>
        /// Reads up to '\n', dropping every '\r', into a buffer grown 64 chars at a time; UTF-8 is
        /// read as decoded chars, ANSI as bytes cast to char. The first read precedes any end
        /// check, so callers must know a character remains.
        /// </summary>
        private string ReadLine(BinaryReader binaryReader, CharacterSet characterSet)
        {
            var i = characterSet == CharacterSet.Utf8
                ? (int)binaryReader.ReadChar()
                : binaryReader.ReadByte();
            var c = (char)i;
			
            var index = 0;
            var length = 64;
            var result = new char[length];
            // read until new line symbol "\r" or "\n"
            for (; c != '\n'; c = (char)i)
            {
                if (c != '\r')
                {
                    if (index == length)
                    {
                        // reallocate data
                        var newResult = new char[length + 64];
                        for (var j = 0; j < length; j++)
                            newResult[j] = result[j];
                        length += 64;

                        result = newResult;
                    }

                    result[index++] = c;
                }
                if (binaryReader.PeekChar() == -1)
                    break;

                i = characterSet == CharacterSet.Utf8
                    ? (int)binaryReader.ReadChar()
                    : binaryReader.ReadByte();
            }
			
            if (index > 0)
                return new string(result, 0, index);

            return string.Empty;
        }

		/// <summary>
		/// Blank lines are skipped, lines starting with '*' are saved as comments for the next
		/// text, and other lines should start with the current number: with textNo 3, "3 Hello"
		/// gives text 3 = "Hello".
		/// </summary>
		public override void Reader(BinaryReader binaryReader, CharacterSet characterSet)
        {
            var comments = new List<string>();
            var textNo = 1;
			var errors = new Dictionary<int, string>();
			var doNotRead = true;
	        var line = string.Empty;
            // A held-back line is processed even if the stream has reached its end.
            while (!doNotRead || binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
            {
				if (doNotRead)
			        line = ReadLine(binaryReader, characterSet);
				doNotRead = true;
				if (line.Length > 0)
				{
					// Note: comments appear before the text they comment
					if (line.StartsWith("*"))
					{
						comments.Add(line);
					}
					else
					{
						var s = textNo.ToString();
						var isText = false;
						var text = string.Empty;
						if (culture != null && culture.TextInfo.IsRightToLeft)
						{ // in right-to-left languages the number appears either as a prefix or a suffix
							if (line.StartsWith(s))
							{
								text = line.Substring(s.Length).Trim();
								isText = true;
							}
							else if (line.EndsWith(s))
							{
								text = line.Remove(line.Length - s.Length);
								isText = true;
							}
						}
						else
						// The number can appear as a prefix or suffix, in this case LEFT TO RIGHT the number is omitted
							if (line.StartsWith(s, true, culture))
						{
							text = line.Substring(s.Length).Trim();
							isText = true;
						}
						if (isText)
						{
							AddText(
								language,
								textNo,
								text,
								comments);
							comments = new List<string>();
							textNo++;
						}
						else
						{
							// For a line that does not start with the expected number: a larger
							// number, e.g. "6 Foo" at textNo 4, leaves texts 4 and 5 empty and
							// re-examines the line until 6 matches; any other number leaves that
							// text empty and drops the line; no number keeps the line in errors so
							// it becomes the text below. Each branch advances textNo, so errors
							// keys never repeat.
							var match = Regex.Match(line, "-?[0-9]+");
							if (match.Success)
								{
									if (Int32.Parse(match.Value) > textNo)
									{
										doNotRead = false;
										errors.Add(textNo, string.Empty);
									}
								}
							else
							{
								errors.Add(textNo, line);
							}
	                        AddText(
		                        language,
		                        textNo, 
								string.Empty,
								comments);
							comments = new List<string>();
	                        textNo++;
                        }
					}
				}
			}
			// Copy missing texts from language for which text is missing
			foreach (var i in errors.Keys)
			{
				var text = Texts[i - 1];
				if (string.IsNullOrEmpty(text.Texts[language].Text))
					text.Texts[language].Text = errors[i];
			}
        }

        /// <summary>
        /// Writes the language files through the overload, whose writer and character set arguments
        /// are unused.
        /// </summary>
        public override void Writer()
        {
            Writer(null, pelnemexFileIoCharacterSet);
            Modified = false;
        }

        /// <summary>
        /// Each line ends in CR LF; UTF-8 chars are encoded by the writer, otherwise only each
        /// char's low byte is written.
        /// </summary>
        private void WriteLine(BinaryWriter binaryWriter, CharacterSet characterSet, string line)
        {
            var text = line;
            for (var i = 0; i < text.Length; i++)
            {
                var ch = text[i];
                if (characterSet == CharacterSet.Utf8)
                    binaryWriter.Write(ch);
                else
                    binaryWriter.Write((byte)ch);
            }
            binaryWriter.Write((byte)'\r');
            binaryWriter.Write((byte)'\n');
        }

		/// <summary>
		/// Recreates every language file with a recorded path, restoring the UTF-8 mark where it
		/// was read. For each text the comments for that language go first, then the number
		/// directly followed by the text entry.
		/// </summary>
		public override void Writer(BinaryWriter dummyWriter, CharacterSet characterSet)
		{
			for (var language = 0; language < languagePaths.Count; language++)
			{
				var textFileName = languagePaths[language].ToString();
			    if (textFileName == string.Empty) continue;
			    using (var stream = ioAdapter.OpenFile(textFileName, IOFileMode.Create, IOFileAccess.Write))
			    using (var binaryWriter = new BinaryWriter(stream))
			    {
			        var encoding = encodings[language];
			        if (encoding == CharacterSet.Utf8)
			        {
			            binaryWriter.Write((byte) 0xef);
			            binaryWriter.Write((byte) 0xbb);
			            binaryWriter.Write((byte) 0xbf);
			        }

			        foreach (var pelnemexText in Texts)
			        {
			            if (language < pelnemexText.Comments.Count)
			            {
			                try
			                {
			                    var listOfStrings = pelnemexText.Comments[language];
			                    if (listOfStrings != null)
			                    {
			                        foreach (var s in listOfStrings)
			                        {
			                            WriteLine(binaryWriter, encodings[language], s);
			                        }
			                    }
			                }
			                catch (Exception)
			                {
			                    throw;
			                }
			            }

			            if (language < pelnemexText.Texts.Count)
			            {
			                WriteLine(
			                    binaryWriter, encodings[language], $"{pelnemexText.TextNumber}{pelnemexText.Texts[language]}");
			            }
			        }
			    }
			}
		}

        public override void Reload()
        {
            //Nothing to do
        }

		public override void Validate()
		{
			//Nothing to do
		}

		/// <summary>
		/// True only when Reader() found a file for that language number.
		/// </summary>
		public bool ContainsLanguage(int language)
		{
			return language < languagePaths.Count && !string.IsNullOrWhiteSpace(languagePaths[language]);
		}
	}

}
