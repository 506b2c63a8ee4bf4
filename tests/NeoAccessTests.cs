/*
 * Runs NeoAccess against a live database: building the connection, sending a bulk import to the
 * current server, and storing jobs, runs, task logs, mail templates and caching groups. It also
 * covers setting a Reflex integration key from a hub file and writing metrics to a tracker file.
 * Most tests start from Connected(), which makes a silent instance on a database named with a new
 * GUID. NewJob saves a one-task job into it. Results are read back through the same
 * AcquireLibraryDatabase. Two tests set or read ConfigurationManager.AppSettings while running.
 */
using System.Configuration;
using Acquire.Library.Automation;
using Acquire.Library.Mail;
using Microsoft.Win32;
using NeoConnection;
using Xunit;

namespace Tests
{
    public class NeoAccessTests
    {
        static NeoAccess Connected()
        {
            var neo = new NeoAccess("5.1.1", "4.6.3") { IsSilent = true };
            // With no data source name, the "dbhost" argument is used as the server.
            Assert.True(neo.Connect(null, false, "user", "secret", "dbhost", "Neo" + Guid.NewGuid().ToString("N")));
            return neo;
        }

        static Job NewJob(NeoAccess neo, string name)
        {
            var job = new Job { Name = name };
            job.Tasks.Add(new AcquireJobTask { Name = "Export" });
            // SaveJob must fill in the ids of the job and its task, since later tests read
            // job.Id.Value and job.Tasks[0].Id.Value.
            Assert.True(neo.SaveJob(job) > 0);
            return job;
        }

        [Fact]
        public void ConnectBuildsTheConnectionStringAndFindsTheServerOfANamedDataStore()
        {
            // Registers a per-user ODBC data source "NeoTestDsn" whose Server value is
            // "odbc-server".
            using (var sources = Registry.CurrentUser.CreateSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources"))
                sources.SetValue("NeoTestDsn", "SQL Server");
            using (var dsn = Registry.CurrentUser.CreateSubKey(@"Software\ODBC\ODBC.INI\NeoTestDsn"))
                dsn.SetValue("Server", "odbc-server");
            var neo = new NeoAccess("5.1.1", "4.6.3") { IsSilent = true };
            // The name differs only in case from the registered one; Windows registry key lookups
            // ignore case. The server argument "ignored" is expected to give way to the data
            // source's Server.
            Assert.True(neo.Connect("neotestdsn", false, "user", "secret", "ignored", "NeoDb"));
            var built = new System.Data.SqlClient.SqlConnectionStringBuilder(neo.AcquireLibraryDatabase.ConnectionString);
            Assert.Equal("odbc-server", built.DataSource);
            Assert.Equal("NeoDb", built.InitialCatalog);
            Assert.Equal("user", built.UserID);
            Assert.True(built.MultipleActiveResultSets);
            Assert.Equal("odbc-server", neo.GetServerLocation("NeoTestDsn"));
            // An unregistered data source name gives null rather than throwing.
            Assert.Null(neo.GetServerLocation("NoSuchDsn"));

            // With no data source, the explicit server argument becomes the Data Source.
            Assert.True(neo.Connect(null, true, "", "", "explicit-server", "NeoDb"));
            Assert.Equal("explicit-server", new System.Data.SqlClient.SqlConnectionStringBuilder(neo.AcquireLibraryDatabase.ConnectionString).DataSource);
        }

        [Fact]
        public void BulkImportGoesToTheDatabaseConnectedAtItsStart()
        {
            // Two stand-in servers on this machine that take a connection and close it.
            var first = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            var second = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            first.Start();
            second.Start();
            try
            {
                var neo = new NeoAccess("5.1.1", "4.6.3") { IsSilent = true };
                var fields = new List<NeoFieldDefinition> { new NeoFieldDefinition { Name = "Au", Type = ElementType.Double } };
                var data = new System.Data.DataTable();
                data.Columns.Add("Au", typeof(double));
                foreach (var server in new[] { first, second })
                {
                    // "host,port" is the SqlClient form for a server on a given port. Each pass
                    // connects to a different listener.
                    Assert.True(neo.Connect(null, false, "user", "secret", "127.0.0.1," + ((System.Net.IPEndPoint)server.LocalEndpoint).Port, "Neo" + Guid.NewGuid().ToString("N")));
                    // The accept is started before the import, so the import's connection attempt
                    // is already awaited.
                    var accepted = server.AcceptTcpClientAsync();
                    var insert = System.Threading.Tasks.Task.Run(() => neo.InsertBulkData("Assays", fields, data));
                    // If the import still used the first pass's server, the second listener would
                    // never see a connection, and this times out after 20 s.
                    Assert.True(accepted.Wait(20000), "the import did not reach the connected database");
                    accepted.Result.Close();
                    // With the socket closed right after accepting, the SQL login cannot complete,
                    // so the import is expected to report false.
                    Assert.False(insert.Result);
                    // Ends the failed import before the next pass connects elsewhere.
                    neo.EndBulkImport(false);
                }
            }
            finally
            {
                first.Stop();
                second.Stop();
            }
        }

        [Fact]
        public void JobIsSavedFoundItsQueuedRunDeletedAndTheJobDeleted()
        {
            var neo = Connected();
            var job = NewJob(neo, "Nightly");
            Assert.Equal("Nightly", neo.GetJob(job.Id.Value).Name);
            Assert.Single(neo.GetJobs());

            // A run saved with its default status is removed by DeleteQueuedRun, so that status
            // counts as queued.
            new JobRun(job.Id.Value, neo.AcquireLibraryDatabase).Save();
            neo.DeleteQueuedRun(job.Id.Value);
            Assert.Null(JobRun.LoadActiveRun(job.Id, neo.AcquireLibraryDatabase));

            Assert.True(neo.DeleteJob(job));
            Assert.Null(neo.GetJob(job.Id.Value));
            // Deleting the same job a second time returns false.
            Assert.False(neo.DeleteJob(job));
        }

        [Fact]
        public void DeleteQueuedRunLeavesARunningRun()
        {
            var neo = Connected();
            var job = NewJob(neo, "Running");
            // Only queued runs are removed, so a Running run is still the active run afterwards.
            new JobRun(job.Id.Value, neo.AcquireLibraryDatabase) { Status = Job.Status.Running }.Save();
            neo.DeleteQueuedRun(job.Id.Value);
            Assert.NotNull(JobRun.LoadActiveRun(job.Id, neo.AcquireLibraryDatabase));
        }

        [Fact]
        public void TaskLogLandsOnTheActiveRunsTask()
        {
            var neo = Connected();
            var job = NewJob(neo, "Logged");
            int taskId = job.Tasks[0].Id.Value;
            // With no active run, there is no task run to log against, so this returns false.
            Assert.False(neo.AddTaskLog(taskId, job.Id.Value, "step", "no run yet"));

            var run = new JobRun(job.Id.Value, neo.AcquireLibraryDatabase);
            run.Save();
            // The optional last argument sets the task run's status. The next call, without it,
            // leaves the status as Completed.
            Assert.True(neo.AddTaskLog(taskId, job.Id.Value, "step", "exported", (int)AcquireJobTask.Status.Completed));
            Assert.True(neo.AddTaskLog(taskId, job.Id.Value, "step", "again"));
            var taskRun = JobRun.LoadActiveRun(job.Id, neo.AcquireLibraryDatabase).TaskRuns.Single();
            Assert.Equal(new[] { "exported", "again" }, taskRun.DetailedTaskLogs.Select(l => l.Value));
            Assert.Equal(AcquireJobTask.Status.Completed, taskRun.Status);
            // A task id that is not in the job gives false.
            Assert.False(neo.AddTaskLog(taskId + 1000, job.Id.Value, "step", "unknown task"));
        }

        [Fact]
        public void RunHistoryListsTheActiveRunLastAndDeletesOnlyHistory()
        {
            var neo = Connected();
            var job = NewJob(neo, "History");
            var db = neo.AcquireLibraryDatabase;
            new JobRun(job.Id.Value, db) { Status = Job.Status.Running }.Save();
            // Start times of 2 h and 1 h ago order these runs; the Running run keeps its default
            // start time.
            new JobRun(job.Id.Value, db) { Status = Job.Status.Completed, StartTime = DateTime.Now.AddHours(-2) }.Save();
            new JobRun(job.Id.Value, db) { Status = Job.Status.Failed, StartTime = DateTime.Now.AddHours(-1) }.Save();

            var history = neo.LoadRunHistory(job.Id);
            // Finished runs come first in start order, and the active run is listed last.
            Assert.Equal(new[] { "Completed", "Failed", "Running" }, history.Select(r => r.Status.ToString()));
            // A cutoff 90 min back keeps only the Failed run (1 h old) among the finished ones.
            Assert.Single(neo.LoadRunHistory(job.Id, DateTime.Now.AddMinutes(-90)), r => r.Status != Job.Status.Running);

            neo.DeleteRunHistory(job.Id);
            // Only finished runs are history; the Running run survives the delete.
            Assert.Equal(Job.Status.Running, Assert.Single(neo.LoadRunHistory(job.Id)).Status);
        }

        [Fact]
        public void MailTemplatesAreSavedFoundAndDeleted()
        {
            var neo = Connected();
            int id = neo.SaveMailTemplate(new MailTemplateModel { Name = "Done", Subject = "Job done", ToAddresses = "a@example.org" });
            Assert.True(id > 0);
            Assert.Equal("Job done", neo.GetMailTemplate(id).Subject);
            // Sending is checked through the database's mail queue, which is expected to hold this
            // one message.
            Assert.True(neo.SendEmail(new MailModel(neo.GetMailTemplate(id))));
            Assert.Equal("Job done", Assert.Single(neo.AcquireLibraryDatabase.GetQueuedMail()).Subject);
            Assert.True(neo.DeleteMailTemplate(id));
            Assert.Null(neo.GetMailTemplate(id));
            Assert.False(neo.DeleteMailTemplate(id));
        }

        [Fact]
        public void CachingGroupIsFoundByIdThenByLabel()
        {
            var neo = Connected();
            var group = new CachedCompoundGroup { Label = "Assays" };
            int id = neo.SaveCachedCompoundGroup(group);
            Assert.True(id > 0);
            // Same instance, not an equal copy: the group object passed in is what lookups return.
            Assert.Same(group, neo.GetCachedGroup(id));
            // An id that matches nothing falls back to the label.
            Assert.Same(group, neo.GetCachedGroup(id + 1000, "Assays"));
            Assert.Same(group, neo.GetCachedGroup("Assays"));

            // The log is written under CachedCompoundGroup.LogTypeName, which DeleteCachingHistory
            // then clears.
            neo.InsertCachingLog(1, "cached", "12 rows", id);
            Assert.Equal("cached", Assert.Single(neo.AcquireLibraryDatabase.GetLogs(CachedCompoundGroup.LogTypeName)).Message);
            neo.DeleteCachingHistory();
            Assert.Empty(neo.AcquireLibraryDatabase.GetLogs(CachedCompoundGroup.LogTypeName));

            Assert.True(neo.DeleteCachedGroup(group));
            Assert.Empty(neo.GetCachedGroups());
        }

        [Fact]
        public void IntegrationKeyIsSetAndAFailedHubDownloadRollsItBack()
        {
            string hub = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            // The hub file carries key "K1" and two sections, ids 7 and 8.
            File.WriteAllText(hub, "{\"key\":\"K1\",\"sections\":[{\"id\":7,\"type\":\"Survey\",\"name\":\"DH001\",\"data\":\"az 90\"},{\"id\":8,\"type\":\"Geology\",\"name\":\"DH002\"}]}");
            var neo = Connected();
            // The hub path is set after connecting and before the first key or import call.
            ConfigurationManager.AppSettings["ReflexHubFile"] = hub;
            Assert.True(neo.SetIntegrationKey("Reflex", "K1"));
            Assert.Equal("K1", neo.GetIntegrationKey("Reflex"));
            // "K2" does not match the hub's key, so setting fails and the stored key stays "K1".
            Assert.False(neo.SetIntegrationKey("Reflex", "K2"));
            Assert.Equal("K1", neo.GetIntegrationKey("Reflex"));

            // Passing true lists every section. After 7 is marked processed, false lists only
            // section 8, while the definition still holds both.
            Assert.Equal(new[] { 7, 8 }, neo.ReflexImport(true).Sources.Select(s => s.Id));
            neo.SetReflexSectionsAsProcessed(new List<int> { 7 });
            Assert.Equal(8, Assert.Single(neo.ReflexImport(false).Sources).Id);
            Assert.Equal(2, neo.GetReflexImportDefinition().Sections.Count);
        }

        [Fact]
        public void RecordMetricWritesItsPayload()
        {
            var neo = Connected();
            neo.RecordMetric("Export", new Dictionary<string, string> { { "Rows", "12" }, { "TimeElapsed", "340" }, { "Table", "Assays" } });
            // The tracker file is named by the TrackerPath app setting; the newest line is the
            // last one.
            string line = File.ReadAllLines(ConfigurationManager.AppSettings["TrackerPath"]).Last();
            Assert.Contains("\tExport\tMeasuredCount\t" + neo.SessionId + "\t", line);
            // TimeElapsed becomes its own tab-separated column (340). The remaining entries are
            // serialised as JSON, keeping insertion order.
            Assert.EndsWith("\t340\t{\"Rows\":\"12\",\"Table\":\"Assays\"}", line);
        }
    }
}
