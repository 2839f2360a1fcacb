namespace Pelnemex.Setup.Application
{
    /// <summary>
    /// The texts of a private cloud, by their index in its text list.
    /// </summary>
    public enum PrivateCloudPropertyChapter
    {
        /// <summary>
        /// The base URL of the private cloud.
        /// </summary>
        BaseURL = 0
    }
}
