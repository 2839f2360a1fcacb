/*
 * Plain stand-in for the product's native engine pelnemexU.dll, which can't be had here,
 * so the project's own managed code around it can run.
 * Written from the P/Invoke declarations only
 * (Pelnemex/Setup/Helper/PelnemexDll.cs and Delegates/Delegates.cs):
 * it is a whole engine that is NOT rebuilt. No database is read or written.
 *
 * Behaviour:
 *  - InitializeModule / UninitializeModule return 0 (success).
 *  - Import, ImportEx, Export, Reindex and RunRecovery call each callback they are given once:
 *    progress (0, 1, 1); status (0 records, 0 s, 0 s, 0.0 per minute); then the error handler
 *    with PELNEMEXU_STANDIN_NOT_AVAILABLE and a message naming what was asked (e.g.
 *    "Export <path>"). The StatusInfo delegate has no text argument, so the error handler's
 *    otherInfo (a UTF-8 char*, read by PelnemexJob.ErrorHandlerFunc) is the only place a name
 *    can go. They then return PELNEMEXU_STANDIN_NOT_AVAILABLE.
 *  - ClearDatabase and InitialiseIndexes do nothing and return PELNEMEXU_STANDIN_NOT_AVAILABLE.
 *  - ErrorInfo / ErrorInfoEx return a malloc'd (strdup) message saying the engine is a stand-in;
 *    the managed marshaller frees a returned `string` pointer (g_free/free under Mono,
 *    CoTaskMemFree under .NET on Windows), so the memory must be heap memory it may free.
 *  - Encrypt / Decrypt return a malloc'd copy of their argument unchanged.
 *  - ProtocolVersion and BuildNumber return fixed small numbers.
 *
 * Strings are `char*` (UnmanagedType.LPStr: UTF-8 under Mono on Linux). On Linux x86-64 there is
 * one C calling convention, so the delegates are plain C function pointers.
 */

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#if defined(_WIN32)
#define PELNEMEXU_EXPORT __declspec(dllexport)
#else
#define PELNEMEXU_EXPORT __attribute__((visibility("default")))
#endif

/* Status returned by every call that would do real work: the stand-in can't do it. */
#define PELNEMEXU_STANDIN_NOT_AVAILABLE 9999

#define PELNEMEXU_STANDIN_PROTOCOL_VERSION 1
#define PELNEMEXU_STANDIN_BUILD_NUMBER 1

/* delegate void ProgressInfo(int minValue, int maxValue, int value) */
typedef void (*ProgressInfo)(int minValue, int maxValue, int value);

/* delegate void StatusInfo(int recordCount, int totalSeconds, int lastSeconds, float averagePerMinute) */
typedef void (*StatusInfo)(int recordCount, int totalSeconds, int lastSeconds, float averagePerMinute);

/* delegate void ErrorHandler(int errorCode, IntPtr otherInfo) */
typedef void (*ErrorHandler)(int errorCode, const char *otherInfo);

/* AbortFunction: declared nowhere in the repository. Assumed from PelnemexJob.AbortHandlerFunc,
 * `protected int AbortHandlerFunc()`: no arguments, returns int. Never called here. */
typedef int (*AbortFunction)(void);

static const char STANDIN_MESSAGE[] =
    "pelnemexU stand-in: the native engine pelnemexU.dll can't be had here; "
    "this plain stand-in does no real work.";

static const char *or_empty(const char *s)
{
    return s != NULL ? s : "";
}

static char *copy_string(const char *s)
{
    return strdup(s);
}

/* Calls each given callback once; `what` names the request, e.g. "Export /data/x.exp". */
static int report_not_available(const char *what, ProgressInfo progressInfo, StatusInfo statusInfo,
                                ErrorHandler errorHandler)
{
    char message[2048];

    if (progressInfo != NULL)
        progressInfo(0, 1, 1);
    if (statusInfo != NULL)
        statusInfo(0, 0, 0, 0.0f);
    if (errorHandler != NULL)
    {
        snprintf(message, sizeof message, "pelnemexU stand-in: %s: not available in this stand-in",
                 what);
        errorHandler(PELNEMEXU_STANDIN_NOT_AVAILABLE, message);
    }
    return PELNEMEXU_STANDIN_NOT_AVAILABLE;
}

/* [DllImport("pelnemexU.dll", EntryPoint = "InitializeModule")] static extern int InitializePelnemexUModule(); */
PELNEMEXU_EXPORT int InitializeModule(void)
{
    return 0;
}

/* public static extern int UninitializeModule(); */
PELNEMEXU_EXPORT int UninitializeModule(void)
{
    return 0;
}

/* public static extern int Import(string path, string adapl, string sourceFile, string username,
 *     int flags, ProgressInfo, StatusInfo, ErrorHandler); */
PELNEMEXU_EXPORT int Import(const char *path, const char *adapl, const char *sourceFile,
                            const char *username, int flags, ProgressInfo progressInfo,
                            StatusInfo statusInfo, ErrorHandler errorHandler)
{
    char what[1536];
    (void)adapl;
    (void)sourceFile;
    (void)username;
    (void)flags;
    snprintf(what, sizeof what, "Import %s", or_empty(path));
    return report_not_available(what, progressInfo, statusInfo, errorHandler);
}

/* public static extern int Export(string path, ProgressInfo, StatusInfo, ErrorHandler); */
PELNEMEXU_EXPORT int Export(const char *path, ProgressInfo progressInfo, StatusInfo statusInfo,
                            ErrorHandler errorHandler)
{
    char what[1536];
    snprintf(what, sizeof what, "Export %s", or_empty(path));
    return report_not_available(what, progressInfo, statusInfo, errorHandler);
}

/* public static extern int Reindex(string databasePath, string tag, ProgressInfo, ErrorHandler); */
PELNEMEXU_EXPORT int Reindex(const char *databasePath, const char *tag, ProgressInfo progressInfo,
                             ErrorHandler errorHandler)
{
    char what[1536];
    snprintf(what, sizeof what, "Reindex %s %s", or_empty(databasePath), or_empty(tag));
    return report_not_available(what, progressInfo, NULL, errorHandler);
}

/* public static extern int ClearDatabase(string databasePath); */
PELNEMEXU_EXPORT int ClearDatabase(const char *databasePath)
{
    (void)databasePath;
    return PELNEMEXU_STANDIN_NOT_AVAILABLE;
}

/* public static extern int RunRecovery(string path, string recoveryFile, string metaDataTag,
 *     ProgressInfo, StatusInfo, ErrorHandler); */
PELNEMEXU_EXPORT int RunRecovery(const char *path, const char *recoveryFile, const char *metaDataTag,
                                 ProgressInfo progressInfo, StatusInfo statusInfo,
                                 ErrorHandler errorHandler)
{
    char what[1536];
    (void)metaDataTag;
    snprintf(what, sizeof what, "RunRecovery %s %s", or_empty(path), or_empty(recoveryFile));
    return report_not_available(what, progressInfo, statusInfo, errorHandler);
}

/* public static extern int InitialiseIndexes(string databasePath); */
PELNEMEXU_EXPORT int InitialiseIndexes(const char *databasePath)
{
    (void)databasePath;
    return PELNEMEXU_STANDIN_NOT_AVAILABLE;
}

/* public static extern int ProtocolVersion(); */
PELNEMEXU_EXPORT int ProtocolVersion(void)
{
    return PELNEMEXU_STANDIN_PROTOCOL_VERSION;
}

/* public static extern int BuildNumber(); */
PELNEMEXU_EXPORT int BuildNumber(void)
{
    return PELNEMEXU_STANDIN_BUILD_NUMBER;
}

/* [return: MarshalAs(UnmanagedType.LPStr)] public static extern string ErrorInfo(int status, out int lastWinError); */
PELNEMEXU_EXPORT char *ErrorInfo(int status, int *lastWinError)
{
    (void)status;
    if (lastWinError != NULL)
        *lastWinError = 0;
    return copy_string(STANDIN_MESSAGE);
}

/* [return: MarshalAs(UnmanagedType.LPStr)] public static extern string ErrorInfoEx(int handle, int status, out int lastWinError); */
PELNEMEXU_EXPORT char *ErrorInfoEx(int handle, int status, int *lastWinError)
{
    (void)handle;
    (void)status;
    if (lastWinError != NULL)
        *lastWinError = 0;
    return copy_string(STANDIN_MESSAGE);
}

/* public static extern int ImportEx(int handle, int flags, string path, string adapl, string sourceFile,
 *     string username, ProgressInfo, StatusInfo, ErrorHandler, AbortFunction); */
PELNEMEXU_EXPORT int ImportEx(int handle, int flags, const char *path, const char *adapl,
                              const char *sourceFile, const char *username,
                              ProgressInfo progressInfo, StatusInfo statusInfo,
                              ErrorHandler errorHandler, AbortFunction abortFunction)
{
    char what[1536];
    (void)handle;
    (void)flags;
    (void)adapl;
    (void)sourceFile;
    (void)username;
    (void)abortFunction;
    snprintf(what, sizeof what, "ImportEx %s", or_empty(path));
    return report_not_available(what, progressInfo, statusInfo, errorHandler);
}

/* [return: MarshalAs(UnmanagedType.LPStr)] public static extern string Encrypt(string key); */
PELNEMEXU_EXPORT char *Encrypt(const char *key)
{
    return key != NULL ? copy_string(key) : NULL;
}

/* [return: MarshalAs(UnmanagedType.LPStr)] public static extern string Decrypt(string key); */
PELNEMEXU_EXPORT char *Decrypt(const char *key)
{
    return key != NULL ? copy_string(key) : NULL;
}
