namespace Pelnemex.Setup.Application
{
    /// <summary>
    /// The texts of a task, by their index in its text list.
    /// </summary>
    public enum TaskPropertyChapter
    {
        /// <summary>
        /// The caption of the task.
        /// </summary>
        Caption = 0
    }
}
