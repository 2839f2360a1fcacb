/*
 * Checks two areas of the setup helpers. The first test reads back XML for a database, an export
 * job and a friendly database entry, and compares fields, indexes, datasets, description and
 * access list with fixed values. The second test runs an export job and an import job through
 * their runnable wrappers. It then checks the status, error count, progress and error message that
 * each job keeps, along with the JobEnded events it raises. The working directory is saved before
 * the runs and restored afterwards.
 */
using System.IO;
using System.Linq;
using Pelnemex.Constants;
using Pelnemex.Database.IO;
using Pelnemex.Setup;
using Pelnemex.Setup.Application;
using Pelnemex.Setup.ExportJob;
using Pelnemex.Setup.Helper;
using Pelnemex.Setup.Helper.Extensions;
using Pelnemex.Setup.ImportJob;
using Xunit;

namespace Pelnemex.Tests
{
    public class SetupHelperTests
    {
        [Fact]
        public void DocumentationXmlListsADatabasesFieldsAndIndexesAndAnExportJobsDescription()
        {
            // The expected tags, types and names below must match what
            // DatabaseInfoTests.NewDatabase builds, so changing that fixture means changing these
            // values.
            var xml = DatabaseInfoTests.NewDatabase(DatabaseInfoTests.NewFolder(), "library").ToXml();

            Assert.Equal("library", (string)xml.Attribute("name"));
            // Fields are keyed by their tag, so a duplicate tag makes ToDictionary throw; sorting
            // the keys makes the check independent of XML order.
            var fields = xml.Element("field-list").Elements("field").ToDictionary(f => (string)f.Element("tag"));
            Assert.Equal(new[] { "au", "da", "lr", "nu", "ti" }, fields.Keys.OrderBy(t => t));
            // Single throws unless there is exactly one French name; the language attribute is
            // compared with the enum's integer value.
            Assert.Equal("Titre", fields["ti"].Element("name-list").Elements("field-name").Single(n => (int)n.Attribute("language") == (int)LanguageType.French).Value);
            Assert.Equal("DateIso", (string)fields["da"].Element("type").Attribute("name"));
            Assert.Equal("True", (string)fields["au"].Element("repeated"));
            Assert.Equal("lr", (string)fields["au"].Element("link-info").Element("forwardreferencetag"));
            // Only the first tag of each index's tag list becomes its key.
            var indexes = xml.Element("index-list").Elements("index").ToDictionary(i => (string)i.Element("index-tag-list").Element("tag"));
            Assert.Equal(new[] { "nu", "ti" }, indexes.Keys.OrderBy(t => t));
            Assert.Equal("Integer", (string)indexes["nu"].Element("type").Attribute("name"));
            Assert.Equal("books", (string)xml.Element("dataset-list").Element("dataset").Element("name"));

            string path = Path.Combine(DatabaseInfoTests.NewFolder(), "books.exp");
            // Save writes to PhysicalPath, and a second instance reads that file, so the
            // description is checked after a file round trip.
            new ExportJobInfo(new Storage()) { PhysicalPath = path, Description = "Yearly export" }.Save();
            Assert.Equal("Yearly export", (string)new ExportJobInfo(path, new Storage()).ToXml().Element("description"));

            var friendly = new FriendlyDatabaseInfo { DatabasePath = "data\\people" };
            friendly.AccessList.Add(new AccessInfo("staff", AccessType.Read));
            var friendlyRead = new FriendlyDatabaseInfo().FromXml(friendly.ToXml());
            Assert.Equal("staff:Read", friendlyRead.AccessList.Single().ToString());
        }

        /// <summary>
        /// Export and import jobs run through pelnemexU's stand-in (stubs/pelnemexU), which reports once and answers 9999.
        /// </summary>
        [Fact]
        public void ExportAndImportJobsRunThroughTheEngineAndEnd()
        {
            // The directory is captured because running the jobs may change it; the finally block
            // restores it so later tests see the original.
            string folder = DatabaseInfoTests.NewFolder(), currentDirectory = Directory.GetCurrentDirectory();
            var exportJob = new ExportJobInfo(new Storage()) { PhysicalPath = Path.Combine(folder, "books.exp") };
            var importJob = new ImportJobInfo(new Storage()) { PhysicalPath = Path.Combine(folder, "books.imp"), ExclusiveAccess = true };
            // Both handlers share one counter, so 2 means each job ended once.
            int ended = 0;
            exportJob.JobEnded += (s, e) => ended++;
            importJob.JobEnded += (s, e) => ended++;
            try
            {
                Assert.Equal(9999, new RunableExportJob(exportJob).Run());
                Assert.Equal(9999, new RunableImportJob(importJob).Run(runAsAdministrator: true));
            }
            finally
            {
                Directory.SetCurrentDirectory(currentDirectory);
            }

            Assert.Equal(2, ended);
            foreach (PelnemexJob job in new PelnemexJob[] { exportJob, importJob })
            {
                Assert.Equal(9999, job.Status);
                Assert.Equal(1, job.ErrorCount);
                Assert.Equal(1, job.ProgressValue);
                // Contains is used, so the message may hold other text as well.
                Assert.Contains(job.PhysicalPath + ": not available", job.ErrorMessage);
            }
        }
    }
}
