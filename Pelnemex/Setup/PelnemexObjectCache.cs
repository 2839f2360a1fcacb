/*
 * Loads setup objects of type T on demand and keeps each one in a dictionary keyed by the
 * requested name, so later requests return the same instance. An object is created with the IO
 * adapter, pointed at a path under a base folder or URL, and read; database, screen and AdaplInfo
 * types have their path adjusted first. With local caching on, each freshly loaded object is also
 * saved to a local folder, and that copy is read back when a web load fails.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Pelnemex;
using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Exceptions;
using Pelnemex.Setup.Screen;

namespace Pelnemex.Setup
{
    public class PelnemexObjectCache<T> where T : TopPelnemexObject
    {
        private readonly IIOAdapter                 ioAdapter;
        private readonly string                     url;
        private readonly string                     localCacheFolder;
        private readonly string                     separatorString;
        private readonly Dictionary<string, T>      cache;

        public PelnemexObjectCache(string baseUrl, string subFolder, IIOAdapter ioAdapter)
        {
            this.ioAdapter  = ioAdapter;
            BaseUrl         = baseUrl;
            SubFolder       = subFolder;

            // Absolute URIs are joined with '/', anything else with the adapter's separator.
            // Example: base C:\data, subfolder db and separator \ give C:\data\db\.
            if (Uri.IsWellFormedUriString(baseUrl, UriKind.Absolute))
                url         = CreatePath(baseUrl, subFolder, "/");
            else
                url         = CreatePath(baseUrl, subFolder, ioAdapter.DirectorySeparatorChar);

            cache           = new Dictionary<string, T>();
            separatorString = ioAdapter.DirectorySeparatorChar;
        }

        public PelnemexObjectCache(string baseUrl, string subFolder, string localCachePath, bool cacheLocal, IIOAdapter ioAdapter)
            : this(baseUrl, subFolder, ioAdapter)
        {
            CacheLocal       = cacheLocal;
            // Only this constructor sets the local cache folder and CacheLocal; with the other
            // constructor CacheLocal stays false.
            localCacheFolder = CreatePath(localCachePath, subFolder, separatorString);
        }

        private string CreatePath(string basePath, string subFolder, string separator)
        {
            // A separator is added only where the base or the subfolder lacks a trailing one, and
            // an empty subfolder leaves just the base with its separator.
            return   basePath
                   + (basePath.EndsWith(separator) ? string.Empty : separator) 
                   + (string.IsNullOrEmpty(subFolder) 
                        ? string.Empty 
                        : (subFolder) + (subFolder.EndsWith(separator) ? string.Empty : separator));
        }

        public T this[string objectName]
        {
            get { return GetObject(objectName, string.Empty); }
            set
            {
                T o;

                // The setter only adds, so a name that is already cached keeps its existing
                // object.
                if (!cache.TryGetValue(objectName, out o))
                    cache[objectName] = value;
            }
        }

        public T this[string objectName, string localFileName]
        {
            get { return GetObject(objectName, localFileName); }
            set
            {
                T o;

                if (!cache.TryGetValue(objectName, out o))
                    cache[objectName] = value;
            }
        }

        public string                                   BaseUrl         { get; private set; }
        public string                                   SubFolder       { get; private set; }
        public bool                                     CacheLocal      { get; private set; }

        private T GetObject(string objectName, string localFileName)
        {
            T o;

            if (!cache.TryGetValue(objectName, out o))
            {
                Type type = typeof(T);

                try
                {
                    // T needs a public constructor whose only argument is the IO adapter.
                    o = (T) Activator.CreateInstance(typeof(T), ioAdapter);
                    o.PhysicalPath  = url + objectName;

                    // This branch runs only when T is exactly AdaplInfo, whereas the later "is"
                    // checks also match subclasses. The object's extension is appended to the
                    // remote path and to a non-empty local file name when missing.
                    if (type == typeof(AdaplInfo))
                    {
                        AdaplInfo ai    = o as AdaplInfo;

                        if (!ai.PhysicalPath.EndsWith(ai.Extension))
                            ai.PhysicalPath += ai.Extension;

                        if (!string.IsNullOrEmpty(localFileName) && !localFileName.EndsWith(ai.Extension))
                            localFileName   += ai.Extension;

                        ai.Reader(localFileName);
                    }
                    else if (o is DatabaseInfo && !objectName.Contains(".inf"))
                    {
                        // A name such as orders>open is split at '>': the object is read from url
                        // plus orders.inf and open becomes the current dataset, while the cache
                        // key stays the full name. Names that contain .inf skip this branch.
                        string[]     parts  = objectName.Split('>');
                        DatabaseInfo dbInfo = o as DatabaseInfo;

                        dbInfo.PhysicalPath = url + parts[0] + ".inf";
                        dbInfo.Reader();

                        if (parts.Length > 1)
                            dbInfo.CurrentDataset = parts[1];
                    }
                    else
                    {
                        if (o is ScreenInfo && !o.PhysicalPath.EndsWith(".fmt"))
                            o.PhysicalPath += ".fmt";
                        o.Reader();
                    }

                    cache.Add(objectName, o);

                    if (CacheLocal)
                    {
                        if (!ioAdapter.DirectoryExists(localCacheFolder))
                            ioAdapter.CreateDirectory(localCacheFolder);

                        // The local copy is saved under the object's name with the extension added
                        // if missing, which is the same file the fallback below reads.
                        string fileName = localCacheFolder + objectName
                                        + (objectName.EndsWith(o.Extension) ? string.Empty : o.Extension);

                        o.SaveAs(fileName);
                    }
                }
                catch (WebException e)
                {
                    // Only a WebException triggers the fallback, and other failures propagate.
                    // Without local caching, the error is rethrown naming the response URI, or url
                    // plus name when there is no response.
                    if (CacheLocal)
                    {
                        try
                        {
                            o = (T) Activator.CreateInstance(typeof(T), ioAdapter);
                            o.PhysicalPath = localCacheFolder + objectName
                                           + (objectName.EndsWith(o.Extension) ? string.Empty : o.Extension);
                            o.Reader();

                            cache.Add(objectName, o);
                        }
                        catch (Exception ex)
                        {
                            // A failure reading the local copy is reported with the local path and
                            // its own message, and the original web error is not included.
                            throw new PelnemexObjectLoadException(objectName, localCacheFolder + objectName, ex.Message);
                        }
                    }
                    else
                        throw new PelnemexObjectLoadException(objectName,
                                                           e.Response != null ? e.Response.ResponseUri.ToString() : url + objectName,
                                                           e.Message);
                }
            }

            return o;
        }
    }
}
