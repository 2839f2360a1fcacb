namespace Pelnemex.Setup.AdCirc
{
    using System;
    using System.Collections.Generic;
    using Constants;

    /// <summary>
    /// Class to hold a list of <see cref="ClosedPeriodInfo"/> 
    /// </summary>
    [Serializable]
    public class ClosedPeriodInfoList : List<ClosedPeriodInfo>
    {
    }
}
