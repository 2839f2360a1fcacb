using System.Collections.Generic;

namespace Pelnemex.Record
{
    /// <summary>
    /// The tags whose fields are deleted together from a record.
    /// </summary>
    public class DeleteTags : List<string>
    {
    }
}
