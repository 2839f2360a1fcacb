/*
 * File view for the IO adapter giving names, extension, existence and read-only state.
 */
namespace Pelnemex.Interfaces
{
	public interface IFileInfoAdapter
	{
		string DirectoryName { get; }
		bool Exists { get; }
		string Extension { get; }
		string FullName { get; }
		string Name { get; }
		string ChangeExtension(string newExtension);
		bool IsReadOnly { get; }
	}
}
