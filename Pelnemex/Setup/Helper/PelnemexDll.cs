/*
 * Declares the managed entry points into the native pelnemexU.dll for importing, exporting,
 * reindexing, clearing and recovering databases, initialising indexes, reading version and error
 * information and encrypting or decrypting strings, and tracks whether module initialisation has
 * been called. Strings go across as ANSI char pointers, and progress, status, error and abort
 * notifications come back through delegate callbacks. InitializeModule wraps the native
 * initialiser so that Initialized can report afterwards whether the call returned without
 * throwing.
 */
using System;
using System.Runtime.InteropServices;
using Pelnemex.Setup.Delegates;
using Pelnemex.Setup.Helper.Delegates;

namespace Pelnemex.Setup.Helper
{
    public class PelnemexDll
    {
        /// <summary>
        /// Process-wide flag set only by InitializeModule; UninitializeModule does not reset it.
        /// </summary>
        private static bool initialized;

        /// <summary>
        /// The native InitializeModule export is bound under another name so the public wrapper
        /// below can carry the original name.
        /// </summary>
        [DllImport("pelnemexU.dll", EntryPoint = "InitializeModule")]
        static extern int InitializePelnemexUModule();

        [DllImport("pelnemexU.dll")]
        public static extern int UninitializeModule();

        /// <summary>
        /// Delegates passed here are marshalled as native function pointers; the caller must keep
        /// the delegate objects referenced for as long as the native code may call them, or the
        /// garbage collector can reclaim them.
        /// </summary>
        [DllImport("pelnemexU.dll")]
        public static extern int Import(
            [MarshalAs(UnmanagedType.LPStr)] string path,
            [MarshalAs(UnmanagedType.LPStr)] string adapl,
            [MarshalAs(UnmanagedType.LPStr)] string sourceFile,
            [MarshalAs(UnmanagedType.LPStr)] string username,
            [MarshalAs(UnmanagedType.I4)] int flags,
            ProgressInfo progressInfo,
            StatusInfo statusInfo,
            ErrorHandler errorHandler
        );

        [DllImport("pelnemexU.dll")]
        public static extern int Export(
            [MarshalAs(UnmanagedType.LPStr)] string path,
            ProgressInfo progressInfo,
            StatusInfo statusInfo,
            ErrorHandler errorHandler
        );

        [DllImport("pelnemexU.dll")]
        public static extern int Reindex(
            [MarshalAs(UnmanagedType.LPStr)] string databasePath,
            [MarshalAs(UnmanagedType.LPStr)] string tag,
            ProgressInfo progressInfo,
            ErrorHandler errorHandler
        );
        [DllImport("pelnemexU.dll")]
        public static extern int ClearDatabase(
            [MarshalAs(UnmanagedType.LPStr)] string databasePath
        );

        [DllImport("pelnemexU.dll")]
        public static extern int RunRecovery(
            [MarshalAs(UnmanagedType.LPStr)] string path,
            [MarshalAs(UnmanagedType.LPStr)] string recoveryFile,
            [MarshalAs(UnmanagedType.LPStr)] string metaDataTag,
            ProgressInfo progressInfo,
            StatusInfo statusInfo,
            ErrorHandler errorHandler
        );

        [DllImport("pelnemexU.dll", CharSet = CharSet.Ansi)]
        public static extern int InitialiseIndexes(
            [MarshalAs(UnmanagedType.LPStr)] string databasePath
        );

        [DllImport("pelnemexU.dll")]
        public static extern int ProtocolVersion();

        [DllImport("pelnemexU.dll")]
        public static extern int BuildNumber();

        [DllImport("pelnemexU.dll", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern string ErrorInfo(
            int status,
            out int lastWinError
        );

        [DllImport("pelnemexU.dll", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern string ErrorInfoEx(
            int handle,
            int status,
            out int lastWinError
        );

        /// <summary>
        /// Unlike Import, the handle and flags come first and an abort callback is added; the
        /// parameter order must match the native export exactly.
        /// </summary>
        [DllImport("pelnemexU.dll")]
        public static extern int ImportEx(
            [MarshalAs(UnmanagedType.I4)] int handle,
            [MarshalAs(UnmanagedType.I4)] int flags,
            [MarshalAs(UnmanagedType.LPStr)] string path,
            [MarshalAs(UnmanagedType.LPStr)] string adapl,
            [MarshalAs(UnmanagedType.LPStr)] string sourceFile,
            [MarshalAs(UnmanagedType.LPStr)] string username,
            ProgressInfo progressInfo,
            StatusInfo statusInfo,
            ErrorHandler errorHandler,
            AbortFunction abortFunction
        );

        [DllImport("pelnemexU.dll", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern string Encrypt(
            [MarshalAs(UnmanagedType.LPStr)] string key
        );

        [DllImport("pelnemexU.dll", CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.LPStr)]
        public static extern string Decrypt(
            [MarshalAs(UnmanagedType.LPStr)] string key
        );

        public static int InitializeModule()
        {
            // The flag becomes true whenever the native call returns, whatever code it returns;
            // only an exception, such as the DLL or entry point not being found, leaves it false.
            try
            {
                int result = InitializePelnemexUModule();
                initialized = true;
                return result;
            }
            catch (System.Exception)
            {
                initialized = false;
                // throw; rethrows with the original stack trace.
                throw;
            }
        }

        public static bool Initialized
        {
            get
            {
                return initialized;
            }
        }
    }
}
