/*
 * Reads ISO 8601 dates given as a year, a year and month, or a full date, with an optional leading
 * minus. The constructor records the sign, strips the leading minus signs and splits the rest into
 * components. ToString joins those components back together, and IsValid checks them by filling a
 * missing month or day with 01 and parsing the result. The static CompleteIsoDate extends a
 * partial date to the first or last day of its period, and the static ToString formats a DateTime
 * as yyyy-MM-dd.
 */
namespace Pelnemex.Dialog
{
    using System;
    using System.Globalization;

    public class IsoDate
        // Class for parsing ISO8601 dates, negative years are allowed
        // See http://en.wikipedia.org/wiki/ISO_8601 for more info
    {
        private readonly string isoDate;
        private readonly string[] components;
        private readonly CultureInfo cultureInfo;

        public IsoDate(string date)
        {
            if (date == null)
            {
                throw new ArgumentNullException("string date");
            }

            this.IsNegative = date.StartsWith("-", StringComparison.OrdinalIgnoreCase);
            char[] minus = { '-' };
            // TrimStart drops every leading minus, so "--2020-05" is stored as "2020-05" and
            // ToString later gives "-2020-05".
            this.isoDate = date.TrimStart(minus);
            this.components = this.isoDate.Split(minus);

            this.cultureInfo = (CultureInfo)CultureInfo.CreateSpecificCulture(string.Empty).Clone();
            this.cultureInfo.DateTimeFormat.ShortDatePattern = "yyyy-MM:2-dd:2";
        }

        public bool IsNegative { get; private set; }

        /// <summary>
        /// Completes an ISO 8601 date that gives only a year or a year and month
        /// to the first or the last day of that period; a full date stays as it is.
        /// </summary>
        public static string CompleteIsoDate(string date, Pelnemex.Constants.IsoDateCompletionMethod completionMethod)
        {
            bool last = completionMethod == Pelnemex.Constants.IsoDateCompletionMethod.LastDayOfPeriod;
            string[] parts = date.TrimStart('-').Split('-');
            int year;
            // More than two parts means a full date, and a non-numeric or zero year cannot be
            // completed, so in these cases the input is returned unchanged; year 0 is also outside
            // the range that DateTime.DaysInMonth accepts.
            if (parts.Length > 2 || !int.TryParse(parts[0], out year) || year == 0)
            {
                return date;
            }
            // Example: "1990-02" with LastDayOfPeriod gives month 2 and day 28, so "1990-02-28";
            // "-0044" with the first-day method gives "-0044-01-01", keeping the sign and the year
            // digits as written.
            int month = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : (last ? 12 : 1);
            // The day count uses the year without its sign, because the minus was trimmed before
            // the year was parsed.
            int day = last ? DateTime.DaysInMonth(year, month) : 1;
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}-{2:00}-{3:00}", date.StartsWith("-") ? "-" : string.Empty, parts[0], month, day);
        }

        /// <summary>
        /// Gives a date as an ISO 8601 date (yyyy-MM-dd).
        /// </summary>
        public static string ToString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            string date = string.Empty;

            foreach (string component in this.components)
            {
                date += (string.IsNullOrEmpty(date) ? string.Empty : "-") + component;
            }

            return (this.IsNegative ? "-" : string.Empty) + date;
        }

        public bool IsValid
        {
            get
            {
                bool result = false;
                string parseDate = this.isoDate;

                // Example: "2021" is checked as "2021-01-01" and "2021-02" as "2021-02-01"; three
                // components are parsed as given, so "2021-02-30" is invalid.
                switch (this.components.Length)
                {
                    case 1:
                        parseDate += "-01-01";
                        break;
                    case 2:
                        parseDate += "-01";
                        break;
                }

                if (!string.IsNullOrEmpty(parseDate))
                {
                    try
                    {
                        // The sign was stripped in the constructor, so a negative year is judged
                        // by its digits alone.
                        DateTime.ParseExact(parseDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        result = true;
                    }
                    catch (FormatException)
                    {
                        result = false;
                    }
                }

                return result;
            }
        }
    }
}
