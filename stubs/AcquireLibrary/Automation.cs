// Replacement for the data-management library's automation records: jobs, their tasks and runs,
// and caching groups. The runner that executes jobs is not rebuilt: runs exist only as records.
using Acquire.Library.Database;

namespace Acquire.Library.Automation
{
    public interface IJob
    {
        int? Id { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        IList<AcquireJobTask> Tasks { get; }
    }

    public class Job : IJob
    {
        public enum Status { Queued, Running, Completed, Failed, Cancelled }

        public int? Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public IList<AcquireJobTask> Tasks { get; } = new List<AcquireJobTask>();
    }

    public class AcquireJobTask
    {
        public enum Status { Pending, Running, Completed, Failed, Skipped }

        public int? Id { get; set; }
        public string Name { get; set; }
        public string TaskType { get; set; }
        public string Parameters { get; set; }
    }

    public class JobLoader
    {
        readonly DatabaseAccess database;

        public JobLoader(IDataStore dataStore, DatabaseAccess database)
        {
            this.database = database;
        }

        public IEnumerable<IJob> Load() => database.Use(s => s.Jobs.ToList(), new List<IJob>());
    }

    /// <summary>
    /// A task's key and message log lines, in the order written.
    /// </summary>
    public class TaskLogs : List<KeyValuePair<string, string>>
    {
        public void Add(string key, string message) => Add(new KeyValuePair<string, string>(key, message));
    }

    public class TaskRun
    {
        public int TaskId { get; set; }
        public AcquireJobTask.Status Status { get; set; }
        public TaskLogs DetailedTaskLogs { get; } = new TaskLogs();
    }

    /// <summary>
    /// One run of a job, with a TaskRun for each of the job's tasks. A queued or running run is
    /// the job's active run; the others are its history.
    /// </summary>
    public class JobRun
    {
        readonly DatabaseAccess database;

        public JobRun(int jobId, DatabaseAccess database)
        {
            this.database = database;
            JobId = jobId;
            var job = database.Use(s => s.Jobs.FirstOrDefault(j => j.Id == jobId));
            foreach (var task in job?.Tasks ?? new List<AcquireJobTask>())
                TaskRuns.Add(new TaskRun { TaskId = task.Id ?? 0 });
        }

        public int? JobRunId { get; private set; }
        public int JobId { get; }
        public Job.Status Status { get; set; } = Job.Status.Queued;
        public DateTime StartTime { get; set; } = DateTime.Now;
        public DateTime? EndTime { get; set; }
        public List<TaskRun> TaskRuns { get; } = new List<TaskRun>();

        bool IsActive => Status == Job.Status.Queued || Status == Job.Status.Running;

        public void Save() => database.Use(s =>
        {
            if (!JobRunId.HasValue)
            {
                JobRunId = DatabaseAccess.NewId(s);
                s.Runs.Add(this);
            }
        });

        public static JobRun LoadActiveRun(int? jobId, DatabaseAccess database) =>
            database.Use(s => s.Runs.LastOrDefault(r => r.JobId == jobId && r.IsActive));

        /// <summary>
        /// The job's finished runs (all jobs' when jobId is null) started within the range, oldest
        /// first.
        /// </summary>
        public static IList<JobRun> LoadHistory(int? jobId, DatabaseAccess database, DateTime? from, DateTime? to) =>
            database.Use(s => s.Runs.Where(r => InHistory(r, jobId, from, to)).OrderBy(r => r.StartTime).ToList(), new List<JobRun>());

        public static void DeleteRunHistory(int? jobId, DatabaseAccess database, DateTime? from, DateTime? to) =>
            database.Use(s => s.Runs.RemoveAll(r => InHistory(r, jobId, from, to)));

        static bool InHistory(JobRun r, int? jobId, DateTime? from, DateTime? to) =>
            !r.IsActive && (!jobId.HasValue || r.JobId == jobId) && (!from.HasValue || r.StartTime >= from) && (!to.HasValue || r.StartTime <= to);
    }

    /// <summary>
    /// When a caching group is refreshed: from Start, every IntervalMinutes, on the given days.
    /// </summary>
    public class CompoundSchedule
    {
        public bool Enabled { get; set; }
        public DateTime Start { get; set; }
        public int IntervalMinutes { get; set; }
        public List<DayOfWeek> DaysOfWeek { get; } = new List<DayOfWeek>();
    }

    public interface ICachedCompoundGroup
    {
        int? Id { get; }
        string Label { get; set; }
        CompoundSchedule Schedule { get; }
        List<string> Compounds { get; }
        IDataStore DataStore { get; set; }
        DatabaseAccess DataAccessProvider { get; set; }
        void Save();
        void Delete();
    }

    /// <summary>
    /// A labelled group of cached compounds; saved and deleted through its DataAccessProvider.
    /// </summary>
    public class CachedCompoundGroup : ICachedCompoundGroup
    {
        public const string LogTypeName = "Caching";

        public int? Id { get; set; }
        public string Label { get; set; }
        public CompoundSchedule Schedule { get; } = new CompoundSchedule();
        public List<string> Compounds { get; } = new List<string>();
        public IDataStore DataStore { get; set; }
        public DatabaseAccess DataAccessProvider { get; set; }

        public void Save() => DataAccessProvider.Use(s => Id = DatabaseAccess.Upsert(s, s.CachedGroups, this, Id, g => g.Id));

        public void Delete() => DataAccessProvider.Use(s =>
        {
            if (s.CachedGroups.RemoveAll(g => g.Id == Id) == 0)
                DataAccessProvider.LastError = $"Caching group {Id} does not exist";
        });
    }

    public class CachedCompoundGroupLoader
    {
        readonly DatabaseAccess database;

        public CachedCompoundGroupLoader(IDataStore dataStore, DatabaseAccess database)
        {
            this.database = database;
        }

        public IEnumerable<ICachedCompoundGroup> Load() => database.Use(s => s.CachedGroups.ToList(), new List<ICachedCompoundGroup>());

        public ICachedCompoundGroup Load(int id) => database.Use(s => s.CachedGroups.FirstOrDefault(g => g.Id == id));
    }
}
