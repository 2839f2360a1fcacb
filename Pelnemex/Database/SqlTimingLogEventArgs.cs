using System;

namespace Pelnemex.Database
{
    /// <summary>
    /// TimingLogEvent arguments.
    /// </summary>
    public class SqlTimingLogEventArgs : EventArgs
    {
        /// <summary>
        /// Elapsed time is kept as a double, so fractions of a millisecond survive.
        /// </summary>
        public SqlTimingLogEventArgs(double milliSeconds)
        {
            MilliSeconds = milliSeconds;
        }
        /// <summary>
        /// The time elapsed
        /// </summary>
        public double MilliSeconds { get; private set; }
    }
}
