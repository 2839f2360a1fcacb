namespace Pelnemex.Setup.Constants
{
    /// <summary>
    /// <para>
    /// This is the ConditionBoolean enumeration. 
    /// </para>
    /// Controls how many condition statements there are inside.
    /// </summary>
    public enum ConditionBoolean
    {
        /// <summary>
        /// And
        /// </summary>
        And = (int)0,

        /// <summary>
        /// Or
        /// </summary>
        Or = (int)1,

        /// <summary>
        /// Not
        /// </summary>
        Not = (int)2,

        /// <summary>
        /// When
        /// </summary>
        When = (int)3
    }
}
