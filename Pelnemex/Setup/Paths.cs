/*
 * Turns absolute file and folder paths into relative ones. Both paths are split into directory
 * names from the root down, the leading names they share are counted ignoring case, and the result
 * climbs out with "../" and then descends into the other path. A folder or file that can't be
 * resolved, or a file on a different drive, comes back unchanged.
 */
using System;
using System.Collections.Generic;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
	public class Paths
	{
		/// <summary>
		/// Names come out root first, for example [R, a, b] for folder b. If reading a parent
		/// throws, the levels gathered so far are kept.
		/// </summary>
		static List<string> GetLevels(IDirectoryInfoAdapter dirInfo)
		{
			List<string> pathLevels = new List<string>();
			pathLevels.Add(dirInfo.Name);

			IDirectoryInfoAdapter parentInfo = dirInfo.Parent;
			while (parentInfo != null)
			{
				try
				{
					pathLevels.Insert(0, parentInfo.Name);
					parentInfo = parentInfo.Parent;
				}
				catch (Exception)
				{
					break;
				}
			}
			return pathLevels;
		}

		static int CompareLevels(List<string> sourceLevels, List<string> destinationLevels)
		{
			int i = 0;
			foreach (string sourceLevel in sourceLevels)
			{
				if (destinationLevels.Count <= i)
					break;
				if (! destinationLevels[i].ToString().ToLower().Equals(sourceLevel.ToLower()))
					break;
				i++;
			}

			// When every destination level matches, one shared level is given back, so the result
			// always climbs at least once. For example, with both paths [R, a, b], i reaches 3 and
			// drops to 2.
			if ((i == destinationLevels.Count) && (sourceLevels.Count >= destinationLevels.Count))
				i--;
			return i;
		}

		public static string MakeRelative(IIOAdapter ioAdapter, string file, string folder)
		{
			IDirectoryInfoAdapter folderInfo = GetDirectoryInfo(ioAdapter, folder);
			if (folderInfo == null)
				return file;

			IFileInfoAdapter fileInfo = ioAdapter.GetFileInfo(file);
			if (!fileInfo.Exists)
				return file;

			IDirectoryInfoAdapter fileDirInfo = ioAdapter.CreateDirectoryInfo(fileInfo.DirectoryName);
			// Only roots that end in ":\" are compared, so a differing drive letter keeps the
			// absolute path.
			if ((fileDirInfo.Root.Name != string.Empty) 
				&& (fileDirInfo.Root.Name.EndsWith(":\\"))
				&& (String.Compare(folderInfo.Root.Name.ToLower(), fileDirInfo.Root.Name.ToLower()) != 0))
				return file;

			return GetRelativePath(fileDirInfo,folderInfo) + fileInfo.Name;
		}
	
		// Converts the destination folder to a relative path of the source
		public static string MakeRelativeFolder(IIOAdapter ioAdapter, string fromFolder, string toFolder)
		{
			// The result leads from toFolder to fromFolder: with from [R, a, c] and to [R, a, b],
			// it is "../c".
			IDirectoryInfoAdapter destInfo = GetDirectoryInfo(ioAdapter, toFolder);
			IDirectoryInfoAdapter sourceInfo = GetDirectoryInfo(ioAdapter, fromFolder);
			if ((destInfo == null) || (sourceInfo == null))
				return toFolder;
			if (sourceInfo.FullName == destInfo.FullName)
				return ".";

			return GetRelativePath(sourceInfo, destInfo).TrimEnd('/');
		}

		private static IDirectoryInfoAdapter GetDirectoryInfo(IIOAdapter ioAdapter, string folder)
		{
			if (string.IsNullOrEmpty(folder))
				folder = ".";

			if (! ioAdapter.DirectoryExists(folder))
			{
				IFileInfoAdapter fileInfo = ioAdapter.GetFileInfo(folder);
				if (! fileInfo.Exists)
					return null;

				folder = fileInfo.DirectoryName;
			}

			return ioAdapter.CreateDirectoryInfo(folder);
		}

		/// <summary>
		/// Builds the route from destinationFolder to sourceFolder. For a file in folder [R, a, b]
		/// made relative to that same folder, common becomes 2, which gives "../" then "b/", and
		/// MakeRelative adds the file name after "../b/".
		/// </summary>
		private static string GetRelativePath(IDirectoryInfoAdapter sourceFolder, IDirectoryInfoAdapter destinationFolder)
		{
			List<string> sourceLevels = GetLevels(sourceFolder);
			List<string> destinationLevels = GetLevels(destinationFolder);

			int commonLevels = CompareLevels(sourceLevels, destinationLevels);
			string relativePath = String.Empty;
            for (int i = 0; i < destinationLevels.Count - commonLevels; i++)
                relativePath += "../";

			for (int i = commonLevels; i < sourceLevels.Count; i++)
				relativePath += sourceLevels[i] + "/";

			return relativePath;
		}
	}
}
