/*
 * Splits a path of the form directory+base.extension>dataset into directory, base name, extension
 * and dataset. It can rebuild this either as a file-system or web path, or as a lowercased string
 * in the same form. Instances can also be built from parts, copied, and compared with or without
 * the dataset.
 */
using System;

namespace Pelnemex.Setup
{
    public class PelnemexPath
    {
        private string              directoryPath;

        public PelnemexPath()
        {
        }

        /// <summary>
        /// "pelnemex-path":directory+dataset>filename.extension
        /// </summary>
        /// <param name="pelnemexPath">directory+dataset>filename.extension</param>
        public PelnemexPath(string pelnemexPath)
        {
            string              atPath;
            // A '+' splits the directory from the rest only when it is not the first character and
            // comes after the last slash. Otherwise the last '/' or '\' splits, and with neither
            // the directory is '.'. Example: data/sales+orders.inf>east>north gives data/sales and
            // orders.inf>east>north.
            int                 datasetStart    = pelnemexPath.IndexOf('+');
            int                 directoryStart  = Math.Max(pelnemexPath.LastIndexOf('/'), pelnemexPath.LastIndexOf('\\'));

            if (datasetStart > 0 && datasetStart > directoryStart)
            {
                // The field is set directly, so backslashes are kept here, whereas the
                // DirectoryPath setter turns them into '/'.
                directoryPath   = pelnemexPath.Substring(0, datasetStart);
                atPath          = pelnemexPath.Substring(datasetStart + 1);
            }
            else
            if (directoryStart > 0)
            {
                directoryPath   = pelnemexPath.Substring(0, directoryStart);
                atPath          = pelnemexPath.Substring(directoryStart + 1);
            }
            else
            {
                directoryPath   = ".";
                atPath          = pelnemexPath;
            }

            // Text after the first '>' is the dataset path, and its part after the last '>' is the
            // current dataset, giving east>north and north in the example. A '>' at position 0 is
            // not treated as a separator.
            int                 start   = atPath.IndexOf('>');

            if (start > 0)
            {
                DatasetPath     = atPath.Substring(start + 1);
                atPath          = atPath.Substring(0, start);
                start           = DatasetPath.LastIndexOf('>');
                if (start > 0)
                {
                    CurrentDataset  = DatasetPath.Substring(start + 1);
                }
                else
                {
                    CurrentDataset  = DatasetPath;
                }
                }
            else
            {
                CurrentDataset  = String.Empty;
                DatasetPath     = String.Empty;
            }

            // The first '.' separates the base from the extension, giving orders and inf. Without
            // a dot, or with a leading one, the extension defaults to inf.
            int         extension   = atPath.IndexOf('.');

            if (extension > 0)
            {
                Extension       = atPath.Substring(extension + 1);
                BaseName        = atPath.Substring(0, extension);
            }
            else
            {
                Extension       = "inf";
                BaseName        = atPath;
            }
        }

        /// <summary>
        /// DatasetPath stays null here, and the directory goes through the setter, so it must not
        /// be null.
        /// </summary>
        public PelnemexPath(string directory, string database, string dataset)
        {
            DirectoryPath       = directory;
            BaseName            = database;
            Extension           = "inf";

            CurrentDataset      = dataset;
        }

        public static string PelnemexFullPath(string directory, string databaseName, string datasetName)
        {
            string          full = String.Empty;

            // An empty database name gives an empty string whatever the other parts are. The
            // result is lowercased, so Data, Orders.inf and East give data+orders.inf>east.
            if (databaseName.Length > 0)
            {
                string      dataSet;

                if (datasetName.Length > 0)
                    dataSet = String.Format("{0}>{1}", databaseName, datasetName);
                else
                    dataSet = databaseName;

                if (directory.Length > 0)
                    full    = String.Format("{0}+{1}", directory, dataSet);
                else
                    full    = dataSet;
            }

            return full.ToLowerInvariant();
        }

        public override string ToString()
        {
            return Pathname;
        }

        public string                   DirectoryPath
        {
            get { return directoryPath; }
            set { directoryPath = value.Replace('\\', '/'); }
        }
        public string                   Extension           { get; set; }
        public string                   BaseName            { get; set; }
        public string                   CurrentDataset      { get; set; }
        public string                   DatasetPath         { get; set; }

        public string                   Pathname
        {
            get
            {
                // The extension is appended unless the base already ends with it, compared
                // case-sensitively. Slashes become '/' for http and https directories and '\'
                // otherwise, so the example gives data\sales\orders.inf.
                string          extension = BaseName.EndsWith(Extension) ? String.Empty : String.Format(".{0}", Extension);
                string          path      = String.Format("{0}/{1}{2}", directoryPath, BaseName, extension);
                
                return  directoryPath.ToLower().StartsWith("http://") || directoryPath.ToLower().StartsWith("https://") 
                        ? path.Replace('\\', '/')
                        : path.Replace('/', '\\');
            }
        }
   
        public string                   FullPath
        {
            get
            {
                string     extension = "." + Extension;
                string     database  = BaseName;

                // Unlike Pathname, this check includes the dot and ignores case. The whole string
                // is then lowercased, so the example gives data/sales+orders.inf>north.
                if (!database.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase))
                    database += extension;

                return PelnemexFullPath(DirectoryPath, database, CurrentDataset);
            }
        }

        public object                   Clone()
        {
            return new PelnemexPath
            {
                BaseName       = this.BaseName,
                CurrentDataset = this.CurrentDataset,
                DatasetPath    = this.DatasetPath,
                directoryPath  = this.directoryPath,
                Extension      = this.Extension
            };
        }

        public bool Equals(PelnemexPath path)
        {
            // Extension and DatasetPath are ignored and case does not matter; DatabaseEquals below
            // also ignores the current dataset.
            return      DirectoryPath.Equals(path.DirectoryPath, StringComparison.InvariantCultureIgnoreCase) 
                    &&  BaseName.Equals(path.BaseName, StringComparison.InvariantCultureIgnoreCase) 
                    &&  CurrentDataset.Equals(path.CurrentDataset, StringComparison.InvariantCultureIgnoreCase);
        }

        public bool DatabaseEquals(PelnemexPath path)
        {
            return      DirectoryPath.Equals(path.DirectoryPath, StringComparison.InvariantCultureIgnoreCase)
                    &&  BaseName.Equals(path.BaseName, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
