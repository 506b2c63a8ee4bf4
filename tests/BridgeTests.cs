/*
 * Drives the Module1 Acq* exports through raw pointers, the way a native caller would. S and New
 * build ANSI strings and zero-filled structures in unmanaged memory, and Str reads returned
 * strings back. Most tests open a link with Connected, which binds it to a newly named database,
 * work on it and close it. Database opens that same database through the library's DatabaseAccess,
 * so a test can seed job runs or read queued mail without going through the link. Arrays and
 * strings returned by the exports are released with the matching AcqNeoDelete* call, and the tests
 * show that these calls null the caller's pointer.
 */
using System.Configuration;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Acquire.Library.Automation;
using Acquire.Library.Database;
using ProjNet.CoordinateSystems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Calls the Acq* exports as the native host does: C strings, handles and native structures.
    /// </summary>
    public unsafe class BridgeTests
    {
        /// <summary>
        /// Copies the text into unmanaged memory as zero-terminated ANSI bytes and returns it as
        /// the C char pointer the exports take.
        /// </summary>
        static sbyte* S(string text) => (sbyte*)Marshal.StringToHGlobalAnsi(text);

        static string Str(sbyte* text) => text == null ? null : new string(text);

        /// <summary>
        /// Returns room for count values of T, zeroed byte by byte, because AllocHGlobal does not
        /// clear memory. Any field a test leaves unset then reaches the exports as a null pointer
        /// or a zero count. For example, New&lt;int&gt;(2) gives 8 zero bytes, and
        /// New&lt;CNeoAutomationTask&gt;(0) gives an empty block for a job with no tasks.
        /// </summary>
        static T* New<T>(int count = 1) where T : unmanaged
        {
            var block = (byte*)Marshal.AllocHGlobal(count * sizeof(T));
            for (int i = 0; i < count * sizeof(T); i++)
                block[i] = 0;
            return (T*)block;
        }

        /// <summary>
        /// A link connected to a database of its own; the database's name is returned.
        /// </summary>
        static void* Connected(out string database)
        {
            void* link = Module1.AcqNeoCreateLink(S("5.1.1"), S("4.6.3"));
            Module1.AcqNeoSetSilent(link, true);
            // The "N" format gives 32 hex digits with no hyphens, so each call names a database of
            // its own, made only of letters and digits. Because of this, the single job, template
            // or group a test saves is the only one listed back.
            database = "Bridge" + Guid.NewGuid().ToString("N");
            // The server and credentials must match those in Database, or the helper's
            // DatabaseAccess would open a different database from the link's. The assert stops a
            // test at once if the connection fails.
            Assert.True(Module1.AcqNeoConnect(link, null, false, S("user"), S("secret"), S("dbhost"), S(database)));
            return link;
        }

        /// <summary>
        /// The database the link works on, as the library sees it.
        /// </summary>
        static DatabaseAccess Database(string database) => new DatabaseAccess(new SqlConnectionStringBuilder
        {
            DataSource = "dbhost", InitialCatalog = database, IntegratedSecurity = false, UserID = "user", Password = "secret", MultipleActiveResultSets = true
        }.ToString());

        /// <summary>
        /// Fills a job structure with one task per name, saves it and returns the new id. The
        /// export also writes that id into the structure's Id field, which the assert checks, so a
        /// caller can rely on either.
        /// </summary>
        static int SaveJob(void* link, string name, params string[] tasks)
        {
            var job = New<CNeoAutomationJob>();
            job->Name = S(name);
            job->TaskCount = tasks.Length;
            job->Tasks = New<CNeoAutomationTask>(tasks.Length);
            for (int i = 0; i < tasks.Length; i++)
                job->Tasks[i].Name = S(tasks[i]);
            int id = Module1.AcqNeoSaveAutomationJob(link, job);
            Assert.Equal(id, job->Id);
            return id;
        }

        /// <summary>
        /// A new link needs no database: its first byte reads zero, and it can be closed straight
        /// away. A malformed version gives no link, and Connect on a null handle returns false
        /// instead of failing.
        /// </summary>
        [Fact]
        public void LinkOpensClosesAndANullHandleIsRefused()
        {
            void* link = Module1.AcqNeoCreateLink(S("5.1.1"), S("4.6.3"));
            Assert.True(link != null);
            Assert.Equal(0, *(byte*)link);
            Module1.AcqNeoCloseLink(link);
            Assert.True(Module1.AcqNeoCreateLink(S("not a version"), S("4.6.3")) == null);
            Assert.False(Module1.AcqNeoConnect(null, null, false, S("u"), S("p"), S("s"), S("d")));
        }

        /// <summary>
        /// Before anything fails, the error text is a null pointer. A second Connect on the same
        /// link with a null database name still returns true, yet it leaves error text behind. That
        /// text belongs to the caller, who frees it by passing its address to AcqNeoDeleteString.
        /// </summary>
        [Fact]
        public void ConnectReportsItsErrorText()
        {
            void* link = Connected(out _);
            Assert.True(Module1.AcqNeoGetConnectionError(link) == null);
            Assert.True(Module1.AcqNeoConnect(link, null, false, S("user"), S("secret"), S("dbhost"), null));
            sbyte* error = Module1.AcqNeoGetConnectionError(link);
            Assert.False(string.IsNullOrEmpty(Str(error)));
            Module1.AcqNeoDeleteString(&error);
            Module1.AcqNeoCloseLink(link);
        }

        /// <summary>
        /// The job's two tasks come back in the order they were saved, and their ids are above zero
        /// and rising. Once the job is deleted, fetching it by the same id returns null.
        /// </summary>
        [Fact]
        public void JobIsSavedListedFetchedAndDeletedWithItsTasks()
        {
            void* link = Connected(out _);
            int id = SaveJob(link, "Nightly", "Export", "Mail");
            Assert.True(id > 0);

            CNeoAutomationJobArray* jobs = Module1.AcqNeoGetAvailableJobs(link);
            Assert.Equal(1, jobs->Count);
            Assert.Equal("Nightly", Str(jobs->Items[0].Name));

            CNeoAutomationJob* job = Module1.AcqNeoGetJob(link, id);
            Assert.Equal(2, job->TaskCount);
            Assert.Equal("Mail", Str(job->Tasks[1].Name));
            Assert.True(job->Tasks[0].Id > 0 && job->Tasks[1].Id > job->Tasks[0].Id);

            Assert.True(Module1.AcqNeoDeleteJob(link, id));
            Assert.True(Module1.AcqNeoGetJob(link, id) == null);
            Module1.AcqNeoCloseLink(link);
        }

        /// <summary>
        /// Two runs are saved straight through the library: a completed one that started an hour
        /// ago, and a bare one whose status reads Queued. The task log written through the export
        /// shows up on the queued run's first task run as parallel key and message arrays. The
        /// queued run's start year matches the current year.
        /// </summary>
        [Fact]
        public void TaskLogAndRunHistoryComeBackAndHistoryIsDeleted()
        {
            void* link = Connected(out string database);
            int jobId = SaveJob(link, "Logged", "Export");
            CNeoAutomationJob* job = Module1.AcqNeoGetJob(link, jobId);
            int taskId = job->Tasks[0].Id;
            var db = Database(database);
            new JobRun(jobId, db) { Status = Job.Status.Completed, StartTime = DateTime.Now.AddHours(-1) }.Save();
            new JobRun(jobId, db).Save();

            Assert.True(Module1.AcqNeoAddTaskLog(link, taskId, jobId, S("step"), S("exported"), (int)NeoTypes.JobTaskStatus.Completed));
            CNeoAutomationJobRunHistory* history = Module1.AcqNeoGetJobRunHistory(link, jobId, null, null);
            Assert.Equal(2, history->Count);
            Assert.Equal(NeoTypes.JobStatus.Completed, history->Items[0].Status);
            CNeoAutomationJobRun* active = &history->Items[1];
            Assert.Equal(NeoTypes.JobStatus.Queued, active->Status);
            Assert.Equal(DateTime.Now.Year, active->StartTime.wYear);
            Assert.Equal(NeoTypes.JobTaskStatus.Completed, active->TaskRuns[0].Status);
            Assert.Equal("step", Str(active->TaskRuns[0].LogKeys.Items[0]));
            Assert.Equal("exported", Str(active->TaskRuns[0].LogMessages.Items[0]));
            // The address is passed so that the export can free the history and null the test's
            // pointer, which the next line checks.
            Module1.AcqNeoDeleteRunArray(&history);
            Assert.True(history == null);

            // Only the date is set and the other fields stay zero; the second bound is null.
            // Deleting from 1 January 2000 removes the completed run, and the queued run stays as
            // the only entry.
            var from = new _SYSTEMTIME { wYear = 2000, wMonth = 1, wDay = 1 };
            Assert.True(Module1.AcqNeoDeleteJobRunHistory(link, jobId, &from, null));
            history = Module1.AcqNeoGetJobRunHistory(link, jobId, null, null);
            Assert.Equal(NeoTypes.JobStatus.Queued, history->Items[0].Status);
            Assert.Equal(1, history->Count);
            Module1.AcqNeoDeleteRunArray(&history);
            Module1.AcqNeoCloseLink(link);
        }

        /// <summary>
        /// Saving writes the new id back into the template. Sending that template puts one mail
        /// with its subject in the database's queue, even though the template's status is Disabled.
        /// The template list returns that status unchanged.
        /// </summary>
        [Fact]
        public void MailTemplatesAreSavedListedSentAndDeleted()
        {
            void* link = Connected(out string database);
            var template = New<CNeoMailTemplate>();
            template->Name = S("Done");
            template->Subject = S("Job done");
            template->ToAddresses = S("a@example.org");
            template->Status = CMailTemplateStatus.Disabled;
            int id = Module1.AcqNeoSaveMailTemplate(link, template);
            Assert.True(id > 0);
            Assert.Equal(id, template->Id);
            Assert.True(Module1.AcqNeoSendEmail(link, template));
            Assert.Equal("Job done", Database(database).GetQueuedMail().Single().Subject);

            CNeoMailTemplateArray* templates = Module1.AcqNeoGetEmailTemplates(link);
            Assert.Equal(1, templates->Count);
            Assert.Equal("Job done", Str(templates->Items[0].Subject));
            Assert.Equal(CMailTemplateStatus.Disabled, templates->Items[0].Status);
            Module1.AcqNeoDeleteMailTemplateArray(&templates);
            Assert.True(templates == null);

            Assert.True(Module1.AcqNeoDeleteMailTemplate(link, id));
            // Frees the strings inside a structure the test allocated itself and nulls them,
            // leaving the structure's own memory in place.
            Module1.AcqNeoDeleteMailTemplateData(template);
            Assert.True(template->Name == null && template->Subject == null);
            Module1.AcqNeoCloseLink(link);
        }

        /// <summary>
        /// The save takes an array and writes each new id back into its item. Days of the week are
        /// stored as DayOfWeek integers, Monday 1 and Friday 5, and are read back in the order they
        /// were given.
        /// </summary>
        [Fact]
        public void CachingGroupsAreSavedListedAndDeleted()
        {
            void* link = Connected(out _);
            var groups = New<CNeoScheduleGroupArray>();
            groups->Count = 1;
            groups->Items = New<CNeoScheduleGroup>();
            groups->Items[0].Label = S("Assays");
            groups->Items[0].Schedule.Enabled = 1;
            groups->Items[0].Schedule.IntervalMinutes = 60;
            groups->Items[0].Schedule.DaysOfWeek.Count = 2;
            groups->Items[0].Schedule.DaysOfWeek.Items = New<int>(2);
            groups->Items[0].Schedule.DaysOfWeek.Items[0] = (int)DayOfWeek.Monday;
            groups->Items[0].Schedule.DaysOfWeek.Items[1] = (int)DayOfWeek.Friday;
            Assert.True(Module1.AcqSaveNeoScheduledGroups(link, groups));
            int id = groups->Items[0].Id;
            Assert.True(id > 0);

            CNeoScheduleGroup* group = Module1.AcqNeoGetCachingGroup(link, id);
            Assert.Equal("Assays", Str(group->Label));
            Assert.Equal(60, group->Schedule.IntervalMinutes);
            Assert.Equal((int)DayOfWeek.Friday, group->Schedule.DaysOfWeek.Items[1]);
            Module1.AcqNeoDeleteCachingGroup(group);

            // The list is returned through a pointer passed by address, so it starts out null.
            CNeoScheduleGroupArray* listed = null;
            Module1.AcqGetNeoScheduleGroups(link, &listed);
            Assert.Equal(1, listed->Count);
            Assert.True(Module1.AcqDeleteNeoScheduledGroups(link, listed));
            Module1.AcqDeleteNeoScheduleGroups(&listed);
            Assert.True(listed == null);
            Module1.AcqGetNeoScheduleGroups(link, &listed);
            Assert.Equal(0, listed->Count);
            // Deleting groups that have already been removed returns false.
            Assert.False(Module1.AcqDeleteNeoScheduledGroups(link, groups));
            Module1.AcqNeoCloseLink(link);
        }

        /// <summary>
        /// The hub file's path reaches the library through the ReflexHubFile app setting, so it
        /// must be set before the import. The key stored under "Reflex" is read back through an
        /// output pointer, and the import returns the file's one section with its data text.
        /// </summary>
        [Fact]
        public void IntegrationKeyIsSetAndReadAndTheHubsSectionsImported()
        {
            void* link = Connected(out _);
            string hub = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.WriteAllText(hub, "{\"key\":\"K1\",\"sections\":[{\"id\":7,\"type\":\"Survey\",\"name\":\"DH001\",\"data\":\"az 90\"}]}");
            ConfigurationManager.AppSettings["ReflexHubFile"] = hub;
            Assert.True(Module1.AcqNeoSetIntegrationKey(link, S("Reflex"), S("K1")));
            sbyte* key = null;
            Module1.AcqNeoGetIntegrationKey(link, S("Reflex"), &key);
            Assert.Equal("K1", Str(key));

            CIntegrationImport* import = Module1.AcqNeoReflexImport(link, false);
            Assert.Equal(1, import->Count);
            Assert.Equal("az 90", Str(import->Items[0].Data));
            Module1.AcqNeoDeleteIntegrationImport(&import);
            Assert.True(import == null);
            Module1.AcqNeoCloseLink(link);
        }

        /// <summary>
        /// The bulk connection points at port 1 on localhost (",1" is the SQL Server port syntax),
        /// where no server is expected to answer. Both the insert and the end of the import then
        /// fail, and the insert's error text begins with "Insert failed: ".
        /// </summary>
        [Fact]
        public void BulkInsertWithNoServerGivesItsErrorText()
        {
            void* link = Connected(out _);
            Module1.AcqNeoSetBulkImportConnection(link, null, false, S("user"), S("secret"), S("localhost,1"), S("Bulk"));
            // Builds the smallest payload: one Double field named Au, and one row holding one
            // value, 1.5. Each value carries its own type tag next to the field's type.
            var fields = New<CNeoFieldsArray>();
            fields->Count = 1;
            fields->Items = New<CNeoField>();
            fields->Items[0].Name = S("Au");
            fields->Items[0].Type = NeoTypes.ElementType.Double;
            var data = New<CNeoVariantData>();
            data->Count = 1;
            data->Rows = New<CNeoVariantArray>();
            data->Rows[0].Count = 1;
            data->Rows[0].Values = New<CNeoVariant>();
            data->Rows[0].Values[0].Type = NeoTypes.ElementType.Double;
            data->Rows[0].Values[0].Double = 1.5;

            Assert.False(Module1.AcqInsertBulkData(link, S("Assays"), fields, data));
            sbyte* error = Module1.AcqNeoGetBulkImportError(link);
            Assert.StartsWith("Insert failed: ", Str(error));
            Assert.False(Module1.AcqEndBulkImport(link, true));
            Module1.AcqNeoDeleteFields(&fields);
            Module1.AcqNeoDeleteResults(&data);
            Assert.True(fields == null && data == null);
            Module1.AcqNeoCloseLink(link);
        }

        /// <summary>
        /// On a connected link, every licence call refuses. Login returns false, requests and
        /// checkouts return empty strings, availability returns null, and validity returns false.
        /// The expiry call overwrites a year of 1999 with zero.
        /// </summary>
        [Fact]
        public void LicenceRequestIsRefused()
        {
            void* link = Connected(out _);
            Assert.False(Module1.AcqNeoLoginToLicenseServer(link, true, false));
            Assert.Equal("", Str(Module1.AcqNeoRequestLicence(link, S("Design"), true)));
            Assert.True(Module1.AcqNeoHasAvailableLicence(link, S("Design")) == null);
            Assert.Equal("", Str(Module1.AcqNeoCheckoutLicence(link, S("Design"), 3)));
            Assert.False(Module1.AcqNeoIsLicenceValid(link, S("L1")));
            var expiry = new _SYSTEMTIME { wYear = 1999 };
            Module1.AcqNeoExpiryTime(link, S("L1"), &expiry);
            Assert.Equal(0, expiry.wYear);
            // The generated licence request text contains the computer id.
            Assert.Contains(Str(Module1.AcqNeoGetComputerId(link)), Str(Module1.AcqNeoGenerateLicenceRequest(link)));
            Module1.AcqNeoCloseLink(link);
        }

        /// <summary>
        /// Zone 50S has its central meridian at 117 degrees, so x = 117 maps to the false easting
        /// of exactly 500000. Latitude -32 is about 3.54 million metres south of the equator;
        /// scaled by 0.9996 and taken from the 10000000 false northing, that gives about 6.46
        /// million, inside the asserted range.
        /// </summary>
        [Fact]
        public void CoordinateIsConvertedBetweenTwoSystems()
        {
            sbyte* wgs84 = S(GeographicCoordinateSystem.WGS84.WKT);
            sbyte* utm50s = S("PROJCS[\"WGS 84 / UTM zone 50S\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]," +
                "PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",117],PARAMETER[\"scale_factor\",0.9996]," +
                "PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",10000000],UNIT[\"metre\",1]]");
            double x = 117, y = -32, z = 10;
            Module1.AcqNeoConvertCoordinate(wgs84, utm50s, &x, &y, &z);
            Assert.Equal(500000, x, 3);
            Assert.InRange(y, 6450000, 6470000);

            double x2 = 117, y2 = -32, z2 = 10;
            // When the source text is not valid WKT, the call returns without touching the
            // coordinates.
            Module1.AcqNeoConvertCoordinate(S("not WKT"), utm50s, &x2, &y2, &z2);
            Assert.Equal(117, x2);
            Assert.Equal(-32, y2);
        }
    }
}
