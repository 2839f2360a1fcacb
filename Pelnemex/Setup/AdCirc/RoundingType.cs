namespace Pelnemex.Setup.AdCirc
{
    /// <summary>
    /// How amounts are rounded.
    /// </summary>
    public enum RoundingType
    {
        /// <summary>
        /// Round to the closest value.
        /// </summary>
        Closest = 1,

        /// <summary>
        /// Round up.
        /// </summary>
        Up = 2,

        /// <summary>
        /// Round down.
        /// </summary>
        Down = 3,

        /// <summary>
        /// No rounding.
        /// </summary>
        None = 4
    }
}
