/*
 * Runs one export job through the native Export call, resetting the job's counters and timestamps,
 * raising start and end events and storing the native status as the result.
 */
using System;
using System.IO;
using Pelnemex.Setup.ExportJob;
using Pelnemex.Setup.Helper.Delegates;

namespace Pelnemex.Setup.Helper
{
    public class RunableExportJob
    {
        private readonly ExportJobInfo exportJobInfo;

        public RunableExportJob(ExportJobInfo exportJobInfo)
        {
            this.exportJobInfo = exportJobInfo;
        }

        public int Run()
        {
            exportJobInfo.Speed = exportJobInfo.PelnemexJobErrorCount = exportJobInfo.MileStoneRecords = exportJobInfo.RecordCount = 0;
            exportJobInfo.MileStoneDateTime = exportJobInfo.StartDateTime = DateTime.Now;
            exportJobInfo.OnJobStarted();
            // The process-wide current directory is set to the job file's folder and is not
            // restored afterwards.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(exportJobInfo.PhysicalPath));
            exportJobInfo.Status = PelnemexDll.Export(exportJobInfo.PhysicalPath, exportJobInfo.ProgressInfoFunc, exportJobInfo.StatusInfoFunc, exportJobInfo.ErrorHandlerFunc);
            exportJobInfo.EndDateTime = DateTime.Now;
            exportJobInfo.OnJobEnded();
            return exportJobInfo.Status;
        }
    }
}
