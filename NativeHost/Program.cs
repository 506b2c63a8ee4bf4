// Stands for the native host program of the bridge (`b/`): it calls the Acq* exports the way
// that program does, with C strings, handles and native structures only, and frees what it is
// handed with the matching delete exports.
using System;
using System.Runtime.InteropServices;

namespace NativeHost
{
    /// <summary>
    /// Calls the bridge's exports the way a native caller would, passing only C strings, handles
    /// and unmanaged structures. One link is created and connected, then a job, a mail template and
    /// a caching group are each saved and read back, a licence is requested and one coordinate is
    /// converted before the link is closed. Strings and arrays the bridge returns go back to its
    /// matching delete exports.
    /// </summary>
    static unsafe class Program
    {
        /// <summary>
        /// Copies the text into unmanaged memory as an ANSI C string, which is the form the exports
        /// take.
        /// </summary>
        static sbyte* S(string text) => (sbyte*)Marshal.StringToHGlobalAnsi(text);

        /// <summary>
        /// A null pointer prints as "(null)" instead of throwing.
        /// </summary>
        static string Str(sbyte* text) => text == null ? "(null)" : new string(text);

        /// <summary>
        /// AllocHGlobal does not clear memory, so the block is zeroed byte by byte; unset pointers
        /// in a structure then read as null and counts read as zero.
        /// </summary>
        static T* New<T>(int count = 1) where T : unmanaged
        {
            var block = (byte*)Marshal.AllocHGlobal(count * sizeof(T));
            for (int i = 0; i < count * sizeof(T); i++)
                block[i] = 0;
            return (T*)block;
        }

        const string Wgs84 = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";
        /// <summary>
        /// The projected system embeds the geographic one as its base, so both share the same datum
        /// text.
        /// </summary>
        const string Utm50S = "PROJCS[\"WGS 84 / UTM zone 50S\"," + Wgs84 + ",PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0]," +
            "PARAMETER[\"central_meridian\",117],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",10000000],UNIT[\"metre\",1]]";

        static int Main()
        {
            void* link = Module1.AcqNeoCreateLink(S("5.1.1"), S("4.6.3"));
            // A null handle means creation failed, and the program exits with code 1.
            if (link == null)
            {
                Console.WriteLine("the link could not be created");
                return 1;
            }
            Module1.AcqNeoSetSilent(link, true);
            Console.WriteLine("connect: " + Module1.AcqNeoConnect(link, null, false, S("host"), S("secret"), S("dbserver"), S("Example")));

            var job = New<CNeoAutomationJob>();
            job->Name = S("Nightly export");
            job->TaskCount = 1;
            job->Tasks = New<CNeoAutomationTask>();
            job->Tasks[0].Name = S("Export assays");
            // Concatenation runs left to right, so the task Id is read only after the save call
            // has returned.
            Console.WriteLine("job saved with id " + Module1.AcqNeoSaveAutomationJob(link, job) + ", task id " + job->Tasks[0].Id);
            CNeoAutomationJobArray* jobs = Module1.AcqNeoGetAvailableJobs(link);
            for (int i = 0; i < jobs->Count; i++)
                Console.WriteLine($"  job {jobs->Items[i].Id}: {Str(jobs->Items[i].Name)}, {jobs->Items[i].TaskCount} task(s)");

            var template = New<CNeoMailTemplate>();
            template->Name = S("Job done");
            template->Subject = S("The nightly export has run");
            template->ToAddresses = S("team@example.org");
            Console.WriteLine("mail template saved with id " + Module1.AcqNeoSaveMailTemplate(link, template));
            CNeoMailTemplateArray* templates = Module1.AcqNeoGetEmailTemplates(link);
            for (int i = 0; i < templates->Count; i++)
                Console.WriteLine($"  template {templates->Items[i].Id}: {Str(templates->Items[i].Name)} - {Str(templates->Items[i].Subject)}");
            // The address of the array pointer is passed, which is the form the delete export
            // takes.
            Module1.AcqNeoDeleteMailTemplateArray(&templates);
            Module1.AcqNeoDeleteMailTemplateData(template);

            var groups = New<CNeoScheduleGroupArray>();
            groups->Count = 1;
            groups->Items = New<CNeoScheduleGroup>();
            groups->Items[0].Label = S("Assay cache");
            groups->Items[0].Schedule.Enabled = 1;
            groups->Items[0].Schedule.IntervalMinutes = 60;
            Console.WriteLine("caching group saved: " + Module1.AcqSaveNeoScheduledGroups(link, groups) + ", id " + groups->Items[0].Id);
            // The group is read back by the Id that was read after the save call.
            CNeoScheduleGroup* group = Module1.AcqNeoGetCachingGroup(link, groups->Items[0].Id);
            Console.WriteLine($"  read back: {Str(group->Label)}, every {group->Schedule.IntervalMinutes} minutes");
            Module1.AcqNeoDeleteCachingGroup(group);
            Module1.AcqDeleteNeoScheduleGroups(&groups);

            sbyte* licence = Module1.AcqNeoRequestLicence(link, S("Design"), true);
            sbyte* error = Module1.AcqNeoGetLicenceError(link);
            // An empty licence string is shown as a refusal, with any licence error text added
            // after it.
            Console.WriteLine($"licence: \"{Str(licence)}\" (refused: {Str(licence).Length == 0}){Str(error)}");
            Module1.AcqNeoDeleteString(&licence);
            Module1.AcqNeoDeleteString(&error);

            double x = 117.5, y = -31.9, z = 300;
            // The coordinates are passed by address and overwritten in place; 117.5 and -31.9 are
            // longitude and latitude, with a negative latitude lying south.
            Module1.AcqNeoConvertCoordinate(S(Wgs84), S(Utm50S), &x, &y, &z);
            Console.WriteLine($"117.5E 31.9S in UTM zone 50S: {x:F2} E, {y:F2} N, {z:F2}");

            // The link is closed only after every call that uses it.
            Module1.AcqNeoCloseLink(link);
            Console.WriteLine("link closed");
            return 0;
        }
    }
}
