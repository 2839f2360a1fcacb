namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class to hold a list of <see cref="OpeningTimeInfo"/>. 
    /// This list contains the opening time data per week for a site.
    /// </summary>
    [Serializable]
    public class OpeningTimeInfoList : List<OpeningTimeInfo>
    {
        /// <summary>
        /// Create new list containing defult setup values.
        /// </summary>
        public OpeningTimeInfoList()
        {
            //  Default values for new site configuration
            Add(new OpeningTimeInfo(Days.Sunday, 0, 0, 0));
            // Seven entries in Sunday-to-Saturday order, so the index equals (int)Day. Weekdays
            // run from 540 to 1020 minutes (09:00 to 17:00), and weekends are 0,0,0.
            Add(new OpeningTimeInfo(Days.Monday, 540, 1020, 1020));
            Add(new OpeningTimeInfo(Days.Tuesday, 540, 1020, 1020));
            Add(new OpeningTimeInfo(Days.Wednesday, 540, 1020, 1020));
            Add(new OpeningTimeInfo(Days.Thursday, 540, 1020, 1020));
            Add(new OpeningTimeInfo(Days.Friday, 540, 1020, 1020));
            Add(new OpeningTimeInfo(Days.Saturday, 0, 0, 0));
        }
    }
}
