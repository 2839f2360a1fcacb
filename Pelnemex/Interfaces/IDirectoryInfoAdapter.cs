/*
 * Directory view for the IO adapter: existence, names, parent and root, files matching a search
 * pattern, and deletion with a recursive flag.
 */
using System.Collections.Generic;

namespace Pelnemex.Interfaces
{
	public interface IDirectoryInfoAdapter
	{
		bool Exists { get; }
		string FullName { get; }
		IEnumerable<IFileInfoAdapter> GetFiles(string searchPattern);
		string Name { get; }
		IDirectoryInfoAdapter Parent { get; }
		IDirectoryInfoAdapter Root { get; }
		void Delete(bool recursiveDelete);
	}
}
