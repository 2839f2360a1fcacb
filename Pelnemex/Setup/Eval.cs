/*
 * Turns a compiled script name into a full path and returns an AdaplInfo for it. Unless
 * CacheAdaplScripts is false, one instance per path is reused from a static cache that every
 * caller shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
	public class Eval
	{
	    private static readonly Dictionary<string, AdaplInfo> cache = new Dictionary<string, AdaplInfo>();
		public static bool CacheAdaplScripts = true;

		public static AdaplInfo GetAdapl(string directory, string adaplName, IIOAdapter ioAdapter)
		{
			if (!adaplName.EndsWith(".bin", StringComparison.InvariantCultureIgnoreCase))
				adaplName += ".bin";

			string fullFilePath = string.Empty;

			// The name, with ".bin" added if it was missing, is first tried as a path on the real
			// file system; only when no such file exists is it combined with directory.
			FileInfo file = new FileInfo(adaplName);
			if (file.Exists)
				fullFilePath = file.FullName;
			else
				fullFilePath = Path.Combine(directory, adaplName);

			if (!CacheAdaplScripts)
				return new AdaplInfo(ioAdapter, fullFilePath);
			
			AdaplInfo adapl;
			if (!cache.TryGetValue(fullFilePath, out adapl))
			{
				adapl = new AdaplInfo(ioAdapter, fullFilePath);
				cache[fullFilePath] = adapl;
			}

			return adapl;
		}
	}
}
