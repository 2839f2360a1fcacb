/*
 * Implements IIOAdapter by forwarding to System.IO file and directory calls on the local file
 * system. Each member that takes a path, except CombinePaths, first runs it through SystemPath, so
 * paths written with '\\' also work where the separator is '/'. Both OpenFile overloads map the
 * adapter's IO enums to System.IO enums by member name. They rethrow System.IO failures as
 * Pelnemex exception types that wrap the original. Directory and file details come back as
 * StorageDirectoryInfo and StorageFileInfo wrappers, and storage card and assembly folder lookups
 * are not supported.
 */
#region Uses

using Pelnemex.Constants;
using Pelnemex.Interfaces;
using Pelnemex.SystemUtils.Storage;
using System;
using System.IO;
using System.Security;

#endregion

namespace Pelnemex.Database.IO
{
    /// <summary>
    /// System particular storage device
    /// </summary>
    [Serializable()]
    public class Storage : IIOAdapter
    {
        /// <summary>
        /// The path as this system writes it: the Windows separator '\\' that the setup objects write
        /// becomes the system's separator where that is '/'.
        /// </summary>
        public static string SystemPath(string path)
        {
            // A null path comes back unchanged, and so does any path on a system whose separator
            // already is '\\'. Elsewhere each backslash becomes the system separator, so
            // 'data\\base\\file.xml' becomes 'data/base/file.xml'.
            return path == null || Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        public IDirectoryInfoAdapter CreateDirectoryInfo(string fullPath)
        {
            // The wrapper gets the converted path because StorageDirectoryInfo does no conversion
            // of its own.
            return new StorageDirectoryInfo(SystemPath(fullPath));
        }

        public IStorageCard GetStorageCard(string name)
        {
            // Always throws, because this adapter has no storage card lookup.
            throw new NotSupportedException();
        }

        public string GetAssemblyAbsoluteFolderPath()
        {
            throw new NotSupportedException();
        }

        public string CombinePaths(string path1, string path2)
        {
            // Joins the two parts as given, without SystemPath. Methods here that later receive
            // the result convert it at that point.
            return Path.Combine(path1, path2);
        }

        public bool DirectoryExists(string fullPath)
        {
            return Directory.Exists(SystemPath(fullPath));
        }

        public void CreateDirectory(string fullPath)
        {
            Directory.CreateDirectory(SystemPath(fullPath));
        }

        public virtual Stream OpenFile(string filePath, IOFileMode fileMode, IOFileAccess accessMode)
        {
            // The adapter enums map to System.IO enums by member name, so a member named Open
            // parses as FileMode.Open. A name with no match makes Enum.Parse throw
            // ArgumentException here, before the try, so that exception is not wrapped.
            var fm = (FileMode)Enum.Parse(typeof(FileMode), fileMode.ToString());
            var fa = (FileAccess)Enum.Parse(typeof(FileAccess), accessMode.ToString());
            try
            {
                return File.Open(SystemPath(filePath), fm, fa);
            }
            catch (SecurityException e)
            {
                throw new Exceptions.PelnemexSecurityException(e);
            }
            catch (ArgumentNullException e)
            {
                // ArgumentNullException and ArgumentOutOfRangeException derive from
                // ArgumentException, so their clauses must come before its clause, and the
                // compiler rejects the reverse order.
                throw new Exceptions.PelnemexArgumentNullException("filePath", e);
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new Exceptions.PelnemexArgumentOutOfRangeException("fileMode", e);
            }
            catch (ArgumentException e)
            {
                throw new Exceptions.PelnemexArgumentException(e);
            }
            catch (PathTooLongException e)
            {
                // PathTooLong, DirectoryNotFound and FileNotFound exceptions derive from
                // IOException, so they are caught ahead of it.
                throw new Exceptions.PelnemexPathTooLongException(e);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new Exceptions.PelnemexDirectoryNotFoundException(e);
            }
            catch (FileNotFoundException e)
            {
                throw new Exceptions.PelnemexFileNotFoundException(e);
            }
            catch (NotSupportedException e)
            {
                throw new Exceptions.PelnemexNotSupportedException(e);
            }
            catch (IOException e)
            {
                throw new Exceptions.PelnemexIOException(e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new Exceptions.PelnemexUnauthorizedAccessException(e);
            }
        }

        public virtual Stream OpenFile(string filePath, IOFileMode fileMode, IOFileAccess accessMode, IOFileShare shareMode)
        {
            var fm = (FileMode)Enum.Parse(typeof(FileMode), fileMode.ToString());
            var fa = (FileAccess)Enum.Parse(typeof(FileAccess), accessMode.ToString());
            // The share mode is translated by name like the other two, so its member names must
            // match FileShare's.
            var fs = (FileShare)Enum.Parse(typeof(FileShare), shareMode.ToString());
            try
            {
                // The share mode sets what other handles may do with the file while this stream is
                // open.
                return File.Open(SystemPath(filePath), fm, fa, fs);
            }
            catch (SecurityException e)
            {
                throw new Exceptions.PelnemexSecurityException(e);
            }
            catch (ArgumentNullException e)
            {
                throw new Exceptions.PelnemexArgumentNullException("path", e);
            }
            catch (ArgumentOutOfRangeException e)
            {
                throw new Exceptions.PelnemexArgumentOutOfRangeException(e);
            }
            catch (ArgumentException e)
            {
                throw new Exceptions.PelnemexArgumentException(e);
            }
            catch (PathTooLongException e)
            {
                throw new Exceptions.PelnemexPathTooLongException(e);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new Exceptions.PelnemexDirectoryNotFoundException(e);
            }
            catch (FileNotFoundException e)
            {
                throw new Exceptions.PelnemexFileNotFoundException(e);
            }
            catch (NotSupportedException e)
            {
                throw new Exceptions.PelnemexNotSupportedException(e);
            }
            catch (IOException e)
            {
                throw new Exceptions.PelnemexIOException(e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new Exceptions.PelnemexUnauthorizedAccessException(e);
            }
        }

        public bool FileExists(string fullPath)
        {
            return File.Exists(SystemPath(fullPath));
        }

        public void DeleteFile(string filePath)
        {
            File.Delete(SystemPath(filePath));
        }

        public void MoveFile(string source, string destination)
        {
            // Source and destination are each converted on their own.
            File.Move(SystemPath(source), SystemPath(destination));
        }

        public DateTime GetLastWriteTime(string path)
        {
            return File.GetLastWriteTime(SystemPath(path));
        }

        public void SetCurrentDirectory(string path)
        {
            Directory.SetCurrentDirectory(SystemPath(path));
        }

        /// <summary>
        /// Gives the running system's separator as a one-character string, such as "/" on Linux,
        /// rather than the '\\' that SystemPath converts from.
        /// </summary>
        public string DirectorySeparatorChar => Path.DirectorySeparatorChar.ToString();

        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(SystemPath(path));
        }

        public IFileInfoAdapter GetFileInfo(string filePath)
        {
            return new StorageFileInfo(SystemPath(filePath));
        }
    }
}
