namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Magic numbers (the first two bytes) of the Pelnemex setup files, one per file type and character set.
	/// </summary>
	public enum MagicNumber : short
	{
		/// <summary>
		/// Database definition (.inf) in Dos format.
		/// </summary>
		DatabaseInfoDos = 0x7fff,

		/// <summary>
		/// Database definition (.inf) in ANSI format.
		/// </summary>
		DatabaseInfoAnsi = 0x7ff5,

		/// <summary>
		/// Database definition (.inf) in UTF-8 format.
		/// </summary>
		DatabaseInfoUtf8 = 0x7feb,

		/// <summary>
		/// Application definition (.pbk) in Dos format.
		/// </summary>
		ApplicationInfoDos = 0x7ffd,

		/// <summary>
		/// Application definition (.pbk) in ANSI format.
		/// </summary>
		ApplicationInfoAnsi = 0x7ff3,

		/// <summary>
		/// Application definition (.pbk) in UTF-8 format.
		/// </summary>
		ApplicationInfoUtf8 = 0x7fe9,

		/// <summary>
		/// Screen definition (.fmt) in Dos format.
		/// </summary>
		ScreenInfoDos = 0x7ffe,

		/// <summary>
		/// Screen definition (.fmt) in ANSI format.
		/// </summary>
		ScreenInfoAnsi = 0x7ff4,

		/// <summary>
		/// Screen definition (.fmt) in UTF-8 format.
		/// </summary>
		ScreenInfoUtf8 = 0x7fea,

		/// <summary>
		/// Pointer file in Dos format.
		/// </summary>
		PointerFileDos = 0x7ffb,

		/// <summary>
		/// Pointer file in ANSI format.
		/// </summary>
		PointerFileAnsi = 0x7ff1,

		/// <summary>
		/// Pointer file in UTF-8 format.
		/// </summary>
		PointerFileUtf8 = 0x7fe7
	}
}
