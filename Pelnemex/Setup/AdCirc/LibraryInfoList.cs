namespace Pelnemex.Setup.AdCirc
{
    using System.Collections.Generic;
    using Constants;

    /// <summary>
    /// Class to hold a list <see cref="LibraryInfo"/> in an ordered manner.
    /// </summary>
    public class LibraryInfoList : List<LibraryInfo>
    {
    }
}
