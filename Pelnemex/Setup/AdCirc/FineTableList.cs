namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.Collections.Generic;
    using Constants;

    /// <summary>
    /// Class to hold a list of <see cref="FineTableInfo"/>.
    /// </summary>
    [Serializable]
    public class FineTableList : List<FineTableInfo>
    {
    }
}
