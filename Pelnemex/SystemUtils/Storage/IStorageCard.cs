/*
 * Describes a storage card by its name and absolute path.
 */
namespace Pelnemex.SystemUtils.Storage
{
    public interface IStorageCard
    {
        string Name { get; set; }

        string AbsolutePath { get; set; }

        string ToString();
    }
}
