namespace Pelnemex.Setup.Screen
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// List of screen conditions
    /// </summary>
    [Serializable]
    public class SuppressScreenConditionInfoList : List<ScreenConditionInfo>
    {
        /// <summary>
        /// inherited
        /// </summary>
        public SuppressScreenConditionInfoList()
            : base()
        {
        }
    }
}
