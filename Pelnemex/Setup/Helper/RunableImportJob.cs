/*
 * Runs one import job through the native Import call and exposes the job's update and default
 * languages as culture names instead of numeric locale ids. The run resets counters, switches the
 * current directory to the job file's folder for the native call and restores it afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using Pelnemex.Setup.Helper.Delegates;
using Pelnemex.Setup.ImportJob;

namespace Pelnemex.Setup.Helper
{
    public class RunableImportJob
    {
        private readonly ImportJobInfo importJobInfo;

        public RunableImportJob(ImportJobInfo importJobInfo)
        {
            this.importJobInfo = importJobInfo;
        }

        public int Run(bool runAsAdministrator = false)
        {
            importJobInfo.Speed = importJobInfo.PelnemexJobErrorCount = importJobInfo.MileStoneRecords = importJobInfo.RecordCount = 0;
            importJobInfo.MileStoneDateTime = importJobInfo.StartDateTime = DateTime.Now;
            importJobInfo.OnJobStarted();
            // If Import throws, the directory is not restored and OnJobEnded is not raised, as
            // there is no finally block.
            string currentDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Path.GetDirectoryName(importJobInfo.PhysicalPath));

            // Flags are ORed, so exclusive access and administrator mode can both be set.
            int flags = 0;
            if (importJobInfo.ExclusiveAccess)
                flags = flags | (int)FlagsValues.IMP_EXCLUSIVE;
            if (runAsAdministrator)
                flags = flags | (int)FlagsValues.IMP_ADMIN;
            // Procedure, source file and user name are passed as empty strings.
            importJobInfo.Status = PelnemexDll.Import(importJobInfo.PhysicalPath, "", "", "", flags, importJobInfo.ProgressInfoFunc, importJobInfo.StatusInfoFunc, importJobInfo.ErrorHandlerFunc);
            importJobInfo.EndDateTime = DateTime.Now;
            Directory.SetCurrentDirectory(currentDirectory);
            importJobInfo.OnJobEnded();
            return importJobInfo.Status;
        }

        public string UpdateLanguageName
        {
            get
            {
                try
                {
                    // An id such as 1033 gives en-US; an id CultureInfo rejects yields an empty
                    // string.
                    return CultureInfo.GetCultureInfo(importJobInfo.UpdateLanguage).Name;
                }
                catch
                {
                }
                return String.Empty;
            }
            set
            {
                try
                {
                    // Null or empty stores 0; an unknown name throws inside the try and the catch
                    // also resets the id to 0.
                    int culture = String.IsNullOrEmpty(value) ? 0 : CultureInfo.GetCultureInfo(value).LCID;
                    importJobInfo.UpdateLanguage = culture;
                }
                catch
                {
                    if (importJobInfo.UpdateLanguage != 0)
                        importJobInfo.UpdateLanguage = 0;
                }                
            }
        }

        public string DefaultLanguageName
        {
            get
            {
                try
                {
                    return CultureInfo.GetCultureInfo(importJobInfo.DefaultLanguage).Name;
                }
                catch
                {
                }
                return String.Empty;
            }
            set
            {
                try
                {
                    int culture = String.IsNullOrEmpty(value) ? 0 : CultureInfo.GetCultureInfo(value).LCID;
                    // Unlike UpdateLanguage, DefaultLanguage is written only when the value
                    // changes.
                    if (importJobInfo.DefaultLanguage != culture)
                        importJobInfo.DefaultLanguage = culture;
                }
                catch
                {
                    if (importJobInfo.DefaultLanguage != 0)
                        importJobInfo.DefaultLanguage = 0;
                }
            }
        }
    }
}
