/*
 * File system access behind an adapter: creating and testing directories and getting info on them,
 * deleting files, getting file info and opening a Stream with mode and access, and optionally a
 * share mode, using this library's IO enums.
 */
using Pelnemex.Constants;
using System.IO;

namespace Pelnemex.Interfaces
{
	public interface IIOAdapter
	{
		void CreateDirectory(string fullPath);
		IDirectoryInfoAdapter CreateDirectoryInfo(string fullPath);
		void DeleteFile(string filePath);
		bool DirectoryExists(string fullPath);
		string DirectorySeparatorChar { get; }
		bool FileExists(string fullPath);
		IFileInfoAdapter GetFileInfo(string filePath);
		Stream OpenFile(string filePath, IOFileMode fileMode, IOFileAccess accessMode);
		Stream OpenFile(string filePath, IOFileMode fileMode, IOFileAccess accessMode, IOFileShare shareMode);
	}
}
