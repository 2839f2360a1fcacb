namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// <para>
    /// This is the ConditionType enumeration. 
    /// </para>
    /// When you have valid field condition,
    /// type of the given condition
    /// </summary>
    public enum ConditionType
    {
        /// <summary>
        /// Equal
        /// </summary>
        Equal = (int)0,

        /// <summary>
        /// Unequal
        /// </summary>
        Unequal = (int)1,

        /// <summary>
        /// Regular Expression
        /// </summary>
        RegularExpression = (int)2
    }
}
