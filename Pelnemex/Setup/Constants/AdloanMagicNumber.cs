namespace Pelnemex.Setup.Constants
{
	/// <summary>
	/// Defined magic numbers used in PelnemexLoan.
	/// </summary>
    public enum AdloanMagicNumber
    {
        /// <summary>
        /// Version 2.8 - system configuration from circulation.inf in hexadecimal representation in Dos Format
        /// </summary>
        CirculationInfoDos = 0x7ffe,

        /// <summary>
        /// Version 2.8 - system configuration from circulation.inf in hexadecimal representation in ANSI Format
        /// </summary>
        CirculationInfoAnsi = 0x7ff4,

        /// <summary>
        /// Version 2.8 - system configuration from circulation.inf in hexadecimal representation in UTF Format
        /// </summary>
        CirculationInfoUtf8 = 0x7fea
    }
}
