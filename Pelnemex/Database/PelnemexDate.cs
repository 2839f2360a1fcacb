/*
 * Parses a possibly incomplete date (year only, year and month, or full date) from slash-separated
 * US text or dash-separated ISO text, and renders it back as ISO text. Parsing runs once in the
 * constructor. The Month and Day setters check ranges as values are assigned, so a non-numeric or
 * out-of-range part surfaces as InvalidDateException during construction. Day is checked against
 * the month already stored, which is why each parser assigns Month before Day.
 */
using System;
using System.Linq;
using System.Text;
using Pelnemex.Constants;
using Pelnemex.Exceptions;

namespace Pelnemex.Database
{
    public class PelnemexDate
    {
        private int? month;
        private int? day;

        /// <summary>
        /// Data and DateType are stored before parsing because the parsers read Data and every
        /// InvalidDateException reports it.
        /// </summary>
        public PelnemexDate(FieldTypeEnum dateType, string data)
        {
            this.DateType = dateType;
            this.Data = data;

            this.Parse(dateType);
        }

        private void Parse(FieldTypeEnum dateType)
        {
            switch (dateType)
            {
                case FieldTypeEnum.PelnemexDateUsa:
                    this.ParseIncompleteUsaDate();
                    break;

                case FieldTypeEnum.DateIso:
                    this.ParseIncompleteIsoDate();
                    break;

                default:
                    // Only PelnemexDateUsa and DateIso input is handled; any other type throws a
                    // plain Exception.
                    throw new Exception(string.Format("PelnemexDate: This type of date is not implemented (yet): {0}", dateType));
            }
        }

        private void ParseIncompleteUsaDate()
        {
            // US order is month/day/year, so the year is always the last part. Empty entries are
            // dropped, so "//1999" is read as a year only and "3//1999" as month 3 of 1999.
            var parts = this.Data.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (parts.Length)
                {
                    case 1:
                        this.Year = long.Parse(parts[0]);
                        break;

                    case 2:
                        this.Year = long.Parse(parts[1]);
                        this.Month = int.Parse(parts[0]);
                        break;

                    case 3:
                        this.Year = long.Parse(parts[2]);
                        this.Month = int.Parse(parts[0]);
                        this.Day = int.Parse(parts[1]);
                        break;

                    default:
                        throw new InvalidDateException(this.Data);
                }
            }
            catch (FormatException)
            {
                // Non-numeric parts are reported as InvalidDateException; an OverflowException
                // from a number too large for its type is not caught here.
                throw new InvalidDateException(this.Data);
            }
        }

        private void ParseIncompleteIsoDate()
        {
            bool isNegativeDate;
            string date;
            
            #region Detect negative dates and get rid of the minus-sign symbol

            // A leading minus marks a negative year. It is stripped first so the dash split below
            // does not treat it as a separator.
            if (this.Data.StartsWith("-"))
            {
                isNegativeDate = true;
                date = this.Data.Substring(1);
            }
            else
            {
                isNegativeDate = false;
                date = this.Data;
            }
            #endregion Detect negative dates and get rid of the minus-sign symbol

            // For "-500-03" the stripped text "500-03" splits into ["500", "03"], giving Year -500
            // and Month 3.
            var parts = date.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (parts.Length)
                {
                    case 1:
                        var year = long.Parse(parts[0]);
                        this.Year = isNegativeDate ? -year : year;
                        break;

                    case 2:
                        var yearOfMonth = long.Parse(parts[0]);
                        this.Year = isNegativeDate ? -yearOfMonth : yearOfMonth;
                        this.Month = int.Parse(parts[1]);
                        break;

                    case 3:
                        var yearOfDay = long.Parse(parts[0]);
                        this.Year = isNegativeDate ? -yearOfDay : yearOfDay;
                        // Month is assigned before Day so the Day setter can check the day against
                        // this month.
                        this.Month = int.Parse(parts[1]);
                        this.Day = int.Parse(parts[2]);
                        break;

                    default:
                        throw new InvalidDateException(this.Data);
                }
            }
            catch (FormatException)
            {
                throw new InvalidDateException(this.Data);
            }
        }

        public string ToString(FieldTypeEnum outputType)
        {
            // The year is written unpadded. Month and day are zero-padded to two digits and appear
            // only if they were parsed. For example, US "3/7/1999" becomes "1999-03-07", and
            // "-500-03" round-trips unchanged.
            if (outputType == FieldTypeEnum.DateIso)
            {
                var sb = new StringBuilder();
                sb.Append(this.Year);
                sb.Append(this.Month.HasValue ? string.Format("-{0:D2}", this.Month) : string.Empty);
                sb.Append(this.Day.HasValue ? string.Format("-{0:D2}", this.Day) : string.Empty);
                return sb.ToString();
           }

            throw new NotImplementedException(string.Format("PelnemexDate.ToString({0})", outputType));
        }

        public override string ToString()
        {
            return this.ToString(FieldTypeEnum.DateIso);
        }

        public long Year { get; private set; }

        public int? Month
        {
            get { return this.month; }
            private set
            {
                // A null value compares false on both sides, so null passes; the parsers only ever
                // assign parsed numbers.
                if (value < 1 || value > 12)
                {
                    throw new InvalidDateException(this.Data);
                }
                this.month = value;
            }
        }

        public int? Day
        {
            get { return this.day; }
            private set
            {
                if (value < 1)
                {
                    throw new InvalidDateException(this.Data);
                }
                // February accepts up to 29 in any year. When no month is stored, the default case
                // allows up to 31.
                switch (this.month)
                {
                    case 1:
                    case 3:
                    case 5:
                    case 7:
                    case 8:
                    case 10:
                    case 12:
                        if (value > 31)
                        {
                            throw new InvalidDateException(this.Data);
                        }
                        break;

                    case 2:
                        if (value > 29)
                        {
                            throw new InvalidDateException(this.Data);
                        }
                        break;

                    case 4:
                    case 6:
                    case 9:
                    case 11:
                        if (value > 30)
                        {
                            throw new InvalidDateException(this.Data);
                        }
                        break;

                    default:
                        if (value > 31)
                        {
                            throw new InvalidDateException(this.Data);
                        }
                        break;
                }
                this.day = value;
            }
        }

        public string Data { get; private set; }
        public FieldTypeEnum DateType { get; private set; }
    }
}
