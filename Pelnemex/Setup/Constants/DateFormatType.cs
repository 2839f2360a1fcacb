namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// This is the <b>DateFormatType</b> enumeration that is primarily used in the <see cref="LinkEntry"/> class.
    /// The enumeration prescribes the acceptable values of a particular instance, which are:
    /// </summary>
    public enum DateFormatType
    {
        /// <summary>
        /// The internal date format which is year-month-day eg. 1999-10-20.
        /// </summary>
        DateIso = 0,

        /// <summary>
        /// The European style of notifying a date which is day-month-year eg. 20/10/99
        /// </summary>
        DateEuropean = 1,

        /// <summary>
        /// The U.S.A. style of notifying a date which is month-day-year eg. 10/20/99.
        /// </summary>
        DateUsa = 2,

        /// <summary>
        /// Windows GetDateFormat(..., DATE_SHORTDATE) LOCALE_USER_DEFAULT)
        /// </summary>
        LocaleShortDate = 3,

        /// <summary>
        /// Windows GetDateFormat(..., DATE_LONGDATE) LOCALE_USER_DEFAULT)
        /// </summary>
        LocaleLongDate = 4
    }
}
