/*
 * Loads setup objects from files on demand and keeps one instance per file, keyed by the
 * lower-cased full path, so repeated lookups return the same object. Find maps a name and type to
 * a file name, builds the matching object the first time, and records the role names found in its
 * access lists. Add, Delete, Reload and Save work on objects already cached. CacheChanged fires
 * when entries are added or deleted or an object is saved, and RolesListChanged fires when a new
 * role name appears.
 */
using System;
using System.Collections.Generic;
using Pelnemex.Setup.AdCirc;
using Pelnemex.Setup.Application;
using Pelnemex.Setup.Database;
using Pelnemex.Setup.Delegates;
using Pelnemex.Setup.ExportJob;
using Pelnemex.Setup.ImportJob;
using Pelnemex.Setup.Screen;
using Pelnemex.Interfaces;

namespace Pelnemex.Setup
{
    public class ObjectCache : IObjectCache
    {
		readonly RolesList rolesList = new RolesList();

        /// <summary>
        /// Keys are lower-cased, so paths that differ only in letter case share one entry.
        /// </summary>
        private readonly Dictionary<string, TopPelnemexObject> cache = new Dictionary<string, TopPelnemexObject>();
        protected readonly IIOAdapter ioAdapter;

        /// <summary>
        /// These two roles are present before any file is read, so AddRole never adds them a second
        /// time.
        /// </summary>
        public ObjectCache(IIOAdapter ioAdapter)
        {
            this.ioAdapter = ioAdapter;

			// Don't delete these definitions
			rolesList.Add(new Role(PelnemexObject.Rest));
			rolesList.Add(new Role(PelnemexObject.Admin));
        }

        #region IObjectCache Members

        /// <summary>
        /// Any exception from GetFileInfo is swallowed and treated as a missing file. Find
        /// therefore returns null both when the file is absent and when the path can't be examined.
        /// </summary>
        public virtual TopPelnemexObject Find(String objectName, Type objectType, bool validate = false)
        {
            string pathName = GetFileName(objectType, objectName);

            IFileInfoAdapter fileInfo = null;
            try
            {
                fileInfo = ioAdapter.GetFileInfo(pathName);
            }
            catch
            {
            }

            // File doesn't exist
            if (fileInfo == null || !fileInfo.Exists)
                return null;

            TopPelnemexObject topPelnemexObject = null;
            // A cached object is returned as it is, so validate affects a DatabaseInfo only the
            // first time it is loaded.
            if (cache.TryGetValue(fileInfo.FullName.ToLower(), out topPelnemexObject))
                return topPelnemexObject;

            TopPelnemexObject pelnemexObject = null;
            
            if (objectType == typeof(ScreenInfo))
                pelnemexObject = new ScreenInfo(fileInfo.FullName, ioAdapter);
            else if (objectType == typeof(DatabaseInfo))
                pelnemexObject = (TopPelnemexObject)DatabaseInfo.CreateDatabaseInfo(fileInfo.FullName,ioAdapter, validate);
            else if (objectType == typeof(ApplicationInfo)) 
                pelnemexObject = new ApplicationInfo(fileInfo.FullName, ioAdapter);
            else if (objectType == typeof(ImportJobInfo)) 
                pelnemexObject = new ImportJobInfo(fileInfo.FullName, ioAdapter);
            else if (objectType == typeof(ExportJobInfo)) 
                pelnemexObject = new ExportJobInfo(fileInfo.FullName, ioAdapter);
            else if (objectType == typeof(ExportInfo))
                pelnemexObject = new ExportJobInfo(fileInfo.FullName, ioAdapter);
            else if (objectType == typeof(TextFile))
                pelnemexObject = new TextFile(fileInfo.FullName, ioAdapter);
            else if (objectType == typeof(AdaplInfo))
                pelnemexObject = new AdaplInfo(ioAdapter, fileInfo.FullName);
            else if (objectType == typeof(PelnemexJob))
            {
                // The job kind is chosen by extension, ignoring case: ".imp" builds an import job
                // and ".exp" an export job. GetFileName adds no extension for this type, so
                // objectName must already carry one.
                switch (fileInfo.Extension.ToLower())
                {
                    case ".imp":
                        pelnemexObject = new ImportJobInfo(fileInfo.FullName, ioAdapter);
                        break;
                    case ".exp":
                        pelnemexObject = new ExportJobInfo(fileInfo.FullName, ioAdapter);
                        break;
                }
            }
            else if (objectType == typeof(AdCircInfo))
                pelnemexObject = new AdCircInfo(fileInfo.FullName, ioAdapter);
            else
                throw new Exception(String.Format("Unsupported data type for object cache {0}", objectType.ToString()));

            cache[fileInfo.FullName.ToLower()] = pelnemexObject;
            OnCacheChanged();

            // Roles are gathered only when an object is first built here; objects stored through
            // Add skip this step.
            UpdateRolesList(pelnemexObject);

            return pelnemexObject;
        }

        /// <summary>
        /// For ApplicationInfo the whole "pelnemex.pbk" file name is appended, so "apps/" becomes
        /// "apps/pelnemex.pbk". ExportJobInfo, the general job type and AdCircInfo fall through to
        /// the last branch and keep the name unchanged.
        /// </summary>
        protected string GetFileName(Type objectType, String objectName)
        {
            string pathName;
            if (objectType == typeof(ScreenInfo))
                pathName = AddExtension(objectName, ".fmt");
            else if (objectType == typeof(DatabaseInfo))
            {    
                PelnemexPath path = new PelnemexPath(objectName);
                pathName = path.Pathname;
            }
            else if (objectType == typeof(ApplicationInfo))
                pathName = AddExtension(objectName, "pelnemex.pbk");
            else if (objectType == typeof(ImportJobInfo))
                pathName = AddExtension(objectName, ".imp");
            else if (objectType == typeof(ExportInfo))
                pathName = AddExtension(objectName, ".exp");
            else if (objectType == typeof(TextFile))
                pathName = AddExtension(objectName, ".txt");
            else if (objectType == typeof(AdaplInfo))
                pathName = AddExtension(objectName, ".bin");
            else
                pathName = objectName;
            return pathName;
        }

        /// <summary>
        /// Looks up the object's FileName in lower case and reloads the cached instance, which need
        /// not be the same object as the argument. Nothing happens when no entry matches.
        /// </summary>
        public void Reload(TopPelnemexObject topPelnemexObject)
        {
            TopPelnemexObject pelnemexObject = null;
            string fileName = topPelnemexObject.FileName.ToLower();
            if (cache.TryGetValue(fileName, out pelnemexObject))
                pelnemexObject.Reload();
        }

		/// <summary>
		/// The file is deleted only when the object is in the cache; an uncached object keeps its
		/// file and raises no event.
		/// </summary>
		public void Delete(TopPelnemexObject topPelnemexObject)
		{
            string fileName = topPelnemexObject.FileName.ToLower();
            
            TopPelnemexObject pelnemexObject = null;
			if (cache.TryGetValue(fileName,out pelnemexObject))
			{
                cache.Remove(fileName);
				ioAdapter.DeleteFile(fileName);
				OnCacheChanged();
			}
		}

        /// <summary>
        /// Overwrites any entry already stored under the same lower-cased FileName.
        /// </summary>
        public void Add(TopPelnemexObject topPelnemexObject)
        {
            string fileName = topPelnemexObject.FileName.ToLower();

            cache[fileName] = topPelnemexObject;
            OnCacheChanged();
        }
        #endregion

        protected string AddExtension(string fileName, string extension)
        {
            if (!fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                return fileName + extension;
            else
                return fileName;
        }

        public bool SaveRequired
        {
            get 
            {
                foreach (TopPelnemexObject o in cache.Values)
                {
                    if (o.Modified)
                        return true;
                }
                return false;
            }
        }

        public SaveDialog SaveObjectsDialog;

		/// <summary>
		/// Matches cached objects whose PhysicalPath starts with partialPath, ignoring case, so
		/// "c:\data\" selects everything below that folder. If any match is Modified, the method
		/// returns false and removes nothing. Matches are collected first because removing from the
		/// dictionary while enumerating its Values would throw. Entries are removed by FileName,
		/// and no CacheChanged is raised.
		/// </summary>
		public bool RemoveObjects(string partialPath)
		{
			List<TopPelnemexObject> list = new List<TopPelnemexObject>();
			partialPath = partialPath.ToLower();

			foreach (TopPelnemexObject pelnemexObject in cache.Values)
			{
				if (pelnemexObject.PhysicalPath.ToLower().StartsWith(partialPath))
				{
					if (pelnemexObject.Modified)
						return false;
					list.Add(pelnemexObject);
				}
			}

			foreach (TopPelnemexObject pelnemexObject in list)
				cache.Remove(pelnemexObject.FileName.ToLower());

			return true;
		}

        /// <summary>
        /// Writes the object to its file through Writer; the cache entry itself is left as it is.
        /// </summary>
        public void Save(TopPelnemexObject topPelnemexObject)
        {
            topPelnemexObject.Writer();
            OnCacheChanged();
        }

		/// <summary>
		/// Only application, screen and database objects contribute roles. For an application, the
		/// names come from each data source and its methods, outputs, export jobs and friendly
		/// databases, plus each user's role.
		/// </summary>
		protected void UpdateRolesList(TopPelnemexObject pelnemexObject)
		{
			ApplicationInfo applInfo = pelnemexObject as ApplicationInfo;
			if (applInfo != null)
			{
				foreach (DataSourceInfo dataSourceInfo in applInfo.DataSourceList)
				{
					UpdateRolesListFromObject(dataSourceInfo);
					foreach (MethodInfo methInfo in dataSourceInfo.MethodList)
						UpdateRolesListFromObject(methInfo);

					foreach (OutputInfo output in dataSourceInfo.OutputJobList)
						UpdateRolesListFromObject(output);

					foreach (ExportInfo exportInfo in dataSourceInfo.ExportJobList)
						UpdateRolesListFromObject(exportInfo);

					foreach (FriendlyDatabaseInfo friendlyInfo in dataSourceInfo.FriendlyDatabaseList)
						UpdateRolesListFromObject(friendlyInfo);
				}

				foreach (UserInfo userInfo in applInfo.UserList)
					AddRole(userInfo.Role);

				rolesList.Sort();
				return;
			}

			ScreenInfo screenInfo = pelnemexObject as ScreenInfo;
			if (screenInfo != null)
			{
				UpdateRolesListFromObject(screenInfo);
				rolesList.Sort();
				return;
			}

			DatabaseInfo dbInfo = pelnemexObject as DatabaseInfo;
			if (dbInfo != null)
			{
				UpdateRolesListFromObject(dbInfo);
				foreach (IDatasetInfo datasetInfo in dbInfo.DatasetList)
					UpdateRolesListFromObject(datasetInfo);
				foreach (IFieldInfo fieldInfo in dbInfo.FieldInfoCollection.Values)
					UpdateRolesListFromObject(fieldInfo);

				rolesList.Sort();
			}
		}

        private void UpdateRolesListFromObject(IPelnemexObject pelnemexObject)
		{
			foreach (IAccessInfo access in pelnemexObject.AccessList)
				AddRole(access.Role);
		}
		
		public RolesList RolesList
		{
			get { return rolesList; }
		}

        public event EventHandler RolesListChanged;
        public void OnRolesListChanged()
        {
            if (RolesListChanged != null)
                RolesListChanged(this, new EventArgs());
        }

        /// <summary>
        /// Names are compared with case-sensitive equality, so "Admin" and "admin" would become two
        /// roles. A duplicate returns early without raising RolesListChanged.
        /// </summary>
        public void AddRole(string addRole)
		{
			foreach(Role role in rolesList)
			{
				if (role.Name == addRole)
					return;
			}

			rolesList.Add(new Role(addRole));
			rolesList.Sort();
            OnRolesListChanged();
		}

        #region cache
        /// <summary>
        /// Exposes the live dictionary, so changes made through it raise no CacheChanged.
        /// </summary>
        public Dictionary<string, TopPelnemexObject> Cache
        {
            get { return cache; }
        }

        public event EventHandler CacheChanged;

        protected void OnCacheChanged()
        {
            if (CacheChanged != null)
                CacheChanged(this, new EventArgs());
        }
        #endregion  
    }
}
