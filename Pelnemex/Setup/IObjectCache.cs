namespace Pelnemex.Setup
{
    using System;

    /// <summary>
    /// Cache of loaded top level objects.
    /// </summary>
    public interface IObjectCache
    {
        /// <summary>
        /// Find an object in the cache.
        /// </summary>
        /// <param name="objectName">Name of the object.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="validate">Validate the object.</param>
        /// <returns>The object found.</returns>
        TopPelnemexObject Find(string objectName, Type objectType, bool validate = false);
    }
}
