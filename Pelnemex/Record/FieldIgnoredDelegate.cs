namespace Pelnemex.Record
{
    /// <summary>
    /// Called for a field of the record XML that is not stored in the record (a linked or merged field).
    /// </summary>
    public delegate void FieldIgnoredDelegate(int priref, string tag, int occurrence, string language, string value);
}
