using System;
using System.Globalization;
using Pelnemex.Setup.Database;

namespace Pelnemex.Dialog.RecordEditor
{
    /// <summary>
    /// Converts data typed into the editor into the form the record stores.
    /// </summary>
    internal static class PelnemexConverter
    {
        /// <summary>
        /// A date typed into a general date field (dd/MM/yyyy, or already ISO 8601) as an ISO 8601 date;
        /// throws a FormatException for anything else.
        /// </summary>
        internal static string ToIsoDate(string data, FieldInfo fieldInfo)
        {
            // Null or empty input gives an empty string rather than an exception, so a cleared
            // field stays empty.
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }
            IsoDate isoDate = new IsoDate(data);
            if (isoDate.IsValid)
            {
                return isoDate.ToString();
            }
            // Day and month need two digits and the year four, whatever the current culture; a
            // single-digit day throws FormatException.
            return IsoDate.ToString(DateTime.ParseExact(data, "dd/MM/yyyy", CultureInfo.InvariantCulture));
        }
    }
}
