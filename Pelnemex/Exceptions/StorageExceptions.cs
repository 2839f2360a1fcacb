/*
 * Wraps framework exceptions in types of this library that still derive from the matching
 * framework type, so a catch for SecurityException, ArgumentException, ArgumentNullException,
 * ArgumentOutOfRangeException, PathTooLongException, DirectoryNotFoundException,
 * FileNotFoundException, NotSupportedException, IOException or UnauthorizedAccessException also
 * catches the wrapper. Each constructor reads innerException.Message, so the inner exception must
 * not be null. The new message is the inner message, with paramName and a colon in front where a
 * paramName is taken.
 */
using System;
using System.IO;

namespace Pelnemex.Exceptions
{
    // The exceptions that Storage throws for the IO exceptions of the file system; each keeps the original as its inner exception.

    [Serializable]
    public class PelnemexSecurityException : System.Security.SecurityException
    {
        public PelnemexSecurityException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }

    [Serializable]
    public class PelnemexArgumentNullException : ArgumentNullException
    {
        /// <summary>
        /// The joined text goes to the (message, innerException) base constructor, so paramName
        /// shows up only in Message and ParamName stays unset; for paramName "path" and inner
        /// message "Value is empty." the message reads "path: Value is empty.".
        /// </summary>
        public PelnemexArgumentNullException(string paramName, Exception innerException)
            : base(paramName + ": " + innerException.Message, innerException)
        {
        }
    }

    [Serializable]
    public class PelnemexArgumentOutOfRangeException : ArgumentOutOfRangeException
    {
        public PelnemexArgumentOutOfRangeException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        /// <summary>
        /// Prefixes the message the same way as the ArgumentNullException wrapper; the one-argument
        /// constructor above keeps the inner message as it is.
        /// </summary>
        public PelnemexArgumentOutOfRangeException(string paramName, Exception innerException)
            : base(paramName + ": " + innerException.Message, innerException)
        {
        }
    }

    [Serializable]
    public class PelnemexArgumentException : ArgumentException
    {
        public PelnemexArgumentException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }

    [Serializable]
    public class PelnemexPathTooLongException : PathTooLongException
    {
        public PelnemexPathTooLongException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }

    [Serializable]
    public class PelnemexDirectoryNotFoundException : DirectoryNotFoundException
    {
        public PelnemexDirectoryNotFoundException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }

    [Serializable]
    public class PelnemexFileNotFoundException : FileNotFoundException
    {
        /// <summary>
        /// FileName is not filled in; only the message and the inner exception are passed on.
        /// </summary>
        public PelnemexFileNotFoundException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }

    [Serializable]
    public class PelnemexNotSupportedException : NotSupportedException
    {
        public PelnemexNotSupportedException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }

    [Serializable]
    public class PelnemexIOException : IOException
    {
        public PelnemexIOException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }

    [Serializable]
    public class PelnemexUnauthorizedAccessException : UnauthorizedAccessException
    {
        public PelnemexUnauthorizedAccessException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
