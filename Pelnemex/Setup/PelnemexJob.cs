using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
    /// <summary>
    /// The PelnemexJob class
    /// </summary>
    [Serializable]
    public abstract class PelnemexJob : TopPelnemexObject
    {
        #region Fields
        private int progressMinimum;
        private int progressValue;
        /// <summary>
        /// Only non-blank messages are ever assigned, so this stays non-null and keeps the last
        /// meaningful message.
        /// </summary>
        private String errorMessage = String.Empty;
        /// <summary>
        /// Starts at 1 so Percentage and EstimatedEndDateTime have a nonzero divisor before the
        /// first progress report.
        /// </summary>
        private Int32 progressMaximum = 1;

        /// <summary>
        /// Holds the description Property Value
        /// </summary>
        protected string jobDescription;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PelnemexJob"/> class.
        /// </summary>
        /// <param name="ioAdapter">
        /// The IO adapter.
        /// </param>
        public PelnemexJob(IIOAdapter ioAdapter)
            : base(ioAdapter)
        {
        }

        /// <summary>
        /// The status info func.
        /// </summary>
        /// <param name="recordCount">
        /// The record count.
        /// </param>
        /// <param name="totalSeconds">
        /// The total seconds.
        /// </param>
        /// <param name="lastSeconds">
        /// The last seconds.
        /// </param>
        /// <param name="averageMinutes">
        /// The average minutes.
        /// </param>
        public void StatusInfoFunc(Int32 recordCount, Int32 totalSeconds, Int32 lastSeconds, Single averageMinutes)
        {
            this.RecordCount = recordCount;
            this.LastSeconds = lastSeconds;
            // Elapsed time must be read before MileStoneDateTime is reset below. Until
            // MileStoneDateTime is first set it holds DateTime.MinValue, so the first segment
            // spans a very long interval.
            TimeSpan elapsedTime = DateTime.Now.Subtract(this.MileStoneDateTime); // de snelheid van het laatste segment. /second
            this.MileStoneDateTime = DateTime.Now;
            // The delta must be taken before MileStoneRecords is overwritten on the next line.
            int extraRecords = recordCount - this.MileStoneRecords;
            this.MileStoneRecords = recordCount;
            // Records per minute for the last segment. For example, 300 new records over 30
            // seconds gives (300 / 30) * 60 = 600. With no elapsed time the double division yields
            // infinity or NaN rather than throwing.
            this.Speed = ((extraRecords / elapsedTime.TotalSeconds) * 60);
            this.OnStatusUpdate();

        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether dependent.
        /// </summary>
        public bool Dependent { get; set; }

        /// <summary>
        /// The to utf 8.
        /// </summary>
        /// <param name="utf8StringPointer">
        /// The utf 8 string pointer.
        /// </param>
        /// <returns>
        /// The to utf 8.
        /// </returns>
        public static string ToUtf8(IntPtr utf8StringPointer)
        {
            // Get the size of the string.
            int beginCount = 0;
            // The pointer must be non-null and point to a NUL-terminated buffer, because the scan
            // stops only at the first zero byte.
            while (Marshal.ReadByte(utf8StringPointer, beginCount) != 0)
            {
                beginCount++;
            }

            // An empty native string returns without allocating or copying.
            if (beginCount == 0)
            {
                return String.Empty;
            }

            // Create managed array.
            byte[] data = new byte[beginCount];
            Marshal.Copy(utf8StringPointer, data, 0, data.Length);

            // Convert to unicode string.
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// The error handler func.
        /// </summary>
        /// <param name="errorCode">
        /// The error code.
        /// </param>
        /// <param name="otherInfo">
        /// The other info.
        /// </param>
        public void ErrorHandlerFunc(Int32 errorCode, IntPtr otherInfo)
        {
            // Only nonzero codes are counted, but the event below is still raised for code zero.
            if (errorCode != 0)
            {
                this.PelnemexJobErrorCount++;
            }
            String otherInfoString = ToUtf8(otherInfo);
            // A blank message leaves the previous error message in place rather than clearing it.
            if (!String.IsNullOrWhiteSpace(otherInfoString))
            {
                this.errorMessage = otherInfoString;
            }
            if (this.JobError != null)
            {
                this.JobError(this, new JobErrorEventArgs(errorCode, otherInfoString));
            }
        }

        /// <summary>
        /// Occurs when the job reports an error.
        /// </summary>
        public event EventHandler<JobErrorEventArgs> JobError;

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public String ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
        }

        /// <summary>
        /// The progress info func.
        /// </summary>
        /// <param name="minValue">
        /// The min value.
        /// </param>
        /// <param name="maxValue">
        /// The max value.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void ProgressInfoFunc(int minValue, int maxValue, int value)
        {
            // A negative argument leaves that field unchanged, so callers can update just one of
            // the three values. The event is raised even when nothing changed.
            if (minValue >= 0)
            {
                this.progressMinimum = minValue;
            }
            if (maxValue >= 0)
            {
                this.progressMaximum = maxValue;
            }
            if (value >= 0)
            {
                this.progressValue = value;
            }
            this.OnProgressUpdate();
        }

        /// <summary>
        /// The abort handler func.
        /// </summary>
        /// <returns>
        /// The abort handler func.
        /// </returns>
        protected int AbortHandlerFunc()
        {
            return 0;
        }

        /// <summary>
        /// Gets or sets the milestone date time.
        /// </summary>
        public DateTime MileStoneDateTime { get; set; }

        /// <summary>
        /// Gets or sets the milestone records.
        /// </summary>
        public int MileStoneRecords { get; set; }

        /// <summary>
        /// Gets or sets the speed in records per minute of the last segment.
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// Gets the progress minimum.
        /// </summary>
        public int ProgressMinimum
        {
            get
            {
                return this.progressMinimum;
            }
        }

        /// <summary>
        /// Gets the progress maximum.
        /// </summary>
        public int ProgressMaximum
        {
            get
            {
                return this.progressMaximum;
            }
        }

        /// <summary>
        /// Gets the progress value.
        /// </summary>
        public int ProgressValue
        {
            get
            {
                return this.progressValue;
            }
        }

        /// <summary>
        /// Gets the percentage.
        /// </summary>
        public double Percentage
        {
            get
            {
                // For example, a value of 25 with a maximum of 200 gives 12.5. A maximum of zero
                // can be reported, and then the double division gives infinity or NaN.
                return ((double)this.progressValue / (double)this.progressMaximum) * 100;
            }
        }

        /// <summary>
        /// Gets the run time.
        /// </summary>
        public TimeSpan RunTime
        {
            get
            {
                return DateTime.Now.Subtract(this.StartDateTime);
            }
        }

        /// <summary>
        /// Gets the estimated end date time.
        /// </summary>
        public DateTime EstimatedEndDateTime
        {
            get
            {
                // Linear extrapolation of the total duration from the fraction done, ignoring
                // progressMinimum. For example, 50 of 200 after 60 seconds gives (200 / 50) * 60 =
                // 240 seconds after StartDateTime. With no progress yet it returns StartDateTime
                // itself.
                double estimatedSeconds = this.progressValue == 0 ? 0 : ((double)this.progressMaximum / (double)this.progressValue) * this.RunTime.TotalSeconds;
                return this.StartDateTime.AddSeconds(estimatedSeconds);
            }
        }

        /// <summary>
        /// Gets or sets the pelnemex job error count.
        /// </summary>
        public Int32 PelnemexJobErrorCount { get; set; }

        /// <summary>
        /// Gets the error count.
        /// </summary>
        public Int32 ErrorCount
        {
            get
            {
                return this.PelnemexJobErrorCount;
            }
        }

        /// <summary>
        /// Gets the seconds it took to process the last record chunk.
        /// </summary>
        public Int32 LastSeconds { get; private set; }

        /// <summary>
        /// Gets or sets the record count.
        /// </summary>
        public Int32 RecordCount { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="DateTime">DateTime</see> the job was started (locale time).
        /// </summary>
        public DateTime StartDateTime { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="DateTime">DateTime</see> the job ended.
        /// </summary>
        public DateTime EndDateTime { get; set; }

        /// <summary>
        /// Gets or sets the description of this <c>PelnemexJob</c> object.
        /// </summary>
        public String Description
        {
            get
            {
                return this.jobDescription;
            }
            set
            {
                // OnObjectChanged fires only on an actual change, so assigning the same
                // description twice notifies once.
                if (value != this.jobDescription)
                {
                    this.jobDescription = value;
                    this.OnObjectChanged(this);
                    // elementCount only ever grows here, and it is raised to at least 2.
                    this.elementCount = Math.Max(this.elementCount, 2);
                }
            }
        }

        /// <summary>
        /// Fires when an Pelnemex Job is started.
        /// </summary>
        public event EventHandler JobStarted;

        /// <summary>
        /// Triggers the JobStarted event.
        /// </summary>
        public void OnJobStarted()
        {
            // With no subscribers, raising the event does nothing.
            if (this.JobStarted != null)
            {
                this.JobStarted(this, new EventArgs());
            }
        }

        /// <summary>
        /// Fires when an Pelnemex Job is ended.
        /// </summary>
        public event EventHandler JobEnded;

        /// <summary>
        /// Triggers the JobEnded event.
        /// </summary>
        public void OnJobEnded()
        {
            if (this.JobEnded != null)
            {
                this.JobEnded(this, new EventArgs());
            }
        }

        /// <summary>
        /// Occurs when the progress level is changed.
        /// </summary>
        public event EventHandler ProgressUpdate;

        /// <summary>
        /// Raises the <see cref="PelnemexJob.ProgressUpdate"/> event.
        /// </summary>
        public void OnProgressUpdate()
        {
            if (this.ProgressUpdate != null)
            {
                this.ProgressUpdate(this, new EventArgs());
            }
        }

        /// <summary>
        /// Occurs when the status from a long running job changes.
        /// </summary>
        public event EventHandler StatusUpdate;

        /// <summary>
        /// Raises the <see cref="PelnemexJob.StatusUpdate"/> event.
        /// </summary>
        public void OnStatusUpdate()
        {
            if (this.StatusUpdate != null)
            {
                this.StatusUpdate(this, new EventArgs());
            }
        }
    }
}
